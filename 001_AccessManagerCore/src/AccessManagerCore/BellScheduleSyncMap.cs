/*
 * Records the status of one bell schedule on one terminal together with a timestamp, as plain
 * get/set properties over private fields with no checks.
 */
using System;

namespace AccessManagerCore
{
    public class BellScheduleSyncMap
    {
        private int _ID;
        private int _BellSchedID;
        private string _TerminalID;
        private string _Status;
        private DateTime _tm;

        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public virtual int BellSchedID
        {
            get { return _BellSchedID; }
            set { _BellSchedID = value; }
        }

        public virtual string TerminalID
        {
            get { return _TerminalID; }
            set { _TerminalID = value; }
        }

        public virtual string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public virtual System.DateTime tm
        {
            get { return _tm; }
            set { _tm = value; }
        }


        /// <summary>
        /// All fields keep their defaults: null strings, ID 0, and DateTime.MinValue for tm.
        /// </summary>
        public BellScheduleSyncMap()
        { }

        /// <summary>
        /// ID is fixed at 0, and the four arguments fill the other fields in order.
        /// </summary>
        public BellScheduleSyncMap(int b_id, string t_id, string stat,
                                   System.DateTime tm)
        {
            _ID = 0;
            _BellSchedID = b_id;
            _TerminalID = t_id;
            _Status = stat;
            _tm = tm;
        }
    }
}
