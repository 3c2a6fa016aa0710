/*
 * Declares the enumerations shared by the core model: time-schedule algorithms and admin states,
 * request status flags, request, leave and paycode codes, reader direction, weekdays, rate mode
 * and rounding type. Where a value is explicit, that number is what code and stored data see. The
 * rest count from 0 in declaration order.
 */
using System;
using System.Xml.Serialization;
using NHibernate.Type;

namespace AccessManagerCore
{
    #region ENUM DECLARATION
    /// <summary>
    /// XmlSerializer reads and writes these members by their XmlEnum names, not their identifiers.
    /// Editing an attribute name changes the XML text that is written and accepted, while renaming
    /// a member does not.
    /// </summary>
    [Serializable]
    public enum TIMESCHEDULEALGO
    {
        [XmlEnum(Name = "ENUM_TIMESCHALGO_UNSET")]
        ENUM_TIMESCHALGO_UNSET,
        [XmlEnum(Name = "ENUM_TIMESCHALGO_SETTOSCHED")]
        ENUM_TIMESCHALGO_SETTOSCHED,
        [XmlEnum(Name = "ENUM_TIMESCHALGO_ALTERNATIEIN")]
        ENUM_TIMESCHALGO_ALTERNATEIN,
        [XmlEnum(Name = "ENUM_TIMESCHALGO_ALTERNATEOUT")]
        ENUM_TIMESCHALGO_ALTERNATEOUT,
        [XmlEnum(Name = "ECTV5_TIMESCHALGO_1STINLASTOUT")]
        ECTV5_TIMESCHALGO_1STINLASTOUT,
        [XmlEnum(Name = "ECTV5_TIMESCHALGO_CHECKIO")]
        ECTV5_TIMESCHALGO_CHECKIO,
        [XmlEnum(Name = "ENUM_TIMESCHALGO_GUARD")]
        ENUM_TIMESCHALGO_GUARD,
        [XmlEnum(Name = "ENUM_TIMESCHALGO_INCOMPLETE4FP")]
        ENUM_TIMESCHALGO_INCOMPLETE4FP,
        [XmlEnum(Name = "ECTV5_TIMESCHALGO_1STINLASTOUT_WITH_SCHED")]
        ECTV5_TIMESCHALGO_1STINLASTOUT_WITH_SCHED
    };

    [Serializable]
    public enum TIMESCHEDULEADMIN
    {
        ENUM_TIMESCHEDADMIN_UNCHANGED, ENUM_TIMESCHEDADMIN_ACCEPTED, ENUM_TIMESCHEDADMIN_MODIFIED
    };

    /// <summary>
    /// Distinct powers of two let states combine: PENDING | REJECTED is 6, and (status &amp;
    /// CLOSED) != 0 tests for CLOSED. No member is 0.
    /// </summary>
    [Serializable]
    [Flags]
    public enum RequestStatus
    {
        /// <summary>
        /// Indicates that it is newly requested by the user
        /// </summary>
        [XmlEnum(Name = "NEW")]
        NEW = 1,
        /// <summary>
        /// Indicates that it is being evaluated by the approver.
        /// </summary>
        [XmlEnum(Name = "PENDING")]
        PENDING = 2,
        /// <summary>
        /// Indicates that it is rejected by the approver
        /// </summary>
        [XmlEnum(Name = "REJECTED")]
        REJECTED = 4,
        /// <summary>
        /// Indicates that it is closed normally by the approver or the system
        /// </summary>
        [XmlEnum(Name = "CLOSED")]
        CLOSED = 8
    };

    public enum REQUEST_TYPE
    {
        LEAVE_REQUEST = 6000,
        OVERTIME_REQUEST = 2000,
        GENERAL_REQUEST = 10000,
        CHANGE_SCHEDULE = 10001,
        CHANGE_HOLIDAY = 10002
    }

    /// <summary>
    /// The numbers differ from LEAVE_SESSION: FIRST_HALF is 2 here and 1 there, so converting
    /// between the two needs a mapping, not a cast.
    /// </summary>
    public enum LEAVE_DIVISION
    {
        FULL_DAY =1,
        FIRST_HALF=2,
        SECOND_HALF = 3,
        LUNCH_PERIOD  = 4,
    }
    public enum LEAVE_SESSION
    {
        ALL =0,
        FIRST_HALF=1,
        SECOND_HALF = 2,
    }
    public enum LEAVE_TYPE
    {
        MC_HOSP =5000,
        MC_CLINIC = 5001,
        MATERNITY =5002,
        PATERNITY = 5003,
        COMPASSIONATE = 5004,
        UNRECORDED_LEAVE = 5005,
        TRAINING = 5006,
        MARRIAGE = 5007,

    }

    public enum LEAVE_CATEGORIES
    {
        MC = 0,
        OFFICIALRECORDED,
        OFFICIALNONRECORDED,
        UPGRADE,
    }

    public enum READER_INOUT
    {
        INONLY = 25,
        OUTONLY = 17,
        BOTH = 1
    }

    /// <summary>
    /// SUN = 0 through SAT = 6, the same numbering as System.DayOfWeek.
    /// </summary>
    public enum WEEKDAYS
    {
        SUN,
        MON,
        TUE,
        WED,
        THU,
        FRI,
        SAT

    };

    public enum RATE_MODE
    {
        PERCENT =24,VALUE=23
    };

    public enum PAYCODE_TYPE
    {
        IS_TOTAL = 2000, HOURS_FROM_START = 2001, HOURS_TO_END = 2002
    };

    /// <summary>
    /// Where it is mapped through ROUNDINGTYPE_EnumType, this enum is stored by member name, so
    /// renaming a member changes the stored text.
    /// </summary>
    public enum ROUNDINGTYPE
    {
        DISABLE,FIXED,VARIABLE
    }
    #endregion ENUM DECLARATION
}
