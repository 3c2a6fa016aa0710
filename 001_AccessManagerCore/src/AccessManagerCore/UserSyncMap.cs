/*
 * Defines two plain records. UserSyncMap pairs a user ID with a terminal ID, a status string, a
 * time and an integer HasSync value; UserUIDMap pairs a user ID with a terminal ID under its own
 * ID. Members are virtual, which NHibernate needs in order to proxy them, and setters store values
 * unchanged.
 */
using System;

namespace AccessManagerCore
{
    public class UserSyncMap
    {
        private int _ID;
        private String _UserID;
        private String _TerminalID;
        private String _Status;
        private DateTime _tm;
        private int _HasSync;

        /// <summary>
        /// Leaves the strings null, the time at default(DateTime) and HasSync at 0; the
        /// five-argument constructor fills every column at once.
        /// </summary>
        public UserSyncMap()
        {

        }
        /// <summary>
        /// Sets ID to 0 and copies each argument as given, with no trimming or null checks.
        /// </summary>
        public UserSyncMap(String userid, String t_id, String stat, DateTime tm, int HasSync)
    {
        _ID = 0;
        _UserID  = userid;
        _TerminalID  = t_id;
        _Status  = stat;
        _tm  = tm;
        _HasSync = HasSync;
    }

    public virtual int ID
    {
        get
        {
            return _ID;
        }
        set
        {
            _ID = value;
        }
    }
    public virtual String UserID
    {
        get
        { return _UserID; }
        set
        { _UserID = value; }
    }
    public virtual String TerminalID
    {
        get
        { return _TerminalID; }
        set
        { _TerminalID = value; }
    }
    public virtual String Status
    {
        get
        { return _Status; }
        set
        { _Status = value; }
    }
    public virtual DateTime tm
    {
        get
        { return _tm; }
        set
        { _tm = value; }
    }
    public virtual int HasSync
    {
        get
        { return _HasSync; }
        set
        { _HasSync = value; }
    }

    }

    public class UserUIDMap
    {
        private int _ID;
        private String _UserID;
        private String _TerminalID;

        public virtual int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        public virtual String UserID
        {
            get
            { return _UserID; }
            set
            { _UserID = value; }
        }
        public virtual String TerminalID
        {
            get
            { return _TerminalID; }
            set
            { _TerminalID = value; }
        }

        /// <summary>
        /// Leaves ID at 0 and both strings null.
        /// </summary>
        public UserUIDMap()
        {
        }

    }
}
