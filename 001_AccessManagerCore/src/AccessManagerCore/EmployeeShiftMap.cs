/*
 * Holds one shift definition: start and end times, an optional break, grace values, the weekdays
 * and holidays it applies on, and a set of time-rounding rules. WCF RIA Services exposes it to
 * clients, and the attributes on TimeRoundings make the rounding rules travel with the shift and
 * be edited as its children. addTimeRounding is the merge point for those rules. It keys them by
 * TimeRounding_ID, updating a matching child in place or adding a copy owned by this shift. Every
 * member is virtual, which lets NHibernate build lazy-loading proxies of the class.
 */
namespace AccessManagerCore
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Iesi.Collections.Generic;
    using System.ServiceModel.DomainServices.Server;
    using System.ServiceModel.DomainServices.Hosting;
    using System.Linq;

    [EnableClientAccess()]
    public class EmployeeShiftMap
    {
        /// <summary>
        /// Backing set for the rounding rules. EmployeeShiftTimeRounding does not override Equals,
        /// so the set compares by reference and can hold two rules with the same TimeRounding_ID.
        /// addTimeRounding does the ID matching itself.
        /// </summary>
        private System.Collections.Generic.ISet<EmployeeShiftTimeRounding> _TimeRoundings;

        /// <summary>
        /// These attributes apply to TimeRoundings even though the region directive sits in
        /// between. Association links this ShiftID to each child's ParentShiftID, Include sends the
        /// children with the shift, and Composition change-tracks them as part of the parent.
        /// </summary>
        [IncludeAttribute]
        [AssociationAttribute("Shift_TimeRoundings", "ShiftID", "ParentShiftID")]
        [CompositionAttribute()]
        #region Properties


        public virtual System.Collections.Generic.ISet<EmployeeShiftTimeRounding> TimeRoundings
        {
            get
            {
                return _TimeRoundings;
            }
            set
            {
                // The setter replaces the set wholesale, including with null, after which
                // addTimeRounding throws in its Where call.
                _TimeRoundings = value;
            }
        }


        /// <summary>
        /// Starts with an empty rounding set and with all four shift and break times at the same
        /// fixed midnight DateTime rather than DateTime.MinValue. Strings stay null, and numbers
        /// and flags keep their defaults.
        /// </summary>
        public EmployeeShiftMap()
        {
            _TimeRoundings = new HashSet<EmployeeShiftTimeRounding>();
            _ShiftStart = new DateTime(2000, 1, 1);
            _ShiftEnd = new DateTime(2000, 1, 1);
            _BreakStart = new DateTime(2000, 1, 1);
            _BreakEnd = new DateTime(2000, 1, 1);

        }
        private int _ShiftID;

        [KeyAttribute()]
        public virtual int ShiftID
        {
            get
            {
                return _ShiftID;
            }
            set
            {
                
                _ShiftID = value;
            }
        }


        private string _ShiftName;

        public virtual string ShiftName
        {
            get
            {
                
                return _ShiftName;
            }
            set
            {
                
                _ShiftName = value;
            }
        }


        private string _ShiftDesc;

        public virtual string ShiftDesc
        {
            get
            {
                return _ShiftDesc;
            }
            set
            {
                _ShiftDesc = value;
            }
        }


        private DateTime _ShiftStart;

        public virtual DateTime ShiftStart
        {
            get
            {
                return _ShiftStart;
            }
            set
            {
                _ShiftStart = value;
            }
        }


        private DateTime _ShiftEnd;

        public virtual DateTime ShiftEnd
        {
            get
            {
                return _ShiftEnd;
            }
            set
            {
                _ShiftEnd = value;
            }
        }


        private DateTime _BreakStart;

        public virtual DateTime BreakStart
        {
            get
            {
                return _BreakStart;
            }
            set
            {
                _BreakStart = value;
            }
        }


        private DateTime _BreakEnd;

        public virtual DateTime BreakEnd
        {
            get
            {
                return _BreakEnd;
            }
            set
            {
                _BreakEnd = value;
            }
        }


        private int _Grace_Start;

        public virtual int Grace_Start
        {
            get
            {
                return _Grace_Start;
            }
            set
            {
                _Grace_Start = value;
            }
        }


        private int _Grace_End;

        public virtual int Grace_End
        {
            get
            {
                return _Grace_End;
            }
            set
            {
                _Grace_End = value;
            }
        }


        private bool _BreakEnable;

        public virtual bool BreakEnable
        {
            get
            {
                return _BreakEnable;
            }
            set
            {
                _BreakEnable = value;
            }
        }


        private int _BreakAmount;

        public virtual int BreakAmount
        {
            get
            {
                return _BreakAmount;
            }
            set
            {
                _BreakAmount = value;
            }
        }


        private bool _Enable_SUN;

        public virtual bool Enable_SUN
        {
            get
            {
                return _Enable_SUN;
            }
            set
            {
                _Enable_SUN = value;
            }
        }


        private bool _Enable_MON;

        public virtual bool Enable_MON
        {
            get
            {
                return _Enable_MON;
            }
            set
            {
                _Enable_MON = value;
            }
        }


        private bool _Enable_TUE;

        public virtual bool Enable_TUE
        {
            get
            {
                return _Enable_TUE;
            }
            set
            {
                _Enable_TUE = value;
            }
        }


        private bool _Enable_WED;

        public virtual bool Enable_WED
        {
            get
            {
                return _Enable_WED;
            }
            set
            {
                _Enable_WED = value;
            }
        }


        private bool _Enable_THU;

        public virtual bool Enable_THU
        {
            get
            {
                return _Enable_THU;
            }
            set
            {
                _Enable_THU = value;
            }
        }


        private bool _Enable_FRI;

        public virtual bool Enable_FRI
        {
            get
            {
                return _Enable_FRI;
            }
            set
            {
                _Enable_FRI = value;
            }
        }


        private bool _Enable_SAT;

        public virtual bool Enable_SAT
        {
            get
            {
                return _Enable_SAT;
            }
            set
            {
                _Enable_SAT = value;
            }
        }


        private bool _Enable_HOL;
        #endregion


        public virtual bool Enable_HOL
        {
            get
            {
                return _Enable_HOL;
            }
            set
            {
                _Enable_HOL = value;
            }
        }

        /// <summary>
        /// Merges a rule into TimeRoundings by TimeRounding_ID. When a child with that ID exists,
        /// its breakpoint, period, type and both times are overwritten, and its ID and parent are
        /// kept. Otherwise a new object is created, given this shift as parent and filled from
        /// every field including ID, so the argument itself never joins the set. Example: the set
        /// holds TimeRounding_ID 3 with period 10; passing TimeRounding_ID 3 with period 15 leaves
        /// one child, now with period 15.
        /// </summary>
        public virtual void addTimeRounding(EmployeeShiftTimeRounding pTimeRounding)
        {
            IEnumerable<EmployeeShiftTimeRounding> q = this._TimeRoundings.Where(tr => tr.TimeRounding_ID == pTimeRounding.TimeRounding_ID);
            // Count() walks every match. If duplicates exist, only the first one receives the new
            // values.
            if ( q.Count() >= 1 )
            {
                EmployeeShiftTimeRounding etr =  q.First();
                etr.Round_BreakPoint = pTimeRounding.Round_BreakPoint;
                etr.Round_Period = pTimeRounding.Round_Period;
                etr.Round_Type = pTimeRounding.Round_Type;
                etr.Time_From = pTimeRounding.Time_From;
                etr.Time_To = pTimeRounding.Time_To;
            }
            else
            {
                EmployeeShiftTimeRounding etr = new EmployeeShiftTimeRounding();
                // Setting the parent before adding makes the child's ParentShiftID report this
                // ShiftID, which the association depends on.
                etr.EmployeeShiftMap = this;
                etr.ID = pTimeRounding.ID;
                etr.Round_BreakPoint = pTimeRounding.Round_BreakPoint;
                etr.Round_Period = pTimeRounding.Round_Period;
                etr.Round_Type = pTimeRounding.Round_Type;
                etr.Time_From = pTimeRounding.Time_From;
                etr.Time_To = pTimeRounding.Time_To;
                etr.TimeRounding_ID = pTimeRounding.TimeRounding_ID;
                this._TimeRoundings.Add(etr);
            }
            

        }
    }
}
