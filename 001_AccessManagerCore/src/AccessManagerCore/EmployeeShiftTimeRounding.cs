/*
 * Describes one time-rounding rule belonging to a shift: a time window, a rounding type, period
 * and breakpoint, and the TimeRounding_ID that EmployeeShiftMap.addTimeRounding uses to match
 * rules. Its link to the shift is the EmployeeShiftMap reference. ParentShiftID is derived from
 * that reference for the RIA Services association rather than stored.
 */
namespace AccessManagerCore
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ServiceModel.DomainServices.Server;
    using System.ServiceModel.DomainServices.Hosting;

    [EnableClientAccess()]
    public class EmployeeShiftTimeRounding
    {
        /// <summary>
        /// Association pairs ParentShiftID with the parent's ShiftID. With Include, the parent
        /// shift is sent along with the rule.
        /// </summary>
        [AssociationAttribute("ParentShift", "ParentShiftID", "ShiftID")]
        [IncludeAttribute]
        #region Properties


        public virtual EmployeeShiftMap EmployeeShiftMap
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// New rules start disabled with TimeRounding_ID 0, which addTimeRounding treats as an
        /// ordinary key, and with both times at a fixed midnight DateTime.
        /// </summary>
        public EmployeeShiftTimeRounding()
        {
            _Round_Type = ROUNDINGTYPE.DISABLE;
            _TimeRounding_ID = 0;
            _Round_BreakPoint = 0;
            _Time_From = new DateTime(2000, 1, 1);
            _Time_To = new DateTime(2000, 1, 1);
        }


        private int _ID;

        [KeyAttribute()]
        public virtual int ID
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


        /// <summary>
        /// Reads the parent's ShiftID, or 0 when no parent is set. The setter discards its value,
        /// so assigning ParentShiftID never moves a rule to another shift.
        /// </summary>
        public virtual int ParentShiftID { get
        {
            if (this.EmployeeShiftMap == null) return 0; 
            return this.EmployeeShiftMap.ShiftID;
        }
             set{} }


        private int _Round_Period;

        public virtual int Round_Period
        {
            get
            {
                return _Round_Period;
            }
            set
            {
                _Round_Period = value;
            }
        }


        private ROUNDINGTYPE _Round_Type;

        public virtual ROUNDINGTYPE Round_Type
        {
            get
            {
                return _Round_Type;
            }
            set
            {
                _Round_Type = value;
            }
        }


        private DateTime _Time_From;

        public virtual DateTime Time_From
        {
            get
            {
                return _Time_From;
            }
            set
            {
                _Time_From = value;
            }
        }


        private DateTime _Time_To;

        public virtual DateTime Time_To
        {
            get
            {
                return _Time_To;
            }
            set
            {
                _Time_To = value;
            }
        }


        private int _TimeRounding_ID;

        public virtual int TimeRounding_ID
        {
            get
            {
                return _TimeRounding_ID;
            }
            set
            {
                _TimeRounding_ID = value;
            }
        }


        private int _Round_BreakPoint;


        public virtual int Round_BreakPoint
        {
            get
            {
                return _Round_BreakPoint;
            }
            set
            {
                _Round_BreakPoint = value;
            }
        }
    }
}
