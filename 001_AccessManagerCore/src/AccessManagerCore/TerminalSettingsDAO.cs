/*
 * Reads and writes terminal group settings with NHibernate and queues general-setting sync records
 * for the group's terminals. Each writing method runs in a transaction that commits on success and
 * otherwise rolls back, logs and rethrows. SaveOrUpdate and Update also call SyncToTerminals
 * inside that same transaction, so the settings change and its sync rows commit or roll back
 * together; Save and Delete write no sync rows. The lookups return the first matching row or null.
 * getTerminalTimeZone combines a terminal lookup through TerminalDAO with a group lookup here to
 * resolve a TimeZoneInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using log4net;

namespace AccessManagerCore
{
    /// <summary>
    /// Data access for terminal group settings. Every public method opens its own session and
    /// closes it in its finally block.
    /// </summary>
    public class TerminalSettingsDAO : BaseDAO
    {
        /// <summary>
        /// Ordinals run from DISABLE = 0 to LUNCHINOUT = 6 in declaration order, so inserting or
        /// moving a member shifts the number of every member after it.
        /// </summary>
        public enum Apb_Method
        {
            DISABLE,
            AUTOINOUT,
            RES1,
            REJECT,
            RES2,
            APB,
            LUNCHINOUT
           
        }

        

        public TerminalSettingsDAO(NHibernate.ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;

        }

        /// <summary>
        /// Takes the factory from an nHibernateSession. Whichever constructor built this object,
        /// getTerminalTimeZone still uses nHibernateSession.Instance for its TerminalDAO.
        /// </summary>
        public TerminalSettingsDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;

        }

        /// <summary>
        /// Adds a GENERAL_SETTING TerminalSyncMap for each terminal of the group that has none yet,
        /// all stamped with the same UTC time. It uses the caller's session and neither flushes nor
        /// commits, so the rows persist only when the caller's transaction commits. Example: group
        /// 4 has terminals A and B and only A already has a GENERAL_SETTING row, so one row, for B,
        /// is saved. A group with no terminals saves nothing.
        /// </summary>
        private void SyncToTerminals(ISession session, int termGroupID)
        {
            System.Collections.Generic.List<TerminalSyncMap> newSyncLogList = new System.Collections.Generic.List<TerminalSyncMap>();
            System.DateTime oDate = System.DateTime.Now.ToUniversalTime();
            System.Collections.Generic.IList<TerminalMap> oTerminalList = null;
            string qString = string.Format("FROM TerminalMap WHERE TerminalGroupID={0}", termGroupID);
            IQuery query = session.CreateQuery(qString);
            oTerminalList = query.List<TerminalMap>();

            //check the existing not dispatched sync log
            System.Collections.Generic.IList<TerminalSyncMap> oSynList = new System.Collections.Generic.List<TerminalSyncMap>();
            foreach (TerminalMap oTerm in oTerminalList)
            {
                // The existing-row check matches on terminal and sync type only, so any row of
                // that type suppresses a new one whatever its other fields hold.
                // RemoveSyncByTermSyncType clears such rows.
                qString = string.Format("FROM TerminalSyncMap WHERE syncType={0} and TerminalID=:terminalId", (int)SyncType.GENERAL_SETTING);

                IQuery q = session.CreateQuery(qString);
                q.SetParameter("terminalId", oTerm.TerminalID);
                oSynList = q.List<TerminalSyncMap>();
                if (oSynList.Count <= 0)
                {
                    newSyncLogList.Add(new TerminalSyncMap(oTerm.TerminalID, SyncType.GENERAL_SETTING, oDate));
                }

            }

            foreach (TerminalSyncMap syncLog in newSyncLogList)
            {
                session.Save(syncLog);
            }

        }

        /// <summary>
        /// Inserts the settings without queueing terminal sync rows, unlike SaveOrUpdate and
        /// Update.
        /// </summary>
        public void Save(TerminalSettingsMap ts)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            session.Save(ts);
                            // session.Transaction is the transaction begun above. On any failure
                            // it is rolled back and the exception is rethrown to the outer catch,
                            // which logs it and rethrows again with throw, so callers receive the
                            // original exception.
                            session.Transaction.Commit();
                        }
                        catch (Exception)
                        {
                            session.Transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO Save() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }
            }
        }

        public void SaveOrUpdate(TerminalSettingsMap ts)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            session.SaveOrUpdate(ts);
                            // Runs before Commit so the sync rows join this transaction. If
                            // SyncToTerminals throws, the settings write is rolled back too.
                            SyncToTerminals(session, ts.Terminal_GroupID);
                            session.Transaction.Commit();
                        }
                        catch (Exception)
                        {

                            session.Transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO Save() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }
            }
        }

        public void Update(TerminalSettingsMap ts)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {

                            // Attaches ts as an existing row. As in SaveOrUpdate, sync rows for
                            // Terminal_GroupID are queued in the same transaction.
                            session.Update(ts);
                            SyncToTerminals(session, ts.Terminal_GroupID);
                            session.Transaction.Commit();

                        }
                        catch (Exception)
                        {

                            session.Transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO Update() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }

            }
        }

        /// <summary>
        /// Deletes only the settings row. Sync rows already queued for the group's terminals
        /// remain.
        /// </summary>
        public void Delete(TerminalSettingsMap ts)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {

                            session.Delete(ts);
                            session.Transaction.Commit();

                        }
                        catch (Exception)
                        {

                            session.Transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO Delete() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }

            }
        }

        public void DeleteByName(string pTerminal_Group)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {

                            // An HQL bulk delete runs straight against the database: it removes
                            // every row with that group name, loads no entities and cascades
                            // nothing. The affected-row count returned by ExecuteUpdate is
                            // discarded.
                            string queryString = "delete from TerminalSettingsMap WHERE Terminal_Group = :terminalGroup";
                            IQuery query = session.CreateQuery(queryString);
                            query.SetString("terminalGroup", pTerminal_Group);
                            query.ExecuteUpdate();
                            session.Transaction.Commit();

                        }
                        catch (Exception)
                        {

                            session.Transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO DeleteByName() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();

                }

            }
        }

        /// <summary>
        /// Returns the first row with that group name, or null when none matches. With several
        /// matches the query has no ORDER BY, so the database decides which comes first. The return
        /// inside try still runs finally, so the session is closed before the caller gets the
        /// entity, and any lazily mapped association on it cannot be loaded afterwards.
        /// </summary>
        public TerminalSettingsMap GetTerminalSettingByTerminalGroup(string pTerminalGroup)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    IQuery q = session.CreateQuery("FROM TerminalSettingsMap WHERE Terminal_Group=:terminalGroup");
                    q.SetString("terminalGroup", pTerminalGroup);
                    IList<TerminalSettingsMap> ret = q.List<TerminalSettingsMap>();
                    if (ret.Count > 0)
                    {
                        return ret[0];
                    }


                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO GetTerminalSettingByTerminalGroup Delete() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same first-row-or-null rule as the group-name lookup, matching
        /// access_server_ip instead of the group name.
        /// </summary>
        public TerminalSettingsMap GetTerminalSettingByTerminalGroupByIPAddress(string pIPAddress)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    IQuery q = session.CreateQuery("FROM TerminalSettingsMap WHERE access_server_ip=:ipAddress");
                    q.SetString("ipAddress", pIPAddress);
                    IList<TerminalSettingsMap> ret = q.List<TerminalSettingsMap>();
                    if (ret.Count > 0)
                    {
                        return ret[0];
                    }


                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO GetTerminalSettingByTerminalGroupByIPAddress ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the same query as GetTerminalSettingByTerminalGroup and so returns the same row.
        /// </summary>
        public TerminalSettingsMap GetTerminalSettingByTerminalGroupByTerminalGroup(string pTerminalGroup)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    IQuery q = session.CreateQuery("FROM TerminalSettingsMap WHERE Terminal_Group =:terminalGroup");
                    q.SetString("terminalGroup", pTerminalGroup);
                    IList<TerminalSettingsMap> ret = q.List<TerminalSettingsMap>();
                    if (ret.Count > 0)
                    {
                        return ret[0];
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO GetTerminalSettingByTerminalGroupByIPAddressAndTerminalGroup ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }
            }

            return null;
        }

        public TerminalSettingsMap GetTerminalSettingByTerminalGroupID(int pID)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    // pID is an int, so the concatenated HQL contains only its decimal digits and
                    // sign; 12 gives Terminal_GroupID=12.
                    string qry = "FROM TerminalSettingsMap WHERE Terminal_GroupID=" + pID;

                    IQuery q = session.CreateQuery(qry);
                    IList<TerminalSettingsMap> ret = q.List<TerminalSettingsMap>();
                    if (ret.Count > 0)
                    {
                        return ret[0];
                    }


                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO GetTerminalSettingByTerminalGroupID() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// Reports whether a settings row already uses this group name. With no IP, every row with
        /// the name counts. With an IP, rows whose access_server_ip equals it are excluded, so a
        /// record does not clash with itself. Example: with one row (Lobby, IP X), checking Lobby
        /// with IP X gives false, with IP Y gives true, and with null or empty gives true. Under
        /// SQL null rules, a row whose access_server_ip is NULL never passes the != test.
        /// </summary>
        public bool CheckTerminalGroupNameExists(string pTerminalGroup, string pIPAddress) 
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                string queryString;
                bool retVal = false;
                try
                {
                    if (string.IsNullOrEmpty(pIPAddress))
                    {
                        queryString = "FROM TerminalSettingsMap WHERE Terminal_Group =:terminalGroup ";
                    }
                    else
                    {
                        queryString = "FROM TerminalSettingsMap WHERE Terminal_Group =:terminalGroup and access_server_ip !=:ipAddress ";
                    }

                    IQuery q = session.CreateQuery(queryString);
                    q.SetString("terminalGroup", pTerminalGroup);
                    // The parameter is bound only when the query text above declares it;
                    // NHibernate rejects binding a named parameter the query lacks.
                    if (!string.IsNullOrEmpty(pIPAddress))
                    {
                        q.SetString("ipAddress", pIPAddress);
                    }
                    IList<TerminalSettingsMap> ret = q.List<TerminalSettingsMap>();
                    if (ret.Count > 0)
                    {
                        retVal = true;
                    }
                    else 
                    {
                        retVal = false;
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO GetTerminalSettingByTerminalGroupByIPAddressAndTerminalGroup ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }

                return retVal;
            }
            
        }

        public IList<TerminalSettingsMap> GetAllTerminalSetting()
        {
            IList<TerminalSettingsMap> ret = new List<TerminalSettingsMap>();
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    IQuery q = session.CreateQuery("FROM TerminalSettingsMap");
                    // On failure the exception is rethrown, so the empty list assigned above is
                    // never returned. An empty table yields an empty list.
                    ret = q.List<TerminalSettingsMap>();


                }
                catch (Exception ex)
                {
                    Log.Error("TerminalSettingsDAO GetAllTerminalSetting Delete() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();
                }

                return ret;
            }
           
        }

        /// <summary>
        /// Maps a terminal serial to its group's time zone. The terminal is found through a
        /// separate TerminalDAO, and its TerminalGroupID picks the settings row. The stored
        /// timezone text means UTC when it reads NO TIMEZONE in any letter case; otherwise it is
        /// passed to FindSystemTimeZoneById. An unknown zone ID throws TimeZoneNotFoundException,
        /// and a group without settings leaves termSetting null and throws NullReferenceException.
        /// Either way the error is logged and rethrown, so the UTC default is never returned on
        /// failure.
        /// </summary>
        public TimeZoneInfo getTerminalTimeZone(string pTerminalSN)
        {
            TimeZoneInfo ret;
            TerminalDAO terminalDao = new TerminalDAO(nHibernateSession.Instance);
            TerminalMap termMap;
            TerminalSettingsMap termSetting;

            ret = TimeZoneInfo.Utc; //default to UTC
            try
            {
                termMap = terminalDao.getTerminalByTerminalID(pTerminalSN);
                termSetting = GetTerminalSettingByTerminalGroupID(termMap.TerminalGroupID);
                if (termSetting.timezone.ToUpper() == "NO TIMEZONE")
                {
                    ret = TimeZoneInfo.Utc;
                }
                else
                {
                    ret = TimeZoneInfo.FindSystemTimeZoneById(termSetting.timezone);
                }

            }
            catch (Exception ex)
            {
                Log.Error("TerminalSettingsDAO getTerminalTimeZone() ERROR:" + ex.ToString());
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Bulk-deletes every TerminalSyncMap row for the terminal with the given sync type, in its
        /// own transaction. With GENERAL_SETTING it removes what SyncToTerminals checks for, so the
        /// next SaveOrUpdate or Update of the group queues a fresh row for that terminal. psynctype
        /// enters the HQL as its integer value.
        /// </summary>
        public void RemoveSyncByTermSyncType(string terminal_Id, SyncType psynctype)
        {
            using (ISession session = this.m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {

                            string queryString = string.Format("delete from TerminalSyncMap WHERE TerminalID = :terminalId and syncType={0}", (int)psynctype);
                            IQuery query = session.CreateQuery(queryString);
                            query.SetString("terminalId", terminal_Id);
                            query.ExecuteUpdate();
                            session.Transaction.Commit();

                        }
                        catch (Exception)
                        {

                            session.Transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("TermianlDAO RemoveSettingsSync() ERROR:" + ex.ToString());
                    throw;
                }
                finally
                {
                    session.Close();

                }

            }
        }

    }
}
