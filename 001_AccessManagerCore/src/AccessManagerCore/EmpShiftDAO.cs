/*
 * Data classes for a shift report header and its in and out log entries. Each has virtual
 * properties so NHibernate can proxy it, and a [Key] property as its identifier. The header is
 * keyed by ReportID and stores a date, user, total time, enable flag and shift. Both log classes
 * carry a ReportID and LogID, event times in local and UTC form, a REPORTLOGSTATUS value, an OT
 * value, a user and a sub-index. The out class differs from the in class only by SubTotalTime. No
 * logic runs here: values are stored exactly as set.
 */
namespace AccessManagerCore
{
    using System;
    using NHibernate;
    using System.ComponentModel.DataAnnotations;


    public class EmpShiftReportMain
    {
        /// <summary>
        /// No constructor sets defaults, so UserID starts null, numeric fields 0, ReportDate
        /// DateTime.MinValue and EnableReport false.
        /// </summary>
        private int _ReportID;
        private DateTime _ReportDate;
        private string _UserID;
        private int _TotalTime;
        private Boolean _EnableReport;
        private int _ShiftID;

        [Key]
        public virtual int ReportID
        {
            get { return _ReportID; }
            set { _ReportID = value; }
        }

        public virtual DateTime ReportDate
        {
            get { return _ReportDate; }
            set { _ReportDate = value; }
        }

        public virtual string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        public virtual int TotalTime
        {
            get { return _TotalTime; }
            set { _TotalTime = value; }
        }

        public virtual Boolean EnableReport
        {
            get { return _EnableReport; }
            set { _EnableReport = value; }
        }

        public virtual int ShiftID
        {
            get { return _ShiftID; }
            set { _ShiftID = value; }
        }
    }

    public class EmpShiftReportLogsIN
    {
        /// <summary>
        /// ID, not ReportID or LogID, is this entry's key. ReportID is a plain int rather than an
        /// object reference, so any join to a report is made by value.
        /// </summary>
        private Int32 _ID;
        private int _LogID;
        private int _ReportID;
        private REPORTLOGSTATUS _Report_Log_Status;
        private int _OT_Value;
        private DateTime _EventLogTime;
        /// <summary>
        /// EventLogTime and EventLogTimeUTC are set independently and nothing here derives one from
        /// the other, so callers must keep them consistent.
        /// </summary>
        private DateTime _EventLogTimeUTC;
        private string _User_ID;
        private int _subIndex;

        [Key]
        public virtual Int32 ID { get { return _ID; } set { _ID = value; } }
        public virtual int ReportID { get { return _ReportID; } set { _ReportID = value; } }
        public virtual int LogID { get { return _LogID; } set { _LogID = value; } }
        public virtual REPORTLOGSTATUS Report_Log_Status { get { return _Report_Log_Status; } set { _Report_Log_Status = value; } }
        public virtual int OT_Value { get { return _OT_Value; } set { _OT_Value = value; } }
        public virtual DateTime EventLogTime { get { return _EventLogTime; } set { _EventLogTime = value; } }
        public virtual DateTime EventLogTimeUTC { get { return _EventLogTimeUTC; } set { _EventLogTimeUTC = value; } }
        public virtual string User_ID { get { return _User_ID; } set { _User_ID = value; } }
        public virtual int subIndex { get { return _subIndex; } set { _subIndex = value; } }

    }


    public class EmpShiftReportLogsOUT
    {
        private Int32 _ID;
        private int _LogID;
        private int _ReportID;
        private REPORTLOGSTATUS _Report_Log_Status;
        private int _OT_Value;
        /// <summary>
        /// SubTotalTime exists only on out entries; the in class has no matching field.
        /// </summary>
        private int _SubTotalTime;
        private DateTime _EventLogTime;
        private DateTime _EventLogTimeUTC;
        private string _User_ID;
        private int _subIndex;

        [Key]
        public virtual Int32 ID { get { return _ID; } set { _ID = value; } }
        public virtual int ReportID { get { return _ReportID; } set { _ReportID = value; } }
        public virtual int LogID { get { return _LogID; } set { _LogID = value; } }
        public virtual REPORTLOGSTATUS Report_Log_Status { get { return _Report_Log_Status; } set { _Report_Log_Status = value; } }
        public virtual int OT_Value { get { return _OT_Value; } set { _OT_Value = value; } }
        public virtual int SubTotalTime { get { return _SubTotalTime; } set { _SubTotalTime = value; } }
        public virtual DateTime EventLogTime { get { return _EventLogTime; } set { _EventLogTime = value; } }
        public virtual DateTime EventLogTimeUTC { get { return _EventLogTimeUTC; } set { _EventLogTimeUTC = value; } }
        public virtual string User_ID { get { return _User_ID; } set { _User_ID = value; } }
        public virtual int subIndex { get { return _subIndex; } set { _subIndex = value; } }

    }
}
