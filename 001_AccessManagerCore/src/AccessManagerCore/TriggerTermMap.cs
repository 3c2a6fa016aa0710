/*
 * Stores one row linking a terminal to a trigger, with the trigger's name, a status and an event
 * code, and owns a set of schedule rows for that link. Members are virtual, which NHibernate needs
 * in order to proxy them. The constructor gives the schedule set an empty HashSet, so the add and
 * remove methods find it null only if a caller assigns null through the setter. AddSchedule points
 * each schedule back at this row before storing it.
 */
using System;
using System.Collections.Generic;

namespace AccessManagerCore
{
    public class TriggerTermMap
    {
        private int _ID;
        private String _terminalID = "";
        private int _triggerID;
        private String _triggerName = "";
        private int _triggerStatus;
        private int _event;
     
        public TriggerTermMap()
        {
            TriggerTermScheduleMap = new System.Collections.Generic.HashSet<TriggerTermScheduleMap>();
        }

        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public virtual String TerminalID
        {
            get { return _terminalID; }
            set { _terminalID = value; }
        }
        public virtual int TriggerID
        {
            get { return _triggerID; }
            set { _triggerID = value; }
        }
        public virtual String TriggerName
        {
            get { return _triggerName; }
            set { _triggerName = value; }
        }
        public virtual int TriggerStatus
        {
            get { return _triggerStatus; }
            set { _triggerStatus = value; }
        }
        public virtual int Event
        {
            get { return _event; }
            set { _event = value; }
        }

        public virtual System.Collections.Generic.ISet<TriggerTermScheduleMap> TriggerTermScheduleMap { get; set; }

        /// <summary>
        /// Links the schedule back to this trigger and copies this row's ID into it; a row not yet
        /// saved gets its ID written to the schedule when the set is saved.
        /// </summary>
        public virtual void AddSchedule(TriggerTermScheduleMap pTriggerTerminalSchedule)
        {
            pTriggerTerminalSchedule.TriggerTermMap = this;
            pTriggerTerminalSchedule.TriggerTerminalID = this.ID;
            this.TriggerTermScheduleMap.Add(pTriggerTerminalSchedule);
        }

        public virtual void RemoveSchedule(TriggerTermScheduleMap pTriggerTerminalSchedule)
        {
            // Only drops the schedule from the set; its TriggerTermMap and TriggerTerminalID still
            // point at this row.
            this.TriggerTermScheduleMap.Remove(pTriggerTerminalSchedule);
        }

        public virtual void RemoveAllSchedules()
        {
            // Clears the set the same way, leaving each removed schedule's back-reference in
            // place.
            this.TriggerTermScheduleMap.Clear();
        }
    }
}
