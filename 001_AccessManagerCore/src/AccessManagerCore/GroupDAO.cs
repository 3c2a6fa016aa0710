/*
 * Reads and writes groups, group access rights and a per-terminal queue of pending group changes
 * through NHibernate. Nearly every method opens its own session from the shared factory, wraps
 * writes in a transaction that is rolled back on failure, then logs the error and rethrows it, and
 * closes the session in a finally block. Group writes that name an originating terminal fan out
 * through SyncToALLTerminals, and access-right writes go through SyncAccessRightsToTerminal. Both
 * write pairs of TerminalSyncMap and GroupSyncMap rows that share one ID. The CleanGroupSync and
 * Unsync methods later remove consumed queue rows and ask TerminalDAO to clear its terminal-level
 * sync state, while GenerateGroupID and GenerateAccessID hand out IDs from counters kept in
 * RIDMap.
 */
using System;
using Iesi.Collections;
using NHibernate;
using NHibernate.Criterion;
using System.Collections;
using System.Collections.Generic;
using static AccessManagerCore.Common;
using Util = AccessManagerCore;

namespace AccessManagerCore
{
    // file GroupDAO.cs

    public class GroupDAO : BaseDAO
    {
        /// <summary>
        /// Keeps only the given factory; each method below opens and closes its own short-lived
        /// sessions from it.
        /// </summary>
        public GroupDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }

        /// <summary>
        /// Only the factory of the given session is kept; the session object itself is not held or
        /// reused by this DAO.
        /// </summary>
        public GroupDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// Created new GroupDAO with new instance of nHibernateSession (connection to database)
        /// directly created new session to database when construct the object.
        /// </summary>
        public GroupDAO() 
        {
            // A new nHibernateSession is created with the default timeout, and only its factory is kept.
            nHibernateSession nSession = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_SessionFactory = nSession.SessionFactory;
        }

        #region Private Method

        /// <summary>
        /// Queues one change of group grpID for every known terminal except terminalID, within the
        /// caller's session and transaction. For each terminal it checks existing queue rows and,
        /// depending on sync_stat, adds a TerminalSyncMap and a matching GroupSyncMap to two
        /// parallel lists, which are then saved in pairs. A negative aID selects the GroupSyncMap
        /// constructor without an access ID; callers in this file pass -1. Other Sync_Status values
        /// queue nothing.
        /// </summary>
        private void SyncToALLTerminals(ISession session, int grpID, int aID, Sync_Status sync_stat, string terminalID) 
        {
            // The two lists grow in lockstep, since every branch adds exactly one item to each, so
            // index i in both refers to the same terminal; the save loop at the end relies on this
            // pairing.
            IList<GroupSyncMap> nlist = new List<GroupSyncMap>();                    //full insert of new list
            List<TerminalSyncMap> terminalList = new List<TerminalSyncMap>();        //full insert of terminal sync map id

            // The stamp is UTC, which is what CleanGroupSync and GroupUnsync compare their cutoff
            // times against; it is refreshed for each terminal below.
            DateTime dt = DateTime.Now.ToUniversalTime();

            IList<TerminalMap> tList = null;
            // The terminal list is read through a separate TerminalDAO whose session begins and
            // ends inside RetrieveAll, not inside the caller's transaction.
            TerminalDAO tDAO = new TerminalDAO(m_SessionFactory);

            tList = tDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
            tDAO.Dispose();
            foreach (TerminalMap terminal in tList)
            {
                // Each terminal gets a fresh stamp, so the rows for different terminals can differ
                // by a few milliseconds.
                dt = DateTime.Now.ToUniversalTime();
                // The terminal that reported the change is excluded and gets no queue row for it;
                // a null terminalID excludes no terminal.
                if (terminal.TerminalID != terminalID)
                {
                    switch (sync_stat)
                    {
                        case Common.Sync_Status.NEW:
                            // A NEW is queued only when none is pending for this group and
                            // terminal, so a repeated NEW leaves a single queue row.
                            IList<GroupSyncMap> newl = getGroupSyncByID("NEW", terminal.TerminalID, grpID);
                            if (newl.Count == 0)
                            {
                                // GROUPS_ADD in the terminal table corresponds to the "NEW" status
                                // in the group table; CleanGroupSync maps them back the same way.
                                terminalList.Add( new TerminalSyncMap(terminal.TerminalID, SyncType.GROUPS_ADD, dt));
                                                                    //assume for new insertion, will be ok, then only persist
                                if (aID < 0)
                                    nlist.Add(new GroupSyncMap(grpID, terminal.TerminalID, "NEW", dt));
                                else
                                    nlist.Add(new GroupSyncMap(grpID, aID, terminal.TerminalID, "NEW", dt));
                            }   //else do nothing
                            break;
                        case Common.Sync_Status.UPDATE:
                            // Both lookups run on their own sessions via getGroupSyncByID.
                            // Example: a pending NEW queues nothing, a pending UPDATE queues
                            // nothing, and neither pending queues one UPDATE, so at most one
                            // UPDATE waits per group and terminal.
                            IList<GroupSyncMap> lc1 = getGroupSyncByID("NEW", terminal.TerminalID, grpID);
                            IList<GroupSyncMap> lc2 = getGroupSyncByID("UPDATE", terminal.TerminalID, grpID);
                            // POST: If synced previously with a NEW Then Do nothing
                            //       Else If synced previously with a Update Then do nothing
                            //       Else New Update and set to UPDATE
                            if ((lc1.Count == 0) && (lc2.Count == 0))
                            {
                                terminalList.Add( new TerminalSyncMap(terminal.TerminalID, SyncType.GROUPS_UPDATE, dt));

                                if (aID < 0)
                                    nlist.Add(new GroupSyncMap(grpID, terminal.TerminalID, "UPDATE", dt));
                                else
                                    nlist.Add(new GroupSyncMap(grpID, aID, terminal.TerminalID, "UPDATE", dt));
                            }
                            break;
                        case Common.Sync_Status.DELETE:
                            // Only the oldest pending UPDATE and NEW (index 0, ordered by tm
                            // ascending) are removed. RemoveGroupSync commits in its own session
                            // and transaction, so these removals stand even if the caller's
                            // transaction is rolled back later.
                            lc1 = getGroupSyncByID("NEW", terminal.TerminalID, grpID);
                            lc2 = getGroupSyncByID("UPDATE", terminal.TerminalID, grpID);
                            // POST: If synced previously with a NEW and UPDATE then DELETE
                            if (lc2.Count >= 1)
                                RemoveGroupSync(lc2[0].ID);

                            // Example: a pending NEW for this terminal is removed and no DELETE is
                            // queued, since the terminal never got the add. With no pending NEW, a
                            // DELETE row is queued, even if an UPDATE was just removed.
                            if (lc1.Count >= 1)
                                RemoveGroupSync(lc1[0].ID);
                            else
                            {
                                // GROUPS_DELETE pairs with the "DELETE" status, which
                                // CleanPendingSync leaves in place when it clears other pending
                                // rows.
                                terminalList.Add(new TerminalSyncMap(terminal.TerminalID, SyncType.GROUPS_DELETE, dt));
                                
                                if (aID < 0)
                                    nlist.Add(new GroupSyncMap(grpID, terminal.TerminalID, "DELETE", dt));
                                else
                                    nlist.Add(new GroupSyncMap(grpID, aID, terminal.TerminalID, "DELETE", dt));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Each TerminalSyncMap is saved first so that Save assigns its identifier, and that
            // identifier is then copied onto the paired GroupSyncMap before it is saved. The
            // shared ID is what lets RemoveGroupSync delete both rows with one value.
            for (int i = 0; i < nlist.Count; i++)
            {
                session.Save(terminalList[i]);
                int tID = terminalList[i].ID;
                nlist[i].ID = tID;
                session.Save(nlist[i]);
            }
        }

        /// <summary>
        /// Queues at most one GROUPS_UPDATE, and only for the single terminal named by terminalID,
        /// after group access rights change. The sync_stat argument is never read, so DELETE_RIGHTS
        /// callers also queue an UPDATE. No record is queued when a NEW or UPDATE is already
        /// pending for this group and terminal. Stamped in UTC, as the other group sync paths.
        /// </summary>
        private void SyncAccessRightsToTerminal(ISession session, int grpID, int aID, Sync_Status sync_stat, string terminalID)
        {
            List<TerminalSyncMap> terminalList = new List<TerminalSyncMap>();
            DateTime dt = DateTime.Now.ToUniversalTime();

            IList<GroupSyncMap> nlist = new List<GroupSyncMap>();
            // Both lookups use their own sessions through getGroupSyncByID rather than the
            // caller's session.
            IList<GroupSyncMap> lc1 = getGroupSyncByID("NEW", terminalID, grpID);
            IList<GroupSyncMap> lc2 = getGroupSyncByID("UPDATE", terminalID, grpID);
            // POST: If synced previously with a NEW Then Do nothing
            //       Else If synced previously with a Update Then do nothing
            //       Else New Update and set to UPDATE
            if ((lc1.Count == 0) && (lc2.Count == 0))
            {
                // Unlike the all-terminals path, the access ID is always stored on the queue row,
                // even when it is negative.
                nlist.Add(new GroupSyncMap(grpID, aID, terminalID, "UPDATE", dt));
                terminalList.Add(new TerminalSyncMap(terminalID, SyncType.GROUPS_UPDATE, dt)); 
            }

            // Same pairing as in SyncToALLTerminals: the terminal row is saved first and its
            // generated ID is reused for the group row.
            for (int i = 0; i < nlist.Count; i++)
            {
                session.Save(terminalList[i]);
                nlist[i].ID = terminalList[i].ID;
                session.Save(nlist[i]);
            }

        }

        /// <summary>
        /// Deletes every queued GroupSyncMap row of the group whose status is not DELETE, for all
        /// terminals, since the query filters only on GroupID. The paired TerminalSyncMap rows are
        /// not touched here.
        /// </summary>
        private void CleanPendingSync(string terminalID, int grpID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                // Delete all pending syncs of the group that are not DELETE
                IQuery q = session.CreateQuery("FROM GroupSyncMap WHERE Status != 'DELETE' and GroupID=:grpID order by tm asc");
                q.SetInt32("grpID", grpID);
                IList<GroupSyncMap> l = q.List<GroupSyncMap>();
                // A transaction is opened only when there is something to delete; with no matching
                // rows the session is just closed.
                if (l.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (GroupSyncMap gs in l)
                            {
                                // Rows are deleted one at a time through the loaded entities,
                                // inside one transaction, so either all of them go or none do.
                                session.Delete(gs);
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
                BaseDAO.Log.Error("GroupDAO CleanPendingSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        #endregion

        /// <summary>
        /// Queues a change of one group for one named terminal. It follows the same NEW, UPDATE and
        /// DELETE rules as SyncToALLTerminals, but never stores an access ID, and it runs in its
        /// own session and transaction.
        /// </summary>
        public void ManualGroupSyncToTerminal(int grpID, string terminalID, Sync_Status sync_stat)
        {
            GroupMap gmap;

            // For NEW and UPDATE the group must still exist, and the method returns quietly when
            // it does not. A DELETE is allowed to go ahead after the group row is already gone.
            if (sync_stat != Sync_Status.DELETE)
            {
                gmap = getGroups(grpID);
                if (gmap == null)
                    return;
            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    List<TerminalSyncMap> terminalList = new List<TerminalSyncMap>();
                    IList<GroupSyncMap> nlist = new List<GroupSyncMap>();
                    DateTime dt = DateTime.Now.ToUniversalTime();
                    try
                    {
                        switch (sync_stat)
                        {
                            // A NEW is queued only when no NEW is already pending for this group
                            // and terminal.
                            case Common.Sync_Status.NEW:
                                IList<GroupSyncMap> newl = getGroupSyncByID("NEW", terminalID, grpID);
                                if (newl.Count == 0)
                                {
                                    terminalList.Add(new TerminalSyncMap(terminalID, SyncType.GROUPS_ADD, dt));
                                    nlist.Add(new GroupSyncMap(grpID, terminalID, "NEW", dt));
                                }
                                break;
                            case Common.Sync_Status.UPDATE:
                                IList<GroupSyncMap> lc1 = getGroupSyncByID("NEW", terminalID, grpID);
                                IList<GroupSyncMap> lc2 = getGroupSyncByID("UPDATE", terminalID, grpID);
                                // POST: If synced previously with a NEW Then Do nothing
                                //       Else If synced previously with a Update Then do nothing
                                //       Else New Update and set to UPDATE
                                if ((lc1.Count == 0) && (lc2.Count == 0))
                                {
                                    terminalList.Add(new TerminalSyncMap(terminalID, SyncType.GROUPS_UPDATE, dt));
                                    nlist.Add(new GroupSyncMap(grpID, terminalID, "UPDATE", dt));
                                }

                                break;
                            // As in SyncToALLTerminals, the oldest pending UPDATE and NEW are
                            // removed in separate sessions, and a DELETE is queued only when no
                            // NEW was pending.
                            case Common.Sync_Status.DELETE:
                                lc1 = getGroupSyncByID("NEW", terminalID, grpID);
                                lc2 = getGroupSyncByID("UPDATE", terminalID, grpID);
                                // POST: If synced previously with a NEW and UPDATE then DELETE
                                if (lc2.Count >= 1)
                                    RemoveGroupSync(lc2[0].ID);

                                if (lc1.Count >= 1)
                                    RemoveGroupSync(lc1[0].ID);
                                else
                                {
                                    terminalList.Add(new TerminalSyncMap(terminalID, SyncType.GROUPS_DELETE, dt));
                                    nlist.Add(new GroupSyncMap(grpID, terminalID, "DELETE", dt));
                                }
                                break;
                            // DELETE_RIGHTS queues nothing here, so the save loop below runs zero
                            // times and only an empty transaction is committed.
                            case Common.Sync_Status.DELETE_RIGHTS:
                                break;
                            default:
                                break;
                        }

                        // The terminal row is saved first so that its generated ID can be shared
                        // with the group row; RemoveGroupSync depends on that shared ID.
                        for (int i = 0; i < nlist.Count; i++)
                        {
                            session.Save(terminalList[i]);
                            nlist[i].ID = terminalList[i].ID;
                            session.Save(nlist[i]);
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
                BaseDAO.Log.Error("GroupDAO ManualGroupSyncToTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        #region Save

        /// <summary>
        /// Saves a new group and queues a NEW for every other terminal in the same transaction, so
        /// if queuing fails the group insert is rolled back too. The GroupID is read after Save,
        /// and -1 means no access ID is stored.
        /// </summary>
        public void Save(GroupMap grp, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // The inner catch rolls back, the outer catch logs, and the finally closes the
                // session; the exception still reaches the caller.
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(grp);
                        SyncToALLTerminals(session, grp.GroupID, -1, Sync_Status.NEW, terminalID);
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
                BaseDAO.Log.Error("GroupDAO Save() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }


        #endregion

        #region Update

        /// <summary>
        /// Updates the group and queues UPDATE rows for every other terminal that has no NEW or
        /// UPDATE pending for this group, all in one transaction.
        /// </summary>
        public void Update(GroupMap grp, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Update(grp);
                        SyncToALLTerminals(session,grp.GroupID, -1, Sync_Status.UPDATE, terminalID);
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
                BaseDAO.Log.Error("GroupDAO Update() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }


        #endregion

        #region Delete 
        /// <summary>
        /// Deletes the group and then queues DELETE rows. The group's ID is still read from the
        /// in-memory object after session.Delete, and pending NEW or UPDATE rows are removed in
        /// separate sessions.
        /// </summary>
        public void Delete(GroupMap grp, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Delete(grp);
                        SyncToALLTerminals(session,grp.GroupID, -1, Sync_Status.DELETE, terminalID);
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
                BaseDAO.Log.Error("GroupDAO Delete() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        #endregion

        /// <summary>
        /// Saves each access right in one transaction and queues no terminal sync. A null array
        /// throws before any save happens, and that error is logged and rethrown.
        /// </summary>
        public void SaveAccessRights(GroupRightsMap[] grpRights)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    // With an empty array the transaction is opened but never committed, and the
                    // using block disposes of it.
                    if (grpRights.Length > 0)
                    {
                        try
                        {
                            for (int i = 0; i < grpRights.Length; i++)
                            {
                                if (grpRights[i].AccessRightName == null)
                                {
                                    // A missing name defaults to the terminal serial and the
                                    // access ID joined by a dash; for example, TerminalSN "T1"
                                    // with AccessID 5 gives "T1-5".
                                    grpRights[i].AccessRightName = grpRights[i].TerminalSN + "-" + grpRights[i].AccessID;
                                }
                                session.Save(grpRights[i]);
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
                BaseDAO.Log.Error("GroupDAO SaveAccessRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// Same as the overload above, but after saving it queues a rights change for the given
        /// terminal in the same transaction.
        /// </summary>
        public void SaveAccessRights(GroupRightsMap[] grpRights, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    if (grpRights.Length > 0)
                    {
                        try
                        {
                            for (int i = 0; i < grpRights.Length; i++)
                            {
                                if (grpRights[i].AccessRightName == null)
                                {
                                    grpRights[i].AccessRightName = grpRights[i].TerminalSN + "-" + grpRights[i].AccessID;
                                }
                                session.Save(grpRights[i]);
                            }

                            // Only the first element's GroupID and AccessID feed the queue row, so
                            // a batch of several rights queues at most one UPDATE.
                            SyncAccessRightsToTerminal(session,grpRights[0].GroupID,grpRights[0].AccessID, Sync_Status.UPDATE, terminalID);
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
                BaseDAO.Log.Error("GroupDAO SaveAccessRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
 
        /// <summary>
        /// Updates existing rights in one transaction. It does not fill in default names, and it
        /// queues at most one UPDATE built from the first element.
        /// </summary>
        public void UpdateAccessRights(GroupRightsMap[] grpRights, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    if (grpRights.Length > 0)
                    {
                        try
                        {
                            for (int i = 0; i < grpRights.Length; i++)
                            {
                                session.Update(grpRights[i]);
                            }

                            SyncAccessRightsToTerminal(session, grpRights[0].GroupID, grpRights[0].AccessID, Sync_Status.UPDATE, terminalID);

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
                BaseDAO.Log.Error("GroupDAO UpdateAccessRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Removes the rights that match group, access ID and terminal serial together. When none
        /// match, nothing is deleted, no queue row is written, and the open transaction is just
        /// disposed.
        /// </summary>
        public void DeleteAccessRightsByID(int groupID, int accessID, string terminalID) 
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE AccessID = :accessID and GroupID = :groupID and terminalSN = :terminalID ");
                    q.SetInt32("accessID", accessID);
                    q.SetInt32("groupID", groupID);
                    q.SetString("terminalID", terminalID);
                    IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                    if (l.Count > 0)
                    {
                        try
                        {
                            foreach (GroupRightsMap ar in l)
                            {
                                session.Delete(ar);
                            }

                            // The queue row comes from SyncAccessRightsToTerminal and reflects its
                            // behaviour whatever status is passed.
                            SyncAccessRightsToTerminal(session, groupID, accessID, Sync_Status.DELETE_RIGHTS, terminalID);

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
                BaseDAO.Log.Error("GroupDAO DeleteAccessRightsByID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// Unlike the terminal overload, this one removes matching rights on every terminal and
        /// queues no sync at all.
        /// </summary>
        public void DeleteAccessRightsByID(int groupID, int accessID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE AccessID = :accessID and GroupID = :groupID ");
                    q.SetInt32("accessID", accessID);
                    q.SetInt32("groupID", groupID);
                    IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                    if (l.Count > 0)
                    {
                        try
                        {
                            foreach (GroupRightsMap ar in l)
                            {
                                session.Delete(ar);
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
                BaseDAO.Log.Error("GroupDAO DeleteAccessRightsByID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// A bulk HQL delete runs straight against the database without loading entities, queues no
        /// sync, and is committed even when no rows match.
        /// </summary>
        public void DeleteAccessRightsByGroupID(int groupID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    string del_statment = "DELETE FROM GroupRightsMap WHERE GroupID = :groupID ";
                    IQuery q = session.CreateQuery(del_statment);
                    q.SetInt32("groupID", groupID);
                    q.ExecuteUpdate();
                    session.Transaction.Commit();

                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO DeleteAccessRightsByGroupID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// Hands out the next group ID from the 'GROUPS' counter in RIDMap. The counter is read,
        /// increased by one, written back and returned; for example, a stored RID of 41 becomes 42
        /// and 42 is returned. UpdateUID can reset the same counter.
        /// </summary>
        public int GenerateGroupID()
        {
            int groupid = 0;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM RIDMap WHERE table_type='GROUPS' ");
                // Only the first matching counter row is read and updated.
                q.SetMaxResults(1);
                IList<RIDMap> l = q.List<RIDMap>();
                if (l.Count > 0)
                {
                    groupid = l[0].RID;
                    groupid++;
                }

                // The read above runs outside any transaction, and only the write-back is
                // transactional.
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        RIDMap rid = l[0];
                        rid.RID = groupid;
                        session.Update(rid);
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
                BaseDAO.Log.Error("GroupDAO DeleteAccessRightsByID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return groupid;
        }

        /// <summary>
        /// Works like GenerateGroupID, but on the 'GROUPS_RIGHT' counter; for example, a stored RID
        /// of 9 is stored back as 10 and 10 is returned.
        /// </summary>
        public int GenerateAccessID()
        {
            int Aid = 0;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM RIDMap WHERE table_type='GROUPS_RIGHT' ");
                q.SetMaxResults(1);
                IList<RIDMap> l = q.List<RIDMap>();
                if (l.Count > 0)
                {
                    Aid = l[0].RID;
                    Aid++;
                }

                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        RIDMap rid = l[0];
                        rid.RID = Aid;
                        session.Update(rid);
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
                BaseDAO.Log.Error("GroupDAO DeleteAccessRightsByID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }                        
            return Aid;
        }
       
        #region Search 
        /// <summary>
        /// Delegates to the base class generic lookup, which begins and ends its own session.
        /// </summary>
        public IList<GroupMap> RetrieveAll()
        {
            IList<GroupMap> all = RetrieveAll<GroupMap>(SessionAction.BeginAndEnd);
            return (all);
        }

        /// <summary>
        /// Joins each group to its DepartmentMap association through a sub-criteria and keeps the
        /// groups whose department has the given ID. An unknown ID returns an empty list.
        /// </summary>
        public IList<GroupMap> GetGroupsByDeptID(int deptID)
        {
            IList<GroupMap> deptGroups = new List<GroupMap>();
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                ICriteria crit = session.CreateCriteria<GroupMap>();
                ICriteria subDepartment = crit.CreateCriteria("DepartmentMap");
                subDepartment.Add(Restrictions.Eq("DepartmentID", deptID));
                deptGroups = crit.List<GroupMap>();


            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return deptGroups;
        }

        /// <summary>
        /// Lists the queue rows of one terminal that have the given status, oldest first.
        /// </summary>
        public IList<GroupSyncMap> getGroupSync(string status, string terminalID) 
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupSyncMap WHERE terminalID = :terminalID and Status = :status order by tm asc");
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                IList<GroupSyncMap> l = q.List<GroupSyncMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }

        }
        /// <summary>
        /// Lists one group's queue rows for a terminal and status, oldest first. The sync helpers
        /// call it to detect pending rows, and each call opens and closes its own session.
        /// </summary>
        public IList<GroupSyncMap> getGroupSyncByID(string status, string terminalID, int grpID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupSyncMap WHERE GroupID = :grpID and  terminalID = :terminalID and Status = :status order by tm asc");
                q.SetInt32("grpID", grpID);
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                IList<GroupSyncMap> l = q.List<GroupSyncMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupSyncByID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }

        }

        /// <summary>
        /// Returns true when another group in the same department already uses this name. The row
        /// with pGroupID is excluded, so a rename check passes the group's own ID; a check for a
        /// new group needs an ID that matches no group.
        /// </summary>
        public bool IsGroupNameExist(int pDepartmentID, int pGroupID, string pGroupName)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupMap WHERE GroupID != :groupID and GroupName = :groupName and DepartmentID = :departmentID");
                q.SetInt32("groupID", pGroupID);
                q.SetString("groupName", pGroupName);
                q.SetInt32("departmentID", pDepartmentID);
                IList<GroupMap> l = q.List<GroupMap>();
                if (l.Count > 0)
                { 
                    return true;
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO IsGroupNameExist() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return false;
        }
        /// <summary>
        /// Returns the first group with this ID, or null when there is none;
        /// ManualGroupSyncToTerminal uses the null to skip queuing.
        /// </summary>
        public GroupMap getGroups(int groupID)
        {
            IList<GroupMap> l = RetrieveEquals<GroupMap>("GroupID", groupID, SessionAction.BeginAndEnd);
            if (l.Count > 0)
            {
                return l[0];
            }
            return null;
        }
        /// <summary>
        /// Returns every group ordered by GroupID, or an empty list when there are none.
        /// </summary>
        public IList<GroupMap> getAllGroups() 
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string query = "FROM GroupMap ORDER BY GroupID";
                IQuery q = session.CreateQuery(query);
                IList<GroupMap> l = q.List<GroupMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroups() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        
        }

        /// <summary>
        /// Builds the HQL WHERE clause from the criteria flags. "1=1" lets each optional filter be
        /// appended with AND, and each parameter is bound only when its clause was added. For
        /// example, with both flags off every group is returned; with only SearchByGroupID the
        /// query is "FROM GroupMap WHERE 1=1 AND GroupID = :groupID".
        /// </summary>
        public IList<GroupMap> getGroupsByCriteria(GroupsCriteria groupscriteria)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string whereClause = " WHERE 1=1 ";
                if (groupscriteria.SearchByDeptID)
                {
                    whereClause += " AND DepartmentID = :departmentID";
                }

                if (groupscriteria.SearchByGroupID)
                {
                    whereClause += " AND GroupID = :groupID";
                }

                IQuery q = session.CreateQuery("FROM GroupMap " + whereClause);
                if (groupscriteria.SearchByDeptID)
                {
                    q.SetParameter("departmentID", groupscriteria.DepartmentID);
                }

                if (groupscriteria.SearchByGroupID)
                {
                    q.SetParameter("groupID", groupscriteria.GroupID);
                }
                IList<GroupMap> l = q.List<GroupMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupsByCriteria() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }

        }


        
        /// <summary>
        /// A null argument drops that filter by replacing it with "1=1". For example, pGroupID "7"
        /// with a null pTerminalSN filters on GroupID 7 alone. A non-numeric pGroupID makes
        /// int.Parse throw a FormatException, which is logged and rethrown.
        /// </summary>
        public IList<GroupRightsMap> getAccessRightBySearchOption(string pGroupID, string pTerminalSN)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string groupFilter = "";
                if (pGroupID != null)
                { groupFilter = "GroupID = :groupID"; }
                else
                { groupFilter = "1=1"; }

                string terminalFilter = "";
                if (pTerminalSN != null)
                { terminalFilter = "TerminalSN = :terminalSN"; }
                else
                { terminalFilter = "1=1"; }

                IQuery q = session.CreateQuery("from GroupRightsMap where " + groupFilter + " AND " + terminalFilter);
                if (pGroupID != null)
                { q.SetInt32("groupID", int.Parse(pGroupID)); }
                if (pTerminalSN != null)
                { q.SetString("terminalSN", pTerminalSN); }
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getAccessRightBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Checks the name across all groups and terminals, and returns true on the first match of
        /// any row.
        /// </summary>
        public bool IsAccessRightNameExist(string pRightName) 
        {
            bool ret = false;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE AccessRightName = :rightName");
                q.SetString("rightName", pRightName);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                if (l.Count > 0)
                { 
                    ret = true;
                }
                
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO IsAccessRightNameExist() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return ret;
        }

        /// <summary>
        /// Follows the DepartmentMap association path, so it returns true when at least one group
        /// belongs to the department.
        /// </summary>
        public bool IsDepartmentAttached(int pDepartmentID)
        {
            bool ret = false;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupMap grp WHERE grp.DepartmentMap.DepartmentID = :departmentID");
                q.SetInt32("departmentID", pDepartmentID);
                IList<GroupMap> l = q.List<GroupMap>();
                if (l.Count > 0)
                {
                    ret = true;
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO IsDepartmentAttached() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return ret;
        }
        
        /// <summary>
        /// Returns every right with this name, which can span several terminals or groups.
        /// </summary>
        public IList<GroupRightsMap> getGroupRightsByName(string pRightName)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE AccessRightName = :rightName");
                q.SetString("rightName", pRightName);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRightsByName() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Returns the group's rights on all terminals, in no particular order.
        /// </summary>
        public IList<GroupRightsMap> getGroupRights(int groupID) 
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE GroupID = :groupID");
                q.SetInt32("groupID", groupID);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Only the empty string selects the query without a terminal filter; a null terminalID
        /// takes the filtered branch instead.
        /// </summary>
        public IList<GroupRightsMap> getGroupRights(int groupID, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q;
                if (terminalID == "")
                {
                    q = session.CreateQuery("FROM GroupRightsMap WHERE GroupID = :groupID");
                }
                else
                {
                    q = session.CreateQuery("FROM GroupRightsMap WHERE GroupID = :groupID and terminalSN = :terminalID");
                    q.SetString("terminalID", terminalID);
                }
                q.SetInt32("groupID", groupID);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Returns the rights held on one terminal, ordered by AccessID.
        /// </summary>
        public IList<GroupRightsMap> getGroupRightsByTerminalID(string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE terminalSN = :terminalID order by AccessID asc");
                q.SetString("terminalID", terminalID);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRightsByTerminalID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        /// <summary>
        /// Returns the same rows as getGroupRightsByTerminalID, but ordered by GroupID first and
        /// then by AccessID.
        /// </summary>
        public IList<GroupRightsMap> getGroupRights(string terminalID) 
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE terminalSN = :terminalID order by GroupID, AccessID");
                q.SetString("terminalID", terminalID);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Matches group, access ID and terminal serial together, which usually yields zero or one
        /// row.
        /// </summary>
        public IList<GroupRightsMap> getGroupRights(int groupID, int AccessID, string terminalID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE  GroupID = :groupID and AccessID = :accessID and terminalSN = :terminalID");
                q.SetInt32("groupID", groupID);
                q.SetInt32("accessID", AccessID);
                q.SetString("terminalID", terminalID);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                return l;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Loads every group in ascending GroupID order and returns the last one's ID, which is the
        /// highest in use, or 0 when the table is empty. It does not read the RIDMap counter.
        /// </summary>
        public int getGroupsLastID() 
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                
                IQuery q = session.CreateQuery("FROM GroupMap ORDER BY GroupID ASC");
                IList<GroupMap> l = q.List<GroupMap>();
                if (l.Count > 0)
                {
                    return l[l.Count - 1].GroupID;
                }                
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupsLastID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return 0;
        }

        /// <summary>
        /// Orders by the row ID but returns the AccessID of the last row. That is the AccessID of
        /// the right with the highest row ID, not necessarily the highest AccessID, which is what
        /// GetGroupRightsLastID returns.
        /// </summary>
        public int getAccessRightsLastID()
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                IQuery q = session.CreateQuery("FROM GroupRightsMap ORDER BY ID ASC");
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                if (l.Count > 0)
                {
                    return l[l.Count - 1].AccessID;
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getAccessRightsLastID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return 0;
        }
        #endregion

        #region Group Sync

        /// <summary>
        /// Deletes the GroupSyncMap row and the TerminalSyncMap row that share sync_id, in one
        /// transaction of its own. This works only because the save loops give both rows of a pair
        /// the same ID.
        /// </summary>
        public void RemoveGroupSync(int sync_id)        
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {

                        string del_statment = "delete from GroupSyncMap WHERE ID = :syncID";
                        IQuery q = session.CreateQuery(del_statment);
                        q.SetInt32("syncID", sync_id);
                        q.ExecuteUpdate();

                        del_statment = "delete from TerminalSyncMap WHERE ID = :syncID";
                        IQuery q2 = session.CreateQuery(del_statment);
                        q2.SetInt32("syncID", sync_id);
                        q2.ExecuteUpdate();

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
                BaseDAO.Log.Error("GroupDAO GroupSyncMap() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Translates the sync type into a queue status and checks whether the terminal still has
        /// rows with that status stamped before tm. Only when none remain does it ask
        /// TerminalDAO.UnSync to clear the terminal-level entry. Types other than the four listed
        /// leave status empty. It deletes no GroupSyncMap rows itself.
        /// </summary>
        public void CleanGroupSync(Util.SyncType stype, string terminalID, DateTime tm) 
        {
            string status = "";
            IList<GroupSyncMap> l = new List<GroupSyncMap>();

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                switch (stype) 
                {
                    case SyncType.GROUPS_ADD:
                        status = "NEW";
                        break;
                    case SyncType.GROUPS_UPDATE:
                        status = "UPDATE";
                        break;
                    case SyncType.GROUPS_DELETE:
                        status = "DELETE";
                        break;
                    case SyncType.GROUPS_RIGHT_DELETE:
                        status = "DELETE_RIGHTS";
                        break;
                    default:
                        break;
                
                }
                // The cutoff is bound as a string with whole-second precision, so fractions are
                // dropped. For example, a cutoff of 10:00:05.9 becomes 10:00:05, and a row stamped
                // 10:00:05.4 no longer counts as earlier. Stored stamps are UTC, so tm has to be
                // UTC for the comparison to line up.
                string locTime = tm.ToString("yyyy'-'MM'-'dd HH:mm:ss");

                IQuery q = session.CreateQuery("FROM GroupSyncMap WHERE terminalID = :terminalID and Status = :status and tm < :tm");
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                q.SetString("tm", locTime);
                l = q.List<GroupSyncMap>();
                if (l.Count == 0)
                {
                    TerminalDAO td = new TerminalDAO(m_SessionFactory);
                    td.UnSync(terminalID,stype,tm);
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO CleanGroupSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Same as the overload above but without a time cutoff: any remaining row with that status
        /// for the terminal keeps TerminalDAO.UnSync from being called.
        /// </summary>
        public void CleanGroupSync(Util.SyncType stype, string terminalID)
        {
            string status = "";
            IList<GroupSyncMap> l = new List<GroupSyncMap>();

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                switch (stype)
                {
                    case SyncType.GROUPS_ADD:
                        status = "NEW";
                        break;
                    case SyncType.GROUPS_UPDATE:
                        status = "UPDATE";
                        break;
                    case SyncType.GROUPS_DELETE:
                        status = "DELETE";
                        break;
                    case SyncType.GROUPS_RIGHT_DELETE:
                        status = "DELETE_RIGHTS";
                        break;
                    default:
                        break;

                }
                IQuery q = session.CreateQuery("FROM GroupSyncMap WHERE terminalID = :terminalID and Status = :status");
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                l = q.List<GroupSyncMap>();
                if (l.Count == 0)
                {
                    TerminalDAO td = new TerminalDAO(m_SessionFactory);
                    td.UnSync(terminalID, stype);
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO CleanGroupSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Deletes the terminal's queue rows for one group with the mapped status and stamped
        /// before time_stamp. Only GroupSyncMap rows are removed, and TerminalSyncMap rows are left
        /// alone. GROUPS_RIGHT_DELETE is not mapped here and leaves status empty.
        /// </summary>
        public void GroupUnsync(Util.SyncType stype, string terminalID, int GroupID,DateTime time_stamp)
        {
            string status = "";
            string ttime = "";
            switch (stype)
            {
                case SyncType.GROUPS_ADD:
                    status = "NEW";
                    break;
                case SyncType.GROUPS_UPDATE:
                    status = "UPDATE";
                    break;
                case SyncType.GROUPS_DELETE:
                    status = "DELETE";
                    break;
                default:
                    break;

            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Same whole-second string cutoff as in CleanGroupSync, so time_stamp has to be
                // UTC to match the stored stamps.
                ttime = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery q = session.CreateQuery("from GroupSyncMap WHERE GroupID = :groupID and terminalID = :terminalID and Status = :status and tm < :tm");
                q.SetInt32("groupID", GroupID);
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                q.SetString("tm", ttime);
                IList<GroupSyncMap> l = q.List<GroupSyncMap>();
                // A transaction opens only when rows match, and all matched rows are deleted
                // together or not at all.
                if (l.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (GroupSyncMap gs in l)
                            {
                                session.Delete(gs);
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
                BaseDAO.Log.Error("GroupDAO GroupUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Same as the overload above but without a time cutoff: every matching row for the group,
        /// terminal and status is deleted.
        /// </summary>
        public void GroupUnsync(Util.SyncType stype, string terminalID, int GroupID)
        {
            string status = "";
            switch (stype)
            {
                case SyncType.GROUPS_ADD:
                    status = "NEW";
                    break;
                case SyncType.GROUPS_UPDATE:
                    status = "UPDATE";
                    break;
                case SyncType.GROUPS_DELETE:
                    status = "DELETE";
                    break;
                default:
                    break;

            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("from GroupSyncMap WHERE GroupID = :groupID and terminalID = :terminalID and Status = :status");
                q.SetInt32("groupID", GroupID);
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                IList<GroupSyncMap> l = q.List<GroupSyncMap>();
                if (l.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (GroupSyncMap gs in l)
                            {
                                session.Delete(gs);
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
                BaseDAO.Log.Error("GroupDAO GroupUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Only GROUPS_RIGHT_DELETE maps to a status here. Rows are matched on access ID, group,
        /// terminal, status and a whole-second UTC cutoff, and only GroupSyncMap rows are deleted.
        /// </summary>
        public void GroupRightsUnsync(Util.SyncType stype, string terminalID, int accessID, int groupID,DateTime time_stamp)
        {
            string status = "";
            string ttime = "";
            switch (stype)
            {

                case SyncType.GROUPS_RIGHT_DELETE:
                    status = "DELETE_RIGHTS";
                    break;
                default:
                    break;

            }

            ISession session = m_SessionFactory.OpenSession();
            try
            {
                ttime = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery q = session.CreateQuery("from GroupSyncMap WHERE AccessID = :accessID and GroupID = :groupID and terminalID = :terminalID and Status = :status and tm < :tm");
                q.SetInt32("accessID", accessID);
                q.SetInt32("groupID", groupID);
                q.SetString("terminalID", terminalID);
                q.SetString("status", status);
                q.SetString("tm", ttime);
                IList<GroupSyncMap> l = q.List<GroupSyncMap>();
                if (l.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (GroupSyncMap gs in l)
                            {
                                session.Delete(gs);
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
                BaseDAO.Log.Error("GroupDAO GroupRightsUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// method to add default access rights on server-side initialization
        /// </summary>     
        public void AddDefaultGroupAccessRights(GroupAccessRights gar)
        {
            // Unlike SaveAccessRights, names are saved exactly as given and no queue row is
            // written; an empty array commits nothing.
            GroupRightsMap[] access_rights = gar.access_rights;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    if (access_rights.Length > 0)
                    {
                        try
                        {
                            for (int i = 0; i < access_rights.Length; i++)                            {

                                session.Save(access_rights[i]);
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
                BaseDAO.Log.Error("GroupDAO AddDefaultGroupAccessRights() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
        #endregion

        /// <summary>
        /// Returns true as soon as any group row carries this ID.
        /// </summary>
        public bool IsGroupIDExist(int pGroupID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupMap WHERE GroupID = :groupID");
                q.SetInt32("groupID", pGroupID);
                IList<GroupMap> l = q.List<GroupMap>();
                if (l.Count > 0)
                    return true;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO IsGroupIDExist() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return false;
        }

        /// <summary>
        /// Checks the access ID on one terminal across all groups.
        /// </summary>
        public bool IsAccessRightExist(int pAccessID, string pTerminalSN)
        {
            bool ret = false;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery("FROM GroupRightsMap WHERE AccessID = :accessID and TerminalSN = :terminalSN");
                q.SetInt32("accessID", pAccessID);
                q.SetString("terminalSN", pTerminalSN);
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                if (l.Count > 0)
                {
                    ret = true;
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO IsAccessRightExist() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return ret;
        }

        /// <summary>
        /// Orders by AccessID and returns the last one, which is the highest AccessID in use, or 0
        /// when there are no rights.
        /// </summary>
        public int GetGroupRightsLastID()
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                IQuery q = session.CreateQuery("FROM GroupRightsMap ORDER BY AccessID ASC");
                IList<GroupRightsMap> l = q.List<GroupRightsMap>();
                if (l.Count > 0)
                {
                    return l[l.Count - 1].AccessID;
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GroupDAO getGroupRightsLastID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
            return 0;
        }

        /// <summary>
        /// Saves a group in its own transaction and queues no sync, unlike the overload that takes
        /// a terminalID.
        /// </summary>
        public void Save(GroupMap grp)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(grp);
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
                BaseDAO.Log.Error("GroupDAO Save() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Sets both RIDMap counters in one transaction, so either both change or neither does. The
        /// next generated ID is one above the value set; for example, groupUID 100 makes the next
        /// GenerateGroupID return 101.
        /// </summary>
        public void UpdateUID(int groupUID, int accessRightUID)
        { 
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        string upd_statement = "";

                        upd_statement = "UPDATE RIDMap SET RID = :rid WHERE table_type='GROUPS'";
                        IQuery q = session.CreateQuery(upd_statement);
                        q.SetInt32("rid", groupUID);
                        q.ExecuteUpdate();

                        upd_statement = "UPDATE RIDMap SET RID = :rid WHERE table_type='GROUPS_RIGHT'";
                        IQuery q2 = session.CreateQuery(upd_statement);
                        q2.SetInt32("rid", accessRightUID);
                        q2.ExecuteUpdate();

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
                BaseDAO.Log.Error("GroupDAO UpdateUID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                session.Close();
            }
        }
    }
}
