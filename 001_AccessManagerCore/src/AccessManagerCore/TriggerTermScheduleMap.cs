/*
 * Holds one schedule entry of a trigger on a terminal, with a weekday and a time pattern stored as
 * text. The parent is kept both as TriggerTerminalID and as the TriggerTermMap reference.
 * GetTriggerTermSchd matches TriggerTerminalID against TriggerTermMap IDs, and
 * Delete(TriggerTermScheduleMap, ...) takes the trigger ID for its sync entry from the reference.
 */
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Server;

using Iesi.Collections.Generic;
namespace AccessManagerCore
{
    public class TriggerTermScheduleMap
	{
		private int _id;
		private int _triggerTerminalID;
		private string _weekday;
		private string _timePattern;
		
		public virtual int ID {
			get {
				return this._id;
			}
			set {
				this._id = value;
			}
		}
		
		public virtual int TriggerTerminalID {
			get {
				return _triggerTerminalID;
			}
			set {
				_triggerTerminalID = value;
			}
		}

        public virtual string WeekDay {
			get {
				return this._weekday;
			}
			set {
				this._weekday = value;
			}
		}
		
		public virtual string TimePattern {
			get {
				return this._timePattern;
			}
			set {
				this._timePattern = value;
			}
		}
		
		public virtual TriggerTermMap TriggerTermMap { get; set; }
		
		public TriggerTermScheduleMap()
		{
		}
	}
}
