/*
 * Holds one queued trigger change for a terminal: which trigger, a status text such as "UPDATE",
 * and the time tm at which it was queued. SyncToTerminal creates it with the constructor and
 * overwrites ID with the paired TerminalSyncMap's ID before saving. The DAO queries filter and
 * order on TriggerID, TerminalID, Status and tm.
 */
using System;

using Iesi.Collections.Generic;
namespace AccessManagerCore
{
    public class TriggerSyncMap
    {
        private int _ID;
        private int _TriggerID;
        private string _TerminalID;
        private string _Status;
        private DateTime _tm;

        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        public int TriggerID
        {
            get
            {
                return _TriggerID;
            }
            set
            {
                _TriggerID = value;
            }
        }

        public string TerminalID
        {
            get
            {
                return _TerminalID;
            }
            set
            {
                _TerminalID = value;
            }
        }

        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
            }
        }

        public DateTime tm
        {
            get
            {
                return _tm;
            }
            set
            {
                _tm = value;
            }
        }

        public TriggerSyncMap()
        {
        }

        /// <summary>
        /// ID starts at 0 and is replaced before the row is saved.
        /// </summary>
        public TriggerSyncMap(int trigger_id, string t_id, string stat, DateTime tm)
        {
            this._ID = 0;
            this._TriggerID = trigger_id;
            this._TerminalID = t_id;
            this._Status = stat;
            this._tm = tm;
        }
    }
}
