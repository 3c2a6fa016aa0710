/*
 * Stores bell schedule rows for terminals through NHibernate and keeps a queue of pending changes
 * that each terminal still has to pick up. Each write opens its own session and transaction, and
 * the terminal-facing writes (SaveOrUpdate, Update, both Delete overloads) also record a
 * TerminalSyncMap paired with a BellScheduleSyncMap that share one ID, so the pair can later be
 * removed together. Save and the API_ methods write schedule rows without queuing any sync record.
 * New schedule IDs come from the BELLSCHEDULE counter row in RIDMap, advanced under a lock on the
 * RIDMap type. Handled sync rows are cleared with RemoveBellScheduleSync or BellScheduleUnsync,
 * and CleanBellScheduleSync clears the terminal-level entry once no rows of that status older than
 * a given time remain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;

namespace AccessManagerCore
{
    /// <summary>
    /// Keeps only the session factory in m_SessionFactory; no session is held between calls, so
    /// every method below opens and closes its own.
    /// </summary>
    public class BellScheduleDAO : BaseDAO
    {
        /// <summary>
        /// A BellScheduleDAO instance constructor 
        /// </summary>
        /// <param name="SessionFactory">a NHibernate sessionFactory object</param>
        public BellScheduleDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }
        /// <summary>
        /// Takes the factory from an existing nHibernateSession wrapper; only its SessionFactory
        /// property is read.
        /// </summary>
        public BellScheduleDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;

        }

        /// <summary>
        /// Decides which sync records a change to one schedule needs on one terminal and saves them
        /// through the caller's session, so they commit or roll back with the schedule write
        /// itself.
        /// </summary>
        private void SyncToTerminal(ISession session, int bellschedID, SyncType sync, String terminalID)
        {
            // This list and syncs are filled in lockstep, so index i in one matches index i in the
            // other when they are saved below.
            IList<TerminalSyncMap> m_TerminalSyncs = new List<TerminalSyncMap>();
            DateTime dt = DateTime.Now.ToUniversalTime();
            IList<BellScheduleSyncMap> syncs = new List<BellScheduleSyncMap>();
            switch (sync)
            {
                case SyncType.BELLSCHEDULE_ADD:
                    {
                        // A new schedule always gets a NEW row for the terminal, with its
                        // timestamp taken in UTC.
                        syncs.Add(new BellScheduleSyncMap(bellschedID, terminalID, "NEW", dt));
                        m_TerminalSyncs.Add(new TerminalSyncMap(terminalID, SyncType.BELLSCHEDULE_ADD, dt));
                    }
                    break;

                case SyncType.BELLSCHEDULE_UPDATE:
                    {
                        // The lookups run through getBellScheduleSyncByID, which opens its own
                        // session, so they see pending rows already committed rather than ones
                        // saved earlier in this transaction.
                        IList<BellScheduleSyncMap> existing_sync = getBellScheduleSyncByID(bellschedID, "NEW", terminalID);
                        // A pending NEW row already makes the terminal fetch the whole schedule,
                        // so an update adds nothing then.
                        if (existing_sync.Count <= 0)
                        {
                            IList<BellScheduleSyncMap> existing_syncu = getBellScheduleSyncByID(bellschedID, "UPDATE", terminalID);
                            // Likewise a pending UPDATE is not duplicated; only the first update
                            // since the last sync queues a row.
                            if (existing_syncu.Count <= 0)
                            {
                                syncs.Add(new BellScheduleSyncMap(bellschedID, terminalID, "UPDATE", dt));
                                m_TerminalSyncs.Add(new TerminalSyncMap(terminalID, SyncType.BELLSCHEDULE_UPDATE, dt));
                            }

                        }
                    }
                    break;

                case SyncType.BELLSCHEDULE_DELETE:
                    {
                        IList<BellScheduleSyncMap> existing_sync = getBellScheduleSyncByID(bellschedID, "NEW", terminalID);
                        // If the terminal was never sent the schedule (a NEW is still pending),
                        // removing that NEW is enough and no DELETE is queued.
                        if (existing_sync.Count >= 1)
                        {
                            foreach (BellScheduleSyncMap m_sync in existing_sync)
                                remove_BellScheduleSync(session, m_sync.ID);
                        }
                        else
                        {
                            // Otherwise any pending UPDATE is dropped, since the schedule is going
                            // away, and a DELETE is queued in its place.
                            IList<BellScheduleSyncMap> existing_syncu = getBellScheduleSyncByID(bellschedID, "UPDATE", terminalID);
                            if (existing_syncu.Count >= 1)
                            {
                                foreach (BellScheduleSyncMap m_sync in existing_syncu)
                                    remove_BellScheduleSync(session, m_sync.ID);
                            }
                            syncs.Add(new BellScheduleSyncMap(bellschedID, terminalID, "DELETE", dt));
                            m_TerminalSyncs.Add(new TerminalSyncMap(terminalID, SyncType.BELLSCHEDULE_DELETE, dt));
                        }
                    }
                    break;
            }
            // Zero, one or no pairs reach this loop depending on the case above; an unhandled
            // SyncType queues nothing.
            for (int i = 0; i < m_TerminalSyncs.Count; i++)
            {
                // Saving the terminal record first lets NHibernate assign its ID before the
                // schedule record needs it.
                session.Save(m_TerminalSyncs[i]);
                int sync_id = m_TerminalSyncs[i].ID;
                // The schedule sync row reuses the terminal sync row's ID, which is what lets
                // remove_BellScheduleSync delete both with a single ID.
                syncs[i].ID = sync_id;
                session.Save(syncs[i]);

            }



        }
        /// <summary>
        /// Deletes the paired sync rows that share sync_id, one from each table, inside the
        /// caller's session and transaction without committing; errors are logged and rethrown.
        /// </summary>
        private void remove_BellScheduleSync(ISession session, int sync_id)
        {
            try
            {
                // The same ID is used for both deletes because SyncToTerminal gives both rows of a
                // pair one ID.
                string hql = string.Format("delete from BellScheduleSyncMap WHERE ID = {0}", sync_id);
                IQuery query = session.CreateQuery(hql);
                query.ExecuteUpdate();

                hql = string.Format("delete from TerminalSyncMap WHERE ID = {0}", sync_id);
                IQuery query1 = session.CreateQuery(hql);
                query1.ExecuteUpdate();
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO RemoveBellScheduleSync() ERROR:" + e.ToString());
                throw e;
            }

        }
        /// <summary>
        /// Add or update bell schedule 
        /// </summary>
        /// <param name="bs">BellScheduleMap object</param>
        /// <param name="terminalID">Terminal ID</param>
        public void SaveOrUpdate(BellScheduleMap bs, String terminalID)
        {
            BellScheduleMap existing_mapd = null;
            SyncType stype = SyncType.BELLSCHEDULE_UPDATE;
            // A schedule is identified by terminal, day and time; a match means this call updates
            // that row in place.
            existing_mapd = getBellSchedule(terminalID, bs.Day, bs.Time);
            if (existing_mapd != null)
            {
                // Reusing the stored ID makes session.SaveOrUpdate below update the existing row
                // instead of inserting a second one.
                bs.BellSchedID = existing_mapd.BellSchedID;
            }
            else
            {
                stype = SyncType.BELLSCHEDULE_ADD;
                // The counter advance is committed in its own session before this save, so if the
                // save later fails that ID is still consumed.
                bs.BellSchedID = GenerateNewBellID();
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        // The schedule is written before SyncToTerminal so both sit in one
                        // transaction; a failure in either rolls back both.
                        session.SaveOrUpdate(bs);
                        SyncToTerminal(session, bs.BellSchedID,  stype, terminalID);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback happens here, then the outer catch logs the error and rethrows,
                        // and finally closes the session whatever the outcome.
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Save() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        }
        /// <summary>
        /// Inserts the schedule as given, with its BellSchedID already set by the caller, and
        /// queues no sync record for the terminal.
        /// </summary>
        public void Save(BellScheduleMap bs, String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        session.Save(bs);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }

                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Save() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        }

        /// <summary>
        /// Updates the row keyed by bs.BellSchedID and queues an UPDATE for the terminal, subject
        /// to the pending-row rules in SyncToTerminal.
        /// </summary>
        public void Update(BellScheduleMap bs, String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        session.Update(bs);
                        SyncToTerminal(session, bs.BellSchedID,  SyncType.BELLSCHEDULE_UPDATE, terminalID);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }

                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Update() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        }

        /// <summary>
        /// Deletes the given entity and queues a DELETE, or drops a pending NEW if the terminal
        /// never received the schedule.
        /// </summary>
        public void Delete(BellScheduleMap bs, String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        session.Delete(bs);
                        SyncToTerminal(session, bs.BellSchedID, SyncType.BELLSCHEDULE_DELETE, terminalID);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }

                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Delete() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        }

        /// <summary>
        /// Deletes by ID alone, without loading the entity first, then queues the same terminal
        /// sync as the other Delete overload.
        /// </summary>
        public void Delete(int pBellID,String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        // An HQL bulk delete removes every row with this BellSchedID; it bypasses
                        // the session cache, so no entity has to be loaded.
                        string hql = string.Format("DELETE FROM BellScheduleMap WHERE BellSchedID = {0} ", pBellID);
                        IQuery query = session.CreateQuery(hql);
                        query.ExecuteUpdate();
                        SyncToTerminal(session, pBellID, SyncType.BELLSCHEDULE_DELETE, terminalID);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }

                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Delete() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }

        } 
        
        /// <summary>
        /// Add or update bell schedule 
        /// </summary>
        /// <param name="bs">BellScheduleMap object</param>
        public void API_SaveOrUpdate(BellScheduleMap bs)
        {
            // Same ID matching as SaveOrUpdate, but the terminal comes from bs.TerminalID and no
            // sync record is queued.
            BellScheduleMap existing_mapd = null;
            existing_mapd = getBellSchedule(bs.TerminalID, bs.Day, bs.Time);
            if (existing_mapd != null)
            {
                bs.BellSchedID = existing_mapd.BellSchedID;
            }
            else
            {
                bs.BellSchedID = GenerateNewBellID();
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        session.SaveOrUpdate(bs);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Save() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        } 
        /// <summary>
        /// Deletes the stored schedule at bs's terminal, day and time; only those three fields of
        /// bs are used to find it.
        /// </summary>
        public void API_Delete(BellScheduleMap bs)
        {
            BellScheduleMap existing_mapd = null;
            existing_mapd = getBellSchedule(bs.TerminalID, bs.Day, bs.Time);
            // Nothing stored at that slot means there is nothing to delete, so the call returns
            // quietly.
            if (existing_mapd == null)
                return;
 
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    try
                    {
                        // The loaded instance is deleted rather than bs, so the row's own stored
                        // ID is used even if bs carries a different one.
                        session.Delete(existing_mapd);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO Delete() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        }
        /// <summary>
        /// Get all bell schedule
        /// </summary>
        /// <returns>IList of BellScheduleMap</returns>
        public IList<BellScheduleMap> RetrieveAll()
        {
            // Delegates to the generic base-class reader, which handles its own session for the
            // call.
            IList<BellScheduleMap> bell = this.RetrieveAll<BellScheduleMap>(SessionAction.BeginAndEnd);
            return bell;
        }

        public IList<BellScheduleMap> RetrieveAllbyTerminal(String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Results come sorted by Day and then Time within the terminal.
                IQuery query = session.CreateQuery("FROM BellScheduleMap WHERE terminalID = :terminalID order by Day, Time");
                query.SetString("terminalID", terminalID);
                IList<BellScheduleMap> retVal = query.List<BellScheduleMap>();
                return retVal;
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO RetrieveAllbyTerminal() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }



        }
        public IList<BellScheduleMap> RetrieveExistingSchdbyTerminal(String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Only slots where Bell or Buzzer is set are returned, in Day then Time order.
                IQuery query = session.CreateQuery("FROM BellScheduleMap WHERE terminalID = :terminalID and (Bell=true or Buzzer=true) order by Day, Time");
                query.SetString("terminalID", terminalID);
                IList<BellScheduleMap> retVal = query.List<BellScheduleMap>();
                return retVal;
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO RetrieveAllbyTerminal() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }



        }

        public IList<BellScheduleSyncMap> getBellScheduleSync(string status, String terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Pending sync rows of one status for a terminal, oldest first by their tm
                // timestamp.
                IQuery query = session.CreateQuery("FROM BellScheduleSyncMap WHERE terminalID = :terminalID and Status = :status order by tm asc");
                query.SetString("terminalID", terminalID);
                query.SetString("status", status);
                IList<BellScheduleSyncMap> retVal = query.List<BellScheduleSyncMap>();
                return retVal;
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO getBellScheduleSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }



        }
        public IList<BellScheduleSyncMap> getBellScheduleSyncByID(int bellSchdID,string status, String terminalID)
       {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Adds a BellSchedID filter to getBellScheduleSync's query; SyncToTerminal uses
                // this to see whether a NEW or UPDATE is already pending.
                IQuery query = session.CreateQuery("FROM BellScheduleSyncMap WHERE terminalID = :terminalID and Status = :status and BellSchedID='" + bellSchdID + "' order by tm asc");
                query.SetString("terminalID", terminalID);
                query.SetString("status", status);
                IList<BellScheduleSyncMap> retVal = query.List<BellScheduleSyncMap>();
                return retVal;
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO getBellScheduleSyncByID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }



        }

        public IList<BellScheduleMap> getBellScheduleWithCriteria(String terminalID, BellScheduleCriteria bs_criteria)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // With no criteria, or a criteria whose scheduleIDField is null, every schedule on
                // the terminal is returned.
                String addOn_sql = "Where terminalID = :terminalID";
                if (bs_criteria != null && bs_criteria.scheduleIDField.HasValue)
                {
                    // A set ID narrows the result to that one schedule on the terminal, for
                    // example scheduleIDField 7 gives only BellSchedID 7.
                    addOn_sql += " and BellSchedID = " + bs_criteria.scheduleIDField;
                }
                IQuery query = session.CreateQuery("FROM BellScheduleMap " + addOn_sql);
                query.SetString("terminalID", terminalID);
                IList<BellScheduleMap> retVal = query.List<BellScheduleMap>();
                return retVal;
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO getBellScheduleWithCriteria() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

        }		
        
        		
		public BellScheduleMap getBellSchedule(int bsID)
        {
            // Returns the first row whose BellSchedID matches, or null when none does.
            IList<BellScheduleMap> bell = this.RetrieveEquals<BellScheduleMap>("BellSchedID", bsID, SessionAction.BeginAndEnd);
            if (bell.Count > 0)
                return bell[0];
            return null;
        }

        public BellScheduleMap getBellSchedule(String pTerminalID, int pDay, int pTime)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Equality on all three of terminal, day and time; if several rows match, the
                // first returned is used.
                ICriteria crit = session.CreateCriteria<BellScheduleMap>();
                crit.Add(Restrictions.Eq("TerminalID", pTerminalID));
                crit.Add(Restrictions.Eq("Day", pDay));
                crit.Add(Restrictions.Eq("Time", pTime));
                IList<BellScheduleMap> bell = crit.List<BellScheduleMap>();
                if (bell.Count >= 1)
                    return bell[0];
                else
                    return null;
            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO getBellScheduleWithCriteria() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }
        }

        public IList<BellScheduleMap> getBellSchedules()
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Sorted by ascending BellSchedID so getLastBellScheduleID can take the last
                // element as the highest ID.
                IQuery query = session.CreateQuery("FROM BellScheduleMap Order By BellSchedID asc");
                IList<BellScheduleMap> retVal = query.List<BellScheduleMap>();
                return retVal;
            }
            catch (Exception e)
            {
                Log.Error("HolidayDAO getBellSchedules() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

        }
        /// <summary>
        /// Reads the BELLSCHEDULE counter from RIDMap, stores the counter plus one, and returns
        /// that new value. For example, a stored RID of 41 becomes 42 and 42 is returned.
        /// </summary>
        public override int GenerateID()
        {
            // One caller at a time reads and advances the counter, so no two get the same ID.
            lock (typeof(RIDMap))
            {
                // The value returned; it is set to the stored counter plus one when the counter
                // row exists.
                int id = 0;
                ISession session = m_SessionFactory.OpenSession();
                try
                {
                    IQuery query = session.CreateQuery("FROM RIDMap WHERE table_type='BELLSCHEDULE' ");

                    // Only the first BELLSCHEDULE counter row is read and advanced.
                    query.SetMaxResults(1);
                    IList<RIDMap> keys = query.List<RIDMap>();


                    if (keys.Count > 0)
                    {
                        id = keys[0].RID;
                        id++;
                    }

                    RIDMap key;

                    // The read above happens outside this transaction; the lock around the method
                    // is what keeps two callers from reading the same value.
                    using (session.BeginTransaction())
                    {
                        try
                        {
                            key = keys[0];
                            key.RID = id;
                            session.Update(key);
                            session.Transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            session.Transaction.Rollback();
                            throw ex;
                        }
                    }


                }
                catch (Exception e)
                {
                    Log.Error("BellScheduleDAO GenerateID() ERROR:" + e.ToString());
                    throw e;
                }
                finally
                {
                    session.Close();
                }

                // Returned only after the new counter value is committed, so the caller gets a
                // value already recorded.
                return id;
            }
        }
        /// <summary>
        /// Advances the BELLSCHEDULE counter by the same steps as GenerateID and under the same
        /// lock, so calls to the two methods also wait on each other; SaveOrUpdate and
        /// API_SaveOrUpdate take new IDs from here.
        /// </summary>
        private int GenerateNewBellID()
        {
            // One caller at a time reads and advances the counter, so no two get the same ID.
            lock (typeof(RIDMap))
            {
                int id = 0;
                ISession session = m_SessionFactory.OpenSession();
                try
                {
                    IQuery query = session.CreateQuery("FROM RIDMap WHERE table_type='BELLSCHEDULE' ");

                    query.SetMaxResults(1);
                    IList<RIDMap> keys = query.List<RIDMap>();


                    if (keys.Count > 0)
                    {
                        id = keys[0].RID;
                        id++;
                    }

                    RIDMap key;

                    using (session.BeginTransaction())
                    {
                        try
                        {
                            key = keys[0];
                            key.RID = id;
                            session.Update(key);
                            session.Transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            session.Transaction.Rollback();
                            throw ex;
                        }
                    }


                }
                catch (Exception e)
                {
                    Log.Error("BellScheduleDAO GenerateID() ERROR:" + e.ToString());
                    throw e;
                }
                finally
                {
                    session.Close();
                }

                return id;
            }
        }

        /// <summary>
        /// Highest BellSchedID stored, for example 12 when the IDs are 3, 7 and 12, or 0 when the
        /// table is empty.
        /// </summary>
        public int getLastBellScheduleID()
        {
            IList<BellScheduleMap> schedules = getBellSchedules();
            if(schedules.Count > 0)
                return schedules[schedules.Count - 1].BellSchedID;
            return 0;
        }
        /// <summary>
        /// Remove existing bell schedule sync 
        /// </summary>
        /// <param name="sync_id">Sync ID </param>
        public void RemoveBellScheduleSync(int sync_id)
        {
            // Public entry to remove_BellScheduleSync that supplies its own session and commits
            // the paired deletes.
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (session.BeginTransaction())
                {
                    remove_BellScheduleSync(session, sync_id);
                    session.Transaction.Commit();
                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO RemoveBellScheduleSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
        }
        /// <summary>
        /// Deletes one schedule's pending sync rows of the given type for a terminal, keeping only
        /// rows stamped at or after time_stamp; the paired TerminalSyncMap rows are left untouched.
        /// </summary>
        public void BellScheduleUnsync(SyncType stype, String terminalID, int bschedID, DateTime  time_stamp)
        {
            // Maps the SyncType to the status text SyncToTerminal stores: ADD to NEW, UPDATE to
            // UPDATE, DELETE to DELETE.
            string type_string = "";
            string time_string = "";
            switch (stype)
            {
                case SyncType.BELLSCHEDULE_ADD:
                    type_string = "NEW";
                    break;
                case SyncType.BELLSCHEDULE_UPDATE:
                    type_string = "UPDATE";
                    break;
                case SyncType.BELLSCHEDULE_DELETE:
                    type_string = "DELETE";
                    break;

            }
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // time_stamp is written as text in yyyy-MM-dd HH:mm:ss form and compared with tm
                // inside the HQL; fractions of a second are dropped.
                time_string = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                // The strict less-than keeps any row stamped at time_stamp or later, so changes
                // queued after the terminal's sync stay pending.
                IQuery query = session.CreateQuery(string.Format("from BellScheduleSyncMap WHERE BellSchedID = {0} and TerminalID = :terminalID and Status = '{1}' and tm < '{2}'", bschedID, type_string, time_string));
                query.SetString("terminalID", terminalID);
                IList<BellScheduleSyncMap> syncs = query.List<BellScheduleSyncMap>();
                // A transaction is only opened when there is something to delete.
                if (syncs.Count > 0)
                {
                    using (session.BeginTransaction())
                    {
                        try
                        {
                            foreach (BellScheduleSyncMap sync in syncs)
                                session.Delete(sync);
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
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO BellScheduleUnsync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }


        }
        
        
        
        
        /// <summary>
        /// Clears the terminal-level sync entry for this type through TerminalDAO.UnSync, but only
        /// once no bell schedule sync row of that status older than time_stamp remains for the
        /// terminal.
        /// </summary>
        public void CleanBellScheduleSync(SyncType stype, String terminalID, DateTime time_stamp)
        {
            string type_string = "";
            string time_string = "";
            IList<BellScheduleSyncMap> syncs = new List<BellScheduleSyncMap>();
            
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Same SyncType to status mapping as in BellScheduleUnsync.
                switch (stype)
                {
                    case SyncType.BELLSCHEDULE_ADD:
                        type_string = "NEW";
                        break;
                    case SyncType.BELLSCHEDULE_UPDATE:
                        type_string = "UPDATE";
                        break;
                    case SyncType.BELLSCHEDULE_DELETE:
                        type_string = "DELETE";
                        break;

                }
                time_string = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                
                // Counts only rows older than time_stamp, so rows queued after that moment do not
                // keep the terminal entry alive.
                IQuery query = session.CreateQuery(string.Format("FROM BellScheduleSyncMap WHERE TerminalID = :terminalID and Status = '{0}' and tm < '{1}'", type_string, time_string));
                query.SetString("terminalID", terminalID);
                syncs = query.List<BellScheduleSyncMap>();
                
                // This method reads rows only; it does not delete them, so they must already be
                // gone for the terminal entry to be cleared.
                if (syncs.Count == 0)
                {
                    //no pending bell schedule syncs left for this terminal
                    TerminalDAO oTerminalDAO = new TerminalDAO(m_SessionFactory);
                    oTerminalDAO.UnSync(terminalID, stype, time_stamp);
                    oTerminalDAO.Dispose();
                }

            }
            catch (Exception e)
            {
                Log.Error("BellScheduleDAO CleanBellScheduleSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }


        }

    }
    /// <summary>
    /// Optional filters for getBellScheduleWithCriteria; a null field means that filter is not
    /// applied.
    /// </summary>
    public class BellScheduleCriteria
    {
        /// <summary>
        /// A schedule ID to restrict the query to, or null to return every schedule on the
        /// terminal.
        /// </summary>
        public Nullable<Int32> scheduleIDField;

        public BellScheduleCriteria()
        {
            scheduleIDField = null;
        }
    }

}
