/*
 * Maps one event log record: which user and terminal raised which event, several timestamps for
 * it, an optional photo with its size and path, and free-text fields. Department, AccessMethod and
 * Remarks store an empty string whenever null is assigned. Only Department starts empty; the other
 * two stay null until they are set. UserMap and TerminalMap link to the user and the terminal
 * through UserID and TerminalSN, and the domain service sends them along with the entity.
 */
using System;

using Iesi.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Server;

namespace AccessManagerCore
{
	public class EventLogsMap
	{
		private string _Department;
        private string _AccessMethod;
        private string _Remarks;
		public EventLogsMap()
		{
            // Only Department is seeded here, so a new instance returns "" for Department but null
            // for AccessMethod and Remarks.
            _Department = "";
		}
		
		[Key()]
		public virtual int ID { get; set; }
		public virtual string UserID { get; set; }
		public virtual DateTime TimeStamps { get; set; }
		public virtual string EventID { get; set; }
		public virtual string TerminalSN { get; set; }
		public virtual string TerminalIP { get; set; }
		public virtual byte[] Photo { get; set; }
		public virtual int PhotoSize { get; set; }
		public virtual DateTime RecLogDatetime { get; set; }
		public virtual string RecLogFromIP { get; set; }
		public virtual DateTime LocalTimeStamps { get; set; }
		public virtual string PhotoPath { get; set; }
		public virtual string CustomField1 { get; set; }
        public virtual string AccessMethod
        {
            get
            {
                return _AccessMethod;
            }
            set
            {
                // Null becomes "", so after any assignment the getter never returns null.
                if (value == null)
                {
                    _AccessMethod = "";
                }
                else
                {
                    _AccessMethod = value;
                }
            }
        }
        public virtual string Remarks
        {
            get
            {
                return _Remarks;
            }
            set
            {
                if (value == null)
                {
                    _Remarks = "";
                }
                else
                {
                    _Remarks = value;
                }
            }
        }
		#region (behind the view) Association Properties
		
		/// <summary>
		/// Include sends the linked user with the entity in domain service results, and the
		/// association joins this UserID to the user's UserID.
		/// </summary>
		[Include()]
		[Association("User", "UserID", "UserID")]
		public virtual UserMap UserMap { get; set; }
		
		[Include()]
		[Association("Terminal", "TerminalSN", "TerminalSN")]
		public virtual TerminalMap TerminalMap { get; set; }

		public virtual string Department {
			get {
				return this._Department;
			}
			set {
                if (value == null)
                {
                    _Department = "";
                }
                else
                {
                    _Department = value;
                }
			}
		}
		#endregion

	}
}
