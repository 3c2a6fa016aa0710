/*
 * Collects the optional filters and the paging and sorting choices for a user search. Each filter
 * value has a has* flag that its setter derives from the value, and most flags have no setter of
 * their own. Exact and partial user-id matching are mutually exclusive. Paging defaults to page 0
 * with 50 rows.
 */
namespace AccessManagerCore
{
    public class UsersCriteria
    {
        int _ShiftID;
        string _UserID;
        string _partialUserID;
        int _DeptID;
        int _GroupID;
        string _LastName;
        string _FirstName;
        string _OtherName;
        string _AdminLevel;
        TERMINAL_FPTYPE _FPtype;

        bool _hasShiftID;
        bool _hasUserID;
        bool _hasPartialUserID;
        bool _hasDeptID;
        bool _hasGroupID;
        bool _hasLastName;
        bool _hasFirstName;
        bool _hasOtherName;
        bool _hasAdminLevel;
        bool _hasFPType;

        bool _maxPageSize;
        int _pageSize;
        int _pageIndex;

        SORTDIRECTION _SortDir;
        USER_SORTEXPRESSIOM _SortByField;
        FILTERQUANTIFIER _FiltQuant;


        /// <summary>
        /// Fields not set here keep their type defaults. The sort direction, sort field and filter
        /// quantifier start at each enum's zero value, and the numeric ids start at 0 with their
        /// flags off.
        /// </summary>
        public UsersCriteria()
        {
            this._hasShiftID = false;
            this._hasUserID = false;
            this._hasPartialUserID = false;
            this._hasDeptID = false;
            this._hasGroupID = false;
            this._hasLastName = false;
            this._hasFirstName = false;
            this._hasOtherName = false;
            this._hasAdminLevel = false;
            this._hasFPType = false;
            this._FPtype = TERMINAL_FPTYPE.NONE;
            this._pageSize = 50;
            this._pageIndex = 0;
        }



        public string userIDField
        {
            set{
                // A non-empty exact id also clears hasPartialUserID, so the two id filters never
                // both apply. An empty or null value clears only hasUserID and leaves a partial
                // filter in place.
                this._UserID = value;
                if (string.IsNullOrEmpty(_UserID))
                {
                    _hasUserID = false;
                }
                else
                {
                    _hasUserID = true;
                    _hasPartialUserID = false;
                }
            }
            get{return this._UserID;}
        }



        public string partialUserIDField
        {
            set
            {
                // Mirrors userIDField: a non-empty partial id clears hasUserID, so the last
                // non-empty id assigned decides which match is used.
                this._partialUserID = value;
                if (string.IsNullOrEmpty(_partialUserID))
                {
                    _hasPartialUserID = false;
                }
                else
                {
                    _hasPartialUserID = true;
                    _hasUserID = false;
                }
            }
            get { return this._partialUserID; }
        }



        public string lastNameField
        {
            set
            {
                    this._LastName = value;
                    // The name filters accept any non-null, non-empty string, including one made
                    // only of spaces.
                    if (string.IsNullOrEmpty(value))
                    {
                        _hasLastName = false;
                    }
                    else
                    {
                        _hasLastName = true;
                    }
            }get{return this._LastName;}
        }



        public string firstNameField
        {
            set { 
                this._FirstName = value;
                if (string.IsNullOrEmpty(value))
                {
                    _hasFirstName = false;
                }
                else
                {
                    _hasFirstName = true;
                }
            
            }get{return this._FirstName;}
        }


        public string otherNameField
        {
            set { 
                    this._OtherName = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        _hasOtherName = false;
                    }
                    else
                        _hasOtherName = true;
            
            }get{return this._OtherName;}
        }


        public int departmentIDField
        {
            set { 
                    this._DeptID = value;
                    // -2 is accepted alongside the non-negative ids, while -1 and every other
                    // negative value turn the filter off.
                    if (value >= 0 || value ==-2)
                    {
                        _hasDeptID = true;
                    }
                    else
                        _hasDeptID = false;
            
            }get{return this._DeptID;}
        }



        public int groupIDField
        {
            set { 
                    this._GroupID = value;
                    // Any negative group id turns the group filter off.
                    if (value >= 0)
                    {
                        _hasGroupID = true;
                    }
                    else
                        _hasGroupID = false;
            
            }get{return this._GroupID;}
        }


        public string adminField
        {
            set { 
                this._AdminLevel = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        _hasAdminLevel = false;
                    }
                    else
                        _hasAdminLevel = true;
            
            }get{return this._AdminLevel;}
        }



        public int shiftIDField
        {
            set { 
                    this._ShiftID = value;
                    // 0 is a valid shift id here; negative values turn the filter off.
                    if (value >= 0)
                    {
                        _hasShiftID = true;
                    }
                    else
                        _hasShiftID = false;
            
            }get{return this._ShiftID;}
        }


        public TERMINAL_FPTYPE FPTypeField
        {
         // Assigning any value, even TERMINAL_FPTYPE.NONE, sets hasFPType.
         set { this._FPtype = value;
                _hasFPType = true;
         }
         get { return this._FPtype; }
        }


        public bool hasShiftID
        {
            get { return this._hasShiftID; }
        }


        public bool hasUserID
        {
            get { return this._hasUserID; }
        }

        public bool hasPartialUserID
        {
            get { return this._hasPartialUserID; }
        }


        public bool hasDeptID
        {
            get { return this._hasDeptID ; }
        }


        public bool hasGroupID
        {
            get { return this._hasGroupID; }
        }


        public bool hasLastName
        {
            get { return this._hasLastName; }
        }


        public bool hasFirstName
        {
            get { return this._hasFirstName; }
        }


        public bool hasOtherName
        {
            get { return this._hasOtherName; }
        }


        public bool hasAdminLevel
        {
            get { return this._hasAdminLevel; }
        }


        /// <summary>
        /// Unlike the other flags this one can be written, which is how an assigned FP type filter
        /// is turned off again.
        /// </summary>
        public bool hasFPType
        {
            get { return this._hasFPType; }
            set { this._hasFPType = value; }
        }


        public int pageSize
        {
            // Negative sizes are ignored, so the previous value is kept, which is 50 by default.
            set { if (value >= 0) { this._pageSize = value; }
            }get{return this._pageSize;}
        }

        public int pageIndex
        {
            set
            {
                // Negative indexes are ignored, so the index stays at its last valid value.
                if (value >= 0) { this._pageIndex = value; }
            }
            get { return this._pageIndex; } }


        /// <summary>
        /// The constructor does not set this field, so it starts false.
        /// </summary>
        public bool MaxPageSize
        {
            set { this._maxPageSize = value; }
            get { return this._maxPageSize; }
        }

        public SORTDIRECTION SortByDirection
        {
            set { this._SortDir = value; }
            get { return this._SortDir; }
        }

        public USER_SORTEXPRESSIOM SortByField { 
            set { this._SortByField = value; }
            get { return this._SortByField; }
        }


        public FILTERQUANTIFIER FilterQuantifier
        {
            get { return this._FiltQuant; }
            set { this._FiltQuant = value; }
        }
    }
}
