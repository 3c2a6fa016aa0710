/*
 * String constants naming the AccessManager database stores and account columns. These are
 * compile-time constants, so any change only reaches other assemblies when they are rebuilt.
 */
using System;

namespace AccessManagerCore
{
    public sealed class DBName
    {
        public const String Control_DB = "AccessManager_Config";
        public const String License_DB = "AccessManager.lc";
        public const String Auditlog_DB = "AccessManager_Log";
        public const String ActivateKey_DB = "AccessManager_ac";
    }

    /// <summary>
    /// These values match the column names ValidateAccountLogin reads as literals from
    /// access_account rows, so the two must be renamed together.
    /// </summary>
    public sealed class SYSDBFields
    {
        public const String DB_AccountName = "AccountName";
        public const String DB_AccountLogin = "AccountLogin";
        public const String DB_Admin = "Admin";
        public const String DB_DepartmentID = "DepartmentID";
        public const String DB_Activate = "Activate";
        public const String DB_AccountPassword = "AccountPassword";
        public const String DB_AccountID = "AccountID";
    }
}
