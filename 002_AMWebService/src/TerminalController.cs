/*
 * Manages registered terminal records through TerminalDAO, covering registration, updates, status
 * changes, deletion and lookups. Most lookups match the TerminalSN column, even where the
 * parameter is named terminalID, and only the first match is used. Status strings ('registration',
 * 'online', 'busy') and the dmode value 'master' drive IsMaster and IsMasterBusy.
 * getTerminalSettings finds settings by access server IP and converts them, looking up an Olson
 * zone name for the Windows time zone in a local SQL Server Compact config database. The remaining
 * methods forward sync and RID handling to the DAO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using AccessManagerCore;
using System.Net.NetworkInformation;
using System.Data;
using System.Data.SqlServerCe;
using findMeFAMII.BelsanixAccess;


namespace AMWebService
{
	public class TerminalController : BaseController
	{
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// File name that commonFolder is joined with to form controlDatabaseFile, which
        /// GetConfigConnectionString uses.
        /// </summary>
        private const String Control_DB = "AccessManager_Config"; // config database file name
        private TerminalDAO m_term;
        /// <summary>
        /// Kept so Add and removeTerminalSettingSync can build their own DAOs on the same session.
        /// </summary>
        private nHibernateSession m_nSession;

        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_term.Dispose();
			}
		}

        public TerminalController(nHibernateSession nSession)
		{
            m_nSession = nSession;
			m_term = new TerminalDAO(nSession.SessionFactory);
		}
        /// <summary>
        /// Releases the DAO directly, without going through Dispose(bool).
        /// </summary>
        public void Close()
        {
            m_term.Dispose();
        }
		/// <summary>
		/// Returns the stored sync type cast to syncType, or NONE when the terminal has no sync
		/// record.
		/// </summary>
		public syncType getSync(String terminalID)
		{
			TerminalSyncMap tsMap = m_term.getSyncData(terminalID);

			if(tsMap != null)
			{
				return (syncType)tsMap.syncType;
			}
			else
				return syncType.NONE;
		}
		/// <summary>
		/// Copies the terminal and its status into a new record marked 'registration', with the
		/// given mode and terminal group ID. It then saves the record and stores the terminal user
		/// UID. It returns true only when both calls succeed; otherwise the exception propagates.
		/// </summary>
		public Boolean Add(Terminal term, String tmode, int term_grp_id)
		{
			Boolean rt = false;

			TerminalMap tm = new TerminalMap();
			tm.TerminalID = term.terminalID;
			tm.TerminalGroup = term.terminalGroup;  

            tm.TerminalGroupID = term_grp_id;
			
            tm.TerminalName = term.terminalName;
			tm.TerminalIP = term.terminalIP;
			tm.TerminalSN = term.terminalSN;
			tm.TerminalType = term.terminalType;
			tm.RegisteredUser = term.terminalStatus.registeredUsers;
			tm.MaxUser = term.terminalStatus.maximumUsers;
            tm.TerminalModel = term.terminalStatus.modelNumber;
            tm.MaxAutomatchUser = term.terminalStatus.maximumAutomatchUsers;
            tm.Description = term.terminalStatus.description;
            tm.FirmwareVersion = term.terminalStatus.firmwareVersion;
            tm.FAMVersion = term.terminalStatus.FAMVersion;
			tm.dmode = tmode;

            tm.CurrentStatus = "registration";

			try
			{
				m_term.AddTerminal(tm);
				TerminalUserDAO usr = new TerminalUserDAO(m_nSession);

                usr.saveTerminalUserUid(term.terminalID, term.terminalName);
				rt = true;
			}
			catch(Exception e)
			{
				throw e;
			}

			return rt;
		}

        /// <summary>
        /// Refreshes name, IP, user counts, description and versions on the first record with this
        /// serial number. It returns false without writing when no record matches.
        /// </summary>
        public Boolean Update(Terminal term)
        {
            Boolean rt = false;

            IList<TerminalMap> tList = m_term.RetrieveEquals<TerminalMap>("TerminalSN", term.terminalSN);

            if (tList.Count > 0)
            {
                TerminalMap terminal = tList[0];

                terminal.TerminalName = term.terminalName;
                terminal.TerminalIP = term.terminalIP;
                terminal.RegisteredUser = term.terminalStatus.registeredUsers;
                terminal.MaxUser = term.terminalStatus.maximumUsers;
                terminal.MaxAutomatchUser = term.terminalStatus.maximumAutomatchUsers;
                
                // sometimes the busy status may take a while to get updated up to the info.htm page
                // we will ignore to update even if its an empty or "" info is sent
                if (!String.IsNullOrEmpty(term.terminalStatus.modelNumber))
                {
                    terminal.TerminalModel = term.terminalStatus.modelNumber;
                }
                terminal.Description = term.terminalStatus.description;
                terminal.FirmwareVersion = term.terminalStatus.firmwareVersion;
                terminal.FAMVersion = term.terminalStatus.FAMVersion;
                // Local time is used here and in the other status updates, unlike the UTC
                // timestamps used for sync cleanup.
                terminal.last_update = DateTime.Now;

                try
                {
                    m_term.UpdateTerminal(terminal);
                    rt = true;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            
            return rt;
        }

        /// <summary>
        /// Sets the free-form status string, e.g. 'busy', which IsMasterBusy reads.
        /// </summary>
        public Boolean UpdateStatus(String terminalID, String status)
        {
            Boolean rt = false;

            IList<TerminalMap> tList = m_term.RetrieveEquals<TerminalMap>("TerminalSN", terminalID);

            if (tList.Count > 0)
            {
                TerminalMap terminalMap = tList[0];

                terminalMap.CurrentStatus = status;
                terminalMap.last_update = DateTime.Now;
                try
                {
                    m_term.UpdateTerminal(terminalMap);
                    rt = true;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return rt;
        }

        /// <summary>
        /// Deletes the first record with this serial number and returns false when none exists.
        /// </summary>
        public Boolean Delete(String terminalID)
        {
            Boolean rt = false;

            IList<TerminalMap> tList = m_term.RetrieveEquals<TerminalMap>("TerminalSN", terminalID);

            if (tList.Count > 0)
            {
                TerminalMap term = tList[0];

                try
                {
                    m_term.DeleteTerminal(term);
                    rt = true;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return rt;
        }
        public int getTerminalCount()
        {
            // All terminal records are loaded only to count them.
            IList<TerminalMap> tSet = m_term.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
            return tSet.Count;
        }

		public Boolean IsRegistered(String terminalID)
		{
			Boolean rt = false;

            if (m_term.TerminalExists(terminalID))
            {
                rt = true;
            }

			return rt;
		}
		/// <summary>
		/// True only when the first record with this serial number has dmode exactly 'master'; the
		/// comparison is case-sensitive.
		/// </summary>
		public Boolean IsMaster(String terminalID)
		{
			Boolean rt = false;

			IList<TerminalMap> tList = m_term.RetrieveEquals<TerminalMap>("TerminalSN", terminalID);
                    			
			if(tList.Count > 0)
			{
				TerminalMap term = tList[0];
				if(term.dmode == "master")
				{
					rt = true;
				}
			}

			return rt;
		}

		/// <summary>
		/// Only the first master record is checked. A master that is still in 'registration' counts
		/// as busy, just like 'busy'.
		/// </summary>
		public Boolean IsMasterBusy()
		{
			Boolean rt = false;

			IList<TerminalMap> tList = m_term.RetrieveEquals<TerminalMap>("dmode", "master");
                    			
			if(tList.Count > 0)
			{
				TerminalMap term = tList[0];
                if (term.CurrentStatus == "busy" || term.CurrentStatus == "registration")
				{
					rt = true;
				}
			}

			return rt;

		}
        public void InitAccessManager()
        {
            
            // creating the unique ID (RID) used by the terminal when syncing with AMWS
            m_term.ResetAllRIDCounters(); // reset all RIDs for Terminal already in the database
        }

        /// <summary>
        /// Completes registration by setting RegStatus to 'reg_ok' and status to 'online'. This
        /// moves the terminal out of the 'registration' state that Add set and IsMasterBusy treats
        /// as busy.
        /// </summary>
        public Boolean confirmReg(String terminalID)
        {
            Boolean rt = false;

            IList<TerminalMap> tList = m_term.RetrieveEquals<TerminalMap>("TerminalSN", terminalID);

            if (tList.Count > 0)
            {
                TerminalMap term = tList[0];
                term.RegStatus = "reg_ok";
                term.CurrentStatus = "online";
                term.last_update = DateTime.Now;
                try
                {
                    m_term.UpdateTerminal(term);
                    rt = true;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return rt;
        }
        /// <summary>
        /// Returns null both when no settings match the IP and when the lookup throws; the
        /// exception is not logged.
        /// </summary>
        public String getTerminalGroup(String serverIP)
        {            
            try
            {
                IList<TerminalSettingsMap> tList = m_term.RetrieveEquals<TerminalSettingsMap>("access_server_ip", serverIP);
                if (tList.Count > 0)
                {
                    // currently we can config only one group. Take first one if more than one record is retrieved.	
                    return tList[0].Terminal_Group;
                }
            }
            catch (Exception e)
            {
                String msg = e.ToString();
            }
            return null;
        }
        /// <summary>
        /// Tries each server IP in list order and returns the first matching settings record. It
        /// returns null when none match, when the list is empty, or when a lookup throws; the error
        /// is logged.
        /// </summary>
        public TerminalSettingsMap getTerminalSettingsMap(ArrayList serverIPList)
        {
            IList<TerminalSettingsMap> tList = null;
            
            try
            {
                for (int i = 0; i < serverIPList.Count; i++)
                {
                    tList = m_term.RetrieveEquals<TerminalSettingsMap>("access_server_ip", serverIPList[i].ToString());
                    if (tList.Count > 0)
                    {
                        return tList[0];
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Terminal getTerminalSettings Error:" + e.ToString());
                tList = null;
            }
            return null;
        }

        /// <summary>
        /// Same search as getTerminalSettingsMap, but the match is converted to the terminal-facing
        /// TerminalSetting.
        /// </summary>
        public TerminalSetting getTerminalSettings(ArrayList serverIPList)
        {
           

            IList<TerminalSettingsMap> tList = null;
            try
            {
                for (int i = 0; i < serverIPList.Count; i++)
                {
                    tList = m_term.RetrieveEquals<TerminalSettingsMap>("access_server_ip", serverIPList[i].ToString());
                    if (tList.Count > 0)
                    {
                        TerminalSettingsMap termsettingMap = tList[0];
                        return AssignTerminalSetting(termsettingMap);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Terminal getTerminalSettings Error:" + e.ToString());
                tList = null;
            }
            return null;


        }        
		/// <summary>
		/// Any non-zero sntp_enable means enabled, userCount is set to 0, and apb_method is cast
		/// straight to ApbMethod. The time zone goes through getOlsonTimeZone, which opens the
		/// config database on every call.
		/// </summary>
		private TerminalSetting AssignTerminalSetting(TerminalSettingsMap termsettingMap)
        {
            TerminalSetting ts = new TerminalSetting();			
            ts.agentPort = termsettingMap.agent_port;
            ts.agentEndpoint = termsettingMap.agent_end_point;
            ts.agentIP = termsettingMap.agent_server_ip;
            ts.agentMagic = termsettingMap.magic_str;
            ts.sntpEnable = (termsettingMap.sntp_enable == 0) ? false : true;
            ts.sntpServer = termsettingMap.sntp_server;
            ts.userCount = 0;
            ts.apbMethod = (ApbMethod)termsettingMap.apb_method;
            ts.timezone = this.getOlsonTimeZone(termsettingMap.timezone);

            return ts;
        }
        /// <summary>
        /// Errors are logged and swallowed, and the settings DAO is disposed in finally either way.
        /// </summary>
        public void removeTerminalSettingSync(String terminalID)
        {
            TerminalSettingsDAO settingDAO = null;
            try
            {
                settingDAO = new TerminalSettingsDAO(m_nSession);
                settingDAO.RemoveSyncByTermSyncType(terminalID, AccessManagerCore.SyncType.GENERAL_SETTING);
            }
            catch (Exception e)
            {
                Log.Error("Terminal.cs  removeTerminalSettingSync(string terminalID) error:" + e.ToString());
            }
            finally
            {
                if (settingDAO != null)
                    settingDAO.Dispose();
            }

        }
        /// <summary>
        /// Builds the connection string from controlDatabaseFile under the common application data
        /// folder.
        /// </summary>
        private static String GetConfigConnectionString()
        {
            return "Data Source= " + controlDatabaseFile + "; Max Buffer Size=1024;Persist Security Info=False;";
        }

        /// <summary>
        /// Finds the access_timezone row whose StandardName equals the Windows zone name, passed as
        /// a parameter, and returns its ZoneName. It returns 'NO TIMEZONE' when no row matches or
        /// any error occurs.
        /// </summary>
        String getOlsonTimeZone(String pwinTimezone)
        {
            
            // SQL Server Compact needs this AppDomain flag set before it will open a connection
            // inside a web-hosted process.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            SqlCeConnection appConfigCon = null; ;
            String olsonZoneName = null;
          
            try
            {
                appConfigCon = new SqlCeConnection(GetConfigConnectionString());
                appConfigCon.Open();

                string selectStr = "select * from access_timezone where StandardName = @WinZoneName";
                SqlCeCommand cmd = new SqlCeCommand(selectStr, appConfigCon);
                SqlCeParameter timezone = new SqlCeParameter("@WinZoneName", SqlDbType.NVarChar, 200);
                timezone.Value = pwinTimezone;
                cmd.Parameters.Add(timezone);

                DataTable dataTable = new DataTable();
                SqlCeDataAdapter reciever = new SqlCeDataAdapter(cmd);
                reciever.Fill(dataTable);

                if (dataTable.Rows.Count >= 1)
                {
                    // If several rows match, the first row's ZoneName is used.
                    olsonZoneName = dataTable.Rows[0]["ZoneName"].ToString();
                }
                else
                {
                    olsonZoneName = "NO TIMEZONE";
                    
                }

            }
            catch (Exception excep)
            {
                Log.Error("Error getting Olson timezone:" + excep.ToString());
                olsonZoneName = "NO TIMEZONE";
            }
            finally
            {
                appConfigCon.Close();
            }
            return olsonZoneName;
        }
        public void unsync(String terminalID, SyncType stype, DateTime tm)
        {
            m_term.UnSync(terminalID, stype, tm);
        }

        /// <summary>
        /// Static fields initialize in textual order, so commonFolder is set before
        /// controlDatabaseFile reads it.
        /// </summary>
        private static String commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Belsanix\AccessManager";
        private static String controlDatabaseFile = commonFolder + @"\" + Control_DB;



        public String getTerminalWinTimezoneInfo(String pTerminalSN)
        {
            // Returns the stored Windows time zone name for the serial number; getOlsonTimeZone
            // can turn it into an Olson name.
            String win_timezone = m_term.getTerminalTimeZone(pTerminalSN);
            return win_timezone;
        }

        /// <summary>
        /// Forwards to the DAO's InitRID with the given uid; InitRIDMerging below does the same for
        /// its DAO method.
        /// </summary>
        public void InitRID(int uid)
        {
            m_term.InitRID(uid);
        }
        public void InitRIDMerging(int uid)
        {
            m_term.InitRIDMerging(uid);
        }
        public void SyncMergePackagetoTerminal()
        {
            m_term.SyncMergeRegistrationPackage();
        }
    }
	
}
