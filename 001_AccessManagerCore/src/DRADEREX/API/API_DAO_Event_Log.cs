/*
 * Carries event log data out of the API and event log search criteria into it. Event_Log copies
 * selected fields from an EventLogsMap; string fields it does not fill, such as the names, time
 * zone and terminal name, keep the placeholder --. getEvent_LogCritera holds page-numbered paging
 * plus optional filters. EventLogMapCriteria converts these into a getEventLogsCriteria, applying
 * paging defaults and copying only the filters that were supplied.
 */
using System;

using AccessManagerCore;
using System.Data.SqlClient;

namespace DRADEREX.API
{
    public class Event_Log
    {
    
        private int _ID;
        
        private string _UserID;

        /// <summary>
        /// The placeholder -- is what callers see for any of these strings that neither the
        /// constructor nor a setter overwrites; _UserID, _ID and the timestamps have no
        /// placeholder.
        /// </summary>
        private string _FirstName = "--";
        private string _LastName = "--";

        private DateTime _TimestampUTC;

        private DateTime _TimestampLocal;
               
        private string _Event = "--";

        private string _Timezone = "--";

        private string _TerminalID = "--";

        private string _TerminalName = "--";

        private string _Remark = "--";

        private string _AccessMethod = "--";

        /// <summary>
        /// Shares the byte array with the source map, because assigning an array copies the
        /// reference, not the bytes.
        /// </summary>
        private byte[] _PhotoCamera;

        /// <summary>
        /// Key marks ID as the entity key for code that reads data annotations.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }


        public string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

       
        public string FirstName
        {
            get { return _FirstName; }
            set { _FirstName = value; }
        }

       
        public string LastName
        {
            get { return _LastName; }
            set { _LastName = value; }
        }

        public DateTime TimestampUTC
        {
            get { return _TimestampUTC; }
            set { _TimestampUTC = value; }
        }

      
        public DateTime TimestampLocal
        {
            get { return _TimestampLocal; }
            set { _TimestampLocal = value; }
        }

      
        public string Event
        {
            get { return _Event; }
            set { _Event = value; }
        }

       
        public string Timezone
        {
            get { return _Timezone; }
            set { _Timezone = value; }
        }

       
        public string TerminalID
        {
            get { return _TerminalID; }
            set { _TerminalID = value; }
        }


      
        public string TerminalName
        {
            get { return _TerminalName; }
            set { _TerminalName = value; }
        }


       
        public string Remark
        {
            get { return _Remark; }
            set { _Remark = value; }
        }

        public byte[] PhotoCamera
        {
            get { return _PhotoCamera; }
            set { _PhotoCamera = value; }
        }


        public Event_Log()
        {            
        }

        /// <summary>
        /// Copies ID, user, both timestamps, event, photo and remarks from the map, and puts the
        /// map's TerminalSN into TerminalID.
        /// </summary>
        public Event_Log(EventLogsMap pLog)
        {          
            _ID=pLog.ID;           
            _UserID = pLog.UserID;
            _TimestampUTC = pLog.TimeStamps;
            _TimestampLocal = pLog.LocalTimeStamps;
            _Event = pLog.EventID;
            _TerminalID = pLog.TerminalSN;
            _PhotoCamera = pLog.Photo;
            _Remark = pLog.Remarks;
            _AccessMethod = pLog.AccessMethod;
 
        }

    }
    
    public class getEvent_LogCritera
    {
        private DateTime _StartTime;
        private DateTime _EndTime;
        private string _TerminalID;
        private string _UserID;
        private string _LastName;
        private string _FirstName;
        private string _EventID;
        private int _DeptID;
        private int _GroupID;
        private int _logID;
        /// <summary>
        /// By default 100 rows per page, starting at page 1.
        /// </summary>
        private int _pageSize = 100;
        private int _pageIndex = 1;

        public int LogID
        {
            get { return _logID; }
            set { _logID = value; }
        }

        public DateTime StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }

        public DateTime EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }


        public string userIDField
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        public string lastNameField
        {
            get { return _LastName; }
            set { _LastName = value; }
        }


        public string firstNameField
        {
            get { return _FirstName; }
            set { _FirstName = value; }
        }

        public int departmentIDField
        {
            get { return _DeptID; }
            set { _DeptID = value; }
        }

        public int groupIDField
        {
            get { return _GroupID; }
            set { _GroupID = value; }
        }

        public string TerminalIDField
        {
            get { return _TerminalID; }
            set { _TerminalID = value; }
        }

        public int pageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        public int pageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; }
        }
        public string EventID
        {
            get { return _EventID; }
            set { _EventID = value; }
        }

        public getEventLogsCriteria EventLogMapCriteria()
        {

            getEventLogsCriteria tCriteria = new getEventLogsCriteria();

            // Start and end times are copied unconditionally, so an unset value reaches the core
            // criteria as DateTime.MinValue.
            tCriteria.StartTime = _StartTime;
            tCriteria.EndTime = _EndTime;

            // A page size of zero or below falls back to 100, and a page index of zero or below
            // falls back to 1. The page index counts pages from 1; the core criteria take the
            // number of rows to skip, so page 1 starts at the first log.
            if (_pageSize <= 0)
                tCriteria.pageSize = 100;//default
            else
                tCriteria.pageSize = _pageSize;

            // Example: pageIndex 3 with pageSize 50 gives (3 - 1) * 50 = 100 rows to skip, so page
            // 3 starts after the first 100 logs; pageIndex 0 skips none, the same as page 1.
            if (_pageIndex <= 0)
                tCriteria.pageIndex = 0;//default
            else
                tCriteria.pageIndex = (pageIndex - 1) * tCriteria.pageSize;

            // LogID is passed on only when positive; zero or a negative value leaves the core
            // criteria's own LogID in place.
            if(_logID>0)
            {
                tCriteria.LogID = _logID;
            }
            // Null or empty text filters are not copied, so the core criteria keep their own
            // values for them and those filters stay unset.
            if (!string.IsNullOrEmpty(_TerminalID))
            {
                tCriteria.TerminalIDField = _TerminalID;
            }
            if (!string.IsNullOrEmpty(_UserID))
            {
                tCriteria.userIDField = _UserID;
            }
            if (!string.IsNullOrEmpty(_FirstName))
            {
                tCriteria.firstNameField = _FirstName;
            }
            if (!string.IsNullOrEmpty(_LastName))
            {
                tCriteria.lastNameField = _LastName;
            }
            if (!string.IsNullOrEmpty(_EventID))
            {
                tCriteria.EventID = _EventID;
            }
            if (!string.IsNullOrEmpty(_EventID))
            {
                tCriteria.EventID = _EventID;
            }
            return tCriteria;
        }             

    }

}
