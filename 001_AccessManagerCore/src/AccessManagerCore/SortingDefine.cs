namespace AccessManagerCore
{
    /// <summary>
    /// ASC is 0, so an unset direction sorts ascending.
    /// </summary>
    public enum SORTDIRECTION
    {
        ASC,
        DESC
    }

    // These values are refer to sort columns in jqGrid,
    // do NOT change this defination, otherwise some error will occur!
    public enum SORTEXPRESSIOM
    {
        /// <summary>
        /// Member order fixes each column's number; only append new columns.
        /// </summary>
        LOGID,
        FIRSTNAME,
        LASTNAME,
        TERMINALSN,
        TERMINALNAME,
        USERID,
        TIMESTAMPS,
        LOCALTIMESTAMPS,
        DEPTID,
        EVENTID
    }

    /// <summary>
    /// Implicit numbering, so reordering members changes stored or exchanged values.
    /// </summary>
    public enum USER_SORTEXPRESSIOM
    {
        ID,
        FIRSTNAME,
        LASTNAME,
        USERID,
        ACTIVE,
        AUTOMATCH,
        USEFP,
        USEPASS,
        USECARD,
        FPGROUPID
    }
}
