/*
 * Stores holiday records through NHibernate and keeps a queue of per-terminal sync entries telling
 * other terminals which holidays were added, changed or removed. Save, Update and Delete each
 * change the holiday and call SyncToALLTerminals inside the same transaction, so the holiday row
 * and its sync entries commit or roll back together. Each sync entry is a TerminalSyncMap and
 * HolidaySyncMap pair sharing one ID, which RemoveHolidaySync uses to delete both halves.
 * HolidayUnsync removes a terminal's HolidaySyncMap entries for one holiday, and CleanHolidaySync
 * calls TerminalDAO.UnSync once no older entries of a status remain. Each public method opens its
 * own session, logs and rethrows any error, and closes the session in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Cfg;
using log4net;
using System.Collections;
using System.ServiceModel.DomainServices.Hosting;
using System.ComponentModel.DataAnnotations;

namespace AccessManagerCore
{
    public class HolidayDAO : BaseDAO
    {
        /// <summary>
        /// Takes the factory that every method below opens its sessions from.
        /// </summary>
        public HolidayDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }

        /// <summary>
        /// Uses the factory held by an existing nHibernateSession; only the factory is kept, not
        /// that session.
        /// </summary>
        public HolidayDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// Queues a sync entry for each terminal except terminalID, the one the change came from,
        /// using the caller's session so the entries join the caller's open transaction. stat must
        /// be "NEW", "UPDATE" or "DELETE"; any other value queues nothing.
        /// </summary>
        private void SyncToALLTerminals(ISession session, int hID, string stat, string terminalID)
        {
            // holidaysync and asyncmap must always grow together, because the save loop below
            // pairs them by index.
            IList<HolidaySyncMap> holidaysync = new List<HolidaySyncMap>();
            List<TerminalSyncMap> asyncmap = new List<TerminalSyncMap>();
            // One UTC timestamp is shared by every entry queued for this change, so later
            // time_stamp cut-offs treat them all alike.
            DateTime dt = DateTime.Now.ToUniversalTime();

            #region Regions
            if (true)
            {
                IList<TerminalMap> terminal = null;
                TerminalDAO termnlDAO = new TerminalDAO(m_SessionFactory);
                // The terminal list is read through a separate TerminalDAO, not through the
                // caller's session.
                terminal = termnlDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
                termnlDAO.Dispose();

                foreach (TerminalMap tm in terminal)
                {
                    // Skips the originating terminal, which already holds the change.
                    if (tm.TerminalID != terminalID)
                    {
                        if (stat == "NEW")
                        {
                            holidaysync.Add(new HolidaySyncMap(hID, tm.TerminalID, stat, dt));
                            asyncmap.Add(new TerminalSyncMap(tm.TerminalID, SyncType.HOLIDAYS_ADD, dt));
                        }
                        else if (stat == "UPDATE")
                        {
                            holidaysync.Add(new HolidaySyncMap(hID, tm.TerminalID, stat, dt));
                            asyncmap.Add(new TerminalSyncMap(tm.TerminalID, SyncType.HOLIDAYS_UPDATE, dt));
                        }
                        else if (stat == "DELETE")
                        {
                            // For a delete, a terminal that still has a queued NEW entry for this
                            // holiday gets no DELETE entry; that pending pair is removed instead.
                            // Example: holiday 7 added at terminal A with terminals B and C; B's
                            // NEW entry was removed by HolidayUnsync but C's was not, so deleting
                            // queues DELETE for B and drops C's NEW pair. The lookup uses its own
                            // session, not the caller's.
                            IList<HolidaySyncMap> HDD = getHolidaySync("NEW", tm.TerminalID, hID);                            
                            if (HDD.Count == 0)
                            {                              
                                holidaysync.Add(new HolidaySyncMap(hID, tm.TerminalID, stat, dt));
                                asyncmap.Add(new TerminalSyncMap(tm.TerminalID, SyncType.HOLIDAYS_DELETE, dt));
                            }else
                            {
                                // Removed inside the caller's transaction on session.
                                session.CreateQuery("delete from HolidaySyncMap WHERE ID = :id").SetInt32("id", HDD[0].ID).ExecuteUpdate();
                                session.CreateQuery("delete from TerminalSyncMap WHERE ID = :id").SetInt32("id", HDD[0].ID).ExecuteUpdate();
                            }
                        }
                    }
                }
            }//end region

            // Entries are saved only after the loop, one TerminalSyncMap then its HolidaySyncMap.
            for (int i = 0; i < asyncmap.Count;i++ )
            {
                session.Save(asyncmap[i]);
                // The HolidaySyncMap takes the ID of the TerminalSyncMap saved just before it, so
                // both halves of a pair share one ID.
                holidaysync[i].ID = asyncmap[i].ID;
                session.Save(holidaysync[i]);
            }
           #endregion
        }

        /// <summary>
        /// Returns true when at least one holiday matches the given day, month and year, false when
        /// none does.
        /// </summary>
        public bool IsHolidayExist(int pDay, int pMonth, int pYear)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM HolidayMap WHERE day =" + pDay + " and mon =" + pMonth + " and year =" + pYear);
                IList<HolidayMap> result = q.List<HolidayMap>();

                if (result.Count > 0)
                {
                    return true;
                }
            }
			catch(Exception r)
            {
                Log.Error("HolidayDAO IsHolidayExist() ERROR:" + r.ToString());				
				throw r;
            }
			finally
            {
				session.Close();
			}
			return false;
		}      
		
		/// <summary>
		/// Inserts the holiday and queues NEW entries for the other terminals in one transaction; a
		/// failure rolls back both.
		/// </summary>
		public void Save(HolidayMap hd, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            ITransaction tx;
            try
            {
                using (tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(hd);                        
                        // hd.holidayID is read after session.Save, so the queued entries carry the
                        // saved holiday's ID.
                        SyncToALLTerminals(session, hd.holidayID, "NEW", terminalID);                        
                        session.Transaction.Commit();
                    }
				    catch(Exception r)
                    {
                        // Rolls back, then rethrows to the outer catch, which logs and rethrows
                        // again.
                        session.Transaction.Rollback();
					    throw r;
				    }
                }
			}
			catch(Exception r)
            {
                Log.Error("HolidayDAO Save() ERROR:" + r.ToString());				
				throw r;
            }
			finally
            {
				session.Close();
			}
		}
		   
		/// <summary>
		/// Updates the holiday and queues UPDATE entries for the other terminals in one
		/// transaction.
		/// </summary>
		public void Update(HolidayMap hd, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            ITransaction tx;
            try
            {
                using (tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Update(hd);
                        SyncToALLTerminals(session, hd.holidayID, "UPDATE", terminalID);
                        session.Transaction.Commit();
                    }
				    catch(Exception r)
                    {
                        session.Transaction.Rollback();
					    throw r;
				    }
                }
			}
			catch(Exception r)
            {
                Log.Error("HolidayDAO Update() ERROR:" + r.ToString());				
				throw r;
            }
			finally
            {
				session.Close();
			}
		}
		   
		/// <summary>
		/// Deletes the holiday and queues DELETE entries, or drops pending NEW pairs, for the other
		/// terminals, all in one transaction.
		/// </summary>
		public void Delete(HolidayMap hd, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            {
                try
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            session.Delete(hd); 
                            SyncToALLTerminals(session, hd.holidayID, "DELETE", terminalID); 
                            session.Transaction.Commit();
                        }
                        catch (Exception r)
                        {
                            session.Transaction.Rollback();
                            throw r;
                        }
                    }
                }
                catch (Exception r)
                {
                    Log.Error("HolidayDAO Delete() ERROR:" + r.ToString());				
                    throw r;
                }
                finally
                {
                    session.Close();
                }
			}
		}
   
        /// <summary>
        /// Reads the first RIDMap counter row for 'HOLIDAY', adds one, writes it back and returns
        /// the new value. Example: a stored RID of 41 is saved as 42, and 42 is returned.
        /// </summary>
        public override int GenerateID()
        {
            int _id = 0;

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery que = session.CreateQuery("FROM RIDMap WHERE table_type='HOLIDAY' ");
                que.SetMaxResults(1);
                IList<RIDMap> rid = que.List<RIDMap>();
                if (rid.Count > 0)
                {
                    _id = rid[0].RID;
                    _id++;
                }

                // The read above runs outside this transaction; only the write-back is committed
                // here.
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        RIDMap r = rid[0];
                        r.RID = _id;

                        session.Update(r);
                        session.Transaction.Commit();
                    }
                    catch (Exception r)
                    {
                        session.Transaction.Rollback();
                        throw r;
                    }
                }
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO GenerateID() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
            return _id;
        }

        /// <summary>
        /// Returns the highest holidayID, or 0 when there are no holidays. getHolidays sorts
        /// ascending, so the last element holds it: IDs 3, 5, 9 give 9.
        /// </summary>
        public int getHolidayLastID()
        {
            IList<HolidayMap> lh = getHolidays();

            if (lh.Count > 0)
            {
                return lh[lh.Count - 1].holidayID;
            }
            return 0;
        }

        /// <summary>
        /// Loads every holiday sorted by holidayID ascending; getHolidayLastID depends on that
        /// order.
        /// </summary>
        public IList<HolidayMap> getHolidays()
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM HolidayMap Order By holidayID asc");
                IList<HolidayMap> result = q.List<HolidayMap>();
                return result;
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO getHolidays() ERROR:" + r.ToString());
                throw r;                 
            }
            finally
            {
                session.Close();
            }
        }

		/// <summary>
		/// Delegates to BaseDAO's generic retrieval for HolidayMap.
		/// </summary>
		public IList<HolidayMap> RetrieveAll()
        {
			IList<HolidayMap> _list = base.RetrieveAll<HolidayMap>(SessionAction.BeginAndEnd);
            return _list;
        }

		/// <summary>
		/// Returns one terminal's queued entries of one status, oldest first by tm.
		/// </summary>
		public IList<HolidaySyncMap> getHolidaySync(string status, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM HolidaySyncMap WHERE terminalID = :terminalID and Status = :status order by tm asc");
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                IList<HolidaySyncMap> result = q.List<HolidaySyncMap>();                
                return result;
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO getHolidaySync() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Same as the two-argument form but limited to one holiday; SyncToALLTerminals uses it to
        /// find pending NEW entries.
        /// </summary>
        public IList<HolidaySyncMap> getHolidaySync(string status, string terminalID, int HolidayID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM HolidaySyncMap WHERE terminalID = :terminalID and Status = :status and holidayID = " + HolidayID + " order by tm asc");
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                IList<HolidaySyncMap> result = q.List<HolidaySyncMap>();
                return result;
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO getHolidaySync() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Returns the holiday with this ID, or null when none matches.
        /// </summary>
        public HolidayMap getHoliday(int hdayID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string str = string.Format("From HolidayMap WHERE holidayID = {0} ",hdayID);
                IQuery q = session.CreateQuery(str);
                IList<HolidayMap> result = q.List<HolidayMap>();
                if (result.Count > 0)
                {
                    return result[0];
                }
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO getHoliday() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
            return null;
        }  

        /// <summary>
        /// Returns the first holiday matching the given year, month and day, or null when none
        /// does.
        /// </summary>
        public HolidayMap getHoliday(int hdayyear, int hdaymonth, int hdayday)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("From HolidayMap WHERE iday = " + hdayday + " and imonth = " + hdaymonth + " and iyear = " + hdayyear);
                IList<HolidayMap> result = q.List<HolidayMap>();
                if (result.Count > 0)
                {
                    return result[0];
                }
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO getHoliday() ERROR:" + r.ToString());
                throw r;   
            }
            finally
            {
                session.Close();
            }
            return null;
        }        

        /// <summary>
        /// A null criteria object or a null holidayIDField adds no WHERE clause, so every holiday
        /// is returned; otherwise only the holiday with that ID.
        /// </summary>
        public IList<HolidayMap> getHolidayWithCriteria(HolidayCriteria holidaycriteria)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string critclause = "";
                if (holidaycriteria != null)
                {
                    if (holidaycriteria.holidayIDField != null)
                    {
                        critclause = " Where holidayID = " + holidaycriteria.holidayIDField;
                    }
                }

                IQuery q = session.CreateQuery("FROM HolidayMap " + critclause);
                IList<HolidayMap> result = q.List<HolidayMap>();
                return result;
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO getHolidayWithCriteria() ERROR:" + r.ToString());
                throw r;   
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Deletes both halves of one sync pair in a single transaction, relying on
        /// SyncToALLTerminals giving the HolidaySyncMap and TerminalSyncMap the same ID.
        /// </summary>
        public void RemoveHolidaySync(int sync_id)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
				using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        string sqlcmd;
                        sqlcmd = string.Format("delete from HolidaySyncMap WHERE ID = {0}", sync_id);
                        IQuery hdlc = session.CreateQuery(sqlcmd);
                        hdlc.ExecuteUpdate();

                        sqlcmd = string.Format("delete from TerminalSyncMap WHERE ID = {0}", sync_id);
                        IQuery trnslc = session.CreateQuery(sqlcmd);
                        trnslc.ExecuteUpdate();
                        
                        session.Transaction.Commit();
                    }
				    catch(Exception r)
                    {
                        session.Transaction.Rollback();                        
					    throw r;
				    }
				}
			}
			catch(Exception r)
            {
                Log.Error("HolidayDAO RemoveHolidaySync() ERROR:" + r.ToString());
				throw r;
            }
			finally
            {
				session.Close();
			}
		}        

        /// <summary>
        /// Removes one terminal's entries for one holiday whose tm is strictly earlier than
        /// time_stamp; an entry stamped exactly at time_stamp stays. Only HolidaySyncMap rows are
        /// deleted here; TerminalSyncMap rows are left as they are.
        /// </summary>
        public void HolidayUnsync(SyncType stype, string terminalID, int hdayID, DateTime time_stamp)
        {
            string stat = "";
            string dt = "";

            // Maps the sync type to the status string SyncToALLTerminals stored; any other
            // SyncType leaves stat empty.
            switch (stype)
            {
                case SyncType.HOLIDAYS_ADD:
                    stat = "NEW";
                    break;
                case SyncType.HOLIDAYS_UPDATE:
                    stat = "UPDATE";
                    break;
                case SyncType.HOLIDAYS_DELETE:
                    stat = "DELETE";
                    break;
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Formats the cut-off in the same year-month-day and 24-hour form used for the tm
                // comparison in the query.
                dt = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery q = session.CreateQuery(string.Format("from HolidaySyncMap WHERE holidayID = {0} and TerminalID = :terminalID and Status = '{1}' and tm < '{2}'", hdayID, stat, dt));
                q.SetString("terminalID", terminalID);
                IList<HolidaySyncMap> result = q.List<HolidaySyncMap>();

                // A transaction is opened only when there is something to delete.
                if (result.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (HolidaySyncMap b in result)
                            {
                                session.Delete(b);
                            }
                            session.Transaction.Commit();
                        }
                        catch (Exception r)
                        {
                            session.Transaction.Rollback();
                            throw r;
                        }
                    }
                }
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO HolidayUnsync() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Same as the time-stamped form, but deletes every matching entry for that terminal,
        /// holiday and status, whatever its age.
        /// </summary>
        public void HolidayUnsync(SyncType stype, string terminalID, int hdayID)
        {
            string stat = "";

            switch (stype)
            {
                case SyncType.HOLIDAYS_ADD:
                    stat = "NEW";
                    break;
                case SyncType.HOLIDAYS_UPDATE:
                    stat = "UPDATE";
                    break;
                case SyncType.HOLIDAYS_DELETE:
                    stat = "DELETE";
                    break;
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery(string.Format("from HolidaySyncMap WHERE holidayID = '{0}' and TerminalID = :terminalID and Status = '{1}'", hdayID, stat));
                q.SetString("terminalID", terminalID);
                IList<HolidaySyncMap> result = q.List<HolidaySyncMap>();

                if (result.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (HolidaySyncMap b in result)
                            {
                                session.Delete(b);
                            }
                            session.Transaction.Commit();
                        }
                        catch (Exception r)
                        {
                            session.Transaction.Rollback();
                            throw r;
                        }
                    }
                }
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO HolidayUnsync() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Calls TerminalDAO.UnSync for the terminal only when no entries of this status older than
        /// time_stamp remain. Leftover entries, for example those not yet removed by HolidayUnsync,
        /// skip the call, and nothing is deleted here.
        /// </summary>
        public void CleanHolidaySync(SyncType stype, string terminalID, DateTime time_stamp)
        {
            string stat = "";
            string dt = "";
            IList<HolidaySyncMap> result = new List<HolidaySyncMap>();

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                switch (stype)
                {
                    case SyncType.HOLIDAYS_ADD:
                        stat = "NEW";
                        break;
                    case SyncType.HOLIDAYS_UPDATE:
                        stat = "UPDATE";
                        break;
                    case SyncType.HOLIDAYS_DELETE:
                        stat = "DELETE";
                        break;
                }
                dt = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery q = session.CreateQuery(string.Format("FROM HolidaySyncMap WHERE TerminalID = :terminalID and Status = '{0}' and tm < '{1}'", stat, dt));
                q.SetString("terminalID", terminalID);
                result = q.List<HolidaySyncMap>();

                // Nothing older is left for this status, so the terminal-level sync state is
                // handed to TerminalDAO.
                if (result.Count == 0)
                {
                    TerminalDAO term = new TerminalDAO(m_SessionFactory);                  
                    
                    term.UnSync(terminalID, stype, time_stamp);
                }
            }
            catch (Exception r)
            {
                Log.Error("HolidayDAO CleanHolidaySync() ERROR:" + r.ToString());
                throw r;
            }
            finally
            {
                session.Close();
            }
        }
	}   

    /// <summary>
    /// Filter for getHolidayWithCriteria; a null holidayIDField means no filter.
    /// </summary>
    public class HolidayCriteria
    {
        public int? holidayIDField;

        public HolidayCriteria()
        {
            holidayIDField = null;
        }

    }
}
