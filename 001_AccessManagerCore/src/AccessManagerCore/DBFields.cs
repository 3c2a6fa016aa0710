/*
 * Constant names of the configuration database, its tables and their columns for database setup,
 * locale, session and account data, plus the SLAuth database name. Code that builds queries can
 * refer to these names instead of repeating literals.
 */
namespace AccessManagerCore
{
    /// <summary>
    /// Sealed and made only of constants, so its values are read through the class name.
    /// </summary>
    public sealed class DBFields
    {
        public const string CONTROL_DATABASE = "AccessManager_Config";

        /*TABLE STRUCTURE FOR DATABASE SETTUP */
        public const string DB_Database_Setup_TBL = "access_database_setup";
        /// <summary>
        /// Each value is a column of the database setup table declared just above; together they
        /// describe one connection setting per application ID.
        /// </summary>
        public const string DB_App_ID = "ApplicationID";
        public const string DB_Type = "DatabaseType";
        public const string DB_Server = "DatabaseServer";
        public const string DB_Name = "DatabaseName";
        public const string DB_User = "DatabaseUser";
        public const string DB_Password = "DatabasePassword";
        public const string DB_Instance = "DatabaseInstance";
        public const string DB_Port = "DatabasePort";
        public const string DB_Timeout = "DatabaseTimeout";

        

        /*LOCALE TABLE STRUCTURE */
        public const string DB_Locale_TBL = "access_locale";
        /// <summary>
        /// Columns of the locale table; ID is the only one without a DRADEREX_ prefix.
        /// </summary>
        public const string DB_loc_Server = "DRADEREX_Server";
        public const string DB_loc_User = "DRADEREX_User";
        public const string DB_loc_ID = "ID";
        public const string DB_loc_Culture = "DRADEREX_Culture";

        /*SESSION TABLE STRUCTURE */
        public const string DB_Session_TBL = "access_session";
        /// <summary>
        /// Columns of the session table, keyed by Session_ID and tied to a user through User_ID.
        /// </summary>
        public const string DB_Session_ID = "Session_ID";
        public const string DB_Session_UserID = "User_ID";
        public const string DB_Session_Client_IP = "Client_IP";
        public const string DB_Session_Login = "Session_Login";
        public const string DB_Session_TimeOut = "Session_TimeOut";

       

        /*ACCOUNT TABLE STRUCTURE */
        public const string DB_Account_TBL = "access_account";
        /// <summary>
        /// Columns of the account table; the account flags and settings follow the ID, name, login,
        /// password and department columns.
        /// </summary>
        public const string DB_Account_ID = "AccountID";
        public const string DB_Account_Name = "AccountName";
        public const string DB_Account_Login = "AccountLogin";
        public const string DB_Account_Admin_Lvl = "Admin";
        public const string DB_Account_Activate = "Activate";
        public const string DB_Account_Password = "AccountPassword";
        public const string DB_Account_Dept = "DepartmentID";
        public const string DB_Account_FILO = "FILO";
        public const string DB_Account_InOut = "InOutDetail";
        public const string DB_Account_AbsPres = "AbsentPresent";
        public const string DB_Account_Late = "Late";
        public const string DB_Account_UsrStatus = "UserStatus";
        public const string DB_Account_Fire = "Fire";
        public const string DB_Account_Auto = "AutoInOut";
        /*SLAUTH*/
        public const string SLAUTH_DATABASE         = "SLAuth";
        public const string SL_APP_PASSWORD         = "<APP_PASSWORD>";
    }
}
