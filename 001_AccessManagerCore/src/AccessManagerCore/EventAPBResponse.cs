/*
 * Carries the outcome of an APB check back to the caller: whether the event is authorised, the
 * user, time and terminal it concerns, the event the check settled on and a remark. processAPBLog
 * fills it, and only the AUTO mode may set an event different from the incoming one.
 */
using System;
using DRADEREX.API;

namespace AccessManagerCore
{
    public class EventAPBResponse
    {
        private bool _Authorise;
        private string _UserID;
        private DateTime _Timestamp;
        private TRIGGERTYPE _Event;
        private string _TerminalSN;
        private string _remark;

        public bool Authorise
        {
            get { return _Authorise; }
            set { _Authorise = value; }
        }

        public string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        public DateTime Timestamp
        {
            get { return _Timestamp; }
            set { _Timestamp = value; }
        }

        public TRIGGERTYPE Event
        {
            get { return _Event; }
            set { _Event = value; }
        }

        public string TerminalSN
        {
            get { return _TerminalSN; }
            set { _TerminalSN = value; }
        }

        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }

        public EventAPBResponse()
        {
        }
    }
}
