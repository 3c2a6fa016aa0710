/*
 * Records a sync entry that ties a group, and optionally one access right, to a terminal, with a
 * status text and a timestamp. Both filling constructors start ID at 0. The parameterless one
 * leaves every field at its default (0, null, DateTime.MinValue) to be set through the properties.
 */
using System;

namespace AccessManagerCore
{
    public class GroupSyncMap
    {
        /// <summary>
        /// Backing fields for the mapped properties below; the properties add no checks or
        /// conversion.
        /// </summary>
        private int _ID;
        private int _GroupID;
        private string _TerminalID;
        private string _Status;
        private DateTime _tm;
        private int _AccessID;

        public GroupSyncMap(){}

        /// <summary>
        /// Same as the five-argument form with a_id 0, so AccessID is 0 for entries made this way.
        /// </summary>
        public GroupSyncMap(int g_id, string t_id, string stat, DateTime tm)
        {
            _ID = 0;
            _GroupID = g_id;
            _TerminalID = t_id;
            _Status = stat;
            _tm = tm;
            _AccessID=0;
        }

        public GroupSyncMap(int g_id, int a_id, string t_id, string stat, DateTime tm)
        {
            _ID = 0;
            _GroupID = g_id;
            _TerminalID = t_id;
            _Status = stat;
            _tm = tm;
            _AccessID = a_id;
        }

        #region mapped properties

        public virtual int ID
        {
            set
            {
                _ID = value;
            }
            get
            {
                return _ID;
            }
        }

        public virtual int GroupID
        {
            set
            {
                _GroupID = value;
            }
            get
            {
                return _GroupID;
            }
        }

        public virtual string TerminalID
        {
            set
            {
                _TerminalID = value;
            }
            get
            {
                return _TerminalID;
            }
        }

        public virtual string Status
        {
            set
            {
                _Status = value;
            }
            get
            {
                return _Status;
            }
        }

        /// <summary>
        /// Set only from the constructor argument or this setter; the class never fills in the
        /// current time itself.
        /// </summary>
        public virtual DateTime tm
        {
            set
            {
                _tm = value;
            }
            get
            {
                return _tm;
            }
        }

        public virtual int AccessID
        {
            set
            {
                _AccessID = value;
            }
            get
            {
                return _AccessID;
            }
        }

        #endregion

    }
}
