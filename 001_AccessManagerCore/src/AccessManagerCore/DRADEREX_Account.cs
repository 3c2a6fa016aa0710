/*
 * Plain data holder for one account: its ID, display name, login ID, password and active flag, a
 * login outcome, an admin level, and a single department ID plus a list of department IDs. It also
 * holds seven report permissions stored as strings. Every member is a get/set pair over a private
 * field with no validation, so values are only as valid as the code that fills them.
 */
using System.Collections.Generic;

namespace AccessManagerCore
{
    /// <summary>
    /// account for al registered personell
    /// </summary>
    public class DRADEREX_Account
    {
        private int _AccID;
        private string _AccName;
        private string _AccLoginID;
        private bool _AccActive;
        /// <summary>
        /// Held exactly as assigned; the class neither transforms nor compares it.
        /// </summary>
        private string _Pass;
        private int _deptID;
        private LOGIN_RESPONSE _LoginStatus;
        private DRADEREX_Admin_Level _AdminLvl;
        /// <summary>
        /// Never created by the class, so it stays null until a list is assigned and readers must
        /// check before enumerating.
        /// </summary>
        private List<int> _deptAdminList;
        /// <summary>
        /// The report fields are free-form strings; no set of allowed values is enforced here.
        /// </summary>
        private string _FILO;
        private string _InOutDetail;
        private string _AbsPres;
        private string _late;
        private string _usrStat;
        private string _fire;
        private string _AutoInOut;


        /// <summary>
        /// Defaults to 0, and the enum-typed LoginStatus and AdminLevel default to their zero value
        /// until set.
        /// </summary>
        public int AccountID
        {
            get { return _AccID; }
            set { _AccID = value; }
        }

        public string AccountName
        {
            get { return _AccName; }
            set { _AccName = value; }
        }

        public string LoginID
        {
            get { return _AccLoginID; }
            set { _AccLoginID = value; }

        }

        public bool Active
        {
            get { return _AccActive; }
            set { _AccActive = value; }
        }

        public string Password
        {
            get { return _Pass; }
            set { _Pass = value; }
        }

        public int AdminDeptID
        {
            get { return _deptID; }
            set { _deptID = value; }
        }

        public LOGIN_RESPONSE LoginStatus
        {
            get { return _LoginStatus; }
            set { _LoginStatus = value; }
        }

        public DRADEREX_Admin_Level AdminLevel
        {
            get { return _AdminLvl; }
            set { _AdminLvl = value; }
        }

        public List<int> AdminDeptIDList
        {
            get { return _deptAdminList; }
            set { _deptAdminList = value; }

        }

        //---------------report permissions-----------------
        public string ReportAutoInOut
        {
            get { return _AutoInOut; }
            set { _AutoInOut = value; }
        }

        public string ReportFire
        {
            get { return _fire; }
            set { _fire = value; }
        }

        public string ReportUserStatus
        {
            get { return _usrStat; }
            set { _usrStat = value; }
        }

        public string ReportLate
        {
            get { return _late; }
            set { _late = value; }
        }

        public string ReportAbsent
        {
            get { return _AbsPres; }
            set { _AbsPres = value; }
        }

        public string ReportInOut
        {
            get { return _InOutDetail; }
            set { _InOutDetail = value; }
        }

        public string ReportFILO
        {

            get { return _FILO; }
            set { _FILO = value; }
        }

    }
}
