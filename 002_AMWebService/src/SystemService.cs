/*
 * Exposes a SOAP service for version queries, a maintenance switch, database connection details, a
 * fingerprint toolkit check, remote user updates and read-only lists of users, departments and
 * terminal fingerprint types. Most methods first check the caller against the access_account table
 * in a SQL Server Compact file through login, and a failed check becomes a client SoapException.
 * Data work goes through nHibernateSession.Instance and DAO classes. AssignUser and AssignDept
 * turn persistence maps into the service's User and Department types. RemoteUserUpdate goes the
 * other way, building fingerprint templates from uploaded data before it updates the user row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Data.SqlServerCe; 
using AccessManagerCore;
using System.Drawing;
using ICSharpCode.SharpZipLib.Zip;
using NHibernate;
using IDKitFP;
using log4net;

using System.Data.OleDb;

namespace AMWebService
{
    [WebService(Namespace = "http://BelsaNix.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class SystemService : System.Web.Services.WebService
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private nHibernateSession nSession;
        private UserDAO uc;

        /// <summary>
        /// Returned exactly as written by AccessVersiom and AgentVersion.
        /// </summary>
        private const string ACCESS_VERSION = "Access Server v1.0.17  (2012.03.28 0600)";
        private const string AGENT_VERSION = "Agent Server v1.0.8    (2011.11.24 1720)";

        /// <summary>
        /// Reads nHibernateSession.newInstance, and any effect comes from that property alone,
        /// since the local is not used afterwards; the reply is always the fixed text "Suite".
        /// </summary>
        [WebMethod]
        public string FlushDBConnection()
        { 
            nHibernateSession  nsess= nHibernateSession.newInstance;
            return "Suite";
        }

        /// <summary>
        /// Maintenance is switched only when sessionID equals the fixed key; any other value
        /// returns "NO" and changes nothing.
        /// </summary>
        [WebMethod]
        public string SetMaintenance(string sessionID, bool flag)
        {
            if (sessionID == "MAINTENANCE_KEY_PLACEHOLDER")
            {
                nHibernateSession nsess = nHibernateSession.Instance;
                AppSettings aSetting = new AppSettings(nsess);
                aSetting.SetMaintenance(flag);
                aSetting.Dispose();
                return "YES";
            }
            else
            {
                return "NO";
            }
        }

        [WebMethod]
        public string AccessVersiom()
        {
            return ACCESS_VERSION;
        }

        [WebMethod]
        public string AgentVersion()
        {
            return AGENT_VERSION;
        }

        /// <summary>
        /// On failure the exception text comes back in place of a version, so callers cannot assume
        /// a version format.
        /// </summary>
        [WebMethod]
        public string AccessCoreVersion()
        {
            string ret;
            try
            {
                ret = Common.getCoreVersion();
            }
            catch (Exception ex)
            {
                ret = ex.ToString();
            }
            return ret;
        }

        /// <summary>
        /// A failed login returns the fresh DbConnectionInfo with hasConnection false and the
        /// reason in StatusMessage. Only IDVIDEO and REMOTEENROLEMENT get the system connection;
        /// any other type returns default values with "Suite".
        /// </summary>
        [WebMethod]
        public AccessManagerCore.DbConnectionInfo DatabaseConnection(ApplicationType appType, string userID, string password)
        {
            AccessManagerCore.DbConnectionInfo dbInfo = new AccessManagerCore.DbConnectionInfo();
            // check user login
            if (loginAndGetDBInfo(userID, password, ref dbInfo) == false)
            {
                dbInfo.hasConnection = false;
                return dbInfo;
            }
            switch (appType)
            {
                case ApplicationType.IDVIDEO:
                    dbInfo = Common.getDBConnection();
                    // return system connection info, system will replace localhost with external IP
                    string db_server = dbInfo.DbServerIP.ToLower().Trim();
                    if (db_server == "localhost" || db_server == "127.0.0.1")
                    {
                        dbInfo.DbServerIP = Utility.GetIPAddress();
                    }
                    break;
                case ApplicationType.REMOTEENROLEMENT:
                    dbInfo = Common.getDBConnection();
                    // return system connection info, system will replace localhost with external IP
                    string db_server2 = dbInfo.DbServerIP.ToLower().Trim();
                    if (db_server2 == "localhost" || db_server2 == "127.0.0.1")
                    {
                        dbInfo.DbServerIP = Utility.GetIPAddress();
                    }
                    break;  
            }
            dbInfo.StatusMessage = "Suite";
            return dbInfo;
        }

        /// <summary>
        /// The toolkit instance is only requested, never used; any exception while getting it is
        /// logged and reported as false.
        /// </summary>
        [WebMethod]
        public bool CheckIDkitlicense(string userID, string password)
        {
            // authentication
            if (login(userID, password) == false)
                throw new SoapException("Login authentication failed...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            try
            {
                  var idKit = Innovatrics.IEngine.IDKit.GetInstance();
            }
            catch(Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
           return true;
        }

        /// <summary>
        /// Slot 0 of user.fingerprints is a terminal FAM template stored as is. Slots 1 onward are
        /// images merged into one FLI template. The array needs at least two entries, because slot
        /// 1 is read without a length check.
        /// </summary>
        [WebMethod]
        public bool RemoteUserUpdate(string userID, string password, User user)
        {
            // authentication
            if (login(userID, password) == false)
                throw new SoapException("Login authentication failed...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            UserFPMap Fp = null;
            Bitmap[] bmps;
            nHibernateSession nSession = nHibernateSession.Instance;
            UserDAO UDAO = new UserDAO(nSession.SessionFactory);
            AppSettings appSettings = new AppSettings(nSession);

            // Used without a null check, so user.userID must name an existing user.
            UserMap UserInfo = UDAO.getUser(user.userID);
            uc = new UserDAO(nSession.SessionFactory);

            IList<UserFPMap> uMap = null;
            UserFPMap uFpmap = null;

            if (user.fingerprints[0]!=null)
            {
                if (user.fingerprints[0].image != null)
                {
                    Fp = new UserFPMap();
                    Fp.FPTemplate = user.fingerprints[0].image;
                    Fp.FP_Type = TERMINAL_FPTYPE.FAM;
                    Fp.UserID = user.userID;

                    uMap = UDAO.getUserFP(user.userID, TERMINAL_FPTYPE.FAM);
                    if (uMap != null)
                    {
                        if (uMap.Count >= 1)
                        {
                            uFpmap = uMap[0];
                            // Copying the existing record's ID makes SaveOrUpdateUserFP overwrite
                            // the stored FAM template instead of adding a second one.
                            Fp.ID = uFpmap.ID;
                        }
                    }
                    // Both fingerprint saves run outside the try below, so their failures reach
                    // the caller as SOAP faults rather than a false result.
                    uc.SaveOrUpdateUserFP(Fp);
                }
            }
         
            if(user.fingerprints[1]!=null)
            {
                if (user.fingerprints[1].image != null)
                {
                    // Images from index 1 fill slots 0, 1 and 2, so at most four fingerprint
                    // entries fit; with three entries the last slot stays null.
                    bmps = new Bitmap[3];
                    for (int i = 1; i < user.fingerprints.Count();i++ )
                    {
                        MemoryStream mStream = new MemoryStream(user.fingerprints[i].image);
                        Bitmap bmp = (Bitmap)Image.FromStream(mStream);
                        bmps[i - 1] = bmp;
                    }
                    IDKitTemplate gtemplate = new IDKitTemplate(bmps);

                    Fp = new UserFPMap();
                    Fp.FPTemplate = gtemplate.IDKitFPTemplate;
                    Fp.FP_Type = TERMINAL_FPTYPE.FLI;
                    Fp.UserID = user.userID;

                    uMap = UDAO.getUserFP(user.userID, TERMINAL_FPTYPE.FLI);
                    if (uMap != null)
                    {
                        if (uMap.Count >= 1)
                        {
                            uFpmap = uMap[0];
                            Fp.ID = uFpmap.ID;
                        }
                    }
                    uc.SaveOrUpdateUserFP(Fp);
                }
            }             

            // The user ID is stored uppercased, whatever case the client sent.
            UserInfo.UserID = user.userID.ToUpper();
            UserInfo.UseCard = user.status.smartCard;
            UserInfo.UseFP = user.status.fingerprint;
            UserInfo.AutoMatch = user.status.autoMatch;
            try
            {
                // A blank or whitespace card number falls back to the numeric id, as AssignUser
                // does when reading; a null cardsn throws here and ends as false.
                if (string.IsNullOrEmpty(user.cardsn.Trim()) == false)
                    UserInfo.CardSN = user.cardsn;
                else
                    UserInfo.CardSN = user.id.ToString();
                // Whether the update also queues terminal sync depends on the current IsAutoSync
                // setting.
                UDAO.Update(UserInfo, appSettings.IsAutoSync);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
            finally
            {
                UDAO.Dispose();
            }
        }


        /// <summary>
        /// Returns every user, ignoring getUserCriteria; each AssignUser call opens its own UserDAO
        /// for the two fingerprint lookups.
        /// </summary>
        [WebMethod]
        public User[] GetUsers(string userID, string password, UsersCriteria getUserCriteria)
        {
            User[] array = null;

            // authentication
            if (login(userID, password) == false)
                throw new SoapException("Login authentication failed...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            nHibernateSession nSession = nHibernateSession.Instance;

            UserDAO UDAO = new UserDAO(nSession);
            IList<AccessManagerCore.UserMap> list = UDAO.RetrieveAll();

            array = new User[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                array[i] = AssignUser(list[i]);
            }
            return array;
        }

        /// <summary>
        /// Returns every department, mapped to ID and name only.
        /// </summary>
        [WebMethod]
        public Department[] GetDepartments(string userID, string password)
        {
            Department[] array = null;

            // authentication
            if (login(userID, password) == false)
                throw new SoapException("Login authentication failed...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            nHibernateSession nSession = nHibernateSession.Instance;

            DepartmentDAO UDAO = new DepartmentDAO(nSession);
            IList<AccessManagerCore.DepartmentMap> list = UDAO.RetrieveAll();

            array = new Department[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                array[i] = AssignDept(list[i]);
            }
            return array;
        }

        /// <summary>
        /// Gives one entry per terminal, duplicates kept. For example, terminals set to FAM, FAM
        /// and NONE give FAM, FAM and NoFP. A terminal with any other FPType adds nothing. An empty
        /// result becomes a single NoFP.
        /// </summary>
        [WebMethod]
        public ArrayList GetSystemFPType(string userID, string password)
        {
            // authentication
            if (login(userID, password) == false)
                throw new SoapException("Login authentication failed...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            nHibernateSession nSession = nHibernateSession.Instance;

            TerminalDAO TDAO = new TerminalDAO(nSession);
            IList<TerminalMap> tmaplist = TDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);

            IEnumerable<string> famversion = from t in tmaplist select t.FAMVersion;
            List<string> terminallist = famversion.ToList<string>();
            // The FAMVersion list is built only to size this ArrayList.
            ArrayList val = new ArrayList(terminallist.Count());
            foreach (TerminalMap tm in tmaplist)
            {
                switch (tm.TerminalProperties.FPType)
                {
                    case TERMINAL_FPTYPE.FAM:
                        val.Add(FPTypeEnum.FAM.ToString());
                        break;
                    case TERMINAL_FPTYPE.FLI:
                        val.Add(FPTypeEnum.FLI.ToString());
                        break;
                    case TERMINAL_FPTYPE.NONE:
                        val.Add(FPTypeEnum.NoFP.ToString());
                        break;
                }                
            }
            if (val.Count == 0)
                val.Add(FPTypeEnum.NoFP.ToString());

            return val;
        }
        // authentication
        private bool loginAndGetDBInfo(string userId, string password, ref DbConnectionInfo dbInfo)
        {
            // SQL Server Compact will not open under ASP.NET hosting unless this AppDomain flag is
            // set. The query must match an active account with this login and password. The
            // account must then also have Admin equal to 1 and a stored password equal to the
            // trimmed input.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            bool ret = false;
            string cmd;
            DataTable dtAcc;

            SqlCeConnection sqlCmd = null;
           
            try
            {
                cmd = "SELECT * " +
                    "FROM access_account " +
                    "WHERE Activate = 1 AND AccountLogin=@login AND AccountPassword=@password";
                

                sqlCmd = new SqlCeConnection(Utility.GetConfigConnectionString());
                sqlCmd.Open();
                var da = new SqlCeDataAdapter(cmd, sqlCmd);
                // A null argument is sent as an empty string, so it can only match accounts with
                // empty values.
                da.SelectCommand.Parameters.AddWithValue("@login", userId ?? string.Empty);
                da.SelectCommand.Parameters.AddWithValue("@password", password ?? string.Empty);
                dtAcc = new DataTable();
                da.Fill(dtAcc);

                //if no record, log error
                if (dtAcc.Rows.Count <= 0)
                {
                    dbInfo.StatusMessage = "Invalid user/password";
                    // The finally block still closes the connection on this early return.
                    return false;
                }

                string db_pass = dtAcc.Rows[0]["AccountPassword"].ToString().Trim();
                int admin = Convert.ToInt32(dtAcc.Rows[0]["Admin"]);

                if (admin != 1 || db_pass != password.Trim())
                {
                    dbInfo.StatusMessage = "Invalid user/password";
                    ret = false;
                }
                else
                {

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes back to the client in StatusMessage.
                dbInfo.StatusMessage = ex.ToString();
                ret = false;
            }
            finally
            {
                if (sqlCmd != null)
                {
                    sqlCmd.Close();
                }
            }
            return ret;
        }

        // authentication
        private bool login(string userId, string password)
        {
            // Uses the same query as loginAndGetDBInfo without the admin check, so any active
            // account with matching login and password passes; errors are logged and count as
            // failure.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            bool ret = false;
            string cmd;
            DataTable dtAcc;

            SqlCeConnection sqlCmd = null;
           
            try
            {
                cmd = "SELECT * " +
                    "FROM access_account " +
                    "WHERE Activate = 1 AND AccountLogin=@login AND AccountPassword=@password";

                sqlCmd = new SqlCeConnection(Utility.GetConfigConnectionString());
                sqlCmd.Open();
                var da = new SqlCeDataAdapter(cmd, sqlCmd);
                da.SelectCommand.Parameters.AddWithValue("@login", userId ?? string.Empty);
                da.SelectCommand.Parameters.AddWithValue("@password", password ?? string.Empty);
                dtAcc = new DataTable();
                da.Fill(dtAcc);

                //if no record, log error
                if (dtAcc.Rows.Count <= 0)
                {
                    return false;
                }
                else
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                ret = false;
            }
            finally
            {
                if (sqlCmd != null)
                {
                    sqlCmd.Close();
                }
            }
            return ret;
        }

        private Department AssignDept(DepartmentMap dmap)
        {
            Department dept = new Department()
            {
                departmentID = dmap.DepartmentID,
                departmentName = dmap.DepartmentName,
            };
            return dept;
        }

        /// <summary>
        /// Fills only terminalType, taken from FAMVersion.
        /// </summary>
        private Terminal AssignTerm(TerminalMap tmap)
        {
            Terminal term = new Terminal()
            {
                terminalType = tmap.FAMVersion,
            };
            return term;
        }

        /// <summary>
        /// Builds a service User from a stored user, including both fingerprint slots.
        /// status.password reports whether a password is used instead of sending it.
        /// </summary>
        private User AssignUser(UserMap umap)
        {
            User user = new User();

            nHibernateSession nSession = nHibernateSession.Instance;
            UserDAO UDAO = new UserDAO(nSession.SessionFactory);
            TERMINAL_FPTYPE FPType = TERMINAL_FPTYPE.NONE;

            user.id = umap.ID;
            user.userID = umap.UserID;
            user.firstName = umap.FirstName;
            user.lastName = umap.LastName;
            user.otherName = umap.OtherName;
            // The stored password is not sent; status.password tells whether the user has one.
            user.password = null;
            
            // An empty card number is replaced by the numeric id, so cardsn is never empty in the
            // reply.
            if (string.IsNullOrEmpty(umap.CardSN) == false)
                user.cardsn = umap.CardSN;
            else
                user.cardsn = Convert.ToString(user.id);

            // An AdminLevel string outside these four leaves the enum at its default value.
            if (umap.AdminLevel == "PERSONALUSER")
                user.adminLevel = AdminLevel.PERSONALUSER;
            else if (umap.AdminLevel == "NETWORKADMIN")
                user.adminLevel = AdminLevel.NETWORKADMIN;
            else if (umap.AdminLevel == "USERADMIN")
                user.adminLevel = AdminLevel.USERADMIN;
            else if (umap.AdminLevel == "SUPERADMIN")
                user.adminLevel = AdminLevel.SUPERADMIN;


            user.message = umap.Message;

            // Seconds are dropped, so an expiry at 14:37:52 is sent as 14:37:00. No expiry is sent
            // as 1970-01-01 midnight.
            if (umap.ExpiryDate.HasValue == true)
            {
                DateTime exp_date = umap.ExpiryDate.Value;
                user.expirydate = new DateTime(exp_date.Year, exp_date.Month, exp_date.Day, exp_date.Hour, exp_date.Minute, 0);
            }
            else
            {
                user.expirydate = new DateTime(1970, 01, 01, 0, 0, 0, 0);
            }
            
            user.fpgroupid = umap.FPGroupID;

            user.status = new Status();
            user.status.active = umap.Active;
            user.status.autoMatch = umap.AutoMatch;
            user.status.fingerprint = umap.UseFP;
            user.status.password = umap.UsePass;
            user.status.smartCard = umap.UseCard;

            // Cast directly, so the stored number must be a defined FingerprintSecurityLevel
            // value.
            user.fingerprintSecurityLevel = (FingerprintSecurityLevel)umap.FPLevel;

            // groupID and departmentID stay null when the maps are null, and are sized to the
            // collection counts otherwise.
            if (umap.UserGroupMap != null)
            {
                user.groupID = new int[umap.UserGroupMap.Count];
                int i = 0;
                foreach (UserGroupMap ugmap in umap.UserGroupMap)
                {
                    user.groupID[i] = ugmap.GroupID;
                    i++;
                }
            }
            if (umap.UserDeptMap != null)
            {
                user.departmentID = new int[umap.UserDeptMap.Count];
                int i = 0;
                foreach (UserDeptMap udmap in umap.UserDeptMap)
                {
                    user.departmentID[i] = udmap.DeptID;
                    i++;
                }
            }

            try
            {
                user.fingerprints = new Fingerprint[2];
                IList<UserFPMap> uMap = null;
                UserFPMap uFpmap = null;
                // Pass 0 reads the FAM template into slot 0 and pass 1 reads the FLI template into
                // slot 1; uMap and uFpmap are reset each pass so a missing record is not carried
                // over.
                for (int i = 0; i < 2; i++)
                {
                    if (i == 0)
                    {
                        FPType = TERMINAL_FPTYPE.FAM;
                    }
                    else if (i == 1)
                    {
                        FPType = TERMINAL_FPTYPE.FLI;
                    }


                    uMap = null;
                    uFpmap = null;
                    uMap = UDAO.getUserFP(user.userID, FPType);
                    if (uMap != null)
                    {
                        if (uMap.Count >= 1)
                        {
                            uFpmap = uMap[0];
                        }
                        else
                        {
                            uFpmap = null;
                        }

                    }

                    if (FPType == TERMINAL_FPTYPE.FAM)
                    {
                        Fingerprint uFp = new Fingerprint();
                        // With no record or a null template the slot gets an empty Fingerprint; a
                        // zero-length template leaves the slot null.
                        if (uFpmap != null && uFpmap.FPTemplate != null)
                        {
                            if (uFpmap.FPTemplate.Length > 0)
                            {
                                uFp.image = uFpmap.FPTemplate;
                                user.fingerprints[0] = new Fingerprint();
                                user.fingerprints[0] = uFp;
                            }
                        }
                        else
                        {
                            user.fingerprints[0] = uFp;
                        }
                    } // end if
                    else if (FPType == TERMINAL_FPTYPE.FLI)
                    {
                        Fingerprint ufp = new Fingerprint();
                        if (uFpmap != null && uFpmap.FPTemplate != null)
                        {
                            if (uFpmap.FPTemplate.Length > 0)
                            {
                                ufp.image = uFpmap.FPTemplate;
                                user.fingerprints[1] = new Fingerprint();
                                user.fingerprints[1] = ufp;
                            }
                        }
                        else
                        {
                            user.fingerprints[1] = ufp;
                        }
                    }
                } // end for      
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return user;
        }
    }
}
