/*
 * Holds one APB log record for a user. It stores lunch in and out times, a reset time and a reset
 * switch, and the group, timestamp, terminal serial number, trigger type and APB mode of the
 * event, plus remarks. ID carries the data-annotations key attribute. UserMap holds the user
 * object alongside the separate User_ID string. Every member is a virtual property over a private
 * field, and no property checks its value; only Remarks alters what it returns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AccessManagerCore
{
    public class EventAPBLogMap
    {           
        private UserMap _UserMap;
        private Int32 _ID;
        private String _User_ID;
        private DateTime? _Lunch_IN;
        private DateTime? _Lunch_OUT;
        private DateTime? _ResetTime;
        private Boolean _ResetEnable;
        private Int32 _APB_GroupID;
        private DateTime _APB_Timestamp;
        private string _APB_TerminalSN;
        private TRIGGERTYPE _APB_EventID;
        private APBTYPE _APB_Type;
        private string _Remarks;

        /// <summary>
        /// The nullable dates start at midnight on 1 January 2000 instead of null, so a new record
        /// has non-null lunch and reset times until a caller clears them. APB starts as DISABLE
        /// with event OUT, group 0 and empty strings, while User_ID and UserMap stay null.
        /// </summary>
        public EventAPBLogMap()
        {
            _ID = 0;
            _Lunch_IN = new DateTime(2000, 1, 1, 0, 0, 0);
            _Lunch_OUT = new DateTime(2000, 1, 1, 0, 0, 0);
            _APB_Timestamp = new DateTime(2000, 1, 1, 0, 0, 0);
            _ResetTime = new DateTime(2000, 1, 1, 0, 0, 0);
            _ResetEnable = false;
            _APB_Type = APBTYPE.DISABLE;
            _APB_EventID = TRIGGERTYPE.OUT;
            _APB_TerminalSN = "";
            _Remarks = "";
            _APB_GroupID = 0;
        }
      
        /// <summary>
        /// Not kept in step with User_ID in this class; setting one leaves the other unchanged.
        /// </summary>
        public virtual UserMap UserMap
        {
            get { return _UserMap; }
            set { _UserMap = value; }
        }

        [Key]
        public virtual Int32 ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public virtual String User_ID
        {
            get { return _User_ID; }
            set { _User_ID = value; }
        }

        public virtual DateTime? Lunch_IN
        {
            get { return _Lunch_IN; }
            set { _Lunch_IN = value; }
        }

        public virtual DateTime? Lunch_OUT
        {
            get { return _Lunch_OUT; }
            set { _Lunch_OUT = value; }
        }

        public virtual DateTime? ResetTime
        {
            get { return _ResetTime; }
            set { _ResetTime = value; }
        }

        public virtual Boolean ResetEnable
        {
            get { return _ResetEnable; }
            set { _ResetEnable = value; }
        }

        public virtual DateTime APB_Timestamp
        {
            get { return _APB_Timestamp; }
            set { _APB_Timestamp = value; }
        }

        public virtual TRIGGERTYPE APB_EventID
        {
            get { return _APB_EventID; }
            set { _APB_EventID = value; }
        }

        public virtual String APB_TerminalSN
        {
            get { return _APB_TerminalSN; }
            set { _APB_TerminalSN = value; }
        }

        public virtual APBTYPE APB_Type
        {
            get { return _APB_Type; }
            set { _APB_Type = value; }
        }

        /// <summary>
        /// The getter turns a null into an empty string and stores it, so readers never get null,
        /// even after a caller sets null.
        /// </summary>
        public virtual String Remarks
        {
            get 
            {
                if (string.IsNullOrEmpty(_Remarks))
                {
                    _Remarks = "";
                }

                return _Remarks; 
            }
            set 
            { 
                _Remarks = value; 
            }
        }

        public virtual Int32 APB_GroupID
        {
            get { return _APB_GroupID; }
            set { _APB_GroupID = value; }
        }        
    }
}
