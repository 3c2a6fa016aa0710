/*
 * Holds filter, sort and paging values for an event log query. Each setter also raises a matching
 * has-flag, so a consumer can tell assigned values from defaults. The constructor sets the date
 * range to the whole of today in local time, and paging starts at 10 rows on page 1, but hasDate,
 * hasPageSize and hasPageIndex stay false until those properties are assigned.
 */
using System;

namespace AccessManagerCore
{
    public class getAutoEventLogsCiteria
    {
        private System.DateTime _StartTime;
        private System.DateTime _EndTime;
        private string _AccessMethod;
        private string _AccessRemark;
        private string _EventID;
        private string _SortedRemark;
        private string _SortedEventID;

        private int _pageSize = 10;
        private int _pageIndex = 1;

        private bool _hasAccessMethod;
        private bool _hasAccessRemark;
        private bool _hasEventID;
        private bool _hasSortedRemark;
        private bool _hasSortedEventID;
        private bool _hasDate;
        private bool _hasPageSize;
        private bool _hasPageIndex;

        /// <summary>
        /// Example: created at 14:20 on some day, StartTime is 00:00:00 and EndTime 23:59:59 of
        /// that same day, one second before midnight.
        /// </summary>
        public getAutoEventLogsCiteria()
        {
            int _Day, _Month, _Year;
            System.DateTime _Now = System.DateTime.Now;

            _Day = _Now.Day;
            _Month = _Now.Month;
            _Year = _Now.Year;
            _StartTime = new DateTime(_Year, _Month, _Day, 0, 0, 0);
            _EndTime = new DateTime(_Year, _Month, _Day, 23, 59, 59);
        }

        public System.DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            // Setting either bound marks the whole range as set.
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

        public int pageSize
        {
            get { return _pageSize; }
            // Any assignment raises the flag, even one repeating the default value.
            set { _pageSize = value; _hasPageSize = true; }
        }

        public int pageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; _hasPageIndex = true; }
        }

        /// <summary>
        /// None of these setters checks the value, so assigning null or an empty string still
        /// raises the flag.
        /// </summary>
        public string AccessMethod
        {
            get { return _AccessMethod; }
            set { _AccessMethod = value; _hasAccessMethod = true; }
        }

        public string AccessRemark
        {
            get { return _AccessRemark; }
            set { _AccessRemark = value; _hasAccessRemark = true; }
        }

        public string EventID
        {
            get { return _EventID; }
            set { _EventID = value; _hasEventID = true; }
        }

        public string SortedRemark
        {
            get { return _SortedRemark; }
            set { _SortedRemark = value; _hasSortedRemark = true; }
        }

        public string SortedEventID
        {
            get { return _SortedEventID; }
            set { _SortedEventID = value; _hasSortedEventID = true; }
        }

        /// <summary>
        /// These flags can only become true, since no member clears them.
        /// </summary>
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

        public bool hasSortedRemark
        {
            get { return _hasSortedRemark; }
        }

        public bool hasSortedEventID
        {
            get { return _hasSortedEventID; }
        }

        public bool hasDate
        {
            get { return _hasDate; }
        }


        /// <summary>
        /// Unlike the other flags, the paging flags can also be cleared from outside, which turns
        /// paging off without resetting the values.
        /// </summary>
        public bool hasPageSize
        {
            get { return _hasPageSize; }
            set { _hasPageSize = value; }
        }

        public bool hasPageIndex
        {
            get { return _hasPageIndex; }
            set { _hasPageIndex = value; }
        }
    }
}
