/*
 * Sync operation codes with explicit, contiguous values from 0 to 50. Users, departments, groups,
 * triggers, bell schedules, door schedules and holidays each get ADD, UPDATE, DELETE and SYNC
 * codes in that order. The codes from 30 on stand alone for single actions such as registration,
 * database backup and restore, and sending data sets.
 */
namespace AccessManagerCore
{
    public enum SyncType
    {
        /// <summary>
        /// NONE is 0, so an unset SyncType value reads as NONE.
        /// </summary>
        NONE = 0,

        USER_ADD = 1,

        USER_UPDATE = 2,

        USER_DELETE = 3,

        USER_SYNC = 4,

        DEPARTMENT_ADD = 5,

        DEPARTMENT_UPDATE = 6,

        DEPARTMENT_DELETE = 7,

        DEPARTMENT_SYNC = 8,

        GROUPS_ADD = 9,

        GROUPS_UPDATE = 10,

        GROUPS_DELETE = 11,

        GROUPS_SYNC = 12,

        /// <summary>
        /// This extra group code sits between GROUPS_SYNC and TRIGGERS_ADD; only groups have one.
        /// </summary>
        GROUPS_RIGHT_DELETE = 13,

        TRIGGERS_ADD = 14,

        TRIGGERS_UPDATE = 15,

        TRIGGERS_DELETE = 16,

        TRIGGERS_SYNC = 17,

        BELLSCHEDULE_ADD = 18,

        BELLSCHEDULE_UPDATE = 19,

        BELLSCHEDULE_DELETE = 20,

        BELLSCHEDULE_SYNC = 21,

        DOORSCHEDULE_ADD = 22,

        DOORSCHEDULE_UPDATE = 23,

        DOORSCHEDULE_DELETE = 24,

        DOORSCHEDULE_SYNC = 25,

        HOLIDAYS_ADD = 26,

        HOLIDAYS_UPDATE = 27,

        HOLIDAYS_DELETE = 28,

        HOLIDAYS_SYNC = 29,

        DELETEFP = 30,

        FIRMWARE = 31,

        REGISTRATION = 32,
        BACKUPDB = 33,
        RESTOREDB = 34,
        GENERAL_SETTING = 35,
        TERMINALGROUP_UPDATE = 36,
        GETSYNCDB = 37,
        SENDUSERS = 38,
        SENDLASTRID = 39,
        SENDDEPARTMENTS = 40,
        SENDGROUPS = 41,
        SENDTRIGGERS = 42,
        INITTRIGGERS = 43,
        SENDHOLIDAYS = 44,
        SENDACCESSRIGHTS = 45,
        CONFIRMREGISTRATION = 46,
        SENDUSERID = 47,
        SENDBELLSCHEDULE = 48,
        SENDDOORSCHEDULE = 49,
        USERMSGUPDATE = 50
    };
}
