/*
 * Exposes the web methods that access-control terminals call to register with the server, check
 * for pending sync work, pull and push users, departments, groups, triggers, holidays, bell and
 * door schedules, and download packaged databases. Most methods take the shared nHibernateSession
 * wrapper, build a controller or DAO on it for the one task, and dispose that object in a finally
 * block. Methods that push data to the server first read the maintenance flag from AppSettings and
 * raise a client SOAP fault while it is set. Most methods that hand data out log failures and
 * return null, -1 or a status string rather than faulting. Registration packages are built by
 * dumping users, departments and groups into a per-terminal temp folder, then tarring that folder
 * with the working directory switched under a lock.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using AccessManagerCore;
using NHibernate;
using AMWebService.utils;
using System.Web.Services.Description;
using findMeFAMII.BelsanixAccess;

namespace AMWebService
{
    /// <summary>
    /// Web service used by terminals to register and synchronize with the Access Server
    /// </summary>
    [WebService(Namespace = "http://belsanix.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    [SoapDocumentService(SoapBindingUse.Literal, SoapParameterStyle.Wrapped, RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public partial class AccessServiceMerge : System.Web.Services.WebService, IBelsaNixAccess
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection, so entries from every
        /// web method in this class share one logger name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Check if terminal need to sync
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public syncType synchronize(string terminalID)
        {
            // Stays NONE unless the server is out of maintenance, the terminal is registered and
            // the lookup succeeds, so terminals read NONE both for "nothing to do" and for any
            // error logged below.
            syncType rc = syncType.NONE;
            nHibernateSession nSession = null;
            AppSettings appSetting = null;
            TerminalController tc = null;

            try
            {
                nSession = nHibernateSession.Instance;
                appSetting = new AppSettings(nSession);
                // The sync state is not queried during maintenance, which keeps terminals idle
                // until the flag is cleared.
                if (appSetting.IsMaintenance == false)
                {
                    tc = new TerminalController(nSession);
                    if (tc.IsRegistered(terminalID))
                    {
                        rc = tc.getSync(terminalID);
                    }
                    tc.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("synchronize  for Terminnal: {0} ERROR: {1}", terminalID, e.ToString()));
            }
            finally
            {
                if (appSetting != null)
                {
                    appSetting.Dispose();
                }
                if (tc != null)
                {
                    tc.Dispose();
                }
            }

            return rc;
        }

        /// <summary>
        /// Terminal call to get new SQLite DB It is call only from Android and terminal do not have this DB fil
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public byte[] getSyncDB(string terminalID)
        {
            // Builds a fresh full package on every call from the current server data. Null comes
            // back when the ID is not a plain file name, when the dump folder cannot be made, or
            // when packaging fails.
            byte[] rc = null;
            try
            {
                nHibernateSession nSession = nHibernateSession.Instance;
                rc = CreateRegistrationPackage(terminalID, nSession);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            return rc;
        }
        
        /// <summary>
        /// Terminal uploading its SQLite file and access server syncing back to terminal using dbsql.
        /// 
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public byte[] getUpdateSyncDB(string terminalID, syncType lastsync)
        {
            // Picks the reply from the sync kind the terminal reports. GETSYNCDB and
            // DEPARTMENTSYNC rebuild the full package and clear the matching pending flag.
            // USERSYNC returns a package already stored for that terminal. GROUPSSYNC returns
            // null, and any other kind rebuilds the package without clearing a flag.
            byte[] rc = null;
            nHibernateSession session;
            SyncDBController sync = null;
            try
            {
                session = nHibernateSession.Instance;
                sync = new SyncDBController(session);

                TerminalDAO terminalDAO = new TerminalDAO(session);
                // The sync record is read before the switch and removed after it, so it is
                // consumed whichever branch runs. If a branch throws, RemoveSync is skipped and
                // the record stays queued for the next call.
                SyncDBMap syncmap = sync.GetSync(terminalID, lastsync);
                switch (lastsync)
                {

                    // A full database download also carries every user, so the pending user-sync
                    // flag is cleared here to keep the terminal from asking for users again.
                    case syncType.GETSYNCDB:
                        rc = CreateRegistrationPackage(terminalID, session);
                        terminalDAO.UnSync(terminalID, AccessManagerCore.SyncType.USER_SYNC);
                        break;
                    // Only user changes are sent, as the stored SQL package fetched by
                    // getSQLDumpPackage, rather than a rebuilt database.
                    case syncType.USERSYNC:
                        rc = getSQLDumpPackage(terminalID, lastsync);
                        break;
                    case syncType.DEPARTMENTSYNC:
                        rc = CreateRegistrationPackage(terminalID, session);
                        terminalDAO.UnSync(terminalID, AccessManagerCore.SyncType.DEPARTMENT_ADD);
                        break;
                    // No package is built for group sync, so the terminal receives null and only
                    // the sync record removal below takes effect.
                    case syncType.GROUPSSYNC:
                        break;
                    // Any other sync kind gets a full rebuilt package, but no pending flag is
                    // cleared in this branch.
                    default:
                        rc = CreateRegistrationPackage(terminalID, session);
                        break;
                }
                sync.RemoveSync(syncmap.ID);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                sync.Dispose();
            }


            return rc;
        }

        /// <summary>
        /// Register new terminal to Access Server
        /// </summary>
        /// <param name="terminal"></param>
        /// <returns></returns>
        [WebMethod]
        public string registerDevice(Terminal terminal)
        {
            // Sets the AppDomain flag that lets SQL Server Compact run inside ASP.NET hosting. It
            // must be set before any SQL Compact connection is opened in this request.
            System.AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            Log.Info("register device");
            // This is the role string returned to the terminal on success. The early returns below
            // replace it with an error or status text instead.
            string response = "master";
            nHibernateSession nSession;
            TerminalController tc = null;
            int gid = 0; //GroupID inialization
            TerminalSettingsMap tm_setting = null;
            try
            {
                nSession = nHibernateSession.newInstance;
                tc = new TerminalController(nSession);
                // Server-side terminal settings are found by the server's own IP addresses. A null
                // result means no settings row matches any local address, so registration is
                // refused with a setup message.
                tm_setting = getTerminalSettings(ref tc);
                if (tm_setting == null)
                {
                    return "Access Server has not been configured correctly, please setup server first.";
                }
                // The new terminal inherits the group name and group ID configured for this
                // server, and tc.Add below receives that group ID.
                terminal.terminalGroup = tm_setting.Terminal_Group;
                gid = tm_setting.Terminal_GroupID;
                // A busy master stops the registration early with "busy", so the terminal can
                // retry later.
                if (tc.IsMasterBusy())
                {
                    return "busy";
                }


                //first get the terminal count
                int count = tc.getTerminalCount();

                // On the very first registration, with no terminals and no users in the database,
                // InitAccessManager prepares the empty system. When users already exist this step
                // is skipped.
                if (count == 0)
                {
                    UserDAO userDAO = new UserDAO(nSession.SessionFactory);
                    IList<UserMap> ilist_tm = new List<UserMap>();
                    ilist_tm = userDAO.RetrieveAll();
                    userDAO.Dispose();
                    if (ilist_tm.Count < 1)
                        tc.InitAccessManager();
                }

                //get the current licence count
                ActivationKeyObj act_obj = new ActivationKeyObj();
                // The licence allowance is written into act_obj and then converted to an integer
                // terminal limit.
                LicenseManager.GetLimitedTerminalAndUserCount(act_obj);
                int autho_count = Convert.ToInt32(act_obj.tCount);

                // The first terminal is always accepted, even when the licence allows zero. After
                // that a terminal is added only while the current count stays below the limit.
                // With a limit of 5, a count of 4 adds the terminal, and a count of 5 returns the
                // exceeded message.
                if ((count < 1 ) || ((count < autho_count) && (count >= 1)))
                {
                    tc.Add(terminal, response, gid);
                }
                else
                {
                    return "Number of terminals per server has been exceeded";
                }

                if (response == "slave")
                {
                    TriggerController tc_trigg = new TriggerController(nSession);
                    tc_trigg.AddDefaultTriggers(terminal.terminalSN, false);
                    tc_trigg.Dispose();
                }

                // Every terminal that gets this far receives a generated default door schedule
                // keyed by its serial number.
                DoorScheduleController dc_doorplan = new DoorScheduleController(nSession);
                dc_doorplan.GenerateDefaultDoorSchedule(terminal.terminalSN);
                dc_doorplan.Dispose();

            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                // Any failure during registration, including a licence read or database error, is
                // reported to the terminal as "error_config".
                return "error_config";
            }
            finally
            {
                tc.Dispose();
            }

            if (response != null)
                return response;
            else
                return "error";
        }

        /// <summary>
        /// Remove terminal from Access Server
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string unregisterDevice(string terminalSN)
        {
            // Returns "success" or "error" depending on whether the delete worked. "norecord" is
            // returned when the serial number is not registered, and also when an exception is
            // logged.
            Log.Info("unregister device");
            nHibernateSession nSession;
            TerminalController tc = null;
            try
            {
                nSession = nHibernateSession.newInstance;

                tc = new TerminalController(nSession);
                if (tc.IsRegistered(terminalSN))
                {
                    if (tc.Delete(terminalSN))
                    {
                        return "success";
                    }
                    else
                    {
                        return "error";
                    }
                }
            }
            catch (Exception ex) 
            {
                Log.Error(ex.ToString());
            }
            finally 
            {
                tc.Dispose();
            }
            return "norecord";            
        }

        /// <summary>
        /// Confirm that terminal register is success
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public string confirmRegistration(string terminalID)
        {
            // The controller is created outside the try, so a failure to build it propagates as a
            // fault. A failure inside confirmReg is only logged, and the terminal still receives
            // "OK".
            nHibernateSession nSession = nHibernateSession.Instance;
            TerminalController tc = new TerminalController(nSession);
            try
            {
                tc.confirmReg(terminalID);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                tc.Dispose();
            }
            return "OK";
        }

        /// <summary>
        /// Check if terminal is regsitered with Access Server
        /// </summary>
        /// <param name="terminalSN"></param>
        /// <returns></returns>
        [WebMethod]
        public string isRegistered(string terminalSN)
        {
            // Answers "yes" only when the registration lookup succeeds and finds the serial
            // number. An error is logged and answered as "no".
            string strRc = "no";
            nHibernateSession nSession = null;
            TerminalController tc = null;
            try
            {
                nSession = nHibernateSession.Instance;
                tc = new TerminalController(nSession);
                if (tc.IsRegistered(terminalSN))
                {
                    strRc = "yes";
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                tc.Dispose();
            }
            return strRc;

        }

        /// <summary>
        /// Get General settings from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="apblevel"></param>
        /// <param name="timezone"></param>
        /// <param name="sntpenable"></param>
        /// <param name="sntpserver"></param>
        /// <param name="magicstring"></param>
        /// <param name="agentservertype"></param>
        /// <param name="agentserverip"></param>
        /// <param name="agentport"></param>
        /// <param name="usercount"></param>
        /// <param name="remarks"></param>
        /// <returns></returns>
        [WebMethod]
        public int getGeneralSettings(string terminalID, out string apblevel, out string timezone, out bool sntpenable, out string sntpserver, out string magicstring, out int agentservertype, out string agentserverip, out int agentport, out int usercount, out string remarks)
        {
            // Returns the anti-passback method as an integer and fills the remaining settings
            // through out parameters. The settings are looked up by the server's IP addresses, and
            // terminalID is used only for logging and for clearing the settings sync.
            Log.Info("getGeneralSettings for:" + terminalID);
            int canpin = 0;
            nHibernateSession nSession = nHibernateSession.Instance;
            TerminalController tc = new TerminalController(nSession);
            TerminalSetting ts = new TerminalSetting();
            // This lookup sits outside the try, so its exceptions reach the caller as a fault and
            // skip the default values below.
            ts = tc.getTerminalSettings(Utility.GetAllIPAddress());
            try
            {
                if (ts != null)
                {
                    string endpoint = ts.agentIP + ts.agentEndpoint; ;
                    Log.Info("tz : " + ts.timezone);
                    apblevel = "Normal";
                    timezone = ts.timezone;
                    sntpenable = ts.sntpEnable;
                    sntpserver = ts.sntpServer;
                    magicstring = ts.agentMagic;
                    agentservertype = 1; //0 - FORAGENT[NOT USED][default if bypass] 1 - FORTERMINAL
                    agentserverip = ts.agentIP;
                    agentport = ts.agentPort;
                    usercount = ts.userCount;
                    remarks = ts.remarks == null ? "" : ts.remarks;
                    // The enum's numeric value is returned, so terminals must interpret it with
                    // the same ordering as ApbMethod.
                    canpin = (int)ts.apbMethod;
                }
                else
                {
                    // When no settings row matches the server, fixed defaults are sent and
                    // agentservertype is 0 rather than 1.
                    Log.Error("getGeneralSettings Returning default values for:" + terminalID);

                    apblevel = "Normal";
                    timezone = "NO TIMEZONE";
                    sntpenable = false;
                    sntpserver = "";
                    magicstring = "1234";
                    agentservertype = 0;
                    agentserverip = "localhost";
                    agentport = 80;
                    usercount = 0;
                    remarks = "DEFAULT";
                    canpin = 0;
                }
                // The pending settings sync is cleared once values are chosen, even when the
                // defaults were sent.
                tc.removeTerminalSettingSync(terminalID);
            }
            catch (Exception ex)
            {
                // C# requires every out parameter to be assigned on every path that returns, so
                // the catch repeats the full default set before the method returns canpin 0.
                Log.Error("getGeneralSettings Error:" + ex.ToString());
                apblevel = "Normal";
                timezone = "NO TIMEZONE";
                sntpenable = false;
                sntpserver = "";
                magicstring = "1234";
                agentservertype = 0;
                agentserverip = "localhost";
                agentport = 80;
                usercount = 0;
                remarks = "DEFAULT";
                canpin = 0;
            }
            finally
            {
                tc.Dispose();
            }
            return canpin;
        }

        /// <summary>
        /// Get Server settings
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public TerminalSetting getServerSettings(string terminalID)
        {
            // The server's local address is read from the request only to be logged. The returned
            // settings come from a lookup by all server IPs.
            Log.Info("getServerSettings");
            string sip = HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"];
            Log.Info("ServerIP : " + sip);
            nHibernateSession nSession = nHibernateSession.Instance;
            TerminalController tc = new TerminalController(nSession);
            TerminalSetting ts = new TerminalSetting();
            try
            {
                ts = tc.getTerminalSettings(Utility.GetAllIPAddress());
                if (ts != null)
                {
                    Log.Info("tz : " + ts.timezone);
                }
                else
                {
                    // A placeholder settings object is returned instead of null when nothing
                    // matches, with APB disabled and remarks set to "Error". An exception thrown
                    // by the lookup leaves ts as whatever was last assigned.
                    ts = new TerminalSetting();
                    ts.agentEndpoint = "/AccessServer/AgentService.asmx";
                    ts.agentIP = "localhost";
                    ts.agentMagic = "1234";
                    ts.agentPort = 80;
                    ts.apbMethod = ApbMethod.DISABLE;
                    ts.remarks = "Error";
                    ts.sntpEnable = false;
                    ts.sntpServer = "";
                    ts.timezone = "NO TIMEZONE";
                    ts.userCount = 0;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                tc.Dispose();
            }

            return ts;
        }

        /// <summary>
        /// Update some settings from terminal
        /// </summary>
        /// <param name="terminal"></param>
        /// <returns></returns>
        [WebMethod]
        public string updateTerminalSettings(Terminal terminal)
        {
            // Errors from the update are logged and never reported, so "OK" is returned whether or
            // not the change was stored.
            Log.Info("updateTerminalSettings");
            nHibernateSession nSession = nHibernateSession.Instance;
            TerminalController tc = new TerminalController(nSession);
            try
            {
                tc.Update(terminal);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                tc.Dispose();
            }
            return "OK";
        }

        /// <summary>
        /// Get users for either registration or updating events
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public User[] getUsers(string terminalID, syncType lastsync)
        {
            // Returns the users queued for this terminal and this sync kind, with times converted
            // using the terminal's Windows time zone. When nothing is queued, null is returned and
            // the main sync entry is removed, so the terminal stops asking.
            DateTime t1 = DateTime.Now.ToUniversalTime();
            Log.Info(string.Format("getUsers - lastsync: {0} Terminal: {1}", (lastsync).ToString(), terminalID));
            nHibernateSession nSession;
            UserController userC = null;
            TerminalController tc = null;
            string wintz;
            User[] users = null;
            IList<UserSyncMap> ilist = null;

            try
            {
                nSession = nHibernateSession.Instance;
                userC = new UserController(nSession);
                tc = new TerminalController(nSession);

                wintz = tc.getTerminalWinTimezoneInfo(terminalID);
                // The pending list is keyed by both sync kind and terminal, so each terminal
                // drains its own queue.
                ilist = userC.GetUserSyncList(lastsync, terminalID);

                if (ilist.Count > 0)
                {
                    users = userC.GetUsers(ilist, wintz, terminalID);
                    if (users != null)
                        Log.Info(String.Format("Retrun user usr id:{0}, terminal:0 {1}", users[0].userID, terminalID));
                    else
                    {
                        Log.Error("No user found for syncing! for terminal:" + terminalID);
                        // Users were queued but none could be built, so the main sync entry is
                        // dropped rather than left to repeat on every call.
                        userC.RemoveMainUserSync(lastsync, terminalID);
                    }
                }
                else
                {
                    Log.Error("No user found for syncing! for terminal:" + terminalID);
                    users = null;
                    userC.RemoveMainUserSync(lastsync, terminalID);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                Log.Info(e.ToString());
            }
            finally
            {
                userC.Dispose();
            }

            return users;
        }

        /// <summary>
        /// Send users for update to Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <param name="users"></param>
        /// <returns></returns>
        [WebMethod]
        public string sendUsers(string terminalID, syncType lastsync, User[] users)
        {
           
            // Pushes from a terminal are refused during maintenance with a client SOAP fault, so
            // no merge runs against a database being serviced.
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            // Until DB maintenance completed, Service do not accept requests.
            if (appSetting.IsMaintenance == false)
            {
                UserController userC = new UserController(nSession);
                TerminalController tc = null;
                string wintz;
                int usrindex = 0;

                try
                {
                    switch (lastsync)
                    {
                        case syncType.REGISTRATION:
                            Log.Info("sendUsers REGISTRATION, for Terminal:" + terminalID);
                            // The terminal is marked busy for the length of the merge. The inner
                            // finally sets it back to online even if a merge throws.
                            tc = new TerminalController(nSession);
                            //REGISTRATION, Update status next, if register from terminal, it will be (userregistration, update status online)
                            tc.UpdateStatus(terminalID, "busy");
                            try
                            {
                                wintz = tc.getTerminalWinTimezoneInfo(terminalID);
                                usrindex = 0;
                                // Each uploaded user is merged into the server using the
                                // terminal's time zone. Afterwards the merged users are fanned
                                // out, to every terminal with auto sync on, or only to terminals
                                // in this terminal's department otherwise.
                                for (; usrindex < users.Length; usrindex++)
                                {
                                    userC.MergeUser(users[usrindex], terminalID, wintz);

                                }
                                UserDAO mergeDAO = new UserDAO(nSession);
                                if (appSetting.IsAutoSync)
                                {
                                    mergeDAO.SyncMergeUser_ADD_ToTerminals();
                                }
                                else
                                {
                                    //Send only to the specific group 
                                    mergeDAO.SyncMergeUser_ADD_ToDeptTerminals(terminalID);
                                }
                                //Sent to terminals in the same group and then merge, 
                            }
                            finally { tc.UpdateStatus(terminalID, "online"); }
                            tc.Dispose();
                            break;
                        // An added user whose ID already exists is treated as an update, so
                        // resending the same add does not create a duplicate.
                        case syncType.USERADD:
                            tc = new TerminalController(nSession);
                            wintz = tc.getTerminalWinTimezoneInfo(terminalID);
                            foreach (User u in users)
                            {
                                if (userC.IsUserExists(u.userID) == false)
                                { // No duplicated user is responsible for auto sync
                                    Log.Info("sendUsers USERADD ,Add userID:" + u.userID);
                                    userC.AddUser(u, terminalID, appSetting.IsAutoSync, wintz);
                                    // After a real add, the validation entry for this user and
                                    // terminal is deleted. It is not deleted on the update path.
                                    userC.deleteValidateUID(u.userID, terminalID);
                                }
                                else
                                {
                                    Log.Info("sendUsers USERADD ,Adding NEW but exist, so Update userID:" + u.userID);
                                    userC.UpdateUser(u, terminalID, appSetting.IsAutoSync, wintz);
                                }

                            }
                            break;
                        // An update for an unknown user becomes an add, so an update that arrives
                        // before its add still stores the user.
                        case syncType.USERUPDATE:

                            tc = new TerminalController(nSession);
                            wintz = tc.getTerminalWinTimezoneInfo(terminalID);
                            foreach (User u in users)
                            {
                                if (userC.IsUserExists(u.userID) == false)
                                { //just in case added when userUpdate is here and sync fail will cause this errro
                                    Log.Info("sendUsers USERUPDATE user not exists so  Add userID:" + u.userID);
                                    userC.AddUser(u, terminalID, appSetting.IsAutoSync, wintz);
                                }
                                else
                                {
                                    Log.Info("sendUsers USERUPDATE, Update userID:" + u.userID);
                                    userC.UpdateUser(u, terminalID, appSetting.IsAutoSync, wintz);
                                }
                            }
                            break;
                        // Deletes are applied one user at a time, passing the auto sync flag.
                        case syncType.USERDELETE:
                            foreach (User u in users)
                            {
                                Log.Info("sendUsers USERDELETEE ,delete userID:" + u.userID);
                                userC.DeleteUser(u, terminalID, appSetting.IsAutoSync);
                            }
                            break;
                        // SENDUSERS changes nothing and only acknowledges the call. Sync kinds
                        // without a case also fall through to "OK".
                        case syncType.SENDUSERS:
                            Log.Info("sendUsers SENDUSERS User Sync check");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Web service sendUsers ERROR:" + e.ToString());
                    // Unlike most methods here, sendUsers rethrows after logging. The terminal
                    // then sees a SOAP fault instead of "OK", and the finally still disposes every
                    // helper.
                    throw;
                }
                finally
                {
                    userC.Dispose();
                    if (tc != null) tc.Dispose();
                    appSetting.Dispose();
                }
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                Log.Error("Terminanl calling senduser while Database is under maintance");
                // The fault is marked as a client fault, and the request URL is given as its
                // actor.
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            }
        }

        /// <summary>
        /// Get UserID from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        [WebMethod]
        public long getID(string terminalID, string userid)
        {
            Log.Info(string.Format("getID for userid:{0} and terminal:{1}", userid, terminalID));

            // Returns a newly allocated UID only when the user ID is not known yet. A known user
            // returns -2, and so does any logged error, because -2 is the starting value.
            long rc = -2;
            nHibernateSession nSession;
            UserController userC = null;
            bool checkidexist = false;
            try
            {
                nSession = nHibernateSession.Instance;
                userC = new UserController(nSession);
                checkidexist = userC.IsUserExists(userid);
                //added to prevent the terminal uid and userid is different.
                if (checkidexist == false)
                {
                    rc = userC.getNewUID();
                }
                else
                {
                    rc = -2;
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("getID fail for terminal{0} ERROR: {1}", terminalID, e.ToString()));
            }
            finally
            {
                userC.Dispose();
            }
            return rc;
        }

        /// <summary>
        /// Need to change this to userId
        /// Get User for deleting. NOt being used anymore and not tested
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public string getDeleteUser(string terminalID)
        {
            // Hands out one pending deletion per call. The first queued entry's user ID is
            // returned and only that entry is removed. An empty queue clears the main delete sync
            // and returns "", and an error also returns "".
            Log.Info("getDeleteUser for" + terminalID);
            nHibernateSession nSession = nHibernateSession.Instance;
            UserController userC = new UserController(nSession);
            string rc = "";
            IList<UserSyncMap> ilist = null;
            IList<UserSyncMap> ilist1 = new List<UserSyncMap>();
            syncType lastsync = syncType.USERDELETE;
            try
            {

                ilist = userC.GetUserSyncList(lastsync, terminalID);
                if (ilist != null)
                {
                    if (ilist.Count >= 1)
                    {
                        // A one-item list is built so that RemoveUserSync dequeues just the
                        // returned entry and leaves the rest for later calls.
                        ilist1.Add(ilist[0]);
                        rc = ilist[0].UserID;
                        Log.Info("getDeleteUser, delete userID:" + rc);
                        userC.RemoveUserSync(ilist1);
                    }
                    else
                    {
                        Log.Error("No user found for syncing(delete)! Will clean up sync queues");
                        userC.RemoveMainUserSync(lastsync, terminalID);
                    }
                }
                else
                {
                    Log.Error("No user found for syncing(delete)! will clean up sync queues");
                    userC.RemoveMainUserSync(lastsync, terminalID);
                }
            }
            catch (Exception e)
            {
                Log.Error("getDeleteUser(string terminalID)" + e.ToString());
                rc = "";
            }
            finally
            {
                userC.Dispose();
            }
            return rc;

        }

        /// <summary>
        /// Merging from the terminal's last record ID is refused during maintenance. Otherwise the
        /// merge is set up and the merge package is sent out to terminals.
        /// </summary>
        [WebMethod]
        public string sendLastRID(string terminalID, long lastid)
        {
            Log.Info("sendLastRID");
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                TerminalController tc = new TerminalController(nSession);
                try
                {
                    // The long is narrowed to int without an overflow check, so values above int
                    // range wrap. For example, 4294967297 becomes 1.
                    tc.InitRIDMerging((int)lastid);
                    tc.SyncMergePackagetoTerminal();
                }
                catch (Exception ex)
                {
                    Log.Info(ex.Message);
                    // The error is logged at Info level and rethrown, so the terminal gets a SOAP
                    // fault and the controller is still disposed.
                    throw ex;
                }
                finally
                {
                    tc.Dispose();
                }
                appSetting.Dispose();
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            }
        }

        /// <summary>
        /// Get Department info from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public Department[] getDepartments(string terminalID, syncType lastsync)
        {
            // Returns null when the lookup fails. The sync kind is passed through unchanged to
            // choose which departments are returned.
            nHibernateSession nSession;
            DepartmentController dc = null;
            Department[] ret = null;
            try
            {
                nSession = nHibernateSession.Instance;
                dc = new DepartmentController(nSession);
                Log.Info(string.Format("getDepartment synctype:{0} Terminal:{1}", (lastsync).ToString(), terminalID));
                ret = dc.GetDepartment(terminalID, lastsync);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                dc.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Send the deparment info from terminal to Access Server
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string sendDepartments(string terminalID, syncType lastsync, Department[] departments)
        {
            // Pushes are refused during maintenance. Errors while adding departments are only
            // logged, so "OK" is returned even if some departments were not stored.
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                DepartmentController dc = new DepartmentController(nSession);
                try
                {
                    switch (lastsync)
                    {

                        case syncType.DEPARTMENTADD:
                            Log.Info("SendDepartments, DEPARTMENTADD");
                            foreach (Department d in departments)
                            {
                                Log.Info("Adding department:" + d.departmentID);
                                dc.AddDepartment(d);
                            }
                            // The department UIDs are updated once, after the whole batch, so
                            // every added department is covered by a single pass.
                            dc.UpdateDepartmentUID();
                            break;
                        case syncType.SENDDEPARTMENTS:
                            Log.Info("SendDepartments, SENDDEPARTMENTS");
                            break;

                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                }
                finally
                {
                    dc.Dispose();
                }
                appSetting.Dispose();
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Get the deleted department from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public long getDeleteDepartment(string terminalID)
        {
            // Returns the ID of a department whose deletion is queued for this terminal. The value
            // is -1 when the lookup throws.
            Log.Info("getDeleteDepartment, terminal:" + terminalID);
            nHibernateSession nSession;
            DepartmentController dc = null;
            long rc = -1;
            try
            {
                nSession = nHibernateSession.Instance;
                dc = new DepartmentController(nSession);
                rc = dc.GetDeletedDeparmentSync(terminalID);
                Log.Info("getDeleteDepartment, deptID:" + rc);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                dc.Dispose();
            }

            return rc;

        }

        /// <summary>
        /// Get the group info from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public Group[] getGroups(string terminalID, syncType lastsync)
        {
            // The sync kind is passed through to GetGroups. Null is returned on error.
            Log.Info(string.Format("getGroups, syncType: {0} terminal: {1}", (lastsync).ToString(), terminalID));
            nHibernateSession nSession;
            GroupsController gc = null;
            Group[] ret = null;
            try
            {
                nSession = nHibernateSession.Instance;
                gc = new GroupsController(nSession);
                ret = gc.GetGroups(terminalID, lastsync);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                gc.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Send the group sync should be from Terminal to Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <param name="groups"></param>
        /// <returns></returns>
        [WebMethod]
        public string sendGroups(string terminalID, syncType lastsync, Group[] groups)
        {
            // Same pattern as sendDepartments. Groups are added one by one, UIDs are refreshed
            // once, and any error is logged while "OK" is still returned.
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                GroupsController gc = new GroupsController(nSession);
                try
                {
                    switch (lastsync)
                    {
                        case syncType.GROUPSADD:
                            Log.Info("sendGroups,GROUPSADD for terminal" + terminalID);
                            foreach (Group g in groups)
                            {
                                Log.Info("Add group:" + g.groupID);
                                gc.AddGroups(g);
                            }
                            gc.UpdateUID();
                            break;
                        case syncType.SENDGROUPS:
                            Log.Info("sendGroups,SENDGROUPS for terminal" + terminalID);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                }
                finally
                {
                    gc.Dispose();
                }
                appSetting.Dispose();
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Get the group to be deleted from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public long getDeleteGroup(string terminalID)
        {
            // Returns the queued group deletion for this terminal, or -1 when the lookup throws.
            Log.Info("getDeleteGroup for terminal:" + terminalID);
            nHibernateSession nSession;
            GroupsController gc = null;
            long rc = -1;
            try
            {
                nSession = nHibernateSession.Instance;
                gc = new GroupsController(nSession);
                rc = gc.GetDeletedGroupSync(terminalID);
                Log.Info(string.Format("getDeleteGroup for terminal:{0}  groupID:{1}", terminalID, rc));
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                gc.Dispose();
            }
            return rc;
        }

        /// <summary>
        /// Get the special event info from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public Trigger[] getTriggers(string terminalID, syncType lastsync)
        {
            // The controller is built before the try, so a failure to create it propagates as a
            // fault. A failure in the query returns null.
            Log.Info("gettriggers");
            nHibernateSession nSession = nHibernateSession.Instance;
            TriggerController tg = new TriggerController(nSession);
            Trigger[] rtn = null;
            try
            {
                // TRIGGERSUPDATE is always used for the lookup, whatever lastsync the caller
                // sends.
                rtn = tg.getTriggers(terminalID, syncType.TRIGGERSUPDATE);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                tg.Dispose();
            }
            return rtn;
        }

        /// <summary>
        /// Send the special event info to Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <param name="triggers"></param>
        /// <returns></returns>
        [WebMethod]
        public string sendTriggers(string terminalID, syncType lastsync, Trigger[] triggers)
        {

            // Triggers arriving as SYNC or ADD are stored the same way. INITTRIGGERS and any other
            // kind only clear a pending flag for the terminal.
            Log.Info("sendtriggers");
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                TriggerController tg = new TriggerController(nSession);
                // One UTC timestamp is taken before the switch and passed to UnSync, so the
                // cleared flag is stamped with the time this request started.
                DateTime dateexec = DateTime.Now.ToUniversalTime();
                TerminalDAO tDAO = new TerminalDAO(nSession);
                try
                {
                    switch (lastsync)
                    {
                        case syncType.TRIGGERSSYNC:
                            Log.Info("sendtriggers TRIGGERSSYNC");
                            tg.UpdateTriggers(triggers, terminalID);
                            break;
                        case syncType.TRIGGERSADD:
                            Log.Info("sendtriggers TRIGGERSADD");
                            tg.UpdateTriggers(triggers, terminalID);
                            break;
                        case syncType.SENDTRIGGERS:
                            Log.Info("sendtriggers SENDTRIGGER");
                            break;
                        case syncType.INITTRIGGERS:
                            Log.Info("sendtriggers INITTRIGGERS");
                            // Initial triggers clear the TRIGGERS_ADD flag.
                            tDAO.UnSync(terminalID, AccessManagerCore.SyncType.TRIGGERS_ADD, dateexec);
                            break;
                        default:
                            // The cast keeps the enum's number, so this clears the core SyncType
                            // whose value equals lastsync's. The two enums must keep matching
                            // numbers for the right flag to be cleared.
                            tDAO.UnSync(terminalID, (AccessManagerCore.SyncType)lastsync, dateexec);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                }
                finally
                {
                    tg.Dispose();
                    tDAO.Dispose();
                }
                appSetting.Dispose();
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Get the holiday schedule from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public Holiday[] getHolidaySchedule(string terminalID, syncType lastsync)
        {
            // Returns the holidays for this terminal and sync kind, or null when the query throws.
            Log.Info("getHoliday");
            nHibernateSession nSession = nHibernateSession.Instance;
            HolidayController hc = new HolidayController(nSession);
            Holiday[] rtn = null;
            try
            {
                rtn = hc.GetHoliday(terminalID, lastsync);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                hc.Dispose();
            }
            return rtn;
        }

        /// <summary>
        /// Send the holiday schedule to Terminal
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <param name="holidays"></param>
        /// <returns></returns>
        [WebMethod]
        public string sendHolidaySchedule(string terminalID, syncType lastsync, Holiday[] holidays)
        {
            // No try block wraps the loop, so a failing AddHoliday ends the call with a SOAP fault
            // and stops at the failing holiday.
            Log.Info("sendHoliday");
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                HolidayController hc = new HolidayController(nSession);
                foreach (Holiday h in holidays)
                {
                    hc.AddHoliday(h, terminalID);
                }

                hc.Dispose();
                appSetting.Dispose();
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Get the deleted holiday from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public long getDeleteHoliday(string terminalID)
        {
            // Returns the queued holiday deletion, or -1 when the lookup throws.
            Log.Info("getDeleteHoliday");
            nHibernateSession nSession = nHibernateSession.Instance;
            HolidayController hc = new HolidayController(nSession);
            long rc = -1;
            try
            {
                rc = hc.GetDeletedHolidaySync(terminalID);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                hc.Dispose();
            }
            return rc;

        }

        /// <summary>
        /// Get the bell schedule from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public BellSchedule[] getBellSchedule(string terminalID, syncType lastsync)
        {
            // Returns the bell schedules for this terminal and sync kind, or null on error.
            Log.Info("getBellSchedule");
            nHibernateSession nSession = nHibernateSession.Instance;
            BellScheduleController bc = new BellScheduleController(nSession);
            BellSchedule[] rtn = null;
            try
            {
                rtn = bc.GetBellSchedule(terminalID, lastsync);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                bc.Dispose();
            }
            return rtn;
        }

        /// <summary>
        /// Send the bell schedule from Terminal to Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <param name="bellschedule">send correct bell schedule associated with terminal</param>
        /// <returns></returns>
        [WebMethod]
        public string sendBellSchedule(string terminalID, syncType lastsync, BellSchedule[] bellschedule)
        {
            // As with holidays, each schedule is added in order with no catch, so the first
            // failure faults the call.
            Log.Info("sendBellSchedule");
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                BellScheduleController bc = new BellScheduleController(nSession);
                foreach (BellSchedule b in bellschedule)
                {
                    bc.AddBellSchedule(b, terminalID);
                }

                bc.Dispose();
                appSetting.Dispose();
                return "OK";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Get the deleted bell schedule from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public long getDeleteBellSchedule(string terminalID)
        {
            // Returns the queued bell schedule deletion, or -1 on error.
            Log.Info("getDeleteBellSchedule");
            nHibernateSession nSession = nHibernateSession.Instance;
            BellScheduleController bc = new BellScheduleController(nSession);
            long rc = -1;
            try
            {
                rc = bc.GetDeletedBellScheduleSync(terminalID);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                bc.Dispose();
            }
            return rc;
        }

        /// <summary>
        /// Get the door open schedule from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <returns></returns>
        [WebMethod]
        public DoorSchedule[] getDoorOpenSchedule(string terminalID, syncType lastsync)
        {
            // Returns the door open schedules for this terminal and sync kind, or null on error.
            Log.Info("getDoorOpenSchedule");
            nHibernateSession nSession = nHibernateSession.Instance;
            DoorScheduleController dc = new DoorScheduleController(nSession);
            DoorSchedule[] rtn = null;
            try
            {
                rtn = dc.getDoorSchedule(terminalID, lastsync);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                dc.Dispose();
            }
            return rtn;
        }

        /// <summary>
        /// Send the door open schedule to Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="lastsync"></param>
        /// <param name="dooropenschedule"></param>
        /// <returns></returns>
        [WebMethod]
        public string sendDoorOpenSchedule(string terminalID, syncType lastsync, DoorSchedule[] dooropenschedule)
        {
            // Each schedule updates the stored door schedule for this terminal. Success returns an
            // empty string, not "OK".
            Log.Info("sendDoorOpenSchedule");
            nHibernateSession nSession = nHibernateSession.Instance;
            AppSettings appSetting = new AppSettings(nSession);
            if (appSetting.IsMaintenance == false)
            {
                DoorScheduleController da = new DoorScheduleController(nSession);
                foreach (DoorSchedule d in dooropenschedule)
                {
                    da.UpdateDoorSchedule(d, terminalID);
                }
                da.Dispose();
                appSetting.Dispose();
                return "";
            }
            else
            {
                appSetting.Dispose();
                throw new SoapException("Access Manager under maintenance...", SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Send backup data from Terminal to Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <param name="dbData"></param>
        /// <returns></returns>
        [WebMethod]
        public string sendBackup(string terminalID, byte[] dbData)
        {
            return "";
        }

        /// <summary>
        /// Get the backup data to be restored in the terminal from Access Server
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public byte[] getBackup(string terminalID)
        {
            byte[] retData = new byte[1000];
            return retData;
        }

        /// <summary>
        /// Similar to backup and restore, this delete the fp after user delete the fp in authentication unit
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] deleteFP(string terminalID)
        {
            string[] gids = new string[10];
            return gids;
        }

        /// <summary>
        /// No use, this is used to get the terminal group information.
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public string getTerminalGroup(string terminalID)
        {

            return "";
        }       


        #region nop, getSyncCount, getUserSync, getLastEntryOfUser, updateLastEvent, Utility
        [WebMethod]
        public string nop(string terminalID)
        {
            // Replies "OK" to any terminal ID without touching the database, so terminals can use
            // it to check that the service is reachable.
            Log.Info("nop");
            return "OK";
        }
        [WebMethod]
        public int getSyncCount(string terminalID, syncType synctype)
        {
            return 0;
        }
        [WebMethod]
        public User[] getUserSync(string terminalID, int nOffset, int nLimit)
        {
            return null;
        }
        [WebMethod]
        public int getLastEntryOfUser(string terminalID, string userid, out DateTime timestamps)
        {
            timestamps = DateTime.Now;
            return 0;
        }
        [WebMethod]
        public string updateLastEvent(LogEvent eventlog)
        {
            return "";
        }
        #endregion

        //sendUsersID used by Android
        [WebMethod]
        public string sendUsersID(string terminalID, syncType lastsync, UserIDInfo[] users)
        {
            Log.Info("sendUsersID");

            return "ok";
        }

        #region "PRIVATE FUNCTIONS"

        /// <summary>
        /// As of 1.2.8.3 - all terminal will be using sqlite method.
        /// Act SERVER - Responsible for creating registration package - sdcard SQLITE def and regulare sql upload file.
        /// </summary>
        /// <param name="terminalID">Terminal ID for which to create package</param>
        /// <param name="nSession"></param>
        /// <returns>the package bytes, or null if it fails</returns>
        private byte[] CreateRegistrationPackage(string terminalID, nHibernateSession nSession)
        {
            // The terminal ID becomes a folder and file name below the temp folder. Anything other
            // than a single plain name is rejected before any path is built.
            if (!IsPlainFileName(terminalID))
                return null;
            byte[] buffer = null;
            string tmpPath = Utility.getTempFolder();
            string dump_rootpath;
            string dump_terminalfolder;
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // Creates the timestamped dump folder and opens its dbdump.sql for writing through
                // fs. The returned path is the timestamped root, not the terminal subfolder.
                dump_terminalfolder = CreateDumpLocations(terminalID, ref fs);
                if (dump_terminalfolder == null)
                {
                    Log.Error("FATAL ERROR:Unable to get create a valid tmp directory for SQL dump.");
                    return null;
                }
                // The per-terminal subfolder inside the timestamped root is passed to the user
                // dump, while all SQL text goes through the shared writer.
                dump_rootpath = Path.Combine(dump_terminalfolder, terminalID);
                sw = new StreamWriter(fs);

                //Add users in this method;
                UserController uc = new UserController(nSession);
                AppSettings appSetting = new AppSettings(nSession);
                // The auto sync flag is passed into the user dump, so it can change which users
                // end up in the package.
                uc.DumpUser2SQLite(terminalID, appSetting.IsAutoSync, dump_rootpath, sw);
                uc.Dispose();

                //Add Department here
                DepartmentController dc = new DepartmentController(nSession);
                dc.DumpDepartment2SQLite(terminalID, sw);
                dc.Dispose();

                //Add Groups here
                GroupsController gc = new GroupsController(nSession);
                gc.DumpGroups2SQLite(terminalID, sw);
                gc.Dispose();

                //DO not dump trigger/bell/door here

                sw.Close();
                // The writer and stream are closed before tarring, so buffered SQL is flushed to
                // dbdump.sql before the archive reads it. The later Dispose calls on already
                // closed objects do nothing.
                fs.Close();


                // The archive is written beside the terminal folder, for example <root>\T01.tgz
                // next to <root>\T01.
                string zipPath = dump_terminalfolder + "\\" + terminalID + ".tgz";
                // The working directory is process-wide: one package at a time changes it.
                lock (typeof(Directory))
                {
                    // The tar entry is given as a relative path, so the working directory must be
                    // the dump root for the archive to hold T01\... paths. The finally restores
                    // the temp folder as the working directory before the lock is released.
                    Directory.SetCurrentDirectory(dump_terminalfolder);
                    try
                    {
                        Utility.CreateTar(zipPath, ".\\" + terminalID);


                        Log.Info("path " + zipPath);
                        buffer = Utility.FileToByteArray(zipPath);
                    }
                    finally { Directory.SetCurrentDirectory(tmpPath); }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the message. The method then returns
                // whatever buffer holds, which is null unless the file was already read.
                Log.Error("Registration package error: " + ex.StackTrace);
            }
            finally
            {
                // Both objects are disposed on every path, including when CreateDumpLocations or a
                // dump call throws before the explicit Close calls run.
                if (sw != null)
                {
                    sw.Dispose();
                }
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            return buffer;
        }

        private byte[] CreateSQLDumpPackage(string terminalID, SyncDBMap syncMap)
        {
            byte[] rcBytes = null;
            if (!IsPlainFileName(terminalID))
                return null;
            string tmpPath = Utility.getTempFolder();
            nHibernateSession nSession = nHibernateSession.Instance;

            SyncDBController sync = new SyncDBController(nSession);

            try
            {
                sync.DumpPackage2SQLite(syncMap, terminalID);

                string zipPath = tmpPath + "\\" + terminalID;
                lock (typeof(Directory))
                {
                    Directory.SetCurrentDirectory(tmpPath);
                    Utility.CreateTar(zipPath + ".tgz", ".\\" + terminalID);
                }

                Log.Info("path " + zipPath);
                rcBytes = Utility.FileToByteArray(zipPath + ".tgz");
                Directory.Delete(zipPath, true);
                File.Delete(zipPath + ".tgz");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                sync.Dispose();
            }

            return rcBytes;
        }

        /// <summary>
        /// Builds &lt;temp&gt;\&lt;terminalID&gt;_&lt;timestamp&gt;\&lt;terminalID&gt;\ with a fam
        /// subfolder and a dbdump.sql file, opened through the ref stream. Returns the timestamped
        /// root, or null if any step throws.
        /// </summary>
        private string CreateDumpLocations(string terminalID, ref FileStream fs)
        {
            string dump_rootfolder;
            string dump_famfolder;
            string tmpPath;
            string filepath;
            try
            {
                //tmpPath -> rootdir
                //terminalID dir
                //terminalID/fam dir
                //terminalID/dbdump.sql

                dump_rootfolder = terminalID + "_" + DateTime.Now.ToString("yyyy") + DateTime.Now.ToString("MM") + DateTime.Now.ToString("dd") + DateTime.Now.ToString("HH") + DateTime.Now.ToString("mm") + DateTime.Now.ToString("ss");
                // The timestamp is formatted year, month, day, hour, minute, second, so terminal
                // T01 gets a root like T01_ followed by 14 digits. Two requests for the same
                // terminal within one second map to the same folder.
                tmpPath = Path.Combine(Utility.getTempFolder(), dump_rootfolder);
                // When the folder already exists, nothing is created and fs is left as it was. The
                // path is still returned.
                if (Directory.Exists(tmpPath) == false)
                {
                    //Create root directory in SC folder
                    Directory.CreateDirectory(tmpPath);

                    //Create terminal id directory Root/<terminalID> -folder which we are going to create package for.
                    terminalID = Path.Combine(tmpPath, terminalID);
                    // The terminalID parameter is reused to hold the terminal subfolder path. Only
                    // this method's copy changes, because it is not passed by ref.
                    Directory.CreateDirectory(terminalID);

                    dump_famfolder = Path.Combine(terminalID, "fam");
                    Directory.CreateDirectory(dump_famfolder);

                    filepath = Path.Combine(terminalID, "dbdump.sql");

                    // FileMode.Create truncates any existing dbdump.sql, so a rerun never appends
                    // to an older dump.
                    fs = new FileStream(filepath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CreateDumpLocation:" + ex.ToString());
                // Null tells CreateRegistrationPackage that no usable dump location exists.
                tmpPath = null;
            }

            return tmpPath;

        }

        /// <summary>
        /// Returns the SQL package already stored for this terminal and sync kind, then deletes
        /// that record so the same package is served only once. Any failure is logged and null is
        /// returned.
        /// </summary>
        private byte[] getSQLDumpPackage(string terminalID, syncType syncType)
        {
            byte[] sqlBuff = null;
            nHibernateSession nSession = nHibernateSession.Instance;
            SyncDBController sDBc = new SyncDBController(nSession);
            SyncDBMap syncMap = null;
            try
            {
                //Change to sync dbmap
                syncMap = sDBc.GetSync(terminalID, syncType);
                sqlBuff = syncMap.SyncPackage;
                // The record is removed only after its bytes are copied into sqlBuff, so a failed
                // read leaves it queued.
                sDBc.RemoveSync(syncMap.ID);

            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                if (sDBc != null)
                {
                    sDBc.Dispose();
                }
            }
            return sqlBuff;
        }

        private string getTerminalGroup(ref TerminalController tc, ref int grp_id)
        {
            string group_name = null;
            ArrayList ipaddrs = Utility.GetAllIPAddress();
            for (int i = 0; i < ipaddrs.Count; i++)
            {
                group_name = tc.getTerminalGroup(ipaddrs[i].ToString());
                if (group_name != null)
                {
                    break;
                }
            }

            return group_name;
        }

        /// <summary>
        /// True if the name is a single file or folder name without any path parts.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            // Accepts a single name with no path parts. "T01" passes, while "", ".", "..", "a\b"
            // and "../x" fail. Both separator characters are checked explicitly, in addition to
            // the platform's invalid file name characters.
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf(Path.DirectorySeparatorChar) < 0
                && name.IndexOf(Path.AltDirectorySeparatorChar) < 0;
        }

        /// <summary>
        /// Looks up the settings row by the full list of server IP addresses. It returns whatever
        /// the controller finds, which registerDevice treats as unconfigured when it is null.
        /// </summary>
        private TerminalSettingsMap getTerminalSettings(ref TerminalController tc)
        {
            ArrayList ipaddrs = Utility.GetAllIPAddress();
            TerminalSettingsMap tm = new TerminalSettingsMap();
            tm = tc.getTerminalSettingsMap(ipaddrs);
            return tm;
        }

        #endregion
    }

}
