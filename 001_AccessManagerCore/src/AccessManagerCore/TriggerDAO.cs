/*
 * Stores and reads terminal trigger settings and their schedules through NHibernate, and keeps a
 * queue of pending trigger changes for each terminal. A trigger change can queue an "UPDATE" pair:
 * a TriggerSyncMap row and a TerminalSyncMap row saved under the same ID, so RemoveTriggerSync can
 * delete both by one number. TriggerUnsync drops trigger rows older than a given time.
 * CleanTriggerSync then clears the terminal-level entry through TerminalDAO only when no such rows
 * remain. Writes run inside a transaction that is rolled back on any exception, which is then
 * logged and rethrown, and lookups return entities whose session is already closed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using System.ServiceModel.DomainServices.Server;
using System.ServiceModel.DomainServices.Hosting;

using ICSharpCode.SharpZipLib.Zip;

namespace AccessManagerCore
{
	/// <summary>
	/// Data access for terminal triggers, their schedules and the trigger sync queue. Each public
	/// method opens its own session and closes it before returning.
	/// </summary>
	public class TriggerDAO:BaseDAO
	{
		
		/// <summary>
		/// Both constructors only capture a session factory in the inherited m_SessionFactory, and
		/// no session is held between calls.
		/// </summary>
		public TriggerDAO(NHibernate.ISessionFactory SessionFactory)
		{
			this.m_SessionFactory = SessionFactory;
		}

		public TriggerDAO(nHibernateSession nSession)
		{
			this.m_SessionFactory = nSession.SessionFactory;
		}
		
		#region Trigger Sync
        /// <summary>
        /// Queues a trigger change for one terminal inside the caller's session and transaction, so
        /// the queue rows commit or roll back together with the trigger change. Only UPDATE adds
        /// rows; for NEW and DELETE both lists stay empty and nothing is saved.
        /// </summary>
        private void SyncToTerminal(ISession session, int trigID, Common.Sync_Status sync_stat, string terminalID)
        {
            List<TerminalSyncMap> TerminalSyncList = new List<TerminalSyncMap>();
            // One UTC time stamps both rows, so the trigger row and the terminal row share the
            // same tm. The cut-off comparisons in TriggerUnsync and CleanTriggerSync are made
            // against these UTC values.
            DateTime dt = System.DateTime.Now.ToUniversalTime();
            IList<TriggerSyncMap> SyncList = new List<TriggerSyncMap>();
            TriggerSyncMap syncMap;
            IList<TriggerSyncMap> ulist;
            int i, syncitem;

            switch (sync_stat)
            {
                case Common.Sync_Status.UPDATE:
                    // The lookup runs in its own session through getTriggerSync, and a new pair is
                    // queued only when no "UPDATE" row exists yet for this trigger and terminal.
                    // For example, two edits of trigger 5 on one terminal before it syncs leave a
                    // single pending row.
                    ulist = getTriggerSync("UPDATE", terminalID, trigID);
                    if (ulist.Count == 0)
                    {
                        syncMap = new TriggerSyncMap(trigID, terminalID, "UPDATE", dt);
                        SyncList.Add(syncMap);

                        TerminalSyncList.Add(new TerminalSyncMap(terminalID, SyncType.TRIGGERS_UPDATE, dt));
                    }
                  
                    break;

                case Common.Sync_Status.NEW:
                    break;

                case Common.Sync_Status.DELETE:
                    break;
            }
            // The two lists are filled together, so index i pairs a terminal row with its trigger
            // row; here there is at most one pair.
            for (i = 0; i < TerminalSyncList.Count; i = i + 1)
            {
                session.Save(TerminalSyncList[i]);
                // The terminal row is saved first so that its generated ID exists. Copying that ID
                // onto the trigger row gives both rows the same ID, which RemoveTriggerSync relies
                // on to delete them together.
                syncitem = TerminalSyncList[i].ID;
                SyncList[i].ID = syncitem;
                session.Save(SyncList[i]);
             }
                                
        }

        /// <summary>
        /// Does the same queueing as SyncToTerminal for callers that have no session: it opens its
        /// own session and commits the rows by itself.
        /// </summary>
        public void ManualtriggerSyncToTerminal(int trigID, string terminalID, Common.Sync_Status sync_stat)
        {
            ISession session;

            session = m_SessionFactory.OpenSession();
            try
            {
                List<TerminalSyncMap> TerminalSyncList = new List<TerminalSyncMap>();
                DateTime dt = System.DateTime.Now.ToUniversalTime();
                IList<TriggerSyncMap> SyncList = new List<TriggerSyncMap>();
                TriggerSyncMap syncMap;
                IList<TriggerSyncMap> ulist;
                int i, syncitem;


                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        switch (sync_stat)
                        {
                            case Common.Sync_Status.UPDATE:
                                ulist = getTriggerSync("UPDATE", terminalID, trigID);
                                if (ulist.Count == 0)
                                {
                                    syncMap = new TriggerSyncMap(trigID, terminalID, "UPDATE", dt);
                                    SyncList.Add(syncMap);

                                    TerminalSyncList.Add(new TerminalSyncMap(terminalID, SyncType.TRIGGERS_UPDATE, dt));
                                }

                                break;

                            case Common.Sync_Status.NEW:
                                break;

                            case Common.Sync_Status.DELETE:
                                break;
                        }
                        for (i = 0; i < TerminalSyncList.Count; i = i + 1)
                        {
                            session.Save(TerminalSyncList[i]);
                            syncitem = TerminalSyncList[i].ID;
                            SyncList[i].ID = syncitem;
                            session.Save(SyncList[i]);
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
            catch (Exception ex)
            {
                Log.Error("TriggerDAO ManualtriggerSyncToTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
		
		#endregion Trigger Sync
		
		#region Methods
		
		/// <summary>
		/// Upserts by terminal ID and trigger ID. An existing record is loaded through a separate
		/// lookup session, takes the incoming status, Event flag and name, and is reattached with
		/// Update; otherwise the incoming object is saved as new. Unlike Update, this method queues
		/// no sync entry.
		/// </summary>
		public void SaveOrUpdate(TriggerTermMap pTriggerTermMap)
		{
			ISession session = m_SessionFactory.OpenSession();
            TriggerTermMap triggerTermMap;
			try
			{

				using (ITransaction tx = session.BeginTransaction())
				{
                    try
                    {
                        triggerTermMap = null;
                        triggerTermMap = this.GetTriggerTermByTerminalIDAndTriggerID(pTriggerTermMap.TerminalID, pTriggerTermMap.TriggerID);
                        if (triggerTermMap != null)
                        {
                            triggerTermMap.TriggerStatus = pTriggerTermMap.TriggerStatus;
                            triggerTermMap.Event = pTriggerTermMap.Event;
                            triggerTermMap.TriggerName = pTriggerTermMap.TriggerName;

                            // An empty incoming schedule set clears all schedules of the stored
                            // record; otherwise each incoming schedule is passed to AddSchedule.
                            if (pTriggerTermMap.TriggerTermScheduleMap.Count == 0)
                            {

                                triggerTermMap.RemoveAllSchedules();
                            }
                            else
                            {
                                foreach (TriggerTermScheduleMap sch in pTriggerTermMap.TriggerTermScheduleMap)
                                {
                                    triggerTermMap.AddSchedule(sch);
                                }


                            }
                            // Copying the stored ID back lets the caller see which record was
                            // updated.
                            pTriggerTermMap.ID = triggerTermMap.ID;
                            // The loaded record came from a session that is already closed, so
                            // Update attaches it to this session before Flush writes the changes.
                            session.Update(triggerTermMap);
                            session.Flush();
                        }
                        else
                        {
                            session.Save(pTriggerTermMap);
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
			catch (Exception ex)
			{
				Log.Error("Save() ERROR:" + ex.ToString());
				throw ex;
			}
			finally
			{
				session.Close();
			}
			
		}
		
		/// <summary>
		/// Inserts a new record in its own transaction without queueing a sync entry.
		/// </summary>
		public void Save(TriggerTermMap pTriggerTermMap)
		{

			ISession session = m_SessionFactory.OpenSession();
			try
			{
				using (ITransaction tx = session.BeginTransaction())
				{
                    try
                    {
                        session.Save(pTriggerTermMap);

                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
				}
			}
			catch (Exception ex)
			{
				Log.Error("TriggerDAO Save() ERROR:" + ex.ToString());
				throw ex;
			}
			finally
			{
				session.Close();
			}
			
		}

        /// <summary>
        /// Inserts a copied trigger and, when bSync is true, queues an UPDATE entry in the same
        /// transaction, so a failed queue write also undoes the insert.
        /// </summary>
        public void SaveTriggerForCopy(TriggerTermMap pTriggerTermMap, bool bSync)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        
                        session.Save(pTriggerTermMap);
                        if (bSync)
                        {
                            this.SyncToTerminal(session, pTriggerTermMap.TriggerID, Common.Sync_Status.UPDATE, pTriggerTermMap.TerminalID);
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
            catch (Exception ex)
            {
                Log.Error("TriggerDAO SaveTriggerForCopy() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
           
        }
		
		/// <summary>
		/// Updates a trigger record and, when bSync is true, queues an UPDATE entry for its
		/// terminal in the same transaction.
		/// </summary>
		public void Update(TriggerTermMap pTriggerTermMap, bool bSync)
		{
			ISession session = m_SessionFactory.OpenSession();
			try
			{

				using (ITransaction tx = session.BeginTransaction())
				{
                    try
                    {      
                        session.Update(pTriggerTermMap);
                        if (bSync)
                        {
                            this.SyncToTerminal(session, pTriggerTermMap.TriggerID, Common.Sync_Status.UPDATE, pTriggerTermMap.TerminalID);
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
			catch (Exception ex)
			{
				Log.Error("TriggerDAO Update() ERROR:" + ex.ToString());
				throw ex;
			}
			finally
			{
				session.Close();
			}
		}
				
		/// <summary>
		/// Deletes the record in its own transaction without queueing a sync entry.
		/// </summary>
		public void Delete(TriggerTermMap pTriggerTermMap)
		{
			ISession session = m_SessionFactory.OpenSession();
			try
			{
				using (ITransaction tx = session.BeginTransaction())
				{
                    try
                    {
                        session.Delete(pTriggerTermMap);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }				
				}
			}
			catch (Exception ex)
			{
				Log.Error("TriggerDAO Delete() ERROR:" + ex.ToString());
				throw ex;
			}
			finally
			{
				session.Close();
			}
			
		}
		
		/// <summary>
		/// Returns only records with Event = 1, across all terminals.
		/// </summary>
		public IList<TriggerTermMap> RetrieveAll()
		{
			ISession session = m_SessionFactory.OpenSession();
			try
			{
				IQuery q = session.CreateQuery("FROM TriggerTermMap Where Event = 1 ");
				
				IList<TriggerTermMap> list = q.List<TriggerTermMap>();
				
				return list;
			}
			catch (Exception ex)
			{
				Log.Error("TriggerDAO Delete() ERROR:" + ex.ToString());
				throw ex;
			}
			finally
			{
				session.Close();
			}
		}

        //Retrieve To Check is event trigger? 
        public bool IsEventTrigger(int pTriggerID)
        {
            // Returns true when any terminal has a record with Event = 1 for this trigger ID; the
            // loaded entities themselves are discarded.
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM TriggerTermMap Where Event = 1 and TriggerID = :TriggerID");
                q.SetParameter("TriggerID", pTriggerID);

                IList<TriggerTermMap> list = q.List<TriggerTermMap>();

                return (list.Count > 0);
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO IsEventTrigger() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        //Retrieve event trigger settings by terminal id (all terminals when none is given)
        public IList<TriggerTermMap> GetTriggerTermBySearchOption(string pTerminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string pCriteria = "";
                // A null terminal ID replaces the filter with "1=1", so the query returns event
                // records for every terminal. An empty string is not null, so it is bound as a
                // terminal ID. The terminal ID is always bound as a parameter and never put into
                // the query text.
                if (pTerminalID != null)
                {
                    pCriteria = "TerminalID = :TerminalID";
                }
                else
                {
                    pCriteria = "1=1";
                }

                IQuery q = session.CreateQuery("from TriggerTermMap where " + pCriteria + " AND Event=1");
                if (pTerminalID != null)
                {
                    q.SetParameter("TerminalID", pTerminalID);
                }

                IList<TriggerTermMap> list = q.List<TriggerTermMap>();

                return list;
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO GetTriggerTermBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        //Retrieve event trigger schedules by terminal id
        public IList<TriggerTermScheduleMap> GetTriggerTermSchd(string pTerminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // The subquery selects the IDs of this terminal's event records, and schedules are
                // matched on TriggerTerminalID against those IDs.
                IQuery q = session.CreateQuery("from TriggerTermScheduleMap where TriggerTerminalID in (select id from TriggerTermMap where TerminalID = :TerminalID and Event=1)");
                q.SetParameter("TerminalID", pTerminalID);

                IList<TriggerTermScheduleMap> list = q.List<TriggerTermScheduleMap>();
                // When nothing matches, the method returns null rather than an empty list, so
                // callers must check for null.
                if (list.Count > 0)
                {
                    return list;
                }
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO GetTriggerTermSchd() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }

            return null;
        }
		

		/// <summary>
		/// Returns the first record for the trigger and terminal pair, or null when there is none.
		/// The session is closed before the method returns, so the result is detached; SaveOrUpdate
		/// handles this by calling Update.
		/// </summary>
		public TriggerTermMap GetTriggerTermByTerminalIDAndTriggerID(string pTerminalID, int pTriggerID)
		{
			ISession session = m_SessionFactory.OpenSession();
			try
			{
				IQuery iQuery = session.CreateQuery("FROM TriggerTermMap WHERE TriggerID = :TriggerID and TerminalID = :TerminalID");
				iQuery.SetParameter("TriggerID", pTriggerID);
				iQuery.SetParameter("TerminalID", pTerminalID);
				IList<TriggerTermMap> list = iQuery.List<TriggerTermMap>();
				if (list.Count > 0)
				{
					return list[0];
				}
			}
			catch (Exception ex)
			{
				Log.Error("TriggerDAO GetTriggerTermByTerminalIDAndTriggerID() ERROR:" + ex.ToString());
				throw ex;
			}
			finally
			{
				session.Close();
			}
			return null;
		}
		
		#endregion
		


        /// <summary>
        /// Returns the pending sync rows of a terminal with the given status, oldest tm first.
        /// </summary>
        public IList<TriggerSyncMap> getTriggerSync(string status, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery iQuery = session.CreateQuery("FROM TriggerSyncMap WHERE terminalID = :TerminalID and Status = :Status order by tm asc");
                iQuery.SetParameter("TerminalID", terminalID);
                iQuery.SetParameter("Status", status);
                IList<TriggerSyncMap> list = iQuery.List<TriggerSyncMap>();
                return list;
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO getTriggerSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
           
        }

        /// <summary>
        /// Deletes one schedule and queues an UPDATE entry for its parent trigger in the same
        /// transaction. pTriggerID is passed where SyncToTerminal takes the terminal ID. The
        /// trigger ID comes from the schedule's TriggerTermMap reference, so that reference must be
        /// set.
        /// </summary>
        public void Delete(TriggerTermScheduleMap pTriggerSchMap, string pTriggerID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Delete(pTriggerSchMap);
                        TriggerTermMap tMap = pTriggerSchMap.TriggerTermMap;
                        SyncToTerminal(session, tMap.TriggerID, Common.Sync_Status.UPDATE, pTriggerID);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }  
                }
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO Delete(TriggerTermScheduleMap) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Works like the two-argument overload but also filters by trigger; SyncToTerminal uses it
        /// to avoid queueing a second UPDATE row.
        /// </summary>
        public IList<TriggerSyncMap> getTriggerSync(string status, string terminalID, int trigID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery iQuery = session.CreateQuery("FROM TriggerSyncMap WHERE Trigger_ID = :TriggerID and terminalID = :TerminalID and Status = :Status order by tm asc");
                iQuery.SetParameter("TriggerID", trigID);
                iQuery.SetParameter("TerminalID", terminalID);
                iQuery.SetParameter("Status", status);
                IList<TriggerSyncMap> list = iQuery.List<TriggerSyncMap>();
                return list;
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO getTriggerSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// Removes a queued pair by its shared ID: the trigger row and the terminal row that
        /// SyncToTerminal saved under the same number, both in one transaction.
        /// </summary>
        public void RemoveTriggerSync(int sync_id)
        {
            ISession session;
            

            session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        var strQ = "delete from TriggerSyncMap WHERE ID = :SyncID";
                        IQuery iQuery = session.CreateQuery(strQ);
                        iQuery.SetParameter("SyncID", sync_id);
                        iQuery.ExecuteUpdate();

                        strQ = "delete from TerminalSyncMap WHERE ID = :SyncID";
                        IQuery iQuery2 = session.CreateQuery(strQ);
                        iQuery2.SetParameter("SyncID", sync_id);
                        iQuery2.ExecuteUpdate();
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO RemoveTriggerSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        public void TriggerUnsync(SyncType stype, string terminalID, int triggerID, DateTime time_stamp)
        {
            string status = "";
            string ctime = "";
            ISession session;
            IQuery iQuery;

            IList<TriggerSyncMap> ulist = null;

            // These status strings match the ones written to the queue, so a TRIGGERS_UPDATE sync
            // type finds the rows queued by SyncToTerminal.
            switch (stype)
            {
                case SyncType.TRIGGERS_ADD:
                    status = "NEW";
                    break;
                case SyncType.TRIGGERS_UPDATE:
                    status = "UPDATE";
                    break;
                case SyncType.TRIGGERS_DELETE:
                    status = "DELETE";
                    break;

            }

            session = m_SessionFactory.OpenSession();
            try
            {
                // The cut-off is passed as text without fractions of a second, and only rows with
                // tm strictly before it are chosen, so rows queued at or after time_stamp stay
                // queued.
                ctime = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                iQuery = session.CreateQuery("from TriggerSyncMap WHERE Trigger_ID = :TriggerID and TerminalID = :TerminalID and Status = :Status and tm < :Time");
                iQuery.SetParameter("TriggerID", triggerID);
                iQuery.SetParameter("TerminalID", terminalID);
                iQuery.SetParameter("Status", status);
                iQuery.SetParameter("Time", ctime);
                ulist = iQuery.List<TriggerSyncMap>();

                // A transaction is opened only when there are rows to delete, and each row is
                // deleted as an entity. The matching TerminalSyncMap rows are not touched here.
                if (ulist.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (TriggerSyncMap sync in ulist)
                            {
                                session.Delete(sync);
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
            catch (Exception ex)
            {
                Log.Error("TriggerDAO TriggerUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// Deletes nothing itself: it finds this terminal's trigger rows with the given status that
        /// are older than time_stamp. Only when none remain does it ask TerminalDAO.UnSync to clear
        /// the terminal-level entry, so calling TriggerUnsync for the terminal's triggers first is
        /// what lets that count reach zero.
        /// </summary>
        public void CleanTriggerSync(SyncType stype, string terminalID, DateTime time_stamp)
        {
            
            string status = "";
            string ctime = "";
            IList<TriggerSyncMap> ulist = new List<TriggerSyncMap>();
            ISession session;
            IQuery iQuery;
            
            
            switch (stype)
            {
                case SyncType.TRIGGERS_ADD:
                    status = "NEW";
                    break;
                case SyncType.TRIGGERS_UPDATE:
                    status = "UPDATE";
                    break;
                case SyncType.TRIGGERS_DELETE:
                    status = "DELETE";
                    break;
               
            }

            session = m_SessionFactory.OpenSession();
            try
            {
                ctime = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                iQuery = session.CreateQuery("FROM TriggerSyncMap WHERE terminalID = :TerminalID and Status = :Status and tm < :Time");
                iQuery.SetParameter("TerminalID", terminalID);
                iQuery.SetParameter("Status", status);
                iQuery.SetParameter("Time", ctime);
                ulist = iQuery.List<TriggerSyncMap>();

                if (ulist.Count == 0)
                {
                    // TerminalDAO gets the same session factory and opens its own session, so its
                    // change is not part of this method's session.
                    var tDAO = new TerminalDAO(m_SessionFactory);
                    tDAO.UnSync(terminalID, stype, time_stamp);

                }
            }
            catch (Exception ex)
            {
                Log.Error("TriggerDAO CleanTriggerSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
	}
}
