/*
 * Reads and writes system configuration through NHibernate. It covers numeric settings keyed by
 * ConfigType, the single APB configuration row, and a maintenance flag kept in an XML file. Each
 * constructor fixes a session factory and opens one long-lived session in m_Session, which the APB
 * methods share. Save, Update, Delete, getValue and setAutoSyncStatus instead each open a session
 * of their own and close it in a finally block. UpdateAPB pushes a changed APB row outward in a
 * set order: first the row itself, then the group-0 event APB logs, then every terminal setting.
 * Errors are logged through Log.Error and, except in the event log step, rethrown.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using AccessManagerCore;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Xml;

namespace AccessManagerCore
{
    public class ConfigDAO : BaseDAO
    {
        /// <summary>
        /// Takes an existing factory; the session opened here becomes m_Session, which SaveAPB,
        /// UpdateAPB and getAPBConfig use.
        /// </summary>
        public ConfigDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Borrows only the factory from the given nHibernateSession; this DAO still opens a
        /// separate session of its own.
        /// </summary>
        public ConfigDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        public ConfigDAO()
        {
            // Builds a fresh nHibernateSession with the default database timeout, used here only
            // to obtain its factory.
            nHibernateSession n = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_SessionFactory = n.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        #region -- APB Configuration --
        public void SaveAPB(APBConfigMap APBMap)
        {
            ISession s = m_Session;

            // Runs on the shared m_Session; on failure the transaction is rolled back, the error
            // is logged and the exception is rethrown.
            try
            {
                s.BeginTransaction();
                s.Save(APBMap);
                s.Transaction.Commit();
            }
            catch (Exception e)
            {
                s.Transaction.Rollback();
                Log.Error(String.Format("ConfigDAO SaveAPB() ERROR:{0}", e.ToString()));
                throw e;
            }

        }

        public void UpdateAPB(APBConfigMap APBMap)
        {
            ISession s = m_Session;

            // Step 1 persists the APB row; a failure here rolls back and rethrows, so the event
            // log and terminal steps never run.
            try
            {
                s.BeginTransaction();
                s.Update(APBMap);
                s.Transaction.Commit();
            }
            catch (Exception e)
            {
                s.Transaction.Rollback();
                Log.Error(String.Format("ConfigDAO UpdateAPB() APB Config ERROR:{0}", e.ToString()));
                throw e;
            }

            #region to Event APB Logs for APBTYPE and Lunch IN OUT
            try
            {
                s.BeginTransaction();
                // Step 2 copies the type, lunch times and auto-reset fields onto every event APB
                // log row whose APB_GroupID is 0, as one bulk HQL update.
                string sql = "UPDATE EventAPBLogMap SET APB_Type=:APB_Type, Lunch_IN=:LunchIN , Lunch_OUT=:LunchOUT,ResetTime=:AutoResetTime , ResetEnable= :AutoResetEnable WHERE APB_GroupID=0";
                IQuery query = s.CreateQuery(sql);
                query.SetParameter("APB_Type", APBMap.APB_Type);
                query.SetParameter("LunchIN", APBMap.APB_LunchIN);
                query.SetParameter("LunchOUT", APBMap.APB_LunchOUT);
                query.SetParameter("AutoResetTime", APBMap.APB_AutoResetTime);
                query.SetParameter("AutoResetEnable", APBMap.APB_AutoResetEnable);
                query.ExecuteUpdate();
                s.Transaction.Commit();
                s.Flush();
            }
            catch (Exception e)
            {
                // Failures in this step are logged but not rethrown, so the terminal update below
                // still runs.
                s.Transaction.Rollback();
                Log.Error(String.Format("ConfigDAO UpdateAPB() APB Event Log ERROR:{0}", e.ToString()));
            }

            #endregion


            /* Update all terminal setting */
            #region to update terminal setting
            TerminalSettingsDAO TMDAO = new TerminalSettingsDAO(nHibernateSession.Instance);
            // Step 3 goes through its own TerminalSettingsDAO over nHibernateSession.Instance
            // rather than m_Session, writing the APB type as an integer into each terminal's
            // apb_method.
            IList<TerminalSettingsMap> listTMap = new List<TerminalSettingsMap>();
            try
            {
                listTMap = TMDAO.GetAllTerminalSetting();
                foreach (TerminalSettingsMap map in listTMap)
                {
                    map.apb_method = (int)APBMap.APB_Type;
                    TMDAO.Update(map);    
                }
               
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO UpdateAPB() APB Event Log ERROR:{0}", e.ToString()));
                throw e;
            }
            finally
            {
                // Disposed whether or not the loop completed.
                TMDAO.Dispose();
            }

            #endregion
            

        }

        /// <summary>
        /// Treats APBConfigMap as a single-row table: returns the first row the query yields, or
        /// null when the table is empty; query errors are logged and rethrown.
        /// </summary>
        public APBConfigMap getAPBConfig()
        {
            IList<APBConfigMap> APBList = new List<APBConfigMap>();
            ISession s = m_Session;
            APBConfigMap rmap = null;

            try
            {
                string sql = "FROM APBConfigMap";
                IQuery query = s.CreateQuery(sql);
                APBList = query.List<APBConfigMap>();
                if (APBList.Count > 0)
                    rmap = APBList[0];

            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO getAPBConfig() ERROR:{0}", e.ToString()));
                throw e;
            }

            return rmap;
        }

        #endregion
        

        /// <summary>
        /// Loads the row whose id is the enum value, overwrites Value and saves through
        /// Update(ConfigMap), which uses a fresh session; if no row exists, map is null and setting
        /// Value throws.
        /// </summary>
        public void Update(ConfigType pType, int pValue)
        {
            ConfigMap map = getConfigMap(pType);
            map.Value = pValue;
            this.Update(map);
        }


        /// <summary>
        /// Uses a session of its own rather than m_Session; the finally closes that session.
        /// </summary>
        public void Save(ConfigMap cmap)
        {
            ISession s = m_SessionFactory.OpenSession();
            try
            {
                // The inner catch rolls back and rethrows so the outer catch can log; the using
                // block disposes the transaction either way.
                using (s.BeginTransaction())
                {
                    try
                    {
                        s.Save(cmap);
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO Save() ERROR:{0}", e.ToString()));
                throw e;
            }
            finally
            {
                s.Close();
            }
        }

        /// <summary>
        /// Same shape as Save: per-call session, inner rollback, outer log and rethrow, close in
        /// finally.
        /// </summary>
        public void Update(ConfigMap cmap)
        {
            ISession s = m_SessionFactory.OpenSession();
            try
            {
                using (s.BeginTransaction())
                {
                    try
                    {
                        s.Update(cmap);
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO Update() ERROR:{0}", e.ToString()));
                throw e;
            }
            finally
            {
                s.Close();
            }
        }

        /// <summary>
        /// Deletes with the same per-call session and rollback pattern as Save and Update.
        /// </summary>
        public void Delete(ConfigMap cmap)
        {
            ISession s = m_SessionFactory.OpenSession();
            try
            {
                using (s.BeginTransaction())
                {
                    try
                    {
                        s.Delete(cmap);
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO Delete() ERROR:{0}", e.ToString()));
                throw e;
            }
            finally
            {
                s.Close();
            }
        }

        /// <summary>
        /// Delegates to the base class's generic RetrieveAll with SessionAction.BeginAndEnd.
        /// </summary>
        public IList<ConfigMap> RetrieveAll()
        {
            IList<ConfigMap> clist = this.RetrieveAll<ConfigMap>(SessionAction.BeginAndEnd);
            return clist;
        }

        

        /// <summary>
        /// Looks up the row whose id equals the integer value of ctype and returns its Value. For
        /// example, a ctype of 5 runs FROM ConfigMap WHERE id = 5. A missing row returns 0, which a
        /// caller cannot tell apart from a stored 0.
        /// </summary>
        public int getValue(ConfigType ctype)
        {
            IList<ConfigMap> LocalList = new List<ConfigMap>();
            ISession s = m_SessionFactory.OpenSession();
            int retValue = 0;

            try
            {
                IQuery query = s.CreateQuery(String.Format("FROM ConfigMap WHERE id = {0}", (int)ctype));
                LocalList = query.List<ConfigMap>();
                if (LocalList.Count > 0)
                    retValue = LocalList[0].Value;
            }
            catch (Exception e)
            {
                retValue = 0;
                Log.Error(String.Format("ConfigDAO getValue() ERROR:{0}", e.ToString()));
                throw e;
            }
            finally
            {
                s.Close();
            }
            return retValue;
        }

        /// <summary>
        /// The session opened here is not closed, so the returned entity stays attached to it.
        /// </summary>
        public ConfigMap getConfigMap(ConfigType ctype)
        {
            ISession s = m_SessionFactory.OpenSession();
            ConfigMap retcmap = null;

            retcmap = _getConfigMap(ctype, s);
            return retcmap;
        }

        /// <summary>
        /// Starts from ON, but any stored value is cast straight to AUTOSYNCSTATUS, so an integer
        /// with no matching member comes back as that bare number. When no AutoSync row exists,
        /// reading cmap.Value throws; the exception is logged and rethrown.
        /// </summary>
        public AUTOSYNCSTATUS getAutoSyncStatus() {
            AUTOSYNCSTATUS retStatus = AUTOSYNCSTATUS.ON;
            ISession s = m_SessionFactory.OpenSession();
            ConfigMap cmap = null;

            try {
                cmap = _getConfigMap(ConfigType.AutoSync, s);
                retStatus = (AUTOSYNCSTATUS)Convert.ToInt32(cmap.Value);
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO getAutoSyncStatus() ERROR:{0}", e.ToString()));
                throw e;
            }

            return retStatus;
        }


        /// <summary>
        /// Updates the AutoSync row and flushes its own session, so the change is written.
        /// </summary>
        public void setAutoSyncStatus(AUTOSYNCSTATUS pStatus) {
       
           ISession s = m_SessionFactory.OpenSession();
            ConfigMap cmap = null;

            try {
                // A missing AutoSync row makes cmap null, so the assignment throws before anything
                // is written.
                cmap = _getConfigMap(ConfigType.AutoSync, s);
                cmap.Value = (int)pStatus;
                s.Update(cmap);
                s.Flush();
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO setAutoSyncStatus() ERROR:{0}", e.ToString()));
                throw e;
            }
            finally
            {
                s.Close();
            }
        
        }
        /// <summary>
        /// Reads the maintenance flag as text from app_settings.xml under the data application
        /// path. The XPath picks the value element of the setting named maintenance; if that
        /// element is absent, node is null and InnerText throws.
        /// </summary>
        public string readIsMaintenance()
        {

            string panther_data = SysControlDAO.Data_App_Path();
            string app_settings = Path.Combine(panther_data, "app_settings.xml");

            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external DTDs or entities
            // referenced by the file.
            doc.XmlResolver = null;
            doc.Load(app_settings);


            XmlNode node = doc.SelectSingleNode("/configuration/appSettings/setting[@name='maintenance']/value");
            return node.InnerText.ToString();

        }

        /// <summary>
        /// Replaces the same element's text with constring and saves the whole document back over
        /// the file; the element must already exist.
        /// </summary>
        public void writeIsMaintenance(string constring)
        {
            string panther_data = SysControlDAO.Data_App_Path();
            string app_settings = Path.Combine(panther_data, "app_settings.xml");

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(app_settings);


            XmlNode node = doc.SelectSingleNode("/configuration/appSettings/setting[@name='maintenance']/value");
            node.InnerText = constring;
            doc.Save(app_settings);
        }

        #region -- private function() ---
        /// <summary>
        /// Shared lookup for getConfigMap, getAutoSyncStatus and setAutoSyncStatus. It runs on the
        /// caller's session without closing it and returns the first matching row, or null.
        /// </summary>
        private ConfigMap _getConfigMap(ConfigType pType, ISession pSession)
        {
            IList<ConfigMap> LocalList = new List<ConfigMap>();
            ConfigMap cmap = null;

            try
            {
                IQuery query = pSession.CreateQuery(String.Format("FROM ConfigMap WHERE id = {0}", (int)pType));
                LocalList = query.List<ConfigMap>();
                if (LocalList.Count > 0)
                {
                    cmap = LocalList[0];
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("ConfigDAO _getConfigMap() ERROR:{0}", e.ToString()));
                throw e;
            }
            

            return cmap;
        }
        #endregion

    }
}
