/*
 * Records the status of one department on one terminal together with a timestamp, as plain get/set
 * properties over private fields with no checks.
 */
namespace AccessManagerCore
{
    public class DepartmentSyncMap
    {
        private int _ID;
        private int _DepartmentID;
        private string _TerminalID;
        private string _Status;
        private System.DateTime _tm;

        /// <summary>
        /// All fields keep their defaults: null strings, ID 0, and DateTime.MinValue for tm.
        /// </summary>
        public DepartmentSyncMap()
        { }

        /// <summary>
        /// ID is fixed at 0, and the four arguments fill the other fields in order.
        /// </summary>
        public DepartmentSyncMap(int d_id, string t_id, string stat,
                                 System.DateTime tm)
        {
            _ID = 0;
            _DepartmentID = d_id;
            _TerminalID = t_id;
            _Status = stat;
            _tm = tm;
        }

        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public virtual int DepartmentID
        {
            get { return _DepartmentID; }
            set { _DepartmentID = value; }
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
    }
}
