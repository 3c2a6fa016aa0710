/*
 * Serves SOAP and script web calls from access-control terminals, which use it to register and
 * unregister, read server settings and pending changes, and send their own changes back. Almost
 * every web method takes the shared nHibernateSession, builds one or more controllers on it, does
 * its work through them and disposes them before returning. A full registration package is built
 * in three steps: CreateDumpLocations makes a timestamped temp folder and opens a dump file, each
 * controller writes its SQL into that file through one shared writer, and the folder is packed
 * into a .tgz whose bytes are returned. Methods that accept data from a terminal first check
 * AppSettings.IsMaintenance and throw a client-fault SoapException while it is set. Read methods
 * mostly log exceptions and return null, -1 or default values instead of failing, and a few
 * methods return fixed values without touching any data.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using findMeFAMII.BelsanixAccess;
using Iesi.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using AccessManagerCore;

namespace AMWebService
{
    /// <summary>
    /// Summary description for AccessService
    /// </summary>
    [WebService(Namespace = "http://belsanix.com/")]
    [System.Web.Services.Protocols.SoapDocumentService(System.Web.Services.Description.SoapBindingUse.Literal, System.Web.Services.Protocols.SoapParameterStyle.Wrapped, RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    [System.ComponentModel.ToolboxItem(false)]
    public class AccessService : System.Web.Services.WebService, IBelsaNixAccess
    {
        /// <summary>
        /// One logger for the class, created once and shared by every request; it is named after
        /// the declaring type.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //Get terminal general settings
        [WebMethod]
        public syncType synchronize(string terminalID)
        {
            // NONE is what the terminal gets in maintenance mode, when it is not registered, and
            // when any exception is thrown below.
            syncType ret = syncType.NONE;
            AccessManagerCore.nHibernateSession sess;
            AccessManagerCore.AppSettings appSt = null;
            TerminalController tc = null;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                appSt = new AccessManagerCore.AppSettings(sess);
                // While the database is in maintenance, no sync kind is reported, so the terminal
                // sees NONE and has nothing to fetch.
                if (!appSt.IsMaintenance)
                {
                    tc = new TerminalController(sess);

                    if (tc.IsRegistered(terminalID))
                    {
                        ret = tc.getSync(terminalID);
                    }
                    tc.Dispose();
                }
            }
            catch (Exception exc)
            {
                // The exception is only logged; the caller still receives a normal reply carrying
                // the NONE set above.
                Log.Error(string.Format("synchronize  for Terminnal: {0} ERROR: {1}", terminalID, exc.ToString()));
            }
            finally
            {
                if (appSt != null) appSt.Dispose();
                if (tc != null) tc.Dispose();
            }
            return ret;
        }

        //get registration package
        [WebMethod]
        public byte[] getSyncDB(string terminalID)
        {
            // Stays null if building the package fails. CreateRegistrationPackage also returns
            // null on an empty ID or when it cannot create its folders.
            byte[] retVal = null;
            try
            {
                AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
                // Builds a full snapshot of this terminal's data on every call; no pending sync
                // record is read or cleared here, unlike getUpdateSyncDB.
                retVal = CreateRegistrationPackage(terminalID, sess);
            }
            catch (Exception exc)
            {
                Log.Error(exc.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Looks up the pending sync record for this terminal and sync kind, builds a reply whose
        /// content depends on that kind, and then removes the record.
        /// </summary>
        [WebMethod]
        public byte[] getUpdateSyncDB(string terminalID, syncType lastsync)
        {
            byte[] tmp = null;
            AccessManagerCore.nHibernateSession sess;
            SyncDBController sc = null;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                sc = new SyncDBController(sess);
                SyncDBMap syncMap;
                AccessManagerCore.TerminalDAO tDAO = new AccessManagerCore.TerminalDAO(sess);    //003c
                // The record is fetched before the switch so that its ID is at hand for the
                // removal after the switch, whichever case runs.
                syncMap = sc.GetSync(terminalID, lastsync);

                // GETSYNCDB and DEPARTMENTSYNC both send a full registration package and clear the
                // matching terminal flag. USERSYNC sends a package already stored on a sync
                // record. GROUPSSYNC sends nothing. Any other kind sends a full package without
                // clearing a flag.
                switch (lastsync)
                {
                    case syncType.GETSYNCDB:
                        tmp = CreateRegistrationPackage(terminalID, sess);
                        //003d
                        tDAO.UnSync(terminalID, AccessManagerCore.SyncType.GETSYNCDB);
                        break;
                    case syncType.USERSYNC:
                        // getSQLDumpPackage looks up and removes its own sync record through a
                        // separate SyncDBController; the record fetched above is then passed to
                        // RemoveSync after the switch.
                        tmp = getSQLDumpPackage(terminalID, lastsync);
                        break;
                    case syncType.DEPARTMENTSYNC:
                        tmp = CreateRegistrationPackage(terminalID, sess);
                        // Department sync is answered with the whole registration package, not
                        // with a department-only dump, and the terminal's DEPARTMENT_ADD flag is
                        // then cleared.
                        tDAO.UnSync(terminalID, AccessManagerCore.SyncType.DEPARTMENT_ADD);
                        break;
                    case syncType.GROUPSSYNC:
                        break;

                    default:
                        tmp = CreateRegistrationPackage(terminalID, sess);
                        break;

                }
                // Runs only if everything above succeeded; when a step throws, the record is left
                // in place and the next call for the same kind finds it again.
                sc.RemoveSync(syncMap.ID);
            }
            catch (Exception exc)
            {
                Log.Error(exc.ToString());
            }
            finally
            {
                sc.Dispose();
            }

            // Null for GROUPSSYNC, for a failed package build, or when an exception was logged.
            return tmp;
        }

        /// <summary>
        /// Writes all data for one terminal as SQL into a single dump file, packs the terminal
        /// folder into a .tgz and returns the archive bytes.
        /// </summary>
        byte[] CreateRegistrationPackage(string terminalID, nHibernateSession nSession)
        {
            // An empty ID returns at once. A null ID gets past this check, makes Path.Combine
            // throw inside CreateDumpLocations, and ends as a null root below.
            if (terminalID == "") return null;
            byte[] syncPackage = null;
            // The temp folder; after packing, the process working directory is set back to it.
            string dir = Utility.getTempFolder();
 
            System.IO.FileStream fs = null;
            System.IO.StreamWriter sw = null;
            try
            {
                // fs is filled in by reference only when CreateDumpLocations had to create the
                // folder. If the timestamped folder already existed, fs stays null, the
                // StreamWriter constructor below throws, and the catch returns null.
                string root = CreateDumpLocations(terminalID, ref fs);
                if (root == null)
                {
                    // Null from CreateDumpLocations covers both a terminal ID that resolves
                    // outside the temp folder and any error while creating the folders.
                    Log.Error("FATAL ERROR:Unable to get create a valid tmp directory for SQL dump.");
                    return null; //fatal can't work its magic (:
                }
                // root\terminalID: the folder that is packed later. It is passed to the user dump
                // as its output folder, and the dump file already sits in it.
                string Loc = System.IO.Path.Combine(root, terminalID);

                // One writer is shared by every dump call below, so all their SQL lands in one
                // dbdump.sql in call order: users, departments, groups, triggers, holidays, bell
                // schedules, door schedules.
                sw = new System.IO.StreamWriter(fs);
                UserController uCtrl = new UserController(nSession);
                AppSettings aps = new AppSettings(nSession);
                // The auto-sync setting is passed into the user dump together with the output
                // folder and the writer.
                uCtrl.DumpUser2SQLite(terminalID,aps.IsAutoSync, Loc, sw);
                uCtrl.Dispose();

                DepartmentController deptCtrl = new DepartmentController(nSession);
                deptCtrl.DumpDepartment2SQLite(terminalID, sw);
                deptCtrl.Dispose();

                GroupsController grpCtrl = new GroupsController(nSession);
                grpCtrl.DumpGroups2SQLite(terminalID, sw);
                grpCtrl.Dispose();

                TriggerController trgCtrl = new TriggerController(nSession);
                trgCtrl.DumpTrigger2SQLite(terminalID, sw);
                trgCtrl.Dispose();

                HolidayController holdCtrl = new HolidayController(nSession);
                holdCtrl.DumpHoliday2SQLite(terminalID, sw);
                holdCtrl.Dispose();

                BellScheduleController bellCtrl = new BellScheduleController(nSession);
                bellCtrl.BellSchedule2SQLite(terminalID, sw);
                bellCtrl.Dispose();

                DoorScheduleController dsCtrl = new DoorScheduleController(nSession);
                dsCtrl.DoorSchedule2SQLite(terminalID, sw);
                dsCtrl.Dispose();

                // The writer and stream are closed before packing so that buffered SQL reaches the
                // disk and the file is no longer held open when CreateTar reads it.
                sw.Close();
                fs.Close();
            
                // For terminal T1 the archive goes to <root>\T1.tgz, next to the T1 folder it
                // packs.
                string path = root + "\\" + terminalID+".tgz";
                // The working directory is process-wide: one package at a time changes it.
                lock (typeof(System.IO.Directory))
                {
                    // CreateTar is given the relative source .\terminalID, which resolves against
                    // this working directory, so the archive holds the terminal folder under a
                    // relative name.
                    System.IO.Directory.SetCurrentDirectory(root);
                    try
                    {
                        // The source path is relative while the archive path is absolute; both
                        // refer to entries inside root.
                        Utility.CreateTar(path,@".\" + terminalID);
                        Log.Info("path " + path);
                        // The archive is read while the lock is still held, before the working
                        // directory changes again.
                        syncPackage = Utility.FileToByteArray(path);
                    }
                    finally { System.IO.Directory.SetCurrentDirectory(dir); }
                }
            }
            catch (Exception exc)
            {
                // Only the stack trace is logged, not the exception message, and the method
                // returns null.
                Log.Error("Registration package error: "+exc.StackTrace);
            }
            finally
            {
                // After the Close calls above these Dispose calls do nothing further; on an early
                // failure they release the open file.
                if (sw != null) sw.Dispose();
                if (fs != null) fs.Dispose();
            }
            // The timestamped folder and its archive are still on disk after this method returns.
            return syncPackage;
        }

        /// <summary>
        /// Asks SyncDBController to write the dump for a given sync record into temp\terminalID,
        /// packs that folder, returns the bytes and deletes both the folder and the archive.
        /// </summary>
        byte[] CreateSQLDumpPackage(string terminalID, AccessManagerCore.SyncDBMap syncMap)
        {
            byte[] syncPackage = null;
            string dir = Utility.getTempFolder();
            AccessManagerCore.nHibernateSession nSession = AccessManagerCore.nHibernateSession.Instance;
            SyncDBController sdc = new SyncDBController(nSession);
            try
            {
                // The check below rejects a terminal ID that would place the folder outside the
                // temp folder, for example "..\x".
                string path = dir + "\\" + terminalID;
                if (!IsInsideFolder(dir, path))
                {
                    Log.Error("CreateSQLDumpPackage: invalid terminal ID " + terminalID);
                    return null;
                }
                sdc.DumpPackage2SQLite(syncMap, terminalID);

                // The working directory is process-wide, so it is changed under the same lock as
                // in CreateRegistrationPackage.
                lock (typeof(System.IO.Directory))
                {
                    System.IO.Directory.SetCurrentDirectory(dir);
                    // The relative source .\terminalID resolves against the temp folder that was
                    // just made the working directory.
                    Utility.CreateTar(path + ".tgz", @".\" + terminalID);
                }
                Log.Info("path " + path);
                syncPackage = Utility.FileToByteArray(path+".tgz");
                // The folder and archive are deleted only on the success path; after an exception
                // they stay on disk.
                System.IO.Directory.Delete(path, true);
                System.IO.File.Delete(path + ".tgz");
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally
            {
                sdc.Dispose();
            }

            return syncPackage;
        }

        /// <summary>
        /// Builds root as tempFolder\terminalID_ followed by 14 timestamp digits (year, then month,
        /// day, hour, minute, second), creates root, root\terminalID and root\terminalID\fam, opens
        /// root\terminalID\dbdump.sql for the caller through fs, and returns root. It returns null
        /// for a rejected ID or on any exception.
        /// </summary>
        string CreateDumpLocations(string terminalID, ref System.IO.FileStream fs)
        {
            string root=null;
            try
            {
                // For terminal T1 the name is "T1_" followed by four year digits and then two
                // digits each for month, day, hour, minute and second. Two requests for the same
                // terminal in the same second produce the same name.
                string rootName = terminalID + "_" +
                DateTime.Now.ToString("yyyy") + DateTime.Now.ToString("MM") +
                DateTime.Now.ToString("dd") + DateTime.Now.ToString("HH") +
                DateTime.Now.ToString("mm") + DateTime.Now.ToString("ss");

                string tempFolder = Utility.getTempFolder();
                root = System.IO.Path.Combine(tempFolder, rootName);
                string Loc = System.IO.Path.Combine(root, terminalID);
                // Both checks are needed: the first keeps root inside the temp folder and the
                // second keeps the terminal folder inside root. An absolute ID such as "C:\x"
                // makes Path.Combine return "C:\x_..." as root, and the first check rejects it.
                if (!IsInsideFolder(tempFolder, root) || !IsInsideFolder(root, Loc))
                {
                    Log.Error("CreateDumpLocation: invalid terminal ID " + terminalID);
                    return null;
                }
                
                // Everything is created only when root is new. If root already exists, its path is
                // returned with fs left unassigned.
                if (!System.IO.Directory.Exists(root))
                {
                    System.IO.Directory.CreateDirectory(root);
                    System.IO.Directory.CreateDirectory(Loc);
                    string Loc2 = System.IO.Path.Combine(Loc, "fam");
                    System.IO.Directory.CreateDirectory(Loc2);
                    string SQLiteDB = System.IO.Path.Combine(Loc, "dbdump.sql");
                    // FileMode.Create truncates any existing file. The caller owns this stream and
                    // must close it.
                    fs = new System.IO.FileStream(SQLiteDB, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                }
            }
            catch (Exception exc) { Log.Error("CreateDumpLocation:" + exc.ToString()); root = null; }
            return root;
        }

        /// <summary>
        /// True when path resolves to somewhere under baseDir. Adding exactly one trailing
        /// separator to the base stops "C:\tmp2" from matching the base "C:\tmp". The comparison
        /// ignores case, an empty base means the current directory, and a path equal to the base
        /// itself returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string fullBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the package bytes already stored on the pending sync record for this terminal
        /// and kind, then deletes that record. Any exception is logged and gives null.
        /// </summary>
        byte[] getSQLDumpPackage(string terminalID, syncType syncType)
        {
            byte[] retval = null;
            AccessManagerCore.nHibernateSession nSession = AccessManagerCore.nHibernateSession.Instance;
            SyncDBController sc = new SyncDBController(nSession);
            AccessManagerCore.SyncDBMap syncMap = null;
            try
            {
                syncMap = sc.GetSync(terminalID, syncType);
                // The bytes are taken from the record before RemoveSync deletes it.
                retval = syncMap.SyncPackage;
                sc.RemoveSync(syncMap.ID);
            }
            catch (Exception exc) { Log.Error(exc.ToString());}
            finally
            {
                if(sc!=null) sc.Dispose();
            }

            return retval;
        }

        //register a device
        [WebMethod]
        public string registerDevice(Terminal terminal)
        {
            // Sets the AppDomain flag that SQL Server Compact checks before it allows itself to
            // run inside an ASP.NET host.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            Log.Info("register device");
            // Slave is the default. Only the first terminal, registered while the user table is
            // empty, becomes master.
            string status = "slave"; //assume slave mode untill established master sever
            AccessManagerCore.nHibernateSession sess;
            TerminalController tc = null;
            int grp_id=0;
            TerminalSettingsMap tsM = null;
            try
            {
                // Uses newInstance here, where most other methods use Instance.
                sess = AccessManagerCore.nHibernateSession.newInstance;
                tc = new TerminalController(sess);
                // Server settings are looked up by this server's own IP addresses. A null result
                // is returned to the terminal as a readable message instead of a status.
                tsM = getTerminalSettings(ref tc);
                if(tsM == null)
                    return "Access Server has not been configured correctly, please setup server first.";

                // The terminal's group name and group ID come from the server settings, not from
                // the terminal's request.
                terminal.terminalGroup = tsM.Terminal_Group;
                grp_id = tsM.Terminal_GroupID;

                //check is master running or busy register
                if (tc.IsMasterBusy()) return "busy";

                // The count is read before this terminal is added, so 0 means the caller would be
                // the first registered terminal.
                int tc_count = tc.getTerminalCount();
                //check for master server = first terminal that is registered
                if (tc_count == 0)
                {
                    //if user in db is greater than 0, this server is slave
                    AccessManagerCore.UserDAO uDAO = new AccessManagerCore.UserDAO(sess.SessionFactory);
                    IList<UserMap> Userlist = new List<UserMap>();
                    Userlist = uDAO.RetrieveAll();
                    uDAO.Dispose();
                    // With no terminals but some existing users the server counts as already set
                    // up, and the terminal stays slave. Only with an empty user table does it
                    // become master and trigger InitAccessManager.
                    if (Userlist.Count > 0)
                    {
                        status = "slave";
                    }
                    else
                    {
                        status = "master";
                        tc.InitAccessManager();
                    }
                }

                //001a
                //check terminal count against license number
                AMWebService.utils.ActivationKeyObj lic = new AMWebService.utils.ActivationKeyObj();
                // Fills lic with the licensed limits. A tCount that Convert.ToInt32 cannot parse
                // throws, and the catch turns that into "error_config".
                AMWebService.utils.LicenseManager.GetLimitedTerminalAndUserCount(lic);
                int countLimit = Convert.ToInt32(lic.tCount);
                // The licence limit is applied only once at least one terminal exists, so the
                // first one is always added. With countLimit 3 and two existing terminals the
                // third is added; with three existing, the message below is returned and nothing
                // is added.
                if (tc_count >= 1) 
                {
                    if (tc_count < countLimit) 
                    { 
                        tc.Add(terminal, status, grp_id); 
                    }
                    else 
                    { 
                        // Returns before the trigger and door-schedule defaults are created; the
                        // finally block still disposes the controller.
                        return "Number of terminals per server has been exceeded"; 
                    }
                }
                else
                {
                    tc.Add(terminal, status, grp_id);
                }
                
                // Default triggers are added only for slave terminals, while every newly added
                // terminal gets a default door schedule.
                if (status == "slave")
                {
                    TriggerController trgCtrl = new TriggerController(sess);
                    trgCtrl.AddDefaultTriggers(terminal.terminalSN,false);
                    trgCtrl.Dispose();
                }

                DoorScheduleController dsCtrl = new DoorScheduleController(sess);
                dsCtrl.GenerateDefaultDoorSchedule(terminal.terminalSN);
                dsCtrl.Dispose();
            }
            catch (Exception exc)
            {
                Log.Error(exc.ToString());
                // Any exception gives this fixed string, whatever step threw.
                return "error_config";
            }
            finally
            {
                tc.Dispose();
            }

            // Either "master" or "slave".
            return status;
        }

        
        /// <summary>
        /// This is a remote call to unregister a device
        /// </summary>
        /// <param name="terminalSN"></param>
        /// <returns>
        /// 1.success: if the terminal can be found in terminal table and deleted
        /// 2.error: if the terminal can be found but cannot deleted due to error
        /// 3.norecord: if the terminal is not in the terminal table
        /// </returns>
        
        [WebMethod]
        public string unregisterDevice(string terminalSN)
        {
            AccessManagerCore.nHibernateSession sess;
            TerminalController tc= null;
            Log.Info("unregister device");
            try
            {
                // Uses newInstance, as registerDevice does.
                sess = AccessManagerCore.nHibernateSession.newInstance;
                tc = new TerminalController(sess);

                if (tc.IsRegistered(terminalSN))
                {
                    if (tc.Delete(terminalSN)) return "success"; else return "error";
                }
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { tc.Dispose(); }

            // Reached when the terminal is not registered and also after any logged exception, so
            // an exception thrown by IsRegistered or Delete is reported as "norecord".
            return "norecord";
        }

        /// <summary>
        /// inits synctype to NONE: server will re-set this when terminal come online via synchronize
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        [WebMethod]
        public string confirmRegistration(string terminalID)
        {
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            TerminalController tc= new TerminalController(sess);
            try
            {
                // Whatever confirmReg does, the caller is told "OK".
                tc.confirmReg(terminalID);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { tc.Dispose(); }
            // "OK" is also returned when confirmReg threw; the error is only logged.
            return "OK";
        }

        //Is terminal registered with server
        [WebMethod]
        public string isRegistered(string terminalSN)
        {
            // Also "no" when the lookup throws.
            string retVal = "no";
            AccessManagerCore.nHibernateSession sess = null;
            TerminalController tc = null;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                tc = new TerminalController(sess);

                if (tc.IsRegistered(terminalSN))
                {
                    retVal = "yes";
                }
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { tc.Dispose(); }

            return retVal;
        }

        //get terminal general settings
        [WebMethod]
        public int getGeneralSettings(string terminalID, out string apblevel, out string timezone,
            out bool sntpenable, out string sntpserver, out string magicstring, out int agentservertype,
            out string agentserverip, out int agentport, out int usercount, out string remarks)
        {
            // The settings are found by this server's IP addresses; terminalID is used only for
            // logging and for clearing the settings sync flag.
            Log.Info("getGeneralSettings for:"+terminalID);
            int apb_method = 0;
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            TerminalController tc = new TerminalController(sess);
            TerminalSetting terminalSettings = new TerminalSetting();
            // Runs before the try block, so an exception here reaches the caller as a SOAP fault
            // instead of the default values below.
            terminalSettings = tc.getTerminalSettings(Utility.GetAllIPAddress());
            try
            {
                if (terminalSettings != null)
                {
                    string agentURL = terminalSettings.agentIP + terminalSettings.agentEndpoint;
                    Log.Info("tz : " + terminalSettings.timezone);
                    // The anti-passback level is always reported as "Normal". agentservertype is 1
                    // when settings were found and 0 in the default and error branches.
                    apblevel = "Normal";
                    timezone = terminalSettings.timezone;
                    sntpenable = terminalSettings.sntpEnable;
                    sntpserver = terminalSettings.sntpServer;
                    magicstring = terminalSettings.agentMagic;
                    agentservertype = 1;
                    agentserverip = terminalSettings.agentIP;
                    agentport = terminalSettings.agentPort;
                    usercount = terminalSettings.userCount;
                    remarks = terminalSettings.remarks == null ? "" : terminalSettings.remarks;
                    // The return value is the anti-passback method enum as an int, and 0 in the
                    // default and error branches.
                    apb_method = (int)terminalSettings.apbMethod;
                }
                else
                {
                    Log.Error("getGeneralSettings Returning default values for:" + terminalID);
                    apblevel = "Normal";
                    timezone = "NO TIMEZONE";
                    sntpenable = false;
                    sntpserver = "";
                    // These defaults are the same values that the catch block assigns below.
                    magicstring = "1234";
                    agentservertype = 0;
                    agentserverip = "localhost";
                    agentport = 80;
                    usercount = 0;
                    remarks = "DEFAULT";
                    apb_method = 0;
                }

                // The settings sync flag is cleared in both branches. If this call throws, the
                // catch below overwrites the values just read with the defaults.
                tc.removeTerminalSettingSync(terminalID);
            }
            catch (Exception exc)
            {
                // C# requires every out parameter to be assigned on every path, so the catch sets
                // all of them again.
                Log.Error("getGeneralSettings Error:" + exc.ToString());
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
                apb_method = 0;
            }
            finally
            {
                tc.Dispose();
            }

            return apb_method;
        }

        //get Terminal settings in full object
        [WebMethod]
        public TerminalSetting getServerSettings(string terminalID)
        {
            Log.Info("getServerSettings");
            // The server address is read only for logging; the settings lookup below uses every
            // local IP address.
            string ip = HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"];
            Log.Info("ServerIP : " + ip);
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            TerminalController tc = new TerminalController(sess);
            TerminalSetting terminalSettings = new TerminalSetting();
            try
            {
                // A null result is replaced below by a default object, so a lookup that simply
                // finds nothing never returns null.
                terminalSettings = tc.getTerminalSettings(Utility.GetAllIPAddress());

                if (terminalSettings != null)
                {
                    Log.Info("tz : " + terminalSettings.timezone);
                }
                else
                {
                    // Defaults built here carry remarks "Error", anti-passback disabled and the
                    // local agent endpoint on port 80.
                    terminalSettings = new TerminalSetting();
                    terminalSettings.agentEndpoint = "/AccessServer/AgentService.asmx";
                    terminalSettings.agentIP = "localhost";
                    terminalSettings.agentMagic = "1234";
                    terminalSettings.agentPort = 80;
                    terminalSettings.apbMethod = findMeFAMII.BelsanixAccess.ApbMethod.DISABLE;
                    terminalSettings.remarks = "Error";
                    terminalSettings.sntpEnable = false;
                    terminalSettings.sntpServer = "";
                    terminalSettings.timezone = "NO TIMEZONE";
                    terminalSettings.userCount = 0;
                }
            }
            catch (Exception exc)
            {
                // After an exception the caller gets the empty TerminalSetting created before the
                // try, or whatever the lookup had already returned.
                Log.Error(exc.ToString());
            }
            finally
            {
                tc.Dispose();
            }
            return terminalSettings;
        }

        //update terminal settings in full object
        [WebMethod]
        public string updateTerminalSettings(Terminal terminal)
        {
            Log.Info("updateTerminalSettings");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            TerminalController tc = new TerminalController(sess);
            try
            {
                tc.Update(terminal);
            }
            catch (Exception exc)
            {
                Log.Error(exc.ToString());
            }
            finally
            {
                tc.Dispose();
            }

            // "OK" is returned even when Update threw.
            return "OK";
        }

        //003b
        //Get all active users
        [WebMethod]
        public User[] getUsers(string terminalID, syncType lastsync)
        {
            DateTime startTime = DateTime.Now.ToUniversalTime();
            // lastsync selects which queued user changes are returned.
            Log.Info("getUsers - lastsync: " + lastsync.ToString() + " Terminal: " + terminalID);

            AccessManagerCore.nHibernateSession sess;
            UserController uc = null;
            TerminalController tc = null;
            string terminalTimezone;
            User[] users = null;

            IList<AccessManagerCore.UserSyncMap> user_sync = null;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                uc = new UserController(sess);
                tc = new TerminalController(sess);
                // The terminal's Windows timezone is read first and passed to GetUsers with the
                // sync entries.
                terminalTimezone = tc.getTerminalWinTimezoneInfo(terminalID);
                // The pending user sync entries of this kind for this terminal.
                user_sync = uc.GetUserSyncList(lastsync, terminalID);
		// When nothing is queued, or GetUsers yields null, the terminal's main sync entry of this
		// kind is removed and null is returned.
		if(user_sync.Count > 0)
                {
		    users = uc.GetUsers(user_sync, terminalTimezone, terminalID);
		    if(users!=null)
                    {
		        // Only the first user's ID is logged, however many users are returned.
		        Log.Info(string.Format("Retrun user usr id:{0}, terminal:0 {1}", users[0].userID, terminalID));
		    }
                    else
                    {
			Log.Error("No user found for syncing! for terminal:" + terminalID);
			uc.RemoveMainUserSync(lastsync, terminalID);
                    }
		}
                else 
                {
		    Log.Error("No user found for syncing! for terminal:" + terminalID);
			users = null;
                    uc.RemoveMainUserSync(lastsync, terminalID);
		}
	     }
            catch (Exception exc) 
                {
                    Log.Error(exc.ToString());
                    Log.Info(exc.ToString());
                }
            finally 
                { 
                    uc.Dispose(); 
                }
            
            // Null when nothing was queued, when GetUsers returned null, or after a logged
            // exception.
            return users;
        }

        /// <summary>
        /// Looks up the server's settings map by all local IP addresses. registerDevice treats a
        /// null result as a server that has not been set up.
        /// </summary>
        private AccessManagerCore.TerminalSettingsMap getTerminalSettings(ref TerminalController tc)
        {
            ArrayList ipAddr = Utility.GetAllIPAddress();
            AccessManagerCore.TerminalSettingsMap tsm = new AccessManagerCore.TerminalSettingsMap();
            tsm = tc.getTerminalSettingsMap(ipAddr);
            return tsm;
        }
        
        /// <summary>
        /// Tries each local IP address in order and returns the first non-null group name, or null
        /// if none matches.
        /// </summary>
        private string getTerminalGroup(ref TerminalController tc, ref int grp_id)
        {
            string tGrp = null;
            ArrayList ipAddr = Utility.GetAllIPAddress();
            for (int i = 0; i < ipAddr.Count; i++)
            {
                tGrp = tc.getTerminalGroup(ipAddr[i].ToString());
                if(tGrp!=null)break;
            }
            return tGrp;
        }

        //003g
        //Get last added user id
        [WebMethod]
        public long getID(string terminalID, string userid)
        {
            // Returns a new user ID when the given user ID is not in the database yet, and -2 when
            // it already exists or on any error.
            Log.Info(string.Format("getID for userid:{0} and terminal:{1}",userid,terminalID));
            long id;
            AccessManagerCore.nHibernateSession sess;
            UserController uc = null;
            bool userInDB = false;
            try
            {
                //this function can only be used by master
                sess = AccessManagerCore.nHibernateSession.Instance;
                uc = new UserController(sess);
                userInDB = uc.IsUserExists(userid);

                if (!userInDB)
                {
                    // A fresh ID is issued only for a user ID that is not yet known.
                    id = uc.getNewUID();
                }
                else
                {
                    id = -2;
                }
            }
            catch (Exception exc) { id = -2; Log.Error(string.Format("getID fail for terminal{0} ERROR: {1}", terminalID, exc.ToString())); }
            finally { uc.Dispose(); }
            return id;

        }


        //get deleting user id
        [WebMethod]
        public string getDeleteUser(string terminalID)
        {
            Log.Info("getDeleteUser for" + terminalID);
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            UserController uc = new UserController(sess);
            //003a
            string id = "";

            IList<AccessManagerCore.UserSyncMap> delusers = null;
            IList<AccessManagerCore.UserSyncMap> objsync = new List<AccessManagerCore.UserSyncMap>();
            // The local variable reuses the name of the syncType enum, so the enum itself has to
            // be written with the global:: prefix.
            syncType syncType = global::syncType.USERDELETE;
            try
            {
                delusers = uc.GetUserSyncList(syncType, terminalID);

                if (delusers != null)
                {
                    // Each call returns at most one user ID: the first queued delete is taken and
                    // only that entry is removed from the queue.
                    if (delusers.Count >= 1)
                    {
                        objsync.Add(delusers[0]);
                        id = delusers[0].UserID;
                        Log.Info("getDeleteUser, delete userID:" + id);
                        uc.RemoveUserSync(objsync);
                    }
                    else
                    {
                        Log.Error("No user found for syncing(delete)! Will clean up sync queues");
                        // With an empty or null queue, the terminal's main delete sync entry is
                        // cleared and an empty ID is returned.
                        uc.RemoveMainUserSync(syncType, terminalID);
                    }
                }
                else
                {
                    Log.Error("No user found for syncing(delete)! will clean up sync queues");
                    uc.RemoveMainUserSync(syncType, terminalID);
                }
            }
            catch (Exception exc) { Log.Error("getDeleteUser(string terminalID)" + exc.ToString()); id = ""; }
            finally { uc.Dispose(); }

            // An empty string means there is nothing to delete or an error occurred.
            return id;
        }


        //003f
        //Send users to server
        [WebMethod]
        public string sendUsers(string terminalID, syncType lastsync, User[] users)
        {        
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);

            // While in maintenance no data is written; the caller gets a client-fault
            // SoapException that carries the request URL.
            if (!appSt.IsMaintenance)
            {
                UserController uc = new UserController(sess);

                //005a: moved outside case
                TerminalController tc = null;
                string terminalTimezone;

                try
                {
                    switch (lastsync)
                    {
                        //sendUsers used to send master users to slave during Access Server initialization
                        case syncType.REGISTRATION:
                            // During registration users from the master are imported: the terminal
                            // is marked "busy" while it runs and set back to "online" by the inner
                            // finally, even when an add fails. Users that already exist are
                            // skipped, not updated.
                            Log.Info("sendUsers REGISTRATION, for Terminal:" + terminalID);
                            tc = new TerminalController(sess);
                            tc.UpdateStatus(terminalID, "busy");
                            try
                            {
                                terminalTimezone = tc.getTerminalWinTimezoneInfo(terminalID);

                                for (int i = 0; i < users.Length; i++)
                                {
                                    if (!uc.IsUserExists(users[i].userID))
                                    {
                                        uc.AddMasterUser(users[i], terminalID, terminalTimezone);
                                    }
                                }
                            }
                            finally { tc.UpdateStatus(terminalID, "online"); }
                            tc.Dispose();
                            break;
                        case syncType.USERADD:
                            //005a: moved outside of for loop
                            tc = new TerminalController(sess);
                            terminalTimezone = tc.getTerminalWinTimezoneInfo(terminalID);

                            // USERADD adds unknown users and clears their pending validated UID. A
                            // user ID that already exists is treated as an update.
                            foreach (User user in users)
                            {
                                if (!uc.IsUserExists(user.userID))
                                {
                                    Log.Info("sendUsers USERADD ,Add userID:" + user.userID);
                                    uc.AddUser(user, terminalID, appSt.IsAutoSync, terminalTimezone);
                                    uc.deleteValidateUID(user.userID, terminalID);
                                }
                                else
                                {
                                    Log.Info("sendUsers USERADD ,Adding NEW but exist, so Update userID:" + user.userID);
                                    uc.UpdateUser(user, terminalID, appSt.IsAutoSync, terminalTimezone);
                                }
                            }
                            break;
                        case syncType.USERUPDATE:
                            tc = new TerminalController(sess);
                            terminalTimezone = tc.getTerminalWinTimezoneInfo(terminalID);
                            // USERUPDATE is the mirror of USERADD: known users are updated and
                            // unknown ones are added, with no UID clean-up.
                            foreach (User user in users)
                            {
                                if (!uc.IsUserExists(user.userID))
                                {
                                    Log.Info("sendUsers USERUPDATE user not exists so  Add userID:" + user.userID);
                                    uc.AddUser(user, terminalID, appSt.IsAutoSync, terminalTimezone);
                                }
                                else
                                {
                                    Log.Info("sendUsers USERUPDATE, Update userID:" + user.userID);
                                    uc.UpdateUser(user, terminalID, appSt.IsAutoSync, terminalTimezone);
                                }
                            }
                            break;
                        case syncType.USERDELETE:
                            // Deletes are applied one user at a time; an exception stops the loop,
                            // leaving earlier deletes in place.
                            foreach (User user in users)
                            {
                                Log.Info("sendUsers USERDELETEE ,delete userID:" + user.userID);
                                uc.DeleteUser(user, terminalID, appSt.IsAutoSync);
                            }
                            break;

                        //002b:check agent for active users
                        case syncType.SENDUSERS:
                            // SENDUSERS only logs. Sync kinds with no case here also do nothing
                            // and still return "OK".
                            Log.Info("sendUsers SENDUSERS User Sync check");
                            break;
                    }
                }
                catch (Exception exc)
                {
                    Log.Error("Web service sendUsers ERROR:" + exc.ToString());
                    // The exception is rethrown, so the caller gets a SOAP fault; the finally
                    // block still disposes the controllers and settings.
                    throw;
                }
                finally
                {
                    uc.Dispose();
                    if (tc!=null) tc.Dispose();
                    appSt.Dispose();
                }
                return "OK";
            }
            else
            {
                appSt.Dispose();
                Log.Error("Terminanl calling senduser while Database is under maintance");

                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                          System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);

            }
        }

        //Send the last RID that agent is using
        [WebMethod]
        public string sendLastRID(string terminalID, long lastid)
        {
            Log.Info("sendLastRID");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                TerminalController tc = new TerminalController(sess);
                try
                {
                    // The long is cast to int without a check, so unless overflow checking is on,
                    // 2147483648 arrives as -2147483648. terminalID is not used.
                    tc.InitRID((int)lastid);
                }
                catch (Exception exc)
                {
                    Log.Info(exc.Message);
                    throw exc;
                }
                finally { tc.Dispose(); }
                appSt.Dispose();
                return "OK";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                    System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        //Get departments
        [WebMethod]
        public Department[] getDepartments(string terminalID, syncType lastsync)
        {
            AccessManagerCore.nHibernateSession sess;
            DepartmentController dc = null;
            Department[] depts = null;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                dc = new DepartmentController(sess);
                Log.Info(string.Format("getDepartment synctype:{0} Terminal:{1}", lastsync.ToString(), terminalID));
                // Returns the departments queued for this terminal and sync kind, or null after a
                // logged exception.
                depts = dc.GetDepartment(terminalID, lastsync);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { dc.Dispose(); }

            return depts;
        }

       //Send departments to server
        [WebMethod]
        public string sendDepartments(string terminalID, syncType lastsync, Department[] departments)
        {
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                DepartmentController dc = new DepartmentController(sess);
                try
                {
                    // Only DEPARTMENTADD writes data. Errors are logged and "OK" is still
                    // returned, unlike sendUsers, which rethrows.
                    switch (lastsync)
                    {
                        case syncType.DEPARTMENTADD:
                            Log.Info("SendDepartments, DEPARTMENTADD");
                            foreach (Department dept in departments)
                            {
                                Log.Info("Adding department:" + dept.departmentID);
                                dc.AddDepartment(dept, terminalID);
                            }
                            break;

                        case syncType.SENDDEPARTMENTS:
                            Log.Info("SendDepartments, SENDDEPARTMENTS");
                            break;
                    }
                }
                catch (Exception exc) { Log.Error(exc.ToString()); }
                finally { dc.Dispose(); }
                appSt.Dispose();
                return "OK";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                   System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        //Get deleted department sync
        [WebMethod]
        public long getDeleteDepartment(string terminalID)
        {

            Log.Info("getDeleteDepartment, terminal:" + terminalID);
            AccessManagerCore.nHibernateSession sess;
            DepartmentController dc = null;
            // -1 is returned when the lookup throws; otherwise the value comes straight from
            // GetDeletedDeparmentSync.
            long deptid = -1;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                dc = new DepartmentController(sess);

                deptid = dc.GetDeletedDeparmentSync(terminalID);
                Log.Info("getDeleteDepartment, deptID:" + deptid);

            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { dc.Dispose(); }

            return deptid;
        }

        //Get groups
        [WebMethod]
        public Group[] getGroups(string terminalID, syncType lastsync)
        {
            Log.Info("getGroups, syncType: " + lastsync.ToString() + " terminal: " + terminalID);
            AccessManagerCore.nHibernateSession sess;
            GroupsController gc = null;
            Group[] grps = null;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                gc = new GroupsController(sess);

                // Returns the groups for this terminal and sync kind, or null after a logged
                // exception.
                grps = gc.GetGroups(terminalID, lastsync);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { gc.Dispose(); }
            return grps;
        }

        //Send groups to server
        [WebMethod]
        public string sendGroups(string terminalID, syncType lastsync, Group[] groups)
        {
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                GroupsController gc = new GroupsController(sess);
                try
                {
                    // Only GROUPSADD writes data; SENDGROUPS and unlisted kinds do nothing, and
                    // errors are logged while "OK" is still returned.
                    switch (lastsync)
                    {
                        case syncType.GROUPSADD:
                            Log.Info("sendGroups,GROUPSADD for terminal"+terminalID );
                            foreach (Group group in groups)
                            {
                                Log.Info("Add group:" + group.groupID);
                                gc.AddGroups(group, terminalID);
                            }
                            break;
                        case syncType.SENDGROUPS:
                            Log.Info("sendGroups,SENDGROUPS for terminal" + terminalID);
                            break;
                    }
                }
                catch (Exception exc) { Log.Error(exc.ToString()); }
                finally { gc.Dispose(); }
                appSt.Dispose();
                return "OK";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                   System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        //Get deleted group sync
        [WebMethod]
        public long getDeleteGroup(string terminalID)
        {
            Log.Info("getDeleteGroup for terminal:" + terminalID);
            AccessManagerCore.nHibernateSession sess;
            GroupsController gc = null;
            // -1 is returned when the lookup throws.
            long groupids = -1;
            try
            {
                sess = AccessManagerCore.nHibernateSession.Instance;
                gc = new GroupsController(sess);

                groupids = gc.GetDeletedGroupSync(terminalID);
                Log.Info(string.Format("getDeleteGroup for terminal:{0}  groupID:{1}", terminalID, groupids));

            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { gc.Dispose(); }

            return groupids;

        }

        //Get triggers
        [WebMethod]
        public Trigger[] getTriggers(string terminalID, syncType lastsync)
        {
            Log.Info("gettriggers");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            TriggerController tc = new TriggerController(sess);
            Trigger[] triggers = null;
            try
            {
                // lastsync is not passed on; the query always uses TRIGGERSUPDATE.
                triggers = tc.getTriggers(terminalID, syncType.TRIGGERSUPDATE);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { tc.Dispose(); }

            return triggers;

        }

        //Send triggers to server
        [WebMethod]
        public string sendTriggers(string terminalID, syncType lastsync, Trigger[] triggers)
        {
            Log.Info("sendtriggers");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                TriggerController tc = new TriggerController(sess);
                // One UTC timestamp is taken before the switch and passed to UnSync for the flag
                // it clears.
                DateTime ts = DateTime.Now.ToUniversalTime();
                AccessManagerCore.TerminalDAO tDAO = new AccessManagerCore.TerminalDAO(sess);
                try
                {
                    // TRIGGERSSYNC and TRIGGERSADD both store the triggers sent. SENDTRIGGERS does
                    // nothing. INITTRIGGERS and every other kind only clear that sync flag for the
                    // terminal.
                    switch (lastsync)
                    {
                        //002f: don't decrement count if update trigger fail
                        case syncType.TRIGGERSSYNC:
                            tc.UpdateTriggers(triggers, terminalID);
                            break;
                        case syncType.TRIGGERSADD:
                            tc.UpdateTriggers(triggers, terminalID);
                            break;
                        case syncType.SENDTRIGGERS:
                            break;

                        //003c
                        case syncType.INITTRIGGERS:
                            tDAO.UnSync(terminalID, AccessManagerCore.SyncType.INITTRIGGERS, ts);
                            break;

                        default:
                            // The cast maps by number, so the web syncType member is passed as
                            // whichever core SyncType member has the same numeric value.
                            tDAO.UnSync(terminalID, (AccessManagerCore.SyncType)lastsync, ts);
                            break;
                    }
                }
                catch (Exception exc) { Log.Error(exc.ToString()); }
                finally { tc.Dispose(); tDAO.Dispose(); }
                // Reached after a logged exception as well, so "OK" does not confirm the triggers
                // were stored.
                appSt.Dispose();
                return "OK";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                      System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        //Get holiday schedule
        [WebMethod]
        public Holiday[] getHolidaySchedule(string terminalID, syncType lastsync)
        {
            Log.Info("getHoliday");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            HolidayController hc = new HolidayController(sess);
            Holiday[] holidays = null;
            try
            {
                // Returns holidays for this terminal and sync kind, or null after a logged
                // exception.
                holidays = hc.GetHoliday(terminalID, lastsync);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { hc.Dispose(); }

            return holidays;
        }

        //Send holiday to server
        [WebMethod]
        public string sendHolidaySchedule(string terminalID, syncType lastsync, Holiday[] holidays)
        {
            Log.Info("sendHoliday");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                HolidayController hc = new HolidayController(sess);
                // There is no try block here, so an exception from AddHoliday reaches the caller
                // as a SOAP fault.
                foreach (Holiday holiday in holidays)
                {
                    hc.AddHoliday(holiday, terminalID);
                }
                hc.Dispose();
                appSt.Dispose();
                return "OK";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                  System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
            
        }

        //Get deleted holiday index
        [WebMethod]
        public long getDeleteHoliday(string terminalID)
        {
            Log.Info("getDeleteHoliday");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            HolidayController hc = new HolidayController(sess);
            // -1 is returned when the lookup throws.
            long idsholi = -1;
            try
            {
                idsholi = hc.GetDeletedHolidaySync(terminalID);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { hc.Dispose(); }

            return idsholi;
        }

        //Get bell schedule
        [WebMethod]
        public BellSchedule[] getBellSchedule(string terminalID, syncType lastsync)
        {
            Log.Info("getBellSchedule");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            BellScheduleController bc = new BellScheduleController(sess);
            BellSchedule[] bells = null;
            try
            {
                // Returns the bell schedules for this terminal and sync kind, or null after a
                // logged exception.
                bells = bc.GetBellSchedule(terminalID, lastsync);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { bc.Dispose(); }

            return bells;
        }

        
       //Send bell schedule to server
        [WebMethod]
        public string sendBellSchedule(string terminalID, syncType lastsync, BellSchedule[] bellschedule)
        {
            Log.Info("sendBellSchedule");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                BellScheduleController bc = new BellScheduleController(sess);
                // Each schedule is added in turn; an exception reaches the caller as a SOAP fault
                // and stops the loop.
                foreach (BellSchedule schedule in bellschedule)
                {
                    bc.AddBellSchedule(schedule, terminalID);
                }
                bc.Dispose();
                appSt.Dispose();
                return "OK";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                  System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

        //Get deleted bell schedule
        [WebMethod]
        public long getDeleteBellSchedule(string terminalID)
        {
            Log.Info("getDeleteBellSchedule");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            BellScheduleController bc = new BellScheduleController(sess);
            // -1 is returned when the lookup throws.
            long ids = -1;
            try
            {
                ids = bc.GetDeletedBellScheduleSync(terminalID);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { bc.Dispose(); }
            return ids;
        }

        //Get door open schedule
        [WebMethod]
        public DoorSchedule[] getDoorOpenSchedule(string terminalID, syncType lastsync)
        {
            Log.Info("getDoorOpenSchedule");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            DoorScheduleController dc = new DoorScheduleController(sess);
            DoorSchedule[] doors = null;
            try
            {
                // Returns the door-open windows for this terminal and sync kind, or null after a
                // logged exception.
                doors = dc.getDoorSchedule(terminalID, lastsync);
            }
            catch (Exception exc) { Log.Error(exc.ToString()); }
            finally { dc.Dispose(); }

            return doors;
        }

        //Send door schedule to server
       [WebMethod]
       public string sendDoorOpenSchedule(string terminalID, syncType lastsync, DoorSchedule[] dooropenschedule)
        {
            Log.Info("sendDoorOpenSchedule");
            AccessManagerCore.nHibernateSession sess = AccessManagerCore.nHibernateSession.Instance;
            AccessManagerCore.AppSettings appSt = new AccessManagerCore.AppSettings(sess);
            if (!appSt.IsMaintenance)
            {
                DoorScheduleController dc = new DoorScheduleController(sess);
                foreach (DoorSchedule window in dooropenschedule)
                {
                    // Each window sent is stored through UpdateDoorSchedule, not added as new.
                    dc.UpdateDoorSchedule(window, terminalID);
                }
                dc.Dispose();
                appSt.Dispose();
                // Success here is an empty string, where the other send methods return "OK".
                return "";
            }
            else
            {
                appSt.Dispose();
                throw new System.Web.Services.Protocols.SoapException("Access Manager under maintenance...", 
                                                                  System.Web.Services.Protocols.SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
        }

       //Send Backup data to server
        [WebMethod]
        public string sendBackup(string terminalID, byte[] dbData)
        {
            // The backup data is not stored; an empty string is always returned.
            return "";
        }

        //Get Backup data from server
        [WebMethod]
        public byte[] getBackup(string terminalID)
        {
            // Always a new 1000-byte array of zeros, whatever the terminal.
            byte[] image = new byte[1000];
            return image;
        }

        //Get the deleted terminal's finger print
        [WebMethod]
        public string[] deleteFP(string terminalID)
        {
            // Always ten null entries.
            string[] fp = new string[10];
            return fp;
        }

        //get terminal group settings with placeholders
        [WebMethod]
        public string getTerminalGroup(string terminalID)
        {
            // Always an empty string; the private overload with the same name is not called here.
            return "";
        }

        /// <summary>
        /// Only logs and returns "OK", without touching the session or any data.
        /// </summary>
        [WebMethod]
        public string nop(string terminalID)
        {
            Log.Info("nop");
            return "OK";
        }

        /// <summary>
        /// Always 0, whatever the terminal or sync kind.
        /// </summary>
        [WebMethod]
        public int getSyncCount(string terminalID, syncType synctype)
        {
            return 0;
        }

        [WebMethod]
        public User[] getUserSync(string terminalID, int nOffset, int nLimit)
        {
            // Always null; the offset and limit are not used.
            return null;
        }

        [WebMethod]
        public int getLastEntryOfUser(string terminalID, string userid, out DateTime timestamps)
        {
            // The out timestamp is the server's current local time and the return value is always
            // 0.
            timestamps = DateTime.Now;
            return 0;
        }

        [WebMethod]
        public string updateLastEvent(LogEvent eventlog)
        {
            // The event is not stored; an empty string is always returned.
            return "";

        }

        /// <summary>
        /// Only logs and returns a lowercase "ok"; the user IDs sent are not used.
        /// </summary>
        [WebMethod]
        public string sendUsersID(string terminalID, syncType lastsync, UserIDInfo[] users)
        {
            Log.Info("sendUsersID");
            return "ok";
        }
    }
}
