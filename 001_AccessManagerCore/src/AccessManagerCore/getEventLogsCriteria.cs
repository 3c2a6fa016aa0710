/*
 * Holds filter, sort and paging choices for an event log query, pairing each filter value with a
 * has-flag that tells the consumer whether to apply it. Most string filters count only when
 * non-empty; department and group IDs count when zero or more; paging, access and log-ID values
 * count on any assignment. Exact and partial user ID exclude each other, and the later non-empty
 * one wins. getLogIDQuantifer turns FilterQuantifier into the comparison operator for the log ID
 * filter.
 */
using System;
using DRADEREX.API;

namespace AccessManagerCore
{
    // define the criteria with which the user want to query the data
    public class getEventLogsCriteria
    {
        private int _logID;
        private bool _hasLogID;
        /**
        * used to quantify the maxValue, minValue, <= etc 
         */
        public int LogID
        {
            get{return _logID;}
            // Any assignment, including 0, turns the log ID filter on.
            set { _logID = value; _hasLogID = true; }
        }

        private System.DateTime _StartTime;
        private System.DateTime _EndTime;
        private bool _hasDate;
        /// <summary>
        /// Both bounds stay at DateTime.MinValue until set, with no default day range; setting
        /// either one marks the range as set.
        /// </summary>
        public System.DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                _StartTime = value;
                _hasDate = true;
            }
        }
        public System.DateTime EndTime
        {
            get
            {
                return _EndTime;
            }
            set
            {
                _EndTime = value;
                _hasDate = true;
            }
        }

        private string _UserID;
        private bool _hasUserID;
        public string userIDField
        {
            get { return _UserID; }
            // A non-empty exact ID turns the partial-ID filter off, so the two are never on
            // together. An empty or null value turns off only this filter. Example: partial "AB",
            // then exact "A001" leaves only the exact filter on; a later exact "" leaves neither.
            set
            {
                _UserID = value;
                if (String.IsNullOrEmpty(_UserID))
                    _hasUserID = false;
                else
                {
                    _hasUserID = true;
                    _hasPartialUserID = false;
                }
            }
        }

        private string _partialUserID;
        private bool _hasPartialUserID;
        public string partialUserIDField
        {
            get { return _partialUserID; }
            // The mirror of userIDField: a non-empty partial ID switches the exact-ID filter off.
            set
            {
                _partialUserID = value;
                if (String.IsNullOrEmpty(_partialUserID))
                    _hasPartialUserID = false;
                else
                {
                    _hasPartialUserID = true;
                    _hasUserID = false;
                }
            }
        }

        private string _LastName;
        private bool _hasLastName;
        public string lastNameField
        {
            get { return _LastName; }
            set
            {
                // The three name filters each count only when non-empty and don't affect one
                // another.
                _LastName = value; 
                if (String.IsNullOrEmpty(_LastName))
                    _hasLastName = false;
                else
                    _hasLastName = true;

            }
        }

        private string _FirstName;
        private bool _hasFirstName;
        public string firstNameField
        {
            get { return _FirstName; }
            set 
            { 
                _FirstName = value;
                if (String.IsNullOrEmpty(_FirstName))
                    _hasFirstName = false;
                else
                    _hasFirstName = true;
            }
        }

        private string _OtherName;
        private bool _hasOtherName;
        public string otherNameField
        {
            get { return _OtherName; }
            set 
            { 
                _OtherName = value;
                if (String.IsNullOrEmpty(_OtherName))
                    _hasOtherName = false;
                else
                    _hasOtherName = true;
            }
        }

        private int _DeptID;
        private bool _hasDeptID;
        public int departmentIDField
        {
            get { return _DeptID; }
            set
            {
                // Zero counts as a real department, while any negative value such as -1 turns the
                // filter off; before any assignment the value is 0 and the filter is off.
                _DeptID = value;
                if (value >= 0)
                    _hasDeptID = true;
                else
                    _hasDeptID = false;
            }
        }

        private int _GroupID;
        private bool _hasGroupID;
        public int groupIDField
        {
            get { return _GroupID; }
            set
            {
                // Same rule as the department filter: zero or more is on, negative is off.
                _GroupID = value;
                if (value >= 0)
                    _hasGroupID = true;
                else
                    _hasGroupID = false;
            }
        }

        private string _TerminalID;
        private bool _hasTerminalID;
        public string TerminalIDField
        {
            get { return _TerminalID; }
            // An empty or null value is ignored entirely, keeping the previous terminal ID and its
            // flag, so this filter can't be switched off by assignment.
            set { if (!String.IsNullOrEmpty(value)) { _TerminalID = value; _hasTerminalID = true; } }
        }

        /// <summary>
        /// Defaults to 100 rows per page from page 1; the flags stay false until assigned.
        /// </summary>
        private int _pageSize = 100;
        private bool _hasPageSize;
        public int pageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; _hasPageSize = true; }
        }

        private int _pageIndex = 1;
        private bool _hasPageIndex;
         public int pageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; _hasPageIndex = true; }
        }

        private string _AccessMethod;
        private bool _hasAccessMethod;
        public string AccessMethod
        {
            get { return _AccessMethod; }
            // Unlike most string filters here, any assignment, even null or empty, turns this
            // filter on, and so does AccessRemark.
            set { _AccessMethod = value; _hasAccessMethod = true; }
        }

        private string _AccessRemark;
        private bool _hasAccessRemark;
        public string AccessRemark
        {
            get { return _AccessRemark; }
            set { _AccessRemark = value; _hasAccessRemark = true; }
        }

        private string _EventID;
        private bool _hasEventID;
        public string EventID
        {
            get { return _EventID; }
            set
            {
                // An empty or null event ID switches the event filter back off.
                _EventID = value;
                if (String.IsNullOrEmpty(_EventID))
                    _hasEventID = false;
                else
                    _hasEventID = true;
            }
        }
        
        /// <summary>
        /// The sort and quantifier settings have no has-flags; they keep their enum defaults until
        /// assigned.
        /// </summary>
        private SORTDIRECTION _SortDir;
        public SORTDIRECTION SortByDirection
        {
            get { return _SortDir; }
            set { _SortDir = value; }
        }

        private SORTEXPRESSIOM _SortByField;
        public SORTEXPRESSIOM SortByField
        {
            get { return _SortByField; }
            set { _SortByField = value; }
        }

        private FILTERQUANTIFIER _FiltQuant;
        public FILTERQUANTIFIER FilterQuantifier {
            get { return _FiltQuant; }
            set { _FiltQuant = value; }
        }

        private bool _useUTCTime;
        public bool useUTCTime
        {
            get { return _useUTCTime; }
            set { _useUTCTime = value; }
        }

        public bool hasUserID
        {
            get { return _hasUserID; }
        }

        public bool hasTerminalID
        {
            get { return _hasTerminalID; }
        }

        public bool hasAccessMethod
        {
            get { return _hasAccessMethod; }
        }

        public bool hasAccessRemark
        {
            get { return _hasAccessRemark; }
        }

        public bool hasEventID
        {
            get { return _hasEventID; }
        }

        public bool hasPartialUserID
        {
            get { return _hasPartialUserID; }
        }

        public bool hasDeptID
        {
            get { return _hasDeptID; }
        }

        public bool hasGroupID
        {
            get { return _hasGroupID; }
        }

        public bool hasLastName
        {
            get { return _hasLastName; }
        }

        public bool hasFirstName
        {
            get { return _hasFirstName; }
        }

        public bool hasOtherName
        {
            get { return _hasOtherName; }
        }

        public bool hasDate
        {
            get { return _hasDate; }
        }

        public bool hasPageSize
        {
            get { return _hasPageSize; }
            // The paging flags can be cleared from outside while the page values stay.
            set { _hasPageSize = value; }
        }

        public bool hasPageIndex
        {
            get { return _hasPageIndex; }
            set { _hasPageIndex = value; }
        }

        public bool hasLogID {
            get { return _hasLogID; }
        }

        /// <summary>
        /// EQUAL, and any value not listed, gives "=". Example: EQUAL_GREATER with LogID 500 gives
        /// "&gt;=", so a consumer can form "log ID &gt;= 500".
        /// </summary>
        public string getLogIDQuantifer()
        {
            string _Quant = "=";
            switch (_FiltQuant)
            {
                case FILTERQUANTIFIER.EQUAL:
                    _Quant = "=";
                    break;
                case FILTERQUANTIFIER.EQUAL_GREATER:
                    _Quant = ">=";
                    break;
                case FILTERQUANTIFIER.EQUAL_LESSER:
                    _Quant = "<=";
                    break;
                case FILTERQUANTIFIER.GREATER_THAN:
                    _Quant = ">";
                    break;
                case FILTERQUANTIFIER.LESSER_THAN:
                    _Quant = "<";
                    break;
            }
            return _Quant;
        }
    }
}
