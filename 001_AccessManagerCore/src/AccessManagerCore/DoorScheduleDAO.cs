/*
 * Manages door schedule slot rows for each terminal and the pending sync records that mark which
 * slots a terminal still has to receive. Update and AddManualDoorSync write a TerminalSyncMap and
 * a DoorScheduleSyncMap pair that share one ID, inside the same transaction as the change.
 * RemoveDoorScheduleSync later deletes both records by that ID. DoorScheduleUnsync deletes older
 * pending entries, and CleanDoorScheduleSync calls TerminalDAO.UnSync once none of the matching
 * entries remain. Each public method opens its own session from the factory and closes it in a
 * finally block, logging and rethrowing any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Cfg;
using System.Data.Sql;
using System.Data.SqlClient;
using NHibernate.Linq;
using Iesi.Collections;

namespace AccessManagerCore
{
    public class DoorScheduleDAO : BaseDAO
    {
        /// <summary>
        /// Either constructor only stores the session factory; no session is opened until a method
        /// runs.
        /// </summary>
        public DoorScheduleDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }

        public DoorScheduleDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// Queues a sync record for one time session on one terminal using the caller's session, so
        /// the writes commit or roll back with the caller's transaction. "NEW" and "DELETE" always
        /// queue a record. "UPDATE" queues one only if no pending UPDATE record exists for that
        /// slot and terminal, so repeated edits before a sync leave a single entry. Any other
        /// status queues nothing.
        /// </summary>
        private void SyncToTerminal(ISession session, int timesession, string stat, string terminalID)
        {
            // set timestamp
            List<TerminalSyncMap> _tsmaps = new List<AccessManagerCore.TerminalSyncMap>();

            // One UTC timestamp is shared by both records, so the pair carries the same time.
            DateTime tstamp = DateTime.Now.ToUniversalTime();
            IList<DoorScheduleSyncMap> synmaps = new List<DoorScheduleSyncMap>();

            if (stat == "NEW")
            {
                synmaps.Add(new DoorScheduleSyncMap(timesession, terminalID, stat, tstamp));
                _tsmaps.Add(new TerminalSyncMap(terminalID, SyncType.DOORSCHEDULE_ADD, tstamp));
            }
            else if (stat == "UPDATE")
            {
                IList<DoorScheduleSyncMap>  dsmaps = new List<DoorScheduleSyncMap>();
                // This lookup runs through a separate session opened by
                // getDoorScheduleSyncByTimeSession, not through the caller's session.
                dsmaps = getDoorScheduleSyncByTimeSession(timesession, stat, terminalID);

                if (dsmaps.Count <= 0)
                {
                    synmaps.Add(new DoorScheduleSyncMap(timesession, terminalID, stat, tstamp));
                    _tsmaps.Add(new TerminalSyncMap(terminalID, SyncType.DOORSCHEDULE_UPDATE, tstamp));
                }

            }
            else if (stat == "DELETE")
            {
                synmaps.Add(new DoorScheduleSyncMap(timesession, terminalID, stat, tstamp));
                _tsmaps.Add(new TerminalSyncMap(terminalID, SyncType.DOORSCHEDULE_DELETE, tstamp));
            }

            // The two lists are filled in step, so index x pairs each TerminalSyncMap with its
            // DoorScheduleSyncMap. The terminal record is saved first so that its ID can be copied
            // onto the door schedule record, which is how RemoveDoorScheduleSync finds both
            // records by one ID.
            for (int x = 0; x < _tsmaps.Count; x++)
            {
                session.Save(_tsmaps[x]);
                synmaps[x].ID = _tsmaps[x].ID;
                session.Save(synmaps[x]);
            }
        }

        /// <summary>
        /// Saves the changed slot and, when sync is true, queues an UPDATE record in the same
        /// transaction. On any failure both changes are rolled back, the error is logged and
        /// rethrown, and the session is closed.
        /// </summary>
        public void Update(DoorScheduleMap ds, string terminalID, bool sync)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Update(ds);
                        if (sync)
                        {
                            SyncToTerminal(session, ds.TimeSession, "UPDATE", terminalID);
                        }
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO Update() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Queues an UPDATE sync record for one time session without changing its schedule row, so
        /// an UPDATE entry for that slot becomes pending.
        /// </summary>
        public void AddManualDoorSync(string terminalID, int TimeSessionID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        SyncToTerminal(session, TimeSessionID, "UPDATE", terminalID);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex1)
            {
                Log.Error("AddManualDoorSync Update() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Bulk HQL delete of every schedule row for the terminal, run without a transaction;
        /// generateDefaultDoorSchedule calls it before rebuilding the rows.
        /// </summary>
        private void Delete(string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            string queryString = "";
            try
            {
                queryString = "DELETE FROM DoorScheduleMap WHERE TerminalID = :terminalID";
                IQuery query = session.CreateQuery(queryString);
                query.SetString("terminalID", terminalID);
                query.ExecuteUpdate();
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO Delete() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }


        /// <summary>
        /// Loads every schedule row of every terminal through a session that is opened and closed
        /// within this call.
        /// </summary>
        public IList<DoorScheduleMap> RetrieveAll()
        {
            IList<DoorScheduleMap> dsmaps = this.RetrieveAll<DoorScheduleMap>(SessionAction.BeginAndEnd);
            return dsmaps;
        }

        public IList<DoorScheduleMap> getTerminalDoorSchedule(string terminalID)
        {

            ISession session = m_SessionFactory.OpenSession();
            string queryString = "";
            try
            {
                // Ordered by TimeSession, so a full set of 384 rows comes back as slots 0 to 383
                // in order.
                queryString = "FROM DoorScheduleMap WHERE TerminalID = :terminalID ORDER BY TimeSession";
                IQuery query = session.CreateQuery(queryString);
                query.SetString("terminalID", terminalID);
                IList<DoorScheduleMap> dsmaps = query.List<DoorScheduleMap>();
                return dsmaps;
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO Update() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }
      
        public IList<DoorScheduleSyncMap> getDoorScheduleSync(string status,  string terminalID)
        {

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Returns the pending sync entries for one terminal and status, oldest first by
                // their tm timestamp.
                IQuery query = session.CreateQuery("FROM DoorScheduleSyncMap WHERE terminalID = :terminalID and Status = :status order by tm asc");
                query.SetString("terminalID", terminalID);
                query.SetString("status", status);
                IList<DoorScheduleSyncMap> dsmaps = query.List<DoorScheduleSyncMap>();
                return dsmaps;
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO getDoorScheduleSync() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }

        public IList<DoorScheduleSyncMap> getDoorScheduleSyncByTimeSession(int timesession, string status, string terminalID)
        {

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Same as getDoorScheduleSync but narrowed to one time session; SyncToTerminal
                // uses it to detect an UPDATE that is already pending.
                IQuery query = session.CreateQuery("FROM DoorScheduleSyncMap WHERE terminalID = :terminalID and Status = :status and Timesession='" + timesession + "' order by tm asc");
                query.SetString("terminalID", terminalID);
                query.SetString("status", status);
                IList<DoorScheduleSyncMap> dsmaps = query.List<DoorScheduleSyncMap>();
                return dsmaps;
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO getDoorScheduleSync() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }
      
        public DoorScheduleMap getTerminalDoorSession(int timessession, string terminalID)
        {

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Returns the first matching slot row, or null when the terminal has no row for
                // that time session.
                IQuery query = session.CreateQuery("FROM DoorScheduleMap WHERE TimeSession = " + timessession + " and terminalID = :terminalID");
                query.SetString("terminalID", terminalID);
                IList<DoorScheduleMap> dsmaps = query.List<DoorScheduleMap>();

                if (dsmaps.Count > 0)
                {
                    return dsmaps[0];
                }
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO getDoorScheduleTerm() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }

            return null;
        }
      
        /// <summary>
        /// Deletes the DoorScheduleSyncMap and the TerminalSyncMap that carry the same ID in one
        /// transaction, relying on SyncToTerminal having given both records that ID. If either
        /// delete fails, both are rolled back.
        /// </summary>
        public void RemoveDoorScheduleSync(int sync_id)
        {

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        String queryString = String.Format("delete from DoorScheduleSyncMap WHERE ID = {0}", sync_id);
                        IQuery query = session.CreateQuery(queryString);
                        query.ExecuteUpdate();

                        queryString = String.Format("delete from TerminalSyncMap WHERE ID = {0}", sync_id);
                        query = session.CreateQuery(queryString);
                        query.ExecuteUpdate();

                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }

                }
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO RemoveDoorScheduleSync() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Removes the pending door schedule sync entries for one slot whose timestamp is earlier
        /// than time_stamp, so entries queued at or after that moment stay pending. The SyncType
        /// selects the status string; any type other than the three door schedule types leaves that
        /// string empty.
        /// </summary>
        public void DoorScheduleUnsync(SyncType stype, string terminalID, int timesession, DateTime time_stamp)
        {
            String syncType = "";
            String tstamp = "";

            switch (stype)
            {
                case SyncType.DOORSCHEDULE_ADD:
                    syncType = "NEW";
                    break;
                case SyncType.DOORSCHEDULE_UPDATE:
                    syncType = "UPDATE";
                    break;
                case SyncType.DOORSCHEDULE_DELETE:
                    syncType = "DELETE";
                    break;
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Formats the cut-off as year-month-day plus 24-hour time to the second and
                // compares it with tm as a quoted literal in the query.
                tstamp = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery query = session.CreateQuery(String.Format("from DoorScheduleSyncMap WHERE TimeSession = {0} and TerminalID = :terminalID and Status = '{1}' and tm < '{2}'", timesession, syncType, tstamp));
                query.SetString("terminalID", terminalID);
                IList<DoorScheduleSyncMap> sync = query.List<DoorScheduleSyncMap>();
                // A transaction is begun only when there is something to delete.
                if (sync.Count > 0)
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (DoorScheduleSyncMap synch in sync)
                            {
                                session.Delete(synch);
                            }
                            session.Transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            session.Transaction.Rollback();
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO getDoorScheduleTerm() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Checks whether the terminal still has pending entries of the given status that are older
        /// than time_stamp. TerminalDAO.UnSync is called for that sync type only when none remain,
        /// so it runs only after every matching door schedule entry is gone.
        /// </summary>
        public void CleanDoorScheduleSync(SyncType stype, string terminalID, DateTime time_stamp)
        {
            String syncType = "";
            String tstamp = "";

            IList<DoorScheduleSyncMap> sync = new List<DoorScheduleSyncMap>();

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                switch (stype)
                {
                    case SyncType.DOORSCHEDULE_ADD:
                        syncType = "NEW";
                        break;
                    case SyncType.DOORSCHEDULE_UPDATE:
                        syncType = "UPDATE";
                        break;
                    case SyncType.DOORSCHEDULE_DELETE:
                        syncType = "DELETE";
                        break;
                }
                tstamp = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery query = session.CreateQuery(String.Format("FROM DoorScheduleSyncMap WHERE TerminalID = :terminalID and Status = '{0}' and tm < '{1}'", syncType, tstamp));
                query.SetString("terminalID", terminalID);
                sync = query.List<DoorScheduleSyncMap>();
                if (sync.Count == 0)
                {
                    // The TerminalDAO is built on this DAO's session factory.
                    TerminalDAO tr = new TerminalDAO(m_SessionFactory);
                    tr.UnSync(terminalID, stype, time_stamp);
                }
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO CleanDoorScheduleSync() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Ensures the terminal has exactly 384 schedule rows. A terminal that already has 384 rows
        /// is left alone; any other count, including zero, has its rows deleted and a fresh set
        /// created. For example, a terminal with 10 rows loses them and gets slots 0 to 383, each
        /// with DoorStatus "0".
        /// </summary>
        public void generateDefaultDoorSchedule(string terminalID)
        {
            Log.Info("generateDefaultDoorSchedule: ");
            IList<DoorScheduleMap> dsmaps = new List<DoorScheduleMap>();
            dsmaps = this.getTerminalDoorSchedule(terminalID);

            // query.List returns a list, so this check passes even when the terminal has no rows,
            // and Delete then removes nothing.
            if (dsmaps != null)
            {
                if (dsmaps.Count == 384)
                {
                    return;
                }
                else
                {
                    this.Delete(terminalID); 
                }
            }

            dsmaps = new List<DoorScheduleMap>();
            for (int i = 0; i < 384; i++)
            {
                DoorScheduleMap ds = new DoorScheduleMap();
                ds.TerminalID = terminalID;
                ds.TimeSession = i;
                ds.DoorStatus = "0";
                dsmaps.Add(ds);
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // All new rows are saved in one transaction, so after a failure the terminal has
                // none of them, since the old rows were already deleted.
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        foreach (DoorScheduleMap ds in dsmaps)
                        {
                            session.Save(ds);
                        }
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex1)
            {
                Log.Error("DoorScheduleDAO generateDefaultDoorSchedule() ERROR:" + ex1.ToString());
                throw ex1;
            }
            finally
            {
                session.Close();
            }
        }
    }
}
