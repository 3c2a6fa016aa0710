/*
 * Data access against a SQL Server Compact control database: account login checks, API session
 * rows, this application's database connection settings and per-user locale rows.
 * AuthenticateSession calls ValidateAccountLogin. On success it hands off to generateSessionID,
 * which reuses, refreshes or replaces the session row for that user and client IP. ValidateSession
 * and isValidSession compare a session's age in UTC minutes with the timeout stored on its row.
 * Each method that connects opens its own connection and sets the web-hosting AppDomain flag
 * first. Most of them log exceptions and return a status object rather than throwing.
 */
using DRADEREX.API;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace AccessManagerCore
{
    public class SysControlDAO
    {
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// No trailing separator here; ControlDB_ConnectionString adds one when appending the
        /// database file name.
        /// </summary>
        public static string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Belsanix" + "\\AccessManager";
        /// <summary>
        /// 1440 minutes is 24 hours. The value is written into Session_TimeOut only when a new
        /// session row is created, so changing it does not affect existing sessions.
        /// </summary>
        private const int API_SESSION_TIMEOUT = 1440;  // session time out in miniutes

        //function related to Account and logins
        public DRADEREX_Account ValidateAccountLogin(string pAccountLogin, String pPassword)
        {
            // NO_ACCOUNT is the starting status, so it is also what callers see when no row
            // matches or the query fails before a password is compared.
            DRADEREX_Account pAccount = new DRADEREX_Account();
            pAccount.LoginStatus = LOGIN_RESPONSE.NO_ACCOUNT;
            // SQL Server Compact refuses to open when running under ASP.NET unless this AppDomain
            // flag is set; setting it before the connection lets the same code run inside a web
            // service.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            using (SqlCeConnection conn =
                      new SqlCeConnection(ControlDB_ConnectionString()))
            {
                try
                {
                    conn.Open();
                    string selectSQL = "select * from access_account where AccountLogin = @AccountLogin";
                    SqlCeCommand command = new SqlCeCommand(selectSQL, conn);
                    // The login is bound as a typed parameter of up to 150 characters rather than
                    // formatted into the SQL text.
                    SqlCeParameter pLogin = new SqlCeParameter("@AccountLogin", SqlDbType.NVarChar, 150);
                    pLogin.Value = pAccountLogin;
                    command.Parameters.Add(pLogin);
                    SqlCeDataAdapter adapter = new SqlCeDataAdapter(command);
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    // If several rows share the login, only the first returned row is checked.
                    if (dt.Rows.Count > 0)
                    {
                        string sPass = dt.Rows[0]["AccountPassword"].ToString();
                        // Both sides are trimmed before an ordinal, case-sensitive string
                        // comparison, so " abc " matches a stored "abc" but "ABC" does not.
                        if (pPassword.Trim() == sPass.Trim())
                        {
                            pAccount.LoginStatus = LOGIN_RESPONSE.OK;
                            pAccount.LoginID = dt.Rows[0]["AccountLogin"].ToString();
                            // The Admin column is parsed through its string form and cast to the
                            // enum. Any integer is accepted, even one with no named level.
                            int status = Convert.ToInt32(dt.Rows[0]["Admin"].ToString());
                            pAccount.AdminLevel = (DRADEREX_Admin_Level)status;
                            pAccount.AccountName = dt.Rows[0]["AccountName"].ToString();
                            // Activate is stored as an integer. "1" or any other nonzero value
                            // becomes true, and "0" becomes false.
                            pAccount.Active = Convert.ToBoolean(Convert.ToInt32(dt.Rows[0]["Activate"].ToString()));
                            pAccount.AccountID = Convert.ToInt32(dt.Rows[0]["AccountID"].ToString());
                            pAccount.AdminDeptID = Convert.ToInt32(dt.Rows[0]["DepartmentID"].ToString());
                        }
                        else
                        {
                            pAccount.LoginStatus = LOGIN_RESPONSE.INVALID_PASSWORD;
                        }
                    }
                    else
                    {
                        pAccount.LoginStatus = LOGIN_RESPONSE.NO_ACCOUNT;
                    }
                   
                }
                catch (Exception e)
                {
                    Log.Error("IsAccountLoginExist exception: " + e.Message);
                }
            }
            return pAccount;
        }

        // Session
        public SvcRepsonse AuthenticateSession(string pUserID, string pPassword, string pClinetIP)
        {
            // Maps the login outcome onto a service response. The distinct "(1)" and "(2)"
            // messages tell a wrong password apart from an unknown account.
            SvcRepsonse pSessionAuth = new SvcRepsonse();
            try
            {
                DRADEREX_Account pAccount = ValidateAccountLogin(pUserID, pPassword);
                switch (pAccount.LoginStatus)
                {
                    case LOGIN_RESPONSE.INVALID_PASSWORD:
                        pSessionAuth.ResponseStatus = SVC_RESPONSE_STATUS.LOGINFAIL;
                        pSessionAuth.Message = "Login Failed(1)";
                        break;

                    case LOGIN_RESPONSE.OK:
                        pSessionAuth.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                        // This replaces the whole response object, so the status set just above is
                        // discarded. The caller gets generateSessionID's status, session id and
                        // message, including ERROR if that method failed.
                        pSessionAuth = generateSessionID(pUserID, pClinetIP);
                        break;
                    case LOGIN_RESPONSE.NO_ACCOUNT:
                        pSessionAuth.ResponseStatus = SVC_RESPONSE_STATUS.LOGINFAIL;
                        pSessionAuth.Message = "Login Failed(2)";
                        break;
                    // Reached by any LOGIN_RESPONSE value other than the three handled above.
                    default:
                        pSessionAuth.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                        pSessionAuth.Message = "Login Error(1)";
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error("AuthenticateSession exception: " + e.Message);
                pSessionAuth.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                pSessionAuth.Message = e.ToString();
            }
            return pSessionAuth;
        }
        /// <summary>
        /// Looks up the row for the id and compares the minutes elapsed since Session_Login, in
        /// UTC, with that row's Session_TimeOut. With a login at 10:00 UTC and a timeout of 1440, a
        /// check at 10:01 the next day gives 1441 &gt; 1440, so the session is expired. Exactly
        /// 1440 minutes still passes, because the test is strict. The check never updates
        /// Session_Login, so validating a session does not extend it.
        /// </summary>
        public SvcRepsonse ValidateSession(long pSessionID)
        {
            SvcRepsonse pValidateSession = new SvcRepsonse();
            // SESSION_INVALID is the default, which only changes once the query has run.
            pValidateSession.ResponseStatus = SVC_RESPONSE_STATUS.SESSION_INVALID;
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            using (SqlCeConnection conn = new SqlCeConnection(ControlDB_ConnectionString()))
            {
                string selectsql = "";
                try
                {
                    selectsql = string.Format("SELECT * FROM {0} WHERE {1}={2}", DBFields.DB_Session_TBL, DBFields.DB_Session_ID, pSessionID);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectsql, conn);

                    conn.Open();

                    DataTable ssDT = new DataTable();
                    da.Fill(ssDT);
                    if (ssDT.Rows.Count >= 1)
                    {
                        // The direct cast needs a non-null DateTime in the column; any other value
                        // throws and ends in the ERROR branch.
                        DateTime lastLoginTime = (DateTime)ssDT.Rows[0]["Session_Login"];
                        int pTimeOutInt = Convert.ToInt32(ssDT.Rows[0]["Session_TimeOut"]);
                        TimeSpan timeDiff = DateTime.UtcNow.Subtract(lastLoginTime);
                        if (timeDiff.TotalMinutes > pTimeOutInt)
                        {
                            pValidateSession.ResponseStatus = SVC_RESPONSE_STATUS.SESSION_EXPIRED;
                            pValidateSession.Message = "Session Expired";
                        }
                        else
                        {
                            pValidateSession.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                            pValidateSession.Message = "Session OK";
                        }
                    }
                    else
                    {
                        pValidateSession.ResponseStatus = SVC_RESPONSE_STATUS.SESSION_INVALID;
                        pValidateSession.Message = "No  Session";
                    }
                    conn.Close();
                }

                catch (Exception e)
                {
                    Log.Error("ValidateSession exception: " + e.Message);
                    // The message carries the full exception text, including the stack trace, back
                    // to the caller.
                    pValidateSession.Message = e.ToString();
                    pValidateSession.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                }
            }
            return pValidateSession;
        }
        /// <summary>
        /// Collapses ValidateSession's status to a bool. Only OK gives true, so expired, missing
        /// and errored sessions all look the same to callers.
        /// </summary>
        public Boolean isValidSession(long pSessionID)
        {
            Boolean isSessionOK = false;
            SvcRepsonse pResponse = new SvcRepsonse();
            pResponse = ValidateSession(pSessionID);
            switch (pResponse.ResponseStatus)
            {
                case SVC_RESPONSE_STATUS.OK:
                    isSessionOK = true;
                    break;
                case SVC_RESPONSE_STATUS.ERROR:
                    isSessionOK = false;
                    break;
                case SVC_RESPONSE_STATUS.LOGINFAIL:
                    isSessionOK = false;
                    break;
                case SVC_RESPONSE_STATUS.SESSION_EXPIRED:
                    isSessionOK = false;
                    break;
                case SVC_RESPONSE_STATUS.SESSION_INVALID:
                    isSessionOK = false;
                    break;
                default:
                    isSessionOK = false;
                    break;
            }
            return isSessionOK;
        }
        /// <summary>
        /// Finds the session row for this user and client IP. An unexpired row keeps its id and has
        /// Session_Login reset to now. An expired row is deleted and replaced. With no row, a new
        /// one is created. The command builder derives the insert, update and delete statements
        /// from the parameterised SELECT, so every da.Update call here depends on it.
        /// </summary>
        private SvcRepsonse generateSessionID(string pUserID, string pClinetIP)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            SvcRepsonse pGenSession = new SvcRepsonse();
            using (SqlCeConnection conn = new SqlCeConnection(ControlDB_ConnectionString()))
            {
                bool isSessionDeleted = false;
                string selectsql = "";
                try
                {
                    selectsql = String.Format("SELECT * FROM {0} WHERE {1}=@UserID AND {2}=@ClientIP", DBFields.DB_Session_TBL, DBFields.DB_Session_UserID, DBFields.DB_Session_Client_IP);
                    SqlCeCommand selectCommand = new SqlCeCommand(selectsql, conn);
                    // A null user or IP is searched as an empty string, so it never matches a row
                    // stored with a real value.
                    selectCommand.Parameters.AddWithValue("@UserID", pUserID ?? String.Empty);
                    selectCommand.Parameters.AddWithValue("@ClientIP", pClinetIP ?? String.Empty);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectCommand);

                    SqlCeCommandBuilder scb = new SqlCeCommandBuilder(da);
                    conn.Open();
                    DataTable ssDT = new DataTable();
                    da.Fill(ssDT);
                    // Only the first matching row is inspected if the same user and IP have
                    // several.
                    if (ssDT.Rows.Count >= 1)
                    {
                        DateTime lastLoginTime = (DateTime)ssDT.Rows[0]["Session_Login"];
                        int pTimeOutInt = Convert.ToInt32(ssDT.Rows[0]["Session_TimeOut"]);
                        TimeSpan timeDiff = DateTime.UtcNow.Subtract(lastLoginTime);
                        if (timeDiff.TotalMinutes > pTimeOutInt)
                        {  // remove existing session, generate new session

                            // Delete only marks the row. The following Update sends the DELETE and
                            // accepts the change, so the later Update for the new row sends only
                            // the INSERT.
                            ssDT.Rows[0].Delete();
                            isSessionDeleted = true;
                            SqlCeCommand cmdDelete = scb.GetDeleteCommand();
                            da.Update(ssDT);
                        }
                        else
                        {
                            pGenSession.SessionID = Convert.ToInt64(ssDT.Rows[0]["Session_ID"]);
                            pGenSession.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                            pGenSession.Message = "Renew Login Session OK";
                            // Resetting the login time starts a fresh timeout window. With the
                            // default 1440 minutes, a reused session stays valid for another 24
                            // hours from now.
                            ssDT.Rows[0]["Session_Login"] = DateTime.UtcNow;
                            SqlCeCommand cmdUpdate = scb.GetUpdateCommand();
                            da.Update(ssDT);
                        }
                    }
                    else
                    {
                        // Having no existing row is treated like a deleted one, so both paths
                        // share the creation block below.
                        isSessionDeleted = true;
                    }
                    // generate new session
                    if (isSessionDeleted)
                    {
                        byte[] randomBytes = new byte[4];
                        new RNGCryptoServiceProvider().GetBytes(randomBytes);
                        // Four random bytes are read as an int, and masking with int.MaxValue
                        // clears the sign bit. This keeps the id between 0 and 2147483647. For
                        // example, bytes that read as -5 (0xFFFFFFFB) become 2147483643.
                        int sessionID = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;
                        DataRow dr = ssDT.NewRow();
                        dr["Client_IP"] = pClinetIP;
                        dr["Session_ID"] = sessionID;
                        dr["Session_Login"] = DateTime.UtcNow;
                        // The timeout is stored on each row, and ValidateSession reads it from
                        // there rather than from the constant.
                        dr["Session_TimeOut"] = API_SESSION_TIMEOUT;
                        dr["User_ID"] = pUserID;

                        pGenSession.SessionID = sessionID;
                        pGenSession.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                        pGenSession.Message = "New Login Session OK";
                        // The row is only added to the table after the response fields are filled.
                        // The response already reports OK at this point, but an exception from the
                        // Update below replaces it with ERROR.
                        ssDT.Rows.Add(dr);
                        SqlCeCommand cmdInsert = scb.GetInsertCommand();
                        da.Update(ssDT);
                    }
                    conn.Close();
                }
                catch (Exception e)
                {
                    Log.Error("generateSessionID exception: " + e.Message);
                    pGenSession.Message = e.ToString();
                    pGenSession.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                }
            }
            return pGenSession;
        }
        /// <summary>
        /// Extends an unexpired session by resetting Session_Login to now. An expired or missing
        /// session returns SessionID -1 with SESSION_EXPIRED or SESSION_INVALID. On an exception,
        /// SessionID is left unset and the status is ERROR.
        /// </summary>
        private SvcRepsonse renewSessionID(long pSessionID)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            SvcRepsonse pRenewSession = new SvcRepsonse();
            using (SqlCeConnection conn = new SqlCeConnection(ControlDB_ConnectionString()))
            {
                string selectsql = "";
                try
                {
                    // pSessionID is a long, so the value formatted into the WHERE clause is always
                    // a plain number.
                    selectsql = String.Format("SELECT * FROM {0} WHERE {1}={2}", DBFields.DB_Session_TBL, DBFields.DB_Session_ID, pSessionID);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectsql, conn);
                   
                    conn.Open();
                    DataTable ssDT = new DataTable();
                    da.Fill(ssDT);
                    if (ssDT.Rows.Count >= 1)
                    {
                        DateTime lastLoginTime = (DateTime)ssDT.Rows[0]["Session_Login"];
                        int pTimeOutInt = Convert.ToInt32(ssDT.Rows[0]["Session_TimeOut"]);
                        TimeSpan timeDiff = DateTime.UtcNow.Subtract(lastLoginTime);
                        if (timeDiff.TotalMinutes > pTimeOutInt)
                        {
                            pRenewSession.SessionID = -1;
                            pRenewSession.ResponseStatus = SVC_RESPONSE_STATUS.SESSION_EXPIRED;
                            pRenewSession.Message = "Existing Session expired, require login";
                        }
                        else
                        {
                            ssDT.Rows[0]["Session_Login"] = DateTime.UtcNow;
                            da.Update(ssDT);
                            pRenewSession.SessionID = pSessionID;
                            pRenewSession.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                            pRenewSession.Message = "Renew Login Session OK";
                        }
                    }
                    else
                    {
                        pRenewSession.SessionID = -1;
                        pRenewSession.ResponseStatus = SVC_RESPONSE_STATUS.SESSION_INVALID;
                        pRenewSession.Message = "No session found";
                    }
                    conn.Close();
                }
                catch (Exception e)
                {
                    Log.Error("renewSessionID exception: " + e.Message);
                    pRenewSession.Message = e.ToString();
                    pRenewSession.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                }
            }
            return pRenewSession;
        }
        /// <summary>
        /// Deletes every row carrying this id. A missing session also returns OK with "No session
        /// found", so repeating the call is harmless and SessionID is 0 either way.
        /// </summary>
        private SvcRepsonse deleteSession(long pSessionID)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            SvcRepsonse pRemoveSession = new SvcRepsonse();
            using (SqlCeConnection conn = new SqlCeConnection(ControlDB_ConnectionString()))
            {
                string selectsql = "";
                try
                {
                    selectsql = String.Format("SELECT * FROM {0} WHERE {1}={2}", DBFields.DB_Session_TBL, DBFields.DB_Session_ID, pSessionID);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectsql, conn);
                   
                    conn.Open();
                    DataTable ssDT = new DataTable();
                    da.Fill(ssDT);
                    if (ssDT.Rows.Count >= 1)
                    {
                        // The loop runs from the last row down. Delete only marks these Unchanged
                        // rows, and walking backwards also stays correct in cases where Delete
                        // removes a row from the collection.
                        for (int i = ssDT.Rows.Count - 1; i >= 0; i--)
                        {
                            ssDT.Rows[i].Delete();
                        }
                        da.Update(ssDT);
                        pRemoveSession.SessionID = 0;
                        pRemoveSession.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                        pRemoveSession.Message = "Session removed";
                    }
                    else
                    {
                        pRemoveSession.SessionID = 0;
                        pRemoveSession.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                        pRemoveSession.Message = "No session found";
                    }
                    conn.Close();
                }
                catch (Exception e)
                {
                    Log.Error("deleteSession exception: " + e.Message);
                    pRemoveSession.Message = e.ToString();
                    pRemoveSession.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                }
            }
            return pRemoveSession;
        }

        // DB connection
        
        public static DbConnectionInfo get_DBCon_Info_FromCE()
        {
            // Reads this application's database settings from the setup table, keyed by the
            // ACCESSMANAGER application id, and uses only the first row. With no row, the
            // DbConnectionInfo comes back with its own defaults. Unlike the other methods,
            // exceptions reach the caller, and the finally block still closes the connection.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            DbConnectionInfo dbConfig = new DbConnectionInfo();
            string selectsql;
            SqlCeConnection conn = null;
            try {
                conn = new SqlCeConnection(ControlDB_ConnectionString());
                conn.Open();
                 selectsql = string.Format("SELECT * FROM {0} WHERE {1} = {2}", DBFields.DB_Database_Setup_TBL, DBFields.DB_App_ID, (int)Common.APPLICATION_ID.ACCESSMANAGER);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectsql, conn);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    if (dt.Rows.Count >= 1)
                    {
                        dbConfig.DbInstance = dt.Rows[0]["DatabaseInstance"].ToString();
                        dbConfig.DbName = dt.Rows[0]["DatabaseName"].ToString();
                        dbConfig.DbPassword = dt.Rows[0]["DatabasePassword"].ToString();
                        // The port column is passed as text; DbConnectionInfo does the conversion.
                        dbConfig.setDatabasePort(dt.Rows[0]["DatabasePort"].ToString());
                        dbConfig.DbServerIP = dt.Rows[0]["DatabaseServer"].ToString();
                        // DatabaseType is stored as an integer and cast to the enum, so any stored
                        // number is accepted.
                        dbConfig.DbType = (DATABASE_TYPE)Convert.ToInt32(dt.Rows[0]["DatabaseType"].ToString());
                        dbConfig.DbUser = dt.Rows[0]["DatabaseUser"].ToString();
                    }
             } catch (Exception ex) {
                    throw ex;
             } finally {
                if ( conn != null ) {
                    conn.Close();
                }
             }
            return dbConfig;

        }
        /// <summary>
        /// The result ends with a separator, so ControlDB_File appends the file name directly.
        /// Windows paths ignore case, so "BelsaNix" here names the same folder as commonFolder's
        /// "Belsanix".
        /// </summary>
        public static string Data_App_Path()
        {
            string sLocation = String.Format("{0}\\BelsaNix\\AccessManager\\", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
            return sLocation;
        }
        public static string ControlDB_File()
        {
            string location = String.Format("{0}{1}", Data_App_Path(), DBFields.CONTROL_DATABASE);
            return location;
        }

        /// <summary>
        /// Produces a data source of the common folder plus "\AccessManager_Config", the same text
        /// as DBName.Control_DB, with no file extension added. Every connection in this class is
        /// built from this string.
        /// </summary>
        public static string ControlDB_ConnectionString()
        {
            string location = commonFolder + "\\AccessManager_Config";
            return String.Format("Data Source= {0}; Max Buffer Size=1024;Persist Security Info=False;", location);
        }

        //App Locale
        public void SaveOrUpdateLocale(LocaleMap pLocale)
        {
            // Upserts the locale row keyed by user, and the command builder turns the single
            // Update into an INSERT or UPDATE. A null LoginUser is bound as DBNull, and "= NULL"
            // matches no row in SQL, so each such call inserts another row. Failures are only
            // logged, so the caller is never told the save did not happen.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            using (SqlCeConnection conn = new SqlCeConnection(ControlDB_ConnectionString()))
            {
                try
                {
                    string selectsql = String.Format("select * from {0} where {1} = @LoginUser", DBFields.DB_Locale_TBL, DBFields.DB_loc_User);
                    SqlCeCommand selectCommand = new SqlCeCommand(selectsql, conn);
                    selectCommand.Parameters.AddWithValue("@LoginUser", (object)pLocale.LoginUser ?? DBNull.Value);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectCommand);
                    SqlCeCommandBuilder scb = new SqlCeCommandBuilder(da);
                    DataTable dt = new DataTable();
                    conn.Open();
                    da.Fill(dt);
                    // When several rows exist for the user, only the first is updated.
                    if (dt.Rows.Count == 0)
                    {
                        DataRow dr = dt.NewRow();
                        dr["DRADEREX_Culture"] = pLocale.Culture;
                        dr["DRADEREX_Server"] = pLocale.Server;
                        dr["DRADEREX_User"] = pLocale.LoginUser;
                        dt.Rows.Add(dr);
                    }
                    else
                    {
                        dt.Rows[0]["DRADEREX_Culture"] = pLocale.Culture;
                        dt.Rows[0]["DRADEREX_Server"] = pLocale.Server;
                        dt.Rows[0]["DRADEREX_User"] = pLocale.LoginUser;

                    }
                    da.Update(dt);
                    conn.Close();
                }
                catch (Exception e)
                {
                    Log.Error("SaveOrUpdateLocale exception: " + e.Message);
                }
            }
        }
        public LocaleMap getUserLocaleSetting(string pUserID)
        {
            // Returns null when the user has no row. An exception thrown before that check leaves
            // the empty map created here as the result, so callers see either null or an unfilled
            // map when nothing is loaded.
            LocaleMap pMap = new LocaleMap();
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            using (SqlCeConnection conn = new SqlCeConnection(ControlDB_ConnectionString()))
            {
                try
                {
                    string selectsql = String.Format("select * from {0} where {1} = @LoginUser", DBFields.DB_Locale_TBL, DBFields.DB_loc_User);
                    SqlCeCommand selectCommand = new SqlCeCommand(selectsql, conn);
                    selectCommand.Parameters.AddWithValue("@LoginUser", (object)pUserID ?? DBNull.Value);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(selectCommand);
                    DataTable dt = new DataTable();
                    conn.Open();
                    da.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {
                        pMap.Culture = dt.Rows[0]["DRADEREX_Culture"].ToString();
                        pMap.Server = dt.Rows[0]["DRADEREX_Server"].ToString();
                        pMap.LoginUser = dt.Rows[0]["DRADEREX_User"].ToString();
                        // ID goes through its string form, so a non-numeric or null value throws
                        // and is only logged.
                        pMap.ID = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                    }
                    else
                    {
                        pMap = null;
                    }
                    da.Update(dt);
                    conn.Close();
                }
                catch (Exception e)
                {
                    Log.Error("SaveOrUpdateLocale exception: " + e.Message);
                }
            }
            return pMap;
        }
   }
}
