using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

using NHibernate;
using NHibernate.Criterion;
using AccessManagerCore;
using log4net;
using log4net.Config;
using System.Reflection;

namespace AMWebService
{
    [WebService(Namespace = "http://belsanix.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [SoapDocumentService(SoapBindingUse.Literal, SoapParameterStyle.Wrapped, RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    [ToolboxItem(false)]
    public partial class AgentService : System.Web.Services.WebService,IBelsaNixAgent
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [WebMethod]
        public string encryptLog(byte[] encryptedLog, PhotoPart photo)
        {
            // SQL Server Compact refuses to run inside ASP.NET unless this AppDomain flag is set,
            // so it must be set before the session or any DAO is touched.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            Log.Info("encryptLog");

            nHibernateSession nSession = nHibernateSession.Instance;
            EventLogsController controller = new EventLogsController(nSession);
            try
            {
                controller.AddEventSingleLog(encryptedLog, photo);
            }
            catch (Exception x)
            {
                Log.Error(x.ToString());
                // The full exception text goes back to the terminal as a client fault, so any
                // failed log in the request makes the caller see an error rather than "OK".
                throw new SoapException("encryptLogMultiple Error:" + x.ToString(), SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
            finally{controller.Dispose();}
          return "OK";
        }

        [WebMethod]
        public string encryptLogMultiple(eLog[] encryptedLogs)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            Log.Info("encryptLogMultiple");

            nHibernateSession nSession = nHibernateSession.Instance;
            EventLogsController controller = new EventLogsController(nSession);
            try
            {
                // Logs are saved one at a time in array order, and the first log that fails aborts
                // the rest, so the ones before it stay stored.
                controller.AddEventMutlipleLog(encryptedLogs);
            }
            catch (Exception x)
            {
                Log.Error(x.ToString());
                throw new SoapException("encryptLogMultiple Error:" + x.ToString(), SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
            finally { controller.Dispose(); }
            return "OK";
        }
    }

    /// <summary>
    /// Holds one shared TerminalDAO in static fields, so every caller of getInstance works through
    /// the same DAO until getNewInstance replaces it.
    /// </summary>
    public class SingletonTerminal
    {
        private static SingletonTerminal m_Terminal;
        private static TerminalDAO m_Term;
        private SingletonTerminal()
        {
            m_Term = new TerminalDAO(nHibernateSession.Instance.SessionFactory);

        }
        public static SingletonTerminal getInstance()
        {
            if (m_Terminal == null)
            {
                m_Terminal = new SingletonTerminal();
            }
            return m_Terminal;
        }
        /// <summary>
        /// Disposes the current DAO before building a new one, so any reference to the old instance
        /// is left holding a disposed DAO.
        /// </summary>
        public static SingletonTerminal getNewInstance()
        {
            if (m_Terminal != null)
            {
                m_Terminal.Dispose();
            }
            m_Terminal = new SingletonTerminal();
            return m_Terminal;
        }
        private void Dispose()
        {
            m_Term.Dispose();
            m_Terminal = null;
        }
        /// <summary>
        /// Returns NONE when the terminal has no sync row, so callers cannot tell an unknown
        /// terminal from one with nothing to sync.
        /// </summary>
        public syncType getSync(string terminalID)
        {
             // get the sync value of the terminal here
            TerminalSyncMap TSMap = m_Term.getSyncData(terminalID);

            if (TSMap != null)
            {
                return (syncType) TSMap.syncType;
            }
            else
                return syncType.NONE;
        }
        public Boolean IsRegistered(string terminalID)
        {
            return m_Term.TerminalExists(terminalID);
        }
    }


    //Controller Classes
    public class EventLogsController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private EventLogsDAO m_evtlog;
        private ConfigDAO m_config;
        private UserDAO m_usr;

        protected override void Dispose(bool disposing) {
            if (disposing)
            {
                m_evtlog.Dispose();
            }
        }

        public EventLogsController(nHibernateSession nSession)
        {
            m_evtlog = new EventLogsDAO(nSession.SessionFactory);
            m_config = new ConfigDAO(nSession.SessionFactory);
            m_usr = new UserDAO(nSession.SessionFactory);
        }

        /// <summary>
        /// The decrypted log is tab-separated in a fixed order: epoch-like timestamp, user, event,
        /// terminal serial, terminal IP, remarks, access method. Missing trailing fields keep their
        /// defaults, and fields past the seventh are ignored.
        /// </summary>
        private EventLogsMap AssignEventLogs(string decryptedLog, PhotoPart photo, string tz)
        {
            EventLogsMap evtLogs = new EventLogsMap();
            string[] stringlogs=decryptedLog.Split('\t');
            int count = stringlogs.Length;
            for (int i = 0; i < count; i++)
            {
                switch (i)
                {
                    case 0:
                        // Double.Parse throws on an empty or non-numeric first field, which fails
                        // the whole log in AddEventLog.
                        evtLogs.TimeStamps = Utility.ConvertTime(Double.Parse(stringlogs[i]));
                        break;
                    case 1:
                        evtLogs.UserID = stringlogs[i];
                        break;
                    case 2:
                        evtLogs.EventID = stringlogs[i];
                        break;
                    case 3:
                        evtLogs.TerminalSN = stringlogs[i];
                        break;
                    case 4:
                        evtLogs.TerminalIP = stringlogs[i];
                        break;
                    case 5:
                        evtLogs.Remarks = stringlogs[i];
                        break;
                    case 6:
                        evtLogs.AccessMethod = stringlogs[i];
                        break;
                    default:
                        break;

                }
            }

            try
            {
                // "No Timezone" is the marker for terminals without a zone; the UTC timestamp is
                // then stored as the local time too.
                if (tz == "No Timezone")
                {
                    evtLogs.LocalTimeStamps = evtLogs.TimeStamps;
                }
                else
                {
                    TimeZoneInfo tmz = TimeZoneInfo.FindSystemTimeZoneById(tz);
                    evtLogs.LocalTimeStamps = TimeZoneInfo.ConvertTimeFromUtc(evtLogs.TimeStamps, tmz);
                }

               
            }
            catch (Exception x)
            {
                Log.Error("Converting timezone proble: "+x.ToString());
                evtLogs.LocalTimeStamps = evtLogs.TimeStamps;
            }
           



            //Obtain user detail

            IList<string> tList = new List<string>();
            tList = m_evtlog.getDepartmentNameList(evtLogs.UserID);

            // A null list and an empty list are treated alike: department becomes empty and only a
            // debug line is written.
            if (tList != null)
            {
                if (tList.Count <1)
                {
                    evtLogs.Department = "";
                    Log.Debug(string.Format("No department found for user:{0} terminal:{1} logtime: {2}",
                            evtLogs.UserID,
                            evtLogs.TerminalSN,
                            evtLogs.TimeStamps.ToString())
                            );
                }
                else
                {
                    // When a user belongs to several departments, only the first name returned is
                    // stored.
                    evtLogs.Department = tList[0];
                }
            }
            else
            {
                Log.Debug(string.Format("No department found for user:{0} terminal:{1} logtime: {2}",
                    evtLogs.UserID,
                    evtLogs.TerminalSN,
                    evtLogs.TimeStamps.ToString())
                    );
                evtLogs.Department = "";
            }
            tList = null;

                //Obtain photo data
                if (photo != null)
                {
                    // A photo is attached only when hasPhoto is explicitly true and bytes are
                    // present; a null flag or false leaves Photo and PhotoSize unset.
                    if (photo.hasPhoto.HasValue)
                    {
                        if (photo.hasPhoto.Value)
                        {
                            if (photo.photoData == null)
                            {
                                Log.Debug(string.Format("ERROR:Photo does not exists for log from terminal:{0} logtime:{1}",
                                    evtLogs.TerminalSN,
                                    evtLogs.TimeStamps.ToString()
                                    ));
                            }
                            else
                            {
                                evtLogs.Photo = photo.photoData;
                                evtLogs.PhotoSize = photo.photoData.Length;
                            }

                        }
                    }
                }

            return evtLogs;
        }

        /// <summary>
        /// Returns null, not an empty config, when the lookup throws, and ProcessSMSandEmail treats
        /// null as disabled.
        /// </summary>
        private ConfigMap GetConfigData(ConfigType config_type)
        {
            ConfigMap config = null;
            try
            {
                config = new ConfigMap();
                config = m_config.getConfigMap(config_type);
            }
            catch (Exception x)
            {
                Log.Error(x.ToString());
            }
            return config;
        }

        private UserSMS_EmailMap GetUsersmsemail(string user)
        {
            UserSMS_EmailMap usr = new UserSMS_EmailMap();
            usr = m_usr.getUser_SMS_EMail(user);
            return usr;
        }

        /// <summary>
        /// The magic string in the terminal settings is the decryption key, so logs cannot be read
        /// without a settings row.
        /// </summary>
        private void AddEventLog(byte[] encryptedLog,PhotoPart photo, TerminalSettingsMap ts, ConfigMap smsconfig, ConfigMap emailconfig, string plainLog = null)
        {

            if (ts == null)
            {
                Log.Error("No Magic found");
                throw new Exception("No Magic found");
            }
            string magic_str = ts.magic_str;
            string timez = ts.timezone;
       
            //decrypt logs
            string decryptedlog = plainLog ?? Utility.Decrypt(magic_str, encryptedLog);
            Log.Debug(string.Format("log: {0}", decryptedlog));
            EventLogsMap evtLog;
            try
            {
                evtLog = AssignEventLogs(decryptedlog, photo, timez);
            }
            catch (Exception x)
            {
                Log.Error("Error with Assign Event logs ERROR:"+x.ToString());
                throw (x);
            }
            // The sender address and receive time are set after parsing, and they are the server's
            // values rather than the terminal's.
            evtLog.RecLogFromIP = HttpContext.Current.Request.UserHostAddress.ToString();
            evtLog.RecLogDatetime = DateTime.Now;
            Log.Info("event Log saving..");
            // This loop makes up to three save attempts in total (count 0, 1, 2). The existence
            // check is repeated on each pass, so a save that went through but still threw is not
            // stored twice.
            int count = 0;
            bool tlog;
            while (true)
            {
                tlog = false;
                try
                {

                    tlog = m_evtlog.IsExist(evtLog);

                }
                catch (Exception x)
                {
                    Log.Error("Unable to verify log exists, error : " + x.Message);
                    Log.Error("Log:" + decryptedlog);
                }

                //if log not previously save
                if (tlog == false)
                {
                    try
                    {
                            m_evtlog.Save(evtLog);
                    }
                    catch (Exception x)
                    {

                        if (count <= 1)
                        {
                            count++;
                            Log.Error("Insertion fail: " + count + " error : " + x.Message);
                            continue;
                        }
                        else
                        {
                            Log.Error("Unable to save log,all attempts Fail, error : " + x.Message);
                            Log.Error("Missing Log:" + decryptedlog);
                            // Rethrowing after the last attempt propagates out of
                            // AddEventMutlipleLog and stops the remaining logs in the batch.
                            throw x;
                        }

                    }
                    // A newly stored log notifies its user by SMS and email where they are on.
                    ProcessSMSandEmail(smsconfig, emailconfig, evtLog);
                    break;

                }
                else //already save
                {
                    break;
                }
            }

        }


        /// <summary>
        /// Each config's Descriptions is a comma list of server, user and password. Extra items are
        /// ignored, and missing ones leave their values null, which is then written into the file
        /// as empty.
        /// </summary>
        private void ProcessSMSandEmail(ConfigMap smsconfig, ConfigMap emailconfig, EventLogsMap event_log)
        {
            UserSMS_EmailMap usr;

            string sServer = null;
            string sUser = null;
            string sPW = null;

            string eServer = null;
            string eUser = null;
            string ePW = null;

            //user sms has value 1
            if (smsconfig != null && smsconfig.Value == 1)
            {

                string sarray = smsconfig.Descriptions;
                string[] svar = sarray.Split(',');
                if (svar != null)
                {
                    for (int i = 0; i < svar.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                sServer = svar[i];
                                break;
                            case 1:
                                sUser = svar[i];
                                break;
                            case 2:
                                sPW = svar[i];
                                break;
                        }

                    }
                }



            }
            else
            {
                Log.Error("No SMS details exist");
            }

            if (emailconfig != null && emailconfig.Value == 1)
            {
                string emailarray = emailconfig.Descriptions;
                string[] evar = emailarray.Split(',');
                if (evar != null)
                {
                    for (int i = 0; i < evar.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                eServer = evar[i];
                                break;
                            case 1:
                                eUser = evar[i];
                                break;
                            case 2:
                                ePW = evar[i];
                                break;
                        }

                    }
                }


            }
            else
            {
                Log.Error("No email details exist");
            }

            // A user gets a notification file only when the channel flag is on and the target
            // number or address is non-empty.
            usr = GetUsersmsemail(event_log.UserID);
            if (usr != null)
            {

                if (usr.useSMS && usr.UserHp != "")
                {
                    if (!SaveSmsDetails(sServer, sUser, sPW, usr.UserHp, usr.UserMessage, event_log.UserID))
                    {

                        Log.Error("Error saving sms " + event_log.UserID + " details");
                    }

                }
                //if user email is true and email address is not empty
                if (usr.useEmail && usr.UserEmail != "")
                {

                    //email
                    if (!SaveEmailDetails(eServer, eUser, ePW, usr.UserEmail, usr.UserMessage, event_log.UserID))
                    {

                        Log.Error("Error saving email " + event_log.UserID + " details");
                    }
                }
            }
        }
        /// <summary>
        /// Writes one file per user, overwriting any earlier file. Line one is "hp,user,pw,server"
        /// and line two is the message text.
        /// </summary>
        private bool SaveSmsDetails(string server, string user, string pw, string hp, string message, string userid)
        {
            string s = null;
            // The user ID becomes part of a file name, so separators and invalid characters are
            // refused to keep the file inside the SMS folder.
            if (!IsValidFileNamePart(userid))
            {
                Log.Error("Saving sms error, invalid user id: " + userid);
                return false;
            }
            string filename = Utility.smsFolder + "SMS" + userid + ".txt";
            s = hp + "," + user;
            s = s + "," + pw;
            s = s + "," + server;

            System.IO.StreamWriter sw = null;
            try
            {

                sw = new System.IO.StreamWriter(filename);


                sw.WriteLine(s);
                sw.WriteLine(message);
                sw.Close();

            }
            catch (Exception x)
            {
                Log.Error("Saving sms error Log:" + x.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same layout as the SMS file, except line one is "server,user,pw,emailto".
        /// </summary>
        private bool SaveEmailDetails(string server, string user, string pw, string emailto, string message, string userid)
        {
            string s = null;
            if (!IsValidFileNamePart(userid))
            {
                Log.Error("Saving email error, invalid user id: " + userid);
                return false;
            }
            string filename = Utility.emailFolder + "Email" + userid + ".txt";
            s = server + "," + user;
            s = s + "," + pw;
            s = s + "," + emailto;

            System.IO.StreamWriter sw = null;
            try
            {

                sw = new System.IO.StreamWriter(filename);
                sw.WriteLine(s);
                sw.WriteLine(message);
                sw.Close();
            }
            catch (Exception x)
            {
                Log.Error("Saving email error Log:" + x.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// A null part is accepted because string concatenation turns it into an empty segment,
        /// giving names like "SMS.txt".
        /// </summary>
        private static bool IsValidFileNamePart(string part)
        {
            if (part == null)
                return true;
            return part.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                && part.IndexOf(System.IO.Path.DirectorySeparatorChar) < 0
                && part.IndexOf(System.IO.Path.AltDirectorySeparatorChar) < 0
                && part.IndexOf(System.IO.Path.VolumeSeparatorChar) < 0;
        }
        public void AddEventSingleLog(byte[] encryptedLog, PhotoPart photo)
        {
            Log.Info("AddEventSingleLog");
            TerminalSettingsMap ts = null;
            // Settings are chosen from the server's own IP addresses, not the terminal's, so all
            // logs in a request share one key and one timezone.
            ts = getTerminalSettings();
            ConfigMap smscfg = GetConfigData(ConfigType.SMSversion);
            ConfigMap emailcfg = GetConfigData(ConfigType.Emailversion);
            AddEventLog(encryptedLog, photo, ts, smscfg, emailcfg);
          
            
        }
        /// <summary>
        /// A log sent unencrypted, as the same tab-separated line that an encrypted log holds; the
        /// magic string must be the one in the terminal settings.
        /// </summary>
        public void AddEventPlainLog(string magic, Log log)
        {
            TerminalSettingsMap ts = getTerminalSettings();
            if (ts == null || ts.magic_str != magic)
                throw new Exception("No Magic found");
            string line = string.Join("\t", Utility.Convert2Time_t(log.timestamp), log.userID, log.trigger, log.terminalSN, log.sender);
            AddEventLog(null, log.photoPart, ts, GetConfigData(ConfigType.SMSversion), GetConfigData(ConfigType.Emailversion), line);
        }

        /// <summary>
        /// The settings and SMS/email configs are read once and reused for every log in the batch.
        /// </summary>
        public void AddEventMutlipleLog(eLog[] encryptedLogs)
        {
            Log.Info("AddEventMutlipleLog");
            int iCount = encryptedLogs.Length;
            Log.Info(string.Format("AddEventLog count: {0}",iCount)) ; 
            TerminalSettingsMap ts = getTerminalSettings();
            ConfigMap sms = GetConfigData(ConfigType.SMSversion);
            ConfigMap email = GetConfigData(ConfigType.Emailversion);
            
            for (int i = 0; i < iCount; i++)
            {
                AddEventLog(encryptedLogs[i].encryptedLog, encryptedLogs[i].photo,ts, sms, email);
            }
        }

        /// <summary>
        /// Takes the first of the server's own addresses that has a settings row. Otherwise it
        /// falls back to the default row, and returns null when there is none, which AddEventLog
        /// rejects.
        /// </summary>
        private TerminalSettingsMap getTerminalSettings()
        {
            TerminalSettingsMap ts=null;
            ArrayList IPList = Utility.GetAllIPAddress();
            for (int x = 0; x < IPList.Count; x++)
            {
                ts =  m_evtlog.getAgentServerSettings(IPList[x].ToString());
                if (ts != null)
                {
                    break;
                }
            }
            if (ts == null)
            {
               ts = m_evtlog.getDefaultAgentServerSettings();
               if (ts != null)
                {
                    Log.Error("[Agent]No terminal settings macthing IP, using first settings found");
                }
               
            }

            return ts;
        }
    }
    
    public class TriggerController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private AccessManagerCore.TriggerDAO m_trig;
        public TriggerController(nHibernateSession nSession)
        {
            m_trig = new AccessManagerCore.TriggerDAO(nSession.SessionFactory);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_trig.Dispose();
            }
        }

        /// <summary>
        /// Only adds rows that are missing, so it can be called repeatedly for the same terminal
        /// without duplicating or resetting existing triggers.
        /// </summary>
        public void AddDefaultTriggers(string pTerminalID, bool pSync)
        {
            foreach (triggerType ttype in System.Enum.GetValues(typeof(triggerType)))
            {
                int pTriggerID = (int)ttype;
                string pTriggerName = System.Enum.GetName(typeof(triggerType), ttype);

                TriggerTermMap ttmap = m_trig.GetTriggerTermByTerminalIDAndTriggerID(pTerminalID, pTriggerID);
                if (ttmap == null)
                {
                    // check if it is valid trigger
                    Boolean isValid = false;
                    int pStatus=1;
                    // IN, OUT and F1 to F40 get Event 1. Any other enum name is still stored, but
                    // with Event 0 and status 1.
                    if ((pTriggerName == "IN") || (pTriggerName == "OUT"))
                        isValid = true;
                    else
                    {
                        for (int i = 1; i <= 40; i++)
                        {
                            string fname = "F" + i.ToString();
                            if (pTriggerName == fname)
                            {
                                isValid = true;
                                if (i>10)
                                    pStatus=0;// F11 onwards ,  default trigger status is 0
                                else
                                    pStatus=1;// F1 to F10, default trigger status is 1
                                break;
                            }
                        }

                    }

                    int pEvent = 0;
                    if (isValid)
                        pEvent = 1;

                    TriggerTermMap tmap = new TriggerTermMap();
                    tmap.TerminalID = pTerminalID;
                    tmap.TriggerID = pTriggerID;
                    tmap.TriggerName = pTriggerName;
                    tmap.TriggerStatus = pStatus;
                    tmap.Event = pEvent;

                    m_trig.Save(tmap);

                }

            }
        }

        /// <summary>
        /// A leading '!' in the name means disabled (status 0) and is stripped before storing.
        /// getTriggers adds it back on the way out. An empty name throws on the index.
        /// </summary>
        public void AddUpdateTerminalTrigger(Trigger pTrigger, string pTerminalID, bool pSync)
        {
            triggerType ttype = pTrigger.triggerType;
            int pTriggerID = (int)ttype;
            Boolean isValid = false;
            string pTriggerName = System.Enum.GetName(typeof(triggerType), ttype);
            if ((pTriggerName == "IN") || (pTriggerName == "OUT"))
                isValid = true;
            else
            {
                for (int i = 1; i <= 40; i++)
                {
                    string fname = "F" + i.ToString();
                    if (pTriggerName == fname)
                    {
                        isValid = true;
                        break;
                    }
                }

            }

            int pEvent = 0;
            if (isValid)
                pEvent = 1;

            int pStatus = 0;
            string pTriggerName2="";
            if (pTrigger.triggerName[0] == '!')
            {
                pStatus = 0;
                pTriggerName2 = pTrigger.triggerName.Substring(1);
            }
            else
            {
                pStatus = 1;
                pTriggerName2 = pTrigger.triggerName;
            }

            TriggerTermMap ttmap = m_trig.GetTriggerTermByTerminalIDAndTriggerID(pTerminalID, pTriggerID);
            if (ttmap == null)
            {

                TriggerTermMap tmap = new TriggerTermMap();
                tmap.TerminalID = pTerminalID;
                tmap.TriggerID = pTriggerID;
                tmap.TriggerName = pTriggerName2;
                tmap.TriggerStatus = pStatus;
                tmap.Event = pEvent;

                Timespec[] timespecList = pTrigger.timeSpec;
                foreach(Timespec myTS in timespecList) 
                {
                    Timespec ts = myTS;
                    TriggerTermScheduleMap schd = new TriggerTermScheduleMap();
                    // Only the first weekday of each Timespec is used; any others in the array are
                    // ignored.
                    Weekday widx = ts.weekday[0];
                    string wDay = System.Enum.GetName(typeof(Weekday), widx);

                    schd.WeekDay = wDay;
                    schd.TimePattern = ts.timePattern;
                    tmap.AddSchedule(schd);
                }



                m_trig.Save(tmap);
            }
            else
            {
                // The stored schedule rows are deleted before the collection is cleared and
                // rebuilt, so the update replaces the schedule instead of adding to it.
                foreach(TriggerTermScheduleMap ttsT in ttmap.TriggerTermScheduleMap)
                {
                    m_trig.Delete<TriggerTermScheduleMap>(ttsT);
                }
                ttmap.RemoveAllSchedules();

                Timespec[] timespecList = pTrigger.timeSpec;
                foreach (Timespec myTS in timespecList)
                {
                    Timespec ts = myTS;
                    TriggerTermScheduleMap schd = new TriggerTermScheduleMap();
                    Weekday widx = ts.weekday[0];
                    string wDay = System.Enum.GetName(typeof(Weekday), widx);

                    schd.WeekDay = wDay;
                    schd.TimePattern = ts.timePattern;
                    ttmap.AddSchedule(schd);
                }
                m_trig.Update(ttmap, pSync);
            }
        }

        /// <summary>
        /// Triggers whose type is not IN, OUT or an F name come back null and are skipped, not
        /// saved.
        /// </summary>
        public void UpdateTriggers(Trigger[] pTriggers, string pTerminalID)
        {
            try
            {
                foreach (Trigger tr in pTriggers)
                {
                    TriggerTermMap ttm = convertToTriggerMap(tr, pTerminalID);
                    if (ttm != null)
                        m_trig.SaveOrUpdate(ttm);
                }

            }
            catch (Exception x)
            {
                Log.Error(x.ToString());
                throw x;
            }

        }

        private TriggerTermMap convertToTriggerMap(Trigger pTrigger, string pTerminalID)
        {
            triggerType ttype = pTrigger.triggerType;
            int pTriggerID = (int)ttype;
            Boolean isValid = false;
            string pTriggerName = System.Enum.GetName(typeof(triggerType), ttype);
            if ((pTriggerName == "IN") || (pTriggerName == "OUT"))
                isValid = true;
            else
            {
                // Unlike the other validators, any name starting with F counts as valid here, with
                // no 1 to 40 bound.
                if (pTriggerName.Substring(0, 1) == "F")
                    isValid = true;

            }

            int pEvent = 0;
            if (isValid)
                pEvent = 1;

            int pStatus = 0;
            string pTriggerName2 = "";
            if (pTrigger.triggerName[0] == '!')
            {
                pStatus = 0;
                pTriggerName2 = pTrigger.triggerName.Substring(1);
            }
            else
            {
                pStatus = 1;
                pTriggerName2 = pTrigger.triggerName;
            }
            TriggerTermMap tmap =null;
            if (isValid)
            {
                tmap = new TriggerTermMap();
                tmap.TerminalID = pTerminalID;
                tmap.TriggerID = pTriggerID;
                tmap.TriggerName = pTriggerName2;
                tmap.TriggerStatus = pStatus;
                tmap.Event = pEvent;

                Timespec[] timespecList = pTrigger.timeSpec;
                foreach(Timespec myTS in timespecList) 
                {
                    Timespec ts = myTS;
                    TriggerTermScheduleMap schd = new TriggerTermScheduleMap();
                    Weekday widx = ts.weekday[0];
                    string wDay = System.Enum.GetName(typeof(Weekday), widx);

                    schd.WeekDay = wDay;
                    schd.TimePattern = ts.timePattern;
                    tmap.AddSchedule(schd);
                }
           }

           return tmap;
        }

        /// <summary>
        /// Only TRIGGERSUPDATE fetches pending sync rows. Any other sync type returns null with
        /// nothing consumed.
        /// </summary>
        public Trigger[] getTriggers(string terminalID, syncType lastsync)
        {
            IList<TriggerSyncMap> tsLst = new List<TriggerSyncMap>();
            Trigger[] triggerObject = null;

            switch(lastsync)
            {
                case syncType.TRIGGERSUPDATE:
                    tsLst = m_trig.getTriggerSync("UPDATE", terminalID);
                    break;
                default:
                    break;
            }
            Log.Info("gettriggers - syncType:[" + lastsync.ToString() + "], terminalID:[" + terminalID + "], SyncListCount:[" + tsLst.Count + "]");
            if (tsLst.Count > 0)
            {
                // now we have the number of objects that we need to send
                triggerObject = new Trigger[tsLst.Count];
                int i = 0;
                foreach(TriggerSyncMap ts in tsLst)
                {
                    // A sync row whose trigger no longer exists is skipped and left in place, and
                    // its array slot stays null.
                    TriggerTermMap tt = m_trig.GetTriggerTermByTerminalIDAndTriggerID(terminalID, ts.TriggerID);
                    if (tt == null)
                    {
                        Log.Info("Trigger cannt be found, terminal:[" + terminalID + "], trigger:[" + ts.TriggerID + "]");
                        continue;
                    }

                    Trigger tr = new Trigger();
                    tr.triggerType = (triggerType)tt.TriggerID;
                    if (tt.TriggerStatus == 0)
                    {
                        tr.triggerName = "!" + tt.TriggerName;
                    }
                    else
                        tr.triggerName = tt.TriggerName;

                    // Every trigger is sent with 8 day entries, Weekday values 0 to 7. A day with
                    // no stored schedule gets an all-zero pattern of 48 characters, so the
                    // terminal always receives a complete week.
                    Timespec[] tslist = new Timespec[8];
                    for (int idx = 0; idx < tslist.Length; idx++)
                    {
                        Weekday widx = (Weekday)idx;
                        tslist[idx] = new Timespec();
                        tslist[idx].weekday = new Weekday[1];
                        tslist[idx].weekday[0] = Weekday.SUNDAY;
                        tslist[idx].weekday[0] = widx;
                        Boolean found = false;
                        foreach (TriggerTermScheduleMap tsc in tt.TriggerTermScheduleMap)
                        {
                            string wDay = tsc.WeekDay;
                            Weekday widx2 = (Weekday)System.Enum.Parse(typeof(Weekday), wDay, true);

                            if (widx2 == widx)
                            {
                                tslist[idx].timePattern = tsc.TimePattern;
                                found = true;
                            }

                        }
                        if (!found)
                        {
                            tslist[idx].timePattern = "000000000000000000000000000000000000000000000000";
                        }

                    }

                    tr.timeSpec = tslist; 

                    triggerObject[i] = tr;
                    // The sync row is removed as soon as the trigger is built, before the terminal
                    // acknowledges it, so a failed delivery is not retried from this queue.
                    m_trig.RemoveTriggerSync(ts.ID);
                    i++;

                }

            }

            if (triggerObject != null)
                Log.Info("gettriggers - return triggerObjectCount:[" + triggerObject.Length + "]");
            else
                Log.Info("gettriggers - return null trigger object");

            return triggerObject;
        }

        /// <summary>
        /// Writes SQL UPDATE statements for the terminal's SQLite database: one per trigger for
        /// name and enable flag, then one per active schedule slot.
        /// </summary>
        public void DumpTrigger2SQLite(string terminalID, System.IO.StreamWriter sw)
        {
            IList<TriggerTermMap> ttMaps=null;
            try
            {
                ttMaps = m_trig.GetTriggerTermBySearchOption(terminalID);
                if (ttMaps.Count > 0)
                {
                    foreach (TriggerTermMap tt in ttMaps)
                    {
                            // Single quotes in the name are doubled to keep the SQL literal valid;
                            // status 1 maps to 'T' and anything else to 'F'.
                            string cmd = string.Format("UPDATE DB_EVENTFUNCTION_T SET FUNCTIONNAME ='{0}', enable='{1}' where FUNCTIONID = '{2}';\n", (tt.TriggerName ?? "").Replace("'", "''"), (tt.TriggerStatus==1? "T": "F"), tt.TriggerID);
                            sw.Write(cmd);
                    }

                    IList<TriggerTermScheduleMap> ttsSchd = m_trig.GetTriggerTermSchd(terminalID);

                    // 384 = 8 days × 48 slots. A slot's triggerTime is the day offset plus the
                    // character position; for example, the third character of MONDAY is 48 + 2 =
                    // 50.
                    int[] dayOfWeek = new int[384];
                    if (ttsSchd != null)
                    {
                        foreach (TriggerTermScheduleMap tts in ttsSchd)
                        {
                            String tPattern = tts.TimePattern;

                            int start = 0;
                            int end = 0;
                            switch (tts.WeekDay.ToUpper())
                            {
                                case "SUNDAY":
                                    start = 0;
                                    end = 47;
                                    break;
                                case "MONDAY":
                                    start = 48;
                                    end = 95;
                                    break;
                                case "TUESDAY":
                                    start = 96;
                                    end = 143;
                                    break;
                                case "WEDNESDAY":
                                    start = 144;
                                    end = 191;
                                    break;
                                case "THURSDAY":
                                    start = 192;
                                    end = 239;
                                    break;
                                case "FRIDAY":
                                    start = 240;
                                    end = 287;
                                    break;
                                case "SATURDAY":
                                    start = 288;
                                    end = 335;
                                    break;
                                case "HOLIDAY":
                                    start = 336;
                                    end = 383;
                                    break;
                            }


                            int ch = 0;
                            for (int i = start; i <= end; i++)
                            {
                                // A pattern shorter than 48 characters makes Substring throw, and
                                // the catch below then ends the whole dump, including any
                                // statements not yet written.
                                dayOfWeek[i] = Convert.ToInt32(tPattern.Substring(ch, 1));
                                ch++;

                                // Only '1' slots produce a statement. When several triggers mark
                                // the same slot, the one written last wins.
                                if (dayOfWeek[i] == 1)
                                {
                                    string cmd = string.Format("UPDATE DB_TRIGGER_T SET triggerFunc='{0}' WHERE triggerTime={1};\n", tts.TriggerTermMap.TriggerID, i);
                                    sw.Write(cmd);

                                }

                            }
                        }
                    }

                }

            }
            catch (Exception x)
            {
                Log.Error("DumpTrigger2SQLite:" + x.ToString());
                
            }
            finally
            {
                
            }
        }

        public void TriggerCleanSync(int triggerID, string terminalID, syncType stype)
        {
            // The same timestamp is used for both calls, so the cleanup applies the same cut-off
            // that the unsync step used.
            DateTime dt = System.DateTime.UtcNow;

            Log.Info(string.Format("userid :{0} terminalid: {1} ",triggerID,terminalID));
            m_trig.TriggerUnsync((AccessManagerCore.SyncType)stype, terminalID, triggerID, dt);
            m_trig.CleanTriggerSync((AccessManagerCore.SyncType)stype, terminalID, dt);
        }

        /// <summary>
        /// Queues an ADD sync for every stored trigger of the terminal, so a newly registered
        /// terminal receives its full trigger set.
        /// </summary>
        public void AddTriggerSyncSlaveReg(string terminalID)
        {
            IList<TriggerTermMap> ttMaps;
            ttMaps = m_trig.GetTriggerTermBySearchOption(terminalID);
            foreach (TriggerTermMap tt in ttMaps)
            {
                m_trig.ManualtriggerSyncToTerminal(tt.TriggerID, terminalID, Common.Sync_Status.NEW);
            }
        }
    }
}
