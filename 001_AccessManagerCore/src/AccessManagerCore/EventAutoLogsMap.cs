/*
 * Plain persisted record of one event log entry. It holds the user, UTC and local timestamps, the
 * terminal serial number, the event id, the access method and remarks, plus separate SortedRemarks
 * and SortedEventID strings. Every property is virtual over a private backing field and has no
 * logic, so values are kept exactly as assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AccessManagerCore
{
	public  class EventAutoLogsMap
	{
        private int _ID;
        private string _User_ID;
        private DateTime _Timestamp_UTC;
        private DateTime _Timestamp_Local;
        private string _EventID;
        private string _TerminalSN;
        private string _AccessMethod;
        private string _AccessRemarks;

        private string _SortedRemarks;
        private string _SortedEventID;
	
		
    	#region Public Properties

        [Key]
        public virtual int ID
        {
          get { return _ID;  }
          set { _ID = value; }
         }
	
	    
	    /// <summary>
	    /// The property is named UserID while its field is _User_ID; mappings that go by property
	    /// name must use UserID.
	    /// </summary>
	    public virtual string UserID
	    {
	        get { return _User_ID; }
	        set { _User_ID = value; }
	    }
	    
	    /// <summary>
	    /// Both timestamps are independent fields; nothing here derives one from the other.
	    /// </summary>
	    public virtual DateTime Timestamp_UTC
	    {
	        get { return _Timestamp_UTC; }
	        set { _Timestamp_UTC = value; }
	    }
	    
	    public virtual DateTime Timestamp_Local
	    {
	        get { return _Timestamp_Local; }
	        set { _Timestamp_Local = value; }
	    }
	    
	    public virtual string EventID
	    {
	        get { return _EventID; }
	        set { _EventID = value; }
	    }
	    
	    public virtual string TerminalSN
	    {
	        get { return _TerminalSN; }
	        set { _TerminalSN = value; }
	    }
	    
	    public virtual string AccessMethod
	    {
	        get { return _AccessMethod; }
	        set { _AccessMethod = value; }
	    }
	    
	    
	    public virtual string AccessRemarks
	    {
	        get { return _AccessRemarks; }
	        set { _AccessRemarks = value; }
	    }

        public virtual string SortedRemarks {
                get { return _SortedRemarks; }
                set { _SortedRemarks = value; }
        }


        public virtual string SortedEventID
        {
            get { return _SortedEventID; }
            set { _SortedEventID = value; }
        }
        #endregion

    	

	}
}
