/*
 * Persists users and their terminal assignments through NHibernate and keeps a per-terminal queue
 * of pending user changes. A queued change is written as one TerminalSyncMap row and one
 * UserSyncMap row that share the same ID. The user row carries Status NEW, UPDATE or DELETE and
 * HasSync.FALSE, so removing a queued change means deleting both rows by that ID. Public save,
 * update and delete methods open a transaction on the instance session. They then call private
 * fan-out helpers that pick the target terminals (all terminals, the terminals the user is mapped
 * to, or a department group) and cancel or skip entries that an already pending entry makes
 * redundant. Other members build HQL searches and counts over users, read queued entries for a
 * terminal, and maintain the global USER counter in RIDMap and the per-terminal counters in
 * TerminalUserUIDMap.
 */
using System;
using System.Data;
using System.Collections;
using NHibernate;
using NHibernate.Cfg;
using Iesi.Collections;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Linq;

namespace AccessManagerCore
{
    /// <summary>
    /// Data-access object for users. Every method works through the one session opened in the
    /// constructor and held in m_Session. Helper DAOs created inside methods are separate objects
    /// built from nHibernateSession.Instance, not from this session.
    /// </summary>
    public class UserDAO : BaseDAO
    {
        /// <summary>
        /// Takes an explicit factory and opens a new session from it at once; every later call on
        /// this instance runs on that session.
        /// </summary>
        public UserDAO(ISessionFactory SessionFactory)
        {
            this.m_SessionFactory = SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }
        /// <summary>
        /// Uses the factory of the given wrapper, but calls OpenSession on it, so this instance
        /// gets its own session rather than one held by the wrapper.
        /// </summary>
        public UserDAO(nHibernateSession nSession)
        {
            this.m_SessionFactory = nSession.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Uses the factory of the process-wide nHibernateSession.Instance and opens a fresh
        /// session from it.
        /// </summary>
        public UserDAO()
        {
            this.m_SessionFactory = nHibernateSession.Instance.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        #region "sync methods"
        /// <summary>
        /// Queues a NEW entry for userID on every known terminal except terminalID. Rows are staged
        /// in lists and then saved through the caller's session, so they commit with the caller's
        /// transaction. A terminal is skipped when a NEW for this user is already pending there or
        /// when it has no free slot. Example: MaxUser 100 with 98 mapped users gives nAvl 2, so the
        /// user is mapped and queued; with 100 mapped, nAvl is 0 and the terminal is left out. The
        /// same pUid is stored on every new mapping.
        /// </summary>
        private void SyncUser_ADD_ToTerminals(ISession session, string userID, int pUid, string terminalID)
        {
            List<TerminalSyncMap> tSyncMapList = new List<TerminalSyncMap>();

            // One UTC timestamp is shared by every row this call creates, so all entries of one
            // fan-out carry the same tm.
            DateTime syncTime = DateTime.Now.ToUniversalTime();
            IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
            IList<UserSyncMap> sync = new List<UserSyncMap>();
            // The terminal list is read through a separate DAO that is disposed right after, not
            // through the caller's session.
            TerminalDAO terminalDAO = new TerminalDAO(nHibernateSession.Instance);
            IList<TerminalMap> terminals = null;
            terminals = terminalDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
            terminalDAO.Dispose();
            UserSyncMap user_sync = new UserSyncMap();
            // Capacity counts come from this DAO, so mappings staged earlier in this loop but not
            // yet saved are not included in nCount.
            TerminalUserDAO terminalUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
            foreach (TerminalMap terminalMap in terminals)
            {
                    // The originating terminal is excluded. Save passes " " here, which excludes
                    // only a terminal whose ID is that single space.
                    if (terminalMap.TerminalID != terminalID)
                    {
                        int nMax = terminalMap.MaxUser;
                        int nCount = terminalUserDAO.TerminalUserCount(terminalMap.TerminalID);
                        int nAvl = nMax - nCount;

                        IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                        IList<UserSyncMap> lstNewUserSync = new List<UserSyncMap>();
                        // getUserSync reads through m_Session. Every caller in this class passes
                        // m_Session as session, so both see the same pending rows.
                        lstUserSync = getUserSync(userID, "NEW", terminalMap.TerminalID);
                        // The three lists grow together in this one branch, so index i in each
                        // refers to the same terminal. The save loop below depends on that
                        // alignment.
                        if (!(lstUserSync.Count > 0) && nAvl > 0)
                        {
                            tUserMapList.Add(new TerminalUserMap(terminalMap.TerminalID, userID, pUid));
                            sync.Add(new UserSyncMap(userID, terminalMap.TerminalID, "NEW", syncTime, Convert.ToInt32(HasSync.FALSE)));
                            tSyncMapList.Add(new TerminalSyncMap(terminalMap.TerminalID, SyncType.USER_ADD, syncTime));
                        }
                    }
            }

            // The terminal sync row is saved first so that its identifier is available, and that
            // ID is copied onto the paired user sync row. The shared ID is what lets
            // _RemoveUserSync delete both halves of one queued change.
            for (int i = 0; i < tSyncMapList.Count; i++)
            {
                session.Save(tSyncMapList[i]);
                sync[i].ID = tSyncMapList[i].ID;
                session.Save(sync[i]);
            }

            // Mappings are saved after the queue rows. All of them go into the caller's session
            // and commit or roll back with the caller's transaction.
            foreach (TerminalUserMap tUserMap in tUserMapList)
            {
                session.Save(tUserMap);
            }
        }

        /// <summary>
        /// Department-group variant of the add fan-out; the targets come from
        /// GetTerminalsInDepartmentGroup(terminalID). A callFrom of "terminal" skips the
        /// originating terminal, and any other value, such as "AccessManager", includes it. A
        /// terminal is queued only when no NEW for the user is pending there, no mapping exists
        /// yet, and, when the terminal record is found, a slot is free.
        /// </summary>
        private void SyncUser_ADD_ToDeptTerminals(ISession session, string userID,int pUid, string terminalID, string callFrom)
        {
            List<TerminalSyncMap> tSyncMapList = new List<TerminalSyncMap>();

            DateTime syncTime = DateTime.Now.ToUniversalTime();
            IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
            IList<UserSyncMap> sync = new List<UserSyncMap>();
            TerminalDeptDAO departmentDAO = new TerminalDeptDAO(nHibernateSession.Instance);
            TerminalDAO tmnlDAO = new TerminalDAO(nHibernateSession.Instance);
            IList<TerminalDept> terminals = null;

                // Returns the terminals that share a group with terminalID; an empty result means
                // nothing is queued.
                terminals = departmentDAO.GetTerminalsInDepartmentGroup(terminalID);
                departmentDAO.Dispose();
            TerminalUserDAO terminalUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
            foreach (TerminalDept tDept in terminals)
            {
                // Example: if the group lists T1, T2 and T3 and the call comes from terminal T1,
                // only T2 and T3 are considered; with "AccessManager" all three are.
                if (!(callFrom == "terminal" && tDept.TerminalID == terminalID))
                {
                  TerminalMap tMap = new TerminalMap();
                    tMap = tmnlDAO.getTerminalByTerminalID(tDept.TerminalID);
                    IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                    IList<UserSyncMap> lstNewUserSync = new List<UserSyncMap>();
                    lstUserSync = getUserSync(userID, "NEW", tDept.TerminalID);
                    bool tUserExist = terminalUserDAO.IsTerminalUserExist(userID, tDept.TerminalID);
                    // When a group member has no TerminalMap record, the capacity check is skipped
                    // and only the pending-entry and existing-mapping checks apply.
                    if (tMap != null)
                    {
                        int nMax = tMap.MaxUser;
                        int nCount = terminalUserDAO.TerminalUserCount(tDept.TerminalID);
                        // tavl is MaxUser minus the current mapped count. For example, 50 - 50 = 0
                        // blocks the add, while 50 - 49 = 1 allows it.
                        int tavl = nMax - nCount;
                        if (lstUserSync.Count <= 0 && !tUserExist && tavl>0)
                        {
                            tUserMapList.Add(new TerminalUserMap(tDept.TerminalID, userID, pUid));
                            sync.Add(new UserSyncMap(userID, tDept.TerminalID, "NEW", syncTime, Convert.ToInt32(HasSync.FALSE)));
                            tSyncMapList.Add(new TerminalSyncMap(tDept.TerminalID, SyncType.USER_ADD, syncTime));
                        }
                    }
                    else
                    {
                        if (lstUserSync.Count <= 0 && !tUserExist)
                        {
                            tUserMapList.Add(new TerminalUserMap(tDept.TerminalID, userID, pUid));
                            sync.Add(new UserSyncMap(userID, tDept.TerminalID, "NEW", syncTime, Convert.ToInt32(HasSync.FALSE)));
                            tSyncMapList.Add(new TerminalSyncMap(tDept.TerminalID, SyncType.USER_ADD, syncTime));
                        }
                    }
                }
            }


            // Same pairing as in the all-terminal add: save the terminal row, copy its ID onto the
            // user row, then save the user row.
            for (int i = 0; i < tSyncMapList.Count; i++)
            {
                session.Save(tSyncMapList[i]);
                sync[i].ID = tSyncMapList[i].ID;
                session.Save(sync[i]);
            }

            foreach (TerminalUserMap tUserMap in tUserMapList)
            {
                session.Save(tUserMap);
            }
        }

        /// <summary>
        /// Queues an UPDATE for userID on each terminal the user is currently mapped to, except
        /// terminalID. A terminal is skipped when a NEW is still pending there, when an UPDATE is
        /// already pending (so at most one pending UPDATE is added per terminal), or when the
        /// mapped terminal no longer has a TerminalMap row.
        /// </summary>
        private void SyncUser_UPDATE_ToTerminals(ISession session, string userID, SyncType sync_type, string terminalID)
        {
            List<TerminalSyncMap> tSyncMapList = new List<TerminalSyncMap>();

            DateTime syncTime = DateTime.Now.ToUniversalTime();
            IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
            IList<UserSyncMap> sync = new List<UserSyncMap>();
            IList<TerminalMap> terminal = new List<TerminalMap>();
            // Targets come from the user's mappings, not from the full terminal list, so a user
            // with no mappings gets no UPDATE entries.
            string hql = "FROM TerminalUserMap WHERE UserID = :userID";
            IQuery q = session.CreateQuery(hql);
            q.SetParameter("userID", userID);
            tUserMapList = q.List<TerminalUserMap>();
            // All terminals are loaded once so that each mapped terminal's existence can be
            // checked in memory instead of with one query per mapping.
            q = session.CreateQuery("FROM TerminalMap");
            terminal = q.List<TerminalMap>();
            foreach (TerminalUserMap term in tUserMapList)
            {
                if (term.TerminalID != terminalID)
                {
                    IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                    IList<UserSyncMap> lstNewUserSync = new List<UserSyncMap>();
                    lstUserSync = _getUserSync(session, userID, "NEW", term.TerminalID);
                    if (lstUserSync.Count <= 0)
                    {
                        lstNewUserSync = _getUserSync(session, userID, "UPDATE", term.TerminalID);
                        if (lstNewUserSync.Count <= 0)
                        {
                            var will_sync = from t in terminal
                                            where t.TerminalID == term.TerminalID
                                            select t;
                            // Count() >= 1 means the mapped terminal still has a TerminalMap row;
                            // mappings to terminals without one are ignored.
                            if (will_sync.Count() >= 1)
                            {
                                sync.Add(new UserSyncMap(userID, term.TerminalID, "UPDATE", syncTime, Convert.ToInt32(HasSync.FALSE)));
                                tSyncMapList.Add(new TerminalSyncMap(term.TerminalID, SyncType.USER_UPDATE, syncTime));
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < tSyncMapList.Count; i++)
            {
                session.Save(tSyncMapList[i]);
                sync[i].ID = tSyncMapList[i].ID;
                session.Save(sync[i]);
            }
        }

        /// <summary>
        /// Queues a DELETE for userID on each mapped terminal except terminalID, after cancelling
        /// entries that a delete makes pointless. Pending UPDATEs there are removed. If a NEW is
        /// still pending, it is removed and no DELETE is queued, because the pending add and the
        /// delete cancel out. Otherwise a DELETE is added, but only if the terminal still has a
        /// TerminalMap row. Callers must run this while the user's TerminalUserMap rows still
        /// exist, since those rows are the target list.
        /// </summary>
        private void SyncUser_DELETE_ToTerminals(ISession session, string userID, SyncType sync_type, string terminalID)
        {
            List<TerminalSyncMap> tSyncMapList = new List<TerminalSyncMap>();

            DateTime syncTime = DateTime.Now.ToUniversalTime();
            IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
            IList<UserSyncMap> sync = new List<UserSyncMap>();
            IList<TerminalMap> terminals = new List<TerminalMap>();

            string hql = "FROM TerminalUserMap WHERE UserID = :userID";
            IQuery q = session.CreateQuery(hql);
            q.SetParameter("userID", userID);
            tUserMapList = q.List<TerminalUserMap>();

            q = session.CreateQuery("FROM TerminalMap");
            terminals = q.List<TerminalMap>();

            foreach (TerminalUserMap term in tUserMapList)
            {
                if (term.TerminalID != terminalID)
                {
                    IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                    IList<UserSyncMap> lstNewUserSync = new List<UserSyncMap>();
                    lstNewUserSync = _getUserSync(session, userID, "UPDATE", term.TerminalID);
                    lstUserSync = _getUserSync(session, userID, "NEW", term.TerminalID);

                    if (lstNewUserSync.Count >= 1)
                    {
                        for (int i = 0; i <= lstNewUserSync.Count - 1; i++)
                            _RemoveUserSync(session, lstNewUserSync[i].ID);
                    }

                    // Example: with a pending UPDATE (ID 40) and a pending NEW (ID 37) on T2, both
                    // are removed and nothing is queued. With no pending NEW, a DELETE is queued
                    // for T2.
                    if (lstUserSync.Count >= 1)
                    {
                        for (int i = 0; i <= lstUserSync.Count - 1; i++)
                            _RemoveUserSync(session, lstUserSync[i].ID);
                    }
                    else
                    {
                        var will_sync = from t in terminals
                                        where t.TerminalID == term.TerminalID
                                        select t;
                        if (will_sync.Count() >= 1)
                        {
                            sync.Add(new UserSyncMap(userID, term.TerminalID, "DELETE", syncTime, Convert.ToInt32(HasSync.FALSE)));
                            tSyncMapList.Add(new TerminalSyncMap(term.TerminalID, SyncType.USER_DELETE, syncTime));
                        }
                    }
                }
            }

            for (int i = 0; i < tSyncMapList.Count; i++)
            {
                session.Save(tSyncMapList[i]);
                sync[i].ID = tSyncMapList[i].ID;
                session.Save(sync[i]);
            }

        }

        /// <summary>
        /// Department-group variant of the delete fan-out, with the same cancel rules and the same
        /// callFrom handling as the add variant. Unlike SyncUser_DELETE_ToTerminals, it does not
        /// check TerminalMap and does not require the user to be mapped, so every group member gets
        /// a DELETE unless a pending NEW cancels it.
        /// </summary>
        private void SyncUser_DELETE_ToDeptTerminals(ISession session, string userID, SyncType sync_type, string terminalID, string callFrom)
        {
            List<TerminalSyncMap> tSyncMapList = new List<TerminalSyncMap>();

            DateTime syncTime = DateTime.Now.ToUniversalTime();
            IList<UserSyncMap> sync = new List<UserSyncMap>();
            TerminalDeptDAO departmentDAO = new TerminalDeptDAO(nHibernateSession.Instance);
            
            IList<TerminalDept> terminals = null;

                terminals = departmentDAO.GetTerminalsInDepartmentGroup(terminalID);
            
            foreach (TerminalDept tDept in terminals)
            {
                // "terminal" leaves out the originating terminal. DeleteDeptTerminalUser passes
                // "AccessManager", so that terminal is queued too.
                if (!(callFrom == "terminal" && tDept.TerminalID == terminalID))
                {
                    IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                    IList<UserSyncMap> lstNewUserSync = new List<UserSyncMap>();
                    lstNewUserSync = _getUserSync(session, userID, "UPDATE", tDept.TerminalID);
                    lstUserSync = _getUserSync(session, userID, "NEW", tDept.TerminalID);

                    if (lstNewUserSync.Count >= 1)
                    {
                        for (int i = 0; i <= lstNewUserSync.Count - 1; i++)
                            _RemoveUserSync(session, lstNewUserSync[i].ID);
                    }

                    if (lstUserSync.Count >= 1)
                    {
                        for (int i = 0; i <= lstUserSync.Count - 1; i++)
                            _RemoveUserSync(session, lstUserSync[i].ID);
                    }
                    else
                    {
                        sync.Add(new UserSyncMap(userID, tDept.TerminalID, "DELETE", syncTime, Convert.ToInt32(HasSync.FALSE)));
                        tSyncMapList.Add(new TerminalSyncMap(tDept.TerminalID, SyncType.USER_DELETE, syncTime));
                    }
                }
            }

            for (int i = 0; i < tSyncMapList.Count; i++)
            {
                session.Save(tSyncMapList[i]);
                sync[i].ID = tSyncMapList[i].ID;
                session.Save(sync[i]);
            }

        }

        /// <summary>
        /// Maps the user to every terminal, giving each mapping a fresh per-terminal UID from
        /// generateTerminalUserUID. It queues no sync entries and checks neither capacity nor
        /// existing mappings. All saves go through pSession, so they commit with SaveDBSyncUser's
        /// transaction.
        /// </summary>
        private void AddTerminalUserToAllTerminals(ISession pSession, string pUserID)
        {
            IList<TerminalMap> lstTerminalMap = null;
            IList<TerminalUserMap> terminalUserMapList = new List<TerminalUserMap>();
            int pUid = 1;
            TerminalDAO tMapDAO = new TerminalDAO(nHibernateSession.Instance);
            lstTerminalMap = tMapDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
            tMapDAO.Dispose();
            terminalUserMapList.Clear();

            foreach (TerminalMap tMap in lstTerminalMap)
            {
                // Each terminal has its own counter, so one user can get different UIDs on
                // different terminals; for example, counters at 41 and 7 give UIDs 42 and 8.
                pUid = generateTerminalUserUID(pSession, tMap.TerminalID);
                terminalUserMapList.Add(new TerminalUserMap(tMap.TerminalID, pUserID,pUid));
            }

            foreach (TerminalUserMap tUserMap in terminalUserMapList)
            {
                pSession.Save(tUserMap);
            }
        }

        /// <summary>
        /// Returns the next UID for one terminal and writes it back as the counter's new value
        /// through the same session. With a counter row holding 41, it returns 42 and stores 42.
        /// With no row, nUID stays 0, the UPDATE matches nothing, and 0 is returned.
        /// </summary>
        private int generateTerminalUserUID(ISession pSession, string terminalID)
        {
            int nUID = 0;
            try
            {
                string hql = "FROM TerminalUserUIDMap WHERE TerminalID = :terminalID";
                IQuery q = pSession.CreateQuery(hql);
                q.SetParameter("terminalID", terminalID);
                IList<TerminalUserUIDMap> lstTerminalUserUid = q.List<TerminalUserUIDMap>();

                if (lstTerminalUserUid.Count > 0)
                {
                    // Only the first returned row is used as the terminal's counter.
                    nUID = lstTerminalUserUid[0].Unique_ID;
                    nUID++;
                }

                hql = string.Format("UPDATE TerminalUserUIDMap SET Unique_ID={0} WHERE TerminalID = :terminalID", nUID);
                q = pSession.CreateQuery(hql);
                q.SetParameter("terminalID", terminalID);
                q.ExecuteUpdate();

            }
            catch (Exception ex)
            {
                Log.Error("generateTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }

        /// <summary>
        /// Same read-increment-write pattern for the global user counter in the USER row of RIDMap:
        /// an RID of 7 gives 8 and stores 8. Unlike the terminal counter, it starts at 1, so with
        /// no USER row it returns 1 and the UPDATE changes nothing.
        /// </summary>
        private int generateAccessManagerUserUID(ISession pSession)
        {
            int nUID = 1;
            try
            {
                 string hql = "FROM RIDMap WHERE table_type='USER'";
                IQuery q = pSession.CreateQuery(hql);
                IList<RIDMap> lstRidMap = q.List<RIDMap>();
                if (lstRidMap.Count>0)
                {
                    nUID = lstRidMap[0].RID;
                    nUID++;
                }
                Log.Info(string.Format("generated uid : {0} ", nUID));
                hql = string.Format("UPDATE RIDMap SET RID={0} WHERE table_type='USER'",nUID);
                q = pSession.CreateQuery(hql);
                q.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                Log.Error("generateAccessManagerUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }

        /// <summary>
        /// Reads a terminal's current counter without advancing it; returns 1 when the terminal has
        /// no counter row.
        /// </summary>
        private int getLastTerminalUserUID(ISession pSession, string terminalID)
        {
            int nUID = 1;
            try
            {
                string hql = "FROM TerminalUserUIDMap WHERE TerminalID = :terminalID";
                IQuery q = pSession.CreateQuery(hql);
                q.SetParameter("terminalID", terminalID);
                IList<TerminalUserUIDMap> lstTerminalUserUid = q.List<TerminalUserUIDMap>();

                if (lstTerminalUserUid.Count > 0)
                {
                    nUID = lstTerminalUserUid[0].Unique_ID;
                }
                else
                {
                    nUID = 1;
                }
            }
            catch (Exception ex)
            {
                Log.Error("getCurrenrtTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }

        private void updateTerminalUserUID(ISession pSession, string terminalID,int Uid)
        {
            try
            {
                string hql = string.Format("UPDATE TerminalUserUIDMap  SET Unique_ID = {0} WHERE TerminalID ='{1}'",Uid,terminalID);
                IQuery q = pSession.CreateQuery(hql);
            }
            catch (Exception ex)
            {
                Log.Error("getCurrenrtTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the user's numeric ID by UserID. It returns 1 when no user matches, which is
        /// the same value a user with ID 1 would give.
        /// </summary>
        private int getAccessManagerUserUID(ISession pSession, string userID)
        {
            int nUID = 1;
            try
            {
                string hql = "FROM UserMap WHERE UserID = :userID";
                IQuery q = pSession.CreateQuery(hql);
                q.SetParameter("userID", userID);
                IList<UserMap> lstUSer = q.List<UserMap>();

                if (lstUSer.Count > 0)
                {
                    nUID = lstUSer[0].ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("getAccessManagerlUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }

        /// <summary>
        /// Current RID of the USER counter, without advancing it; 1 when the row is missing. The
        /// logic is the same as the public GetLastAccessManagerUserUID.
        /// </summary>
        private int getlastAccessManagerUserUID(ISession pSession)
        {
            int nUID = 1;
            try
            {
                string hql = "FROM RIDMap WHERE table_type='USER' ";
                IQuery q = pSession.CreateQuery(hql);
                IList<RIDMap> lstRIDMap = q.List<RIDMap>();

                if (lstRIDMap.Count > 0)
                {
                    nUID = lstRIDMap[0].RID;
                }
                else
                {
                    nUID = 1;
                }
            }
            catch (Exception ex)
            {
                Log.Error("getCurrenrtTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }

        /// <summary>
        /// Orders ascending, so the first row holds the smallest Unique_ID across all terminals;
        /// returns -1 when the table is empty.
        /// </summary>
        private int getTopTerminalUserUid(ISession pSession)
        {
            int nUID = -1;
            try
            {
                string hql = "FROM TerminalUserUIDMap ORDER BY Unique_ID";
                IQuery q = pSession.CreateQuery(hql);
                IList<TerminalUserUIDMap> lstTerminalUserUid = q.List<TerminalUserUIDMap>();

                if (lstTerminalUserUid.Count > 0)
                {
                    nUID = lstTerminalUserUid[0].Unique_ID;
                }
                else
                {
                    nUID = -1;
                }
            }
            catch (Exception ex)
            {
                Log.Error("getCurrenrtTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }


        /// <summary>
        /// Public wrapper that cancels one queued change (both rows with sync_id) in its own
        /// transaction on m_Session. The private _RemoveUserSync is used instead when a caller
        /// already holds a transaction.
        /// </summary>
        public void RemoveUserSync(int sync_id)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        _RemoveUserSync(session, sync_id);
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
                Log.Error("UserDAO RemoveDepartmentSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Deletes both tables by the same ID because queued rows are written with the terminal
        /// row's ID copied onto the user row; both deletes are bulk HQL updates run on the given
        /// session.
        /// </summary>
        private void _RemoveUserSync(ISession session, int sync_id)
        {
            try
            {
                string hql = string.Format("delete from UserSyncMap WHERE ID = {0}", sync_id);
                IQuery q = session.CreateQuery(hql);
                q.ExecuteUpdate();

                hql = string.Format("delete from TerminalSyncMap WHERE ID = {0}", sync_id);
                q = session.CreateQuery(hql);
                q.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                Log.Error("UserDAO RemoveDepartmentSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Checks whether a terminal still has user entries of the given kind queued at or before
        /// time_stamp; if none are left, it calls TerminalDAO.UnSync with the same arguments. stype
        /// selects the status: USER_ADD gives NEW, USER_UPDATE gives UPDATE, USER_DELETE gives
        /// DELETE, and other SyncType values are not mapped. Nothing is deleted here; the lookup
        /// only decides whether UnSync runs.
        /// </summary>
        public void CleanUserSync(SyncType stype, string terminalID, DateTime time_stamp)
        {
            Log.Info("CleanUserSync");
            string strStatus = "";
            string strtm = "";
            IList<UserSyncMap> lstUSync = new List<UserSyncMap>();
            ISession session = m_Session;
            try
            {
                switch (stype)
                {
                    case SyncType.USER_ADD:
                        {
                            strStatus = "NEW";
                            break;
                        }
                    case SyncType.USER_UPDATE:
                        {
                            strStatus = "UPDATE";
                            break;
                        }
                    case SyncType.USER_DELETE:
                        {
                            strStatus = "DELETE";
                            break;
                        }
                }
                // The timestamp is formatted to whole seconds and placed into the query as a
                // literal, so fractions of a second are dropped. Because the comparison is <=, a
                // row stamped within that same second still counts.
                strtm = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery q = session.CreateQuery(string.Format("FROM UserSyncMap WHERE terminalID = :terminalID and Status = '{0}' and tm <= '{1}'", strStatus, strtm));
                q.SetParameter("terminalID", terminalID);
                lstUSync = q.List<UserSyncMap>();
                Log.Info(string.Format("CleanUserSync count:{0} ", lstUSync.Count));
                // UnSync runs only when no matching rows remain; a single leftover row keeps it
                // from running.
                if (lstUSync.Count == 0)
                {
                    TerminalDAO terminalDAO = new TerminalDAO(nHibernateSession.Instance);
                    terminalDAO.UnSync(terminalID, stype, time_stamp);
                    terminalDAO.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error("CleanUserSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Variant without a timestamp. It looks at entries still marked HasSync.FALSE regardless
        /// of their time, and calls the timestamp-less TerminalDAO.UnSync when none remain.
        /// </summary>
        public void CleanUserSync(SyncType stype, string terminalID)
        {
            Log.Info("CleanUserSync");
            string strStatus = "";
            IList<UserSyncMap> lstUSync = new List<UserSyncMap>();
            ISession session = m_Session;
            try
            {
                switch (stype)
                {
                    case SyncType.USER_ADD:
                        {
                            strStatus = "NEW";
                            break;
                        }
                    case SyncType.USER_UPDATE:
                        {
                            strStatus = "UPDATE";
                            break;
                        }
                    case SyncType.USER_DELETE:
                        {
                            strStatus = "DELETE";
                            break;
                        }
                }
                IQuery q = session.CreateQuery(string.Format("FROM UserSyncMap WHERE terminalID = :terminalID and Status = '{0}' and HasSync= {1}", strStatus, Convert.ToInt32(HasSync.FALSE)));
                q.SetParameter("terminalID", terminalID);
                lstUSync = q.List<UserSyncMap>();
                Log.Info(string.Format("CleanUserSync count:{0} ", lstUSync.Count));
                if (lstUSync.Count == 0)
                {
                    TerminalDAO terminalDAO = new TerminalDAO(nHibernateSession.Instance);
                    terminalDAO.UnSync(terminalID, stype);
                    terminalDAO.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error("CleanUserSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the UserSyncMap rows for one user, terminal and kind that were stamped strictly
        /// before time_stamp. The transaction is opened only when there is something to delete.
        /// Only the user rows are removed; their TerminalSyncMap partners are not touched here. The
        /// bound is strict &lt;, where CleanUserSync uses &lt;=.
        /// </summary>
        public void UserUnsync(SyncType stype, string terminalID, string userID, DateTime time_stamp)
        {
            string strStatus = "";
            string strtm = "";
            switch (stype)
            {
                case SyncType.USER_ADD:
                    {
                        strStatus = "NEW";
                        break;
                    }
                case SyncType.USER_UPDATE:
                    {
                        strStatus = "UPDATE";
                        break;
                    }
                case SyncType.USER_DELETE:
                    {
                        strStatus = "DELETE";
                        break;
                    }
            }
            ISession session = m_Session;
            try
            {
                strtm = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");
                IQuery q = session.CreateQuery(string.Format("from UserSyncMap WHERE UserID = :userID and TerminalID = :terminalID and Status = '{0}' and tm < '{1}'", strStatus, strtm));
                q.SetParameter("userID", userID);
                q.SetParameter("terminalID", terminalID);
                IList<UserSyncMap> lstUSync = q.List<UserSyncMap>();
                if (lstUSync.Count > 0)
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (UserSyncMap uSync in lstUSync)
                            {
                                session.Delete(uSync);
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
                BaseDAO.Log.Error("UserUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Same delete without the time bound: every matching row for that user, terminal and kind
        /// is removed, whatever its HasSync value.
        /// </summary>
        public void UserUnsync(SyncType stype, string terminalID, string userID)
        {
            string strStatus = "";
            switch (stype)
            {
                case SyncType.USER_ADD:
                    {
                        strStatus = "NEW";
                        break;
                    }
                case SyncType.USER_UPDATE:
                    {
                        strStatus = "UPDATE";
                        break;
                    }
                case SyncType.USER_DELETE:
                    {
                        strStatus = "DELETE";
                        break;
                    }
            }
            ISession session = m_Session;
            try
            {
                IQuery q = session.CreateQuery(string.Format("from UserSyncMap WHERE UserID = :userID and TerminalID = :terminalID and Status = '{0}'", strStatus));
                q.SetParameter("userID", userID);
                q.SetParameter("terminalID", terminalID);
                IList<UserSyncMap> lstUSync = q.List<UserSyncMap>();
                if (lstUSync.Count > 0)
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (UserSyncMap uSync in lstUSync)
                            {
                                session.Delete(uSync);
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
                BaseDAO.Log.Error("UserUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Queues a change for one user on one terminal in a single transaction on m_Session,
        /// keeping at most one pending entry of each kind. Any sync_type other than USER_DELETE
        /// takes the add path: it maps the user to the terminal if not already mapped, cancels
        /// pending UPDATE and DELETE entries, and queues NEW unless one is pending. USER_DELETE
        /// cancels pending UPDATEs, then either cancels a pending NEW and queues nothing, or queues
        /// a DELETE unless one is already pending.
        /// </summary>
        public void AddUserSyncQueue(string userID, SyncType sync_type, int pUid, string terminalID)
        {
            List<TerminalSyncMap> tSyncMapList = new List<TerminalSyncMap>();

            DateTime syncTime = DateTime.Now.ToUniversalTime();

            IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
            IList<TerminalUserMap> allUserMapList = new List<TerminalUserMap>();
            IList<UserSyncMap> sync = new List<UserSyncMap>();

            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    if (sync_type != SyncType.USER_DELETE)
                    {
                        string hql = "FROM TerminalUserMap WHERE UserID = :userID";
                        IQuery q = session.CreateQuery(hql);
                        q.SetParameter("userID", userID);
                        tUserMapList = q.List<TerminalUserMap>();
                        // The match is done in memory over all of the user's mappings;
                        // string.Equals compares terminal IDs ordinally and case-sensitively.
                        var will_add = from t in tUserMapList
                                       where t.TerminalID.Equals(terminalID)
                                       select t;
                        IList<TerminalUserMap> matchedUserMapList = will_add.ToList<TerminalUserMap>();

                        // pUid is stored only on a newly created mapping; an existing mapping
                        // keeps its UID.
                        if (matchedUserMapList.Count == 0)
                        {
                            allUserMapList.Add(new TerminalUserMap(terminalID, userID, pUid));
                        }

                        IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                        IList<UserSyncMap> lstUserSync1 = new List<UserSyncMap>();
                        // Pending UPDATE and DELETE entries are cancelled before queuing NEW,
                        // since the full add replaces them. _RemoveUserSync deletes both the user
                        // row and the terminal row, inside this transaction.
                        lstUserSync1 = getUserSync(userID, "UPDATE", terminalID);
                        if (lstUserSync1.Count > 0)
                        {
                            for (int i = 0; i <= lstUserSync1.Count - 1; i++)
                                _RemoveUserSync(session, lstUserSync1[i].ID);
                        }
                        lstUserSync1 = getUserSync(userID, "DELETE", terminalID);
                        if (lstUserSync1.Count > 0)
                        {
                            for (int i = 0; i <= lstUserSync1.Count - 1; i++)
                                _RemoveUserSync(session, lstUserSync1[i].ID);
                        }
                        // Checked after the cancellations. An existing NEW is kept as it is, and
                        // its tm is not refreshed.
                        lstUserSync = getUserSync(userID, "NEW", terminalID);
                        if (lstUserSync.Count == 0)
                        {
                            sync.Add(new UserSyncMap(userID, terminalID, "NEW", syncTime, Convert.ToInt32(HasSync.FALSE)));
                            tSyncMapList.Add(new TerminalSyncMap(terminalID, SyncType.USER_ADD, syncTime));
                         }
                    }
                    else
                    {
                        IList<UserSyncMap> lstUserSync = new List<UserSyncMap>();
                        IList<UserSyncMap> lstUserSync1 = new List<UserSyncMap>();

                        lstUserSync1 = getUserSync(userID, "UPDATE", terminalID);
                        if (lstUserSync1.Count > 0)
                        {
                            for (int i = 0; i <= lstUserSync1.Count - 1; i++)
                                _RemoveUserSync(session, lstUserSync1[i].ID);
                        }

                        // Example: with a pending NEW (ID 12), it is removed and nothing else is
                        // queued. With no pending NEW and no pending DELETE, one DELETE is queued.
                        // With a DELETE already pending, nothing is added.
                        lstUserSync1 = getUserSync(userID, "NEW", terminalID);
                        if (lstUserSync1.Count > 0)
                        {
                            for (int i = 0; i <= lstUserSync1.Count - 1; i++)
                                _RemoveUserSync(session, lstUserSync1[i].ID);
                        }
                        else
                        {
                            lstUserSync = getUserSync(userID, "DELETE", terminalID);
                            if (lstUserSync.Count == 0)
                            {
                                sync.Add(new UserSyncMap(userID, terminalID, "DELETE", syncTime, Convert.ToInt32(HasSync.FALSE)));
                                tSyncMapList.Add(new TerminalSyncMap(terminalID, SyncType.USER_DELETE, syncTime));
                            }
                        }
                    }

                    // The paired save pattern again; here each list holds at most one element.
                    for (int i = 0; i < tSyncMapList.Count; i++)
                    {
                        session.Save(tSyncMapList[i]);
                        sync[i].ID = tSyncMapList[i].ID;
                        session.Save(sync[i]);
                    }

                    // allUserMapList holds at most the one new mapping created on the add path.
                    foreach (TerminalUserMap tUserMap in allUserMapList)
                    {
                        session.Save(tUserMap);
                    }

                    session.Transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                session.Transaction.Rollback();
                BaseDAO.Log.Error(ex.ToString());
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Saves a new user and, with AutoSync, maps it to every terminal with per-terminal UIDs,
        /// without queuing sync entries. The user and the mappings commit together or roll back
        /// together.
        /// </summary>
        public void SaveDBSyncUser(UserMap usr, bool AutoSync)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(usr);
                        if (AutoSync)
                        {
                            AddTerminalUserToAllTerminals(session, usr.UserID);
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
                Log.Error("SaveDBSyncUser() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Updates the user row only. No mappings change and nothing is queued, unlike Update(usr,
        /// true).
        /// </summary>
        public void UpdateDBSyncUser(UserMap usr)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Update(usr);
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
                Log.Error("UpdateDBSyncUser() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Saves the user if no row with that UserID exists yet. It then queues NEW for every
        /// terminal in terminalID's department group, terminalID included, since callFrom is
        /// "AccessManager". An existing user row is not updated; the passed object only supplies
        /// UserID and ID to the fan-out.
        /// </summary>
        public void SaveDeptTerminalUser(UserMap usr, string  terminalID)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        // getUser reads through the same m_Session that holds the transaction just
                        // opened.
                        UserMap uMap = getUser(usr.UserID);
                        if (uMap == null)
                        {
                            session.Save(usr);
                        }

                        SyncUser_ADD_ToDeptTerminals(session, usr.UserID,usr.ID, terminalID, "AccessManager");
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
                Log.Error("SaveDeptTerminalUser() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Saves a new user and, with AutoSync, queues NEW plus a mapping for every terminal that
        /// has a free slot, all in the same transaction. usr.ID is read after session.Save, so it
        /// holds whatever identifier the save set.
        /// </summary>
        public void Save(UserMap usr,bool AutoSync)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(usr);
                        if (AutoSync)
                        {
                            // A terminalID of " " excludes only a terminal whose ID is that single
                            // space, so in effect every terminal is a target.
                            SyncUser_ADD_ToTerminals(session, usr.UserID,usr.ID, " ");
                        }
                        session.Transaction.Commit();
                        session.Flush();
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
        }

        /// <summary>
        /// Handles a new user reported by a terminal. The user and its mapping to that terminal are
        /// committed first. The fan-out then queues NEW for the other terminals: all terminals with
        /// AutoSync, the department group otherwise, with terminalID excluded either way. The
        /// fan-out runs after Commit, still inside the using block, on the same session.
        /// </summary>
        public void Save_WS(UserMap usr,string terminalID, bool AutoSync)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(usr);
                        TerminalUserMap tUserMap = new TerminalUserMap(terminalID, usr.UserID, usr.ID);
                        session.Save(tUserMap);
                        session.Transaction.Commit();
                        session.Flush();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }

                    if (AutoSync)
                    {
                        SyncUser_ADD_ToTerminals(session, usr.UserID,usr.ID,terminalID);
                    }
                    else
                    { 
                        SyncUser_ADD_ToDeptTerminals(session, usr.UserID,usr.ID, terminalID,"terminal");
                    }
                    // The user sync rows keep the IDs copied onto them, so they are written here.
                    session.Flush();

                }
            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in Update() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Saves the user and its mapping to one terminal, using the user's own ID as the UID;
        /// nothing is queued for other terminals.
        /// </summary>
        public void SaveMasterUser(UserMap usr, string terminalID)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(usr);
                        TerminalUserMap tUserMap = new TerminalUserMap(terminalID, usr.UserID, usr.ID);
                        session.Save(tUserMap);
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
                Log.Error("Commiting session Save in SaveMasterUser() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Performs the same steps as SaveMasterUser: save the user, map it to one terminal with
        /// its own ID, and commit.
        /// </summary>
        private void _SaveUser(UserMap pUsr, string pTerminalID)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(pUsr);
                        TerminalUserMap tUserMap = new TerminalUserMap(pTerminalID,pUsr.UserID, pUsr.ID);
                        session.Save(tUserMap);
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
                Log.Error("Commiting session _SaveUser() ERROR:" + ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Updates the user and, with pSyncIt, queues UPDATE for every terminal the user is mapped
        /// to, in one transaction; the " " argument excludes no real terminal.
        /// </summary>
        public void Update(UserMap usr,bool pSyncIt)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Update(usr);
                        if (pSyncIt)
                        {
                            SyncUser_UPDATE_ToTerminals(session, usr.UserID, SyncType.USER_UPDATE, " ");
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
                Log.Error("update() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Same as the two-argument Update, except that the terminal which reported the change is
        /// left out of the UPDATE fan-out.
        /// </summary>
        public void Update(UserMap usr, string terminalID, bool pSyncIt)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Update(usr);
                        if (pSyncIt)
                        {
                            SyncUser_UPDATE_ToTerminals(session, usr.UserID, SyncType.USER_UPDATE, terminalID);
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
                Log.Error("Commiting session Save in Update() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Handles a delete reported by terminalID. With AutoSync it finds the user row, queues
        /// DELETE to every other mapped terminal, removes the user row and all of its mappings, and
        /// commits; if no user row matches, nothing is committed. Without AutoSync the user row is
        /// kept. DELETE is queued to the other terminals of the department group, and the user's
        /// mappings to every group member and to terminalID are removed.
        /// </summary>
        public void Delete_WS(string userID, string terminalID,bool AutoSync)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        if (AutoSync)
                        {
                            string hql = "FROM UserMap WHERE User_ID = :userID";
                            IQuery q = session.CreateQuery(hql);
                            q.SetParameter("userID", userID);
                            IList<UserMap> users = q.List<UserMap>();
                            if (users.Count >= 1)
                            {
                                // Queued before the mappings are deleted, because
                                // SyncUser_DELETE_ToTerminals finds its targets in
                                // TerminalUserMap.
                                SyncUser_DELETE_ToTerminals(session, userID, SyncType.USER_DELETE, terminalID);

                                session.Delete(users[0]);
                                _DeleteAllUserFromTerminals(userID, session);
                                session.Transaction.Commit();
                                session.Flush();
                            }
                        }
                        else
                        {
                            SyncUser_DELETE_ToDeptTerminals(session, userID, SyncType.USER_DELETE, terminalID, "terminal");
                            TerminalDeptDAO departmentDAO = new TerminalDeptDAO(nHibernateSession.Instance);
                            IList<TerminalDept> terminals = null;

                            terminals = departmentDAO.GetTerminalsInDepartmentGroup(terminalID);
                            departmentDAO.Dispose();

                            foreach (TerminalDept tDept in terminals)
                            {

                                _DeleteUserFromTerminal(userID, tDept.TerminalID, session);
                            }
                            // terminalID is removed explicitly as well, so the reporting terminal
                            // loses its mapping even if the group lookup does not list it.
                            _DeleteUserFromTerminal(userID, terminalID, session);
                            session.Transaction.Commit();
                        }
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
                Log.Error("Commiting session Save in Delete() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Removes a user from a whole department group without deleting the user. DELETE is queued
        /// for every group member, the given terminal included, and the user's mappings to each
        /// member are removed with bulk HQL in the same transaction.
        /// </summary>
        public void DeleteDeptTerminalUser(string userID, string terminalID)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        SyncUser_DELETE_ToDeptTerminals(session, userID, SyncType.USER_DELETE, terminalID, "AccessManager");
                        TerminalDeptDAO departmentDAO = new TerminalDeptDAO(nHibernateSession.Instance);
                        IList<TerminalDept> terminals = null;

                        terminals = departmentDAO.GetTerminalsInDepartmentGroup(terminalID);
                        departmentDAO.Dispose();
                        foreach (TerminalDept tDept in terminals)
                        {
                            string hql = "delete from TerminalUserMap WHERE  User_ID = :userID AND TerminalID = :terminalID ";
                            IQuery q = session.CreateQuery(hql);
                            q.SetParameter("userID", userID);
                            q.SetParameter("terminalID", tDept.TerminalID);
                            q.ExecuteUpdate();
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
                Log.Error("Commiting session Save in Delete() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Removes every mapping of the user with one bulk delete. No transaction is opened here
        /// and nothing is queued.
        /// </summary>
        public void DeleteUserFromTerminal(string pUserID)
        {
            ISession session = m_Session;
            try
            {
                _DeleteAllUserFromTerminals(pUserID, session);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteUserFromTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Queues DELETE for all of the user's mapped terminals, deletes the user row and commits,
        /// then removes the mappings with a bulk delete after the commit. The order matters: the
        /// fan-out reads the mappings, so they must outlive it. When no user matches, nothing is
        /// committed, but the bulk delete of mappings still runs.
        /// </summary>
        public void DeleteByUserID(string pUserID)
        {
            ISession session = m_Session;
            try
            {
                IQuery q = session.CreateQuery("FROM UserMap WHERE User_ID = :userID");
                q.SetParameter("userID", pUserID);
                IList<UserMap> users = q.List<UserMap>();

                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        if (users.Count >= 1)
                        {
                            SyncUser_DELETE_ToTerminals(session, pUserID, SyncType.USER_DELETE, "");

                            session.Delete(users[0]);
                            session.Transaction.Commit();
                            session.Flush();
                        }
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }

                _DeleteAllUserFromTerminals(pUserID, session);
            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in DeleteByUserID() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Same sequence as DeleteByUserID for a user object already loaded: queue the DELETEs,
        /// delete the row and commit, then drop every mapping outside the transaction.
        /// </summary>
        public void Delete(UserMap pUser)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        SyncUser_DELETE_ToTerminals(session, pUser.UserID, SyncType.USER_DELETE, "");

                        session.Delete(pUser);
                        session.Transaction.Commit();
                        session.Flush();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
                _DeleteAllUserFromTerminals(pUser.UserID, session);
            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in DeleteByUserID() ERROR:" + ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Removes one assignment. Nothing is queued.
        /// </summary>
        public void DeleteUserFromTerminal(string terminalID, string userID)
        {
            ISession session = m_Session;
            try
            {
                // Argument order differs: this public method takes the terminal first, while the
                // private helper takes the user first.
                _DeleteUserFromTerminal(userID, terminalID, session);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteUserFromTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Drops every mapping of one terminal in a single bulk delete, without queuing anything or
        /// opening a transaction.
        /// </summary>
        public void RemoveAllTerminalUsers(string pTerminalID)
        {
            ISession session = m_Session;
            try
            {
                string hql = "delete from  TerminalUserMap WHERE  TerminalID = :terminalID";
                IQuery q = session.CreateQuery(hql);
                q.SetParameter("terminalID", pTerminalID);
                q.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                Log.Error("DeleteAllTerminalUsers() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Bulk HQL delete of all mappings for one user. It runs in whatever transaction the caller
        /// has open on pSession, if any.
        /// </summary>
        private void _DeleteAllUserFromTerminals(string pUserID, ISession pSession)
        {
            string hql = "delete from  TerminalUserMap WHERE User_ID = :userID";
            IQuery q = pSession.CreateQuery(hql);
            q.SetParameter("userID", pUserID);
            q.ExecuteUpdate();
        }

        /// <summary>
        /// Bulk HQL delete of one assignment. The caller decides the transaction.
        /// </summary>
        private void _DeleteUserFromTerminal(string pUserID, string pTerminalID, ISession pSession)
        {
            string hql = "delete from  TerminalUserMap WHERE User_ID = :userID AND TerminalID = :terminalID";
            IQuery q = pSession.CreateQuery(hql);
            q.SetParameter("userID", pUserID);
            q.SetParameter("terminalID", pTerminalID);
            q.ExecuteUpdate();
        }

        /// <summary>
        /// Maps every user to one terminal, using each user's own ID as the UID. Users already
        /// mapped are skipped by _AddUserToTerminal. Each insert commits in its own transaction, so
        /// a failure partway through leaves the earlier users mapped.
        /// </summary>
        public void AddAllUserToTerminal(string pTerminalID)
        {
            IList<UserMap> lstUsers = new  List<UserMap>();
            lstUsers = RetrieveAll(); 

            ISession session = m_Session;
            try
            {
                foreach (UserMap usrMap in lstUsers)
                {
                    _AddUserToTerminal(usrMap.UserID, pTerminalID,usrMap.ID, session);
                }

            }
            catch (Exception ex)
            {
                Log.Error("AddAllUserToTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        public void AddUserToTerminal(string pUserID, string pTerminalID)
        {
            ISession session = m_Session;
            try
            {
                // The next UID is drawn from the terminal's counter before _AddUserToTerminal
                // checks for an existing mapping, so the counter advances even when no row is
                // added.
                int pUid = generateTerminalUserUID(session,pTerminalID);

                _AddUserToTerminal(pUserID, pTerminalID, pUid, session);

            }
            catch (Exception ex)
            {
                Log.Error("AddUserToTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// The caller supplies the UID; no counter is touched.
        /// </summary>
        public void AddUserToTerminal(string pUserID, string pTerminalID,int pUid)
        {
            ISession session = m_Session;
            try
            {
                _AddUserToTerminal(pUserID, pTerminalID, pUid, session);
            }
            catch (Exception ex)
            {
                Log.Error("AddUserToTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Maps each listed user who is not yet mapped to the terminal, using the user's own ID as
        /// the UID, all in one transaction. The existing mappings are read once before the loop
        /// through a separate TerminalUserDAO.
        /// </summary>
        public void AddUserListToTerminal(IList<UserMap> pUsersList, string pTerminalID)
        {
            ISession session = m_Session;
            try
            {
                IList<TerminalUserMap> tMapList = new List<TerminalUserMap>();
                TerminalUserDAO terminalUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
                tMapList = terminalUserDAO.getListTerminalUser(pTerminalID);
                terminalUserDAO.Dispose();

                using (ITransaction transaction = m_Session.BeginTransaction())
                {
                    foreach (UserMap usr in pUsersList)
                    {
                        var will_add = from tu in tMapList
                                       where tu.UserID == usr.UserID
                                       select tu;
                        if (will_add.Count() == 0)
                        {
                            TerminalUserMap tu = new TerminalUserMap(pTerminalID, usr.UserID, usr.ID);
                            m_Session.Save(tu);
                        }
                    }

                    m_Session.Transaction.Commit();
                }
                
            }
            catch (Exception ex)
            {
                Log.Error("AddUserToTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
        }

         
        /// <summary>
        /// Inserts one mapping unless a row for this terminal and user already exists, committing
        /// in its own transaction. The count query runs before that transaction opens.
        /// </summary>
        private void _AddUserToTerminal(string pUserID, string pTerminalID, int pUid, ISession pSession)
        {
            string q = "select count(*) from TerminalUserMap WHERE TerminalID = :terminalID AND UserID = :userID";
            IQuery countQuery = pSession.CreateQuery(q);
            countQuery.SetParameter("terminalID", pTerminalID);
            countQuery.SetParameter("userID", pUserID);
            int cnt = Convert.ToInt32(countQuery.UniqueResult());
            
            if (cnt == 0)
            {
                using (ITransaction transaction = pSession.BeginTransaction())
                {
                    try
                    {
                        TerminalUserMap tu = new TerminalUserMap(pTerminalID, pUserID,pUid);
                        pSession.Save(tu);
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Binds the three name filters as contains patterns; for example, "ann" becomes "%ann%".
        /// Each parameter is bound only when its value is non-null, which is the same rule the
        /// query builders use to emit the matching placeholder, so the two must change together.
        /// </summary>
        private static void SetNameSearchParameters(IQuery pQuery, string pFirstName, string pLastName, string pUserID)
        {
            if (pFirstName != null) pQuery.SetParameter("firstName", "%" + pFirstName + "%");
            if (pLastName != null) pQuery.SetParameter("lastName", "%" + pLastName + "%");
            if (pUserID != null) pQuery.SetParameter("userID", "%" + pUserID + "%");
        }

        /// <summary>
        /// Counts the rows of the user search used for paging. Each filter becomes either a real
        /// clause or the neutral 1=1, so the five parts can always be joined with AND. Department
        /// and group IDs are written into the text as numbers, while names are bound as parameters.
        /// The count is taken over the left joins to departments and groups.
        /// </summary>
        public int UserPagingCount(string pFirstName, string pLastName, string pUserID, int? pDepartmentID, int? pGroupID)
        {
            ISession session = m_Session;
            try
            {
                string searcFirstString = "";
                if (pFirstName != null) searcFirstString = "user.FirstName like :firstName";
                else searcFirstString = "1=1";

                string searchLastString = "";
                if (pLastName != null) searchLastString = "user.LastName like :lastName";
                else searchLastString = "1=1";

                string searchUserIDString = "";
                if (pUserID != null) searchUserIDString = "user.UserID like :userID";
                else searchUserIDString = "1=1";

                string searchDeptString = "";
                // pDepartmentID is an int?, so concatenation writes its value; for example, 4
                // gives "dept.DeptID = 4".
                if (pDepartmentID != null) searchDeptString = "dept.DeptID = " + pDepartmentID;
                else searchDeptString = "1=1";

                string searchGrpString = "";
                if (pGroupID != null) searchGrpString = "grp.GroupID = " + pGroupID;
                else searchGrpString = "1=1";

                IQuery countQuery = session.CreateQuery(
                  "select count(*) from UserMap user left join user.UserDeptMap dept left join user.UserGroupMap grp where "
                  + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + " AND " + searchDeptString + " AND " + searchGrpString + "");
                SetNameSearchParameters(countQuery, pFirstName, pLastName, pUserID);
                int i = Convert.ToInt32(countQuery.UniqueResult());

                return i;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Same filters as UserPagingCount, returning one page. Because the HQL has joins and no
        /// select clause, each element is an object[] holding the user, department and group of
        /// that row, not a UserMap. pagestartRow is a row offset, not a page number.
        /// </summary>
        public IList<Object> GetUsersWithPaging(int pagestartRow, int pageSize, string pFirstName, string pLastName, string pUserID, int? pDepartmentID, int? pGroupID)
        {
            ISession session = m_Session;
            try
            {
                string searcFirstString = "";
                if (pFirstName != null) searcFirstString = "user.FirstName like :firstName";
                else searcFirstString = "1=1";

                string searchLastString = "";
                if (pLastName != null) searchLastString = "user.LastName like :lastName";
                else searchLastString = "1=1";

                string searchUserIDString = "";
                if (pUserID != null) searchUserIDString = "user.UserID like :userID";
                else searchUserIDString = "1=1";

                string searchDeptString = "";
                if (pDepartmentID != null) searchDeptString = "dept.DeptID = " + pDepartmentID;
                else searchDeptString = "1=1";

                string searchGrpString = "";
                if (pGroupID != null) searchGrpString = "grp.GroupID = " + pGroupID;
                else searchGrpString = "1=1";

                IQuery query = session.CreateQuery(
               "from UserMap user left join user.UserDeptMap dept left join user.UserGroupMap grp where "
               + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + " AND " + searchDeptString + " AND " + searchGrpString + "");
                SetNameSearchParameters(query, pFirstName, pLastName, pUserID);
                query.SetMaxResults(pageSize);
                query.SetFirstResult(pagestartRow);

                IList<Object> lstuser = query.List<Object>();
                return lstuser;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Like GetUsersWithPaging, but returns UserMap objects. The joins are added only when a
        /// department or group filter is set; in that case rows come back as object[] and element 0
        /// is the user. Otherwise the plain query returns UserMap directly.
        /// </summary>
        public IList<UserMap> GetUserListwithPaging(int pagestartRow, int pageSize, string pFirstName, string pLastName, string pUserID, int? pDepartmentID, int? pGroupID)
        {
            IList<UserMap> ref_lstuser = new List<UserMap>();
            IList<Object> lstuser = new List<Object>();
            ISession session = m_Session;
            try
            {
                string searcFirstString = "";
                if (pFirstName != null) searcFirstString = "user.FirstName like :firstName";
                else searcFirstString = "1=1";

                string searchLastString = "";
                if (pLastName != null) searchLastString = "user.LastName like :lastName";
                else searchLastString = "1=1";

                string searchUserIDString = "";
                if (pUserID != null) searchUserIDString = "user.UserID like :userID";
                else searchUserIDString = "1=1";

                string searchDeptString = "";
                if (pDepartmentID != null) searchDeptString = "dept.DeptID = " + pDepartmentID;
                else searchDeptString = "1=1";

                string searchGrpString = "";
                if (pGroupID != null) searchGrpString = "grp.GroupID = " + pGroupID;
                else searchGrpString = "1=1";

                IQuery query;
                if ((pGroupID != null) || (pDepartmentID != null))
                {
                    query = session.CreateQuery(
                       "from UserMap user left join user.UserDeptMap dept left join user.UserGroupMap grp where "
                       + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + " AND " + searchDeptString + " AND " + searchGrpString + "");
                }
                else
                {
                    query = session.CreateQuery(
                      "from UserMap user where "
                      + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + "");
                }
                SetNameSearchParameters(query, pFirstName, pLastName, pUserID);

                // Example: a pagestartRow of 40 with a pageSize of 20 returns rows 41 to 60 of the
                // result.
                query.SetFirstResult(pagestartRow);
                query.SetMaxResults(pageSize);
                if ((pGroupID != null) || (pDepartmentID != null))
                {
                    lstuser = query.List<Object>();
                    foreach (object[] userGrp in lstuser)
                    {
                        ref_lstuser.Add((UserMap)userGrp[0]);
                    }
                }
                else
                {
                    ref_lstuser = query.List<UserMap>();
                }

                return ref_lstuser;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Count that matches GetUserListwithPaging: it joins only when a department or group
        /// filter is given, so the count uses the same query shape as the page query.
        /// </summary>
        public int GetUserListCountwithSearch(string pFirstName, string pLastName, string pUserID, int? pDepartmentID, int? pGroupID)
        {
            ISession session = m_Session;
            try
            {
                string searcFirstString = "";
                if (pFirstName != null) searcFirstString = "user.FirstName like :firstName";
                else searcFirstString = "1=1";

                string searchLastString = "";
                if (pLastName != null) searchLastString = "user.LastName like :lastName";
                else searchLastString = "1=1";

                string searchUserIDString = "";
                if (pUserID != null) searchUserIDString = "user.UserID like :userID";
                else searchUserIDString = "1=1";

                string searchDeptString = "";
                if (pDepartmentID != null) searchDeptString = "dept.DeptID = " + pDepartmentID;
                else searchDeptString = "1=1";

                string searchGrpString = "";
                if (pGroupID != null) searchGrpString = "grp.GroupID = " + pGroupID;
                else searchGrpString = "1=1";

                int count;
                IQuery countQuery;
                if ((pDepartmentID != null) || (pGroupID != null))
                {
                    countQuery = session.CreateQuery(
               "select count(*) from UserMap user left join user.UserDeptMap dept left join user.UserGroupMap grp where "
                + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + " AND " + searchDeptString + " AND " + searchGrpString + "");
                }
                else
                {
                    countQuery = session.CreateQuery(
             "select count(*) from UserMap user where " + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + "");
                }
                SetNameSearchParameters(countQuery, pFirstName, pLastName, pUserID);
                count = Convert.ToInt32(countQuery.UniqueResult());

                return count;
               }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GetUserListCountwithSearch() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Criteria-based user search; a null criteria is replaced by a default UsersCriteria.
        /// Names and a full UserID match as prefixes ("ann" becomes "ann%"), and a partial UserID
        /// as contains. Admin level, department and fingerprint type are written into the HQL text.
        /// The query form depends on the department and fingerprint filters, and every joined form
        /// returns object[] rows from which the user at index 0 is taken.
        /// </summary>
        public IList<UserMap> GetUsersWithPaging(UsersCriteria pCriteria)
        {
            IList<UserMap> ref_lstuser = new List<UserMap>();
            IList<Object> lstuser = new List<Object>();
          
            ISession session = m_Session;
            try
            {
                if (pCriteria == null)
                {
                    pCriteria = new UsersCriteria();
                }

                string firstN = "1=1";
                if (pCriteria.hasFirstName) firstN = "user.FirstName like :firstName";

                string lastN = "1=1";
                if (pCriteria.hasLastName) lastN = "user.LastName like :lastName";

                string userID = "1=1";
                // hasUserID wins over hasPartialUserID. Both use the :userID placeholder, and the
                // binding further down follows the same order.
                if (pCriteria.hasUserID) userID = "user.UserID like :userID";
                else if (pCriteria.hasPartialUserID) userID = "user.UserID like :userID";

                string admin = "1=1";
                if (pCriteria.hasAdminLevel) admin = string.Format("user.AdminLevel = '{0}'", pCriteria.adminField);

                string dept = "1=1";
                if (pCriteria.hasDeptID) dept = string.Format("dept.DeptID = {0}", pCriteria.departmentIDField);

                string FPType = "1=1";
                if (pCriteria.hasFPType) FPType = string.Format("FP.FP_Type = '{0}'", pCriteria.FPTypeField.ToString());

                
                IQuery query;
                if (pCriteria.hasDeptID)
                {
                    if (pCriteria.hasFPType)
                    {
                        // UserFPMap is joined by comparing FP.UserID with user.UserID in the WHERE
                        // clause, so a user with several matching fingerprint rows appears once
                        // per row.
                        query = session.CreateQuery("from UserMap user, UserFPMap FP left join user.UserDeptMap dept where FP.UserID = user.UserID AND "
                         + firstN + " AND " + lastN + " AND " + userID + " AND " + admin + " AND " + dept+ " AND " + FPType);
                    }
                    else
                    {
                        query = session.CreateQuery("from UserMap user left join user.UserDeptMap dept where "
                         + firstN + " AND " + lastN + " AND " + userID + " AND " + admin + " AND " + dept);
                    }
                }
                else if (pCriteria.hasFPType)
                {
                    query = session.CreateQuery("from UserMap user, UserFPMap FP where FP.UserID = user.UserID AND "
                    + firstN + " AND " + lastN + " AND " + userID + " AND " + admin + " AND " + FPType);
                }
                else
                {
                    query = session.CreateQuery("from UserMap user where "
                    + firstN + " AND " + lastN + " AND " + userID+ " AND " + admin);
                }

                if (pCriteria.hasFirstName) query.SetParameter("firstName", pCriteria.firstNameField + "%");
                if (pCriteria.hasLastName) query.SetParameter("lastName", pCriteria.lastNameField + "%");
                if (pCriteria.hasUserID) query.SetParameter("userID", pCriteria.userIDField + "%");
                else if (pCriteria.hasPartialUserID) query.SetParameter("userID", "%" + pCriteria.partialUserIDField + "%");

                // pageIndex goes straight to SetFirstResult, so it is a row offset. A pageSize of
                // 0 or less returns every row.
                if (pCriteria.pageSize > 0)
                {
                    query.SetFirstResult(pCriteria.pageIndex);
                    query.SetMaxResults(pCriteria.pageSize);
                }

                if (pCriteria.hasDeptID)
                {
                    lstuser = query.List<Object>();
                    foreach (object[] userGrp in lstuser)
                    {
                        ref_lstuser.Add((UserMap)userGrp[0]);
                    }
                }
                else if (pCriteria.hasFPType)
                {
                    lstuser = query.List<Object>();
                    foreach (object[] userGrp in lstuser)
                    {
                        ref_lstuser.Add((UserMap)userGrp[0]);
                    }
                }
                else
                {
                    ref_lstuser = query.List<UserMap>();
                }
                return ref_lstuser;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Criteria search with sorting. Name and UserID conditions are collected as " AND ..."
        /// fragments and appended after whichever base query is chosen; this works because every
        /// base query ends in a WHERE condition. pCriteria must not be null here. Names, other name
        /// and a full UserID are prefix matches, and a partial UserID is a contains match.
        /// </summary>
        public IList<UserMap> getUsersWithCriteria(UsersCriteria pCriteria)
        {
            ISession session = m_Session;
            string hql = "";

            try
            {

                string searchString = "";
                hql = "FROM UserMap user WHERE 1=1";

                if (pCriteria.hasUserID) { searchString = searchString + " AND user.UserID LIKE :userID"; }
                else if (pCriteria.hasPartialUserID) { searchString = searchString + " AND user.UserID LIKE :userID"; }
                if (pCriteria.hasLastName) { searchString = searchString + " AND user.LastName LIKE :lastName"; }
                if (pCriteria.hasFirstName) { searchString = searchString + " AND user.FirstName LIKE :firstName"; }
                if (pCriteria.hasOtherName) { searchString = searchString + " AND user.OtherName LIKE :otherName"; }

                // First match wins: dept+shift, group+shift, dept, shift, group; with none set
                // the plain user query stays.
                if ((pCriteria.hasDeptID) && (pCriteria.hasShiftID))
                {
                    hql = string.Format("FROM UserMap user inner join user.UserDeptMap depts " +
                        "  inner join user.UserShiftMap shift " +
                        " WHERE  depts.DeptID={0} AND " +
                        "  shift.ShiftID={1}", pCriteria.departmentIDField, pCriteria.shiftIDField);
                }
                else if ((pCriteria.hasGroupID) && (pCriteria.hasShiftID))
                {
                    hql = string.Format("FROM UserMap user inner join user.UserGroupMap grps " +
                            "inner join user.UserShiftMap shift" +
                            " WHERE  grps.GroupID={0} AND shift.ShiftID={1}", pCriteria.groupIDField, pCriteria.shiftIDField);
                }
                else if ((pCriteria.hasDeptID))
                {
                    hql = string.Format("FROM UserMap user inner join user.UserDeptMap depts " +
                        " WHERE  depts.DeptID={0}", pCriteria.departmentIDField);
                }
                else if ((pCriteria.hasShiftID))
                {
                    hql = string.Format("FROM UserMap user inner join user.UserShiftMap shift " +
                        " WHERE  shift.ShiftID={0}", pCriteria.shiftIDField);
                }
                else if ((pCriteria.hasGroupID))
                {
                    hql = string.Format("FROM UserMap user inner join user.UserGroupMap grps " +
                        " WHERE  grps.GroupID={0}", pCriteria.groupIDField);
                }

                string orderString = "";
                // The name of the SortByDirection value is inserted as text after the chosen
                // column in the ORDER BY clause.
                string srt = pCriteria.SortByDirection.ToString();
                switch (pCriteria.SortByField)
                {
                    case USER_SORTEXPRESSIOM.ACTIVE:
                        {
                            orderString = string.Format(" Order by user.Active {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.AUTOMATCH:
                        {
                            orderString = string.Format(" Order by user.AutoMatch {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.FIRSTNAME:
                        {
                            orderString = string.Format(" Order by user.FirstName {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.FPGROUPID:
                        {
                            orderString = string.Format(" Order by user.FPGroupID {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.ID:
                        {
                            orderString = string.Format(" Order by user.ID {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.LASTNAME:
                        {
                            orderString = string.Format(" Order by user.LastName {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.USECARD:
                        {
                            orderString = string.Format(" Order by user.UseCard {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.USEFP:
                        {
                            orderString = string.Format(" Order by user.UseFP {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.USEPASS:
                        {
                            orderString = string.Format(" Order by user.UsePass {0}", srt);
                            break;
                        }
                    case USER_SORTEXPRESSIOM.USERID:
                        {
                            orderString = string.Format(" Order by user.UserID {0}", srt);
                            break;
                        }
                    // Sort fields not listed above fall back to ordering by user ID.
                    default:
                        {
                            orderString = string.Format(" Order by user.ID {0}", srt);
                            break;
                        }
                }

                IQuery query = session.CreateQuery(hql + searchString + orderString);

                if (pCriteria.hasUserID) query.SetParameter("userID", pCriteria.userIDField + "%");
                else if (pCriteria.hasPartialUserID) query.SetParameter("userID", "%" + pCriteria.partialUserIDField + "%");
                if (pCriteria.hasLastName) query.SetParameter("lastName", pCriteria.lastNameField + "%");
                if (pCriteria.hasFirstName) query.SetParameter("firstName", pCriteria.firstNameField + "%");
                if (pCriteria.hasOtherName) query.SetParameter("otherName", pCriteria.otherNameField + "%");
                
                IList<UserMap> ref_users = new List<UserMap>();
                IList<Object> lstObject = new List<Object>();
                 
                if (pCriteria.pageSize > 0)
                {
                    query.SetFirstResult(pCriteria.pageIndex);
                    query.SetMaxResults(pCriteria.pageSize);
                }

                // Any department, group or shift filter produces a joined query whose rows are
                // object[]; element 0 is the user.
                if ((pCriteria.hasDeptID) || (pCriteria.hasGroupID) || (pCriteria.hasShiftID))
                {
                    lstObject = query.List<Object>();
                    foreach (object[] userGrp in lstObject)
                    {
                        ref_users.Add((UserMap)userGrp[0]);
                    }
                }
                else
                {
                    ref_users = query.List<UserMap>();
                }

                return ref_users;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersWithCriteria() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Count for the criteria search; a null criteria becomes a default one. The base query is
        /// chosen by the precedence below. Name and UserID conditions are then appended with AND
        /// and bound the same way as in the list queries.
        /// </summary>
        public int GetUserCountWithCriteria(UsersCriteria pCriteria)
        {
             ISession session = m_Session;

            if (pCriteria == null)
            {
                pCriteria = new UsersCriteria();
            }
            try
            {
                string firstN = "1=1";
                if (pCriteria.hasFirstName) firstN = "user.FirstName like :firstName";

                string lastN = "1=1";
                if (pCriteria.hasLastName) lastN = "user.LastName like :lastName";

                string userID = "1=1";
                if (pCriteria.hasUserID) userID = "user.UserID like :userID";
                else if (pCriteria.hasPartialUserID) userID = "user.UserID LIKE :userID";

                string admin = "1=1";
                if (pCriteria.hasAdminLevel) admin = string.Format("user.AdminLevel = '{0}'", pCriteria.adminField);

                string dept = "1=1";
                if (pCriteria.hasDeptID) dept = string.Format("dept.DeptID = {0}", pCriteria.departmentIDField);

                string FPType = "1=1";
                if (pCriteria.hasFPType) FPType = string.Format("FP.FP_Type = '{0}'", pCriteria.FPTypeField.ToString());
                int i = 0;
                string query = "";
                // Precedence, first match wins: dept+shift, group+shift, dept, shift, group,
                // fingerprint type, no filter.
                if ((pCriteria.hasDeptID) && (pCriteria.hasShiftID))
                {
                    query = string.Format("select count(*) FROM UserMap user inner join user.UserDeptMap depts " +
                            "  inner join user.UserShiftMap shift " +
                            " WHERE  depts.DeptID={0} AND " +
                            "  shift.ShiftID={1}", pCriteria.departmentIDField, pCriteria.shiftIDField);
                }
                else if ((pCriteria.hasGroupID) && (pCriteria.hasShiftID))
                {
                    query = string.Format("select count(*) FROM UserMap user inner join user.UserGroupMap grps " +
                            "inner join user.UserShiftMap shift" +
                            " WHERE  grps.GroupID={0} AND shift.ShiftID={1}", pCriteria.groupIDField, pCriteria.shiftIDField);
                }
                else if ((pCriteria.hasDeptID))
                {
                    query = string.Format("select count(*) FROM UserMap user inner join user.UserDeptMap depts " +
                        " WHERE  depts.DeptID={0}", pCriteria.departmentIDField);
                }
                else if ((pCriteria.hasShiftID))
                {
                    query = string.Format("select count(*) FROM UserMap user inner join user.UserShiftMap shift " +
                        " WHERE  shift.ShiftID={0}", pCriteria.shiftIDField);
                }
                else if ((pCriteria.hasGroupID))
                {
                    query = string.Format("select count(*) FROM UserMap user inner join user.UserGroupMap grps " +
                        " WHERE  grps.GroupID={0}", pCriteria.groupIDField);
                }
                  else if (pCriteria.hasFPType)
                {
                    query = string.Format("select count(*) FROM UserMap user, UserFPMap FP WHERE FP.UserID = user.UserID AND {0}", FPType);
                }
                else
                {
                    query = "select count(*) from UserMap user WHERE 1=1";
                }

               // Example: with only a first name set, the query becomes "... WHERE 1=1 AND
               // user.FirstName like :firstName AND  1=1  AND 1=1", with :firstName bound to the
               // value followed by %.
               string searchString = string.Format("{0} AND  {1}  AND {2}", firstN, lastN, userID);

                query = string.Format("{0} AND {1}",query,searchString);

                IQuery countQuery = session.CreateQuery(query);
                if (pCriteria.hasFirstName) countQuery.SetParameter("firstName", pCriteria.firstNameField + "%");
                if (pCriteria.hasLastName) countQuery.SetParameter("lastName", pCriteria.lastNameField + "%");
                if (pCriteria.hasUserID) countQuery.SetParameter("userID", pCriteria.userIDField + "%");
                else if (pCriteria.hasPartialUserID) countQuery.SetParameter("userID", "%" + pCriteria.partialUserIDField + "%");

                i = Convert.ToInt32(countQuery.UniqueResult());

                return i;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GetUserCountWithCriteria() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Loads every user through BaseDAO.RetrieveAll with SessionAction.Begin.
        /// </summary>
        public IList<UserMap> RetrieveAll()
        {
            IList<UserMap> lstUsers = RetrieveAll<UserMap>(SessionAction.Begin);
            return lstUsers;
        }

        /// <summary>
        /// Returns users ordered by ID, starting at pStartIndex, at most pMaxUserCount of them. The
        /// fixed ID order makes successive windows line up.
        /// </summary>
        public IList<UserMap> GetUserByTerminalMaxUserCount(int pMaxUserCount, int pStartIndex)
        {
            ISession session = m_Session;
            try
            {
                IQuery query = session.CreateQuery("FROM UserMap order by ID");
                query.SetFirstResult(pStartIndex);
                query.SetMaxResults(pMaxUserCount);
                IList<UserMap> lstuser = query.List<UserMap>();
                return lstuser;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("GetUserByTerminalMaxUserCount() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first user whose UserID equals userid, or null when none matches.
        /// </summary>
        public UserMap getUser(string userid)
        {
            IList<UserMap> lu = RetrieveEquals<UserMap>("UserID", userid, SessionAction.Continue);
            if (lu.Count > 0)
            {
                return lu[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the first user holding this card serial, or null when none does.
        /// </summary>
        public UserMap getUserCardsn(string cardSN)
        {
            IList<UserMap> lu = RetrieveEquals<UserMap>("CardSN", cardSN, SessionAction.BeginAndEnd);
            if (lu.Count > 0)
            {
                return lu[0];
            }
            return null;
        }

        /// <summary>
        /// Looks up a user by numeric ID; returns null when none exists.
        /// </summary>
        public UserMap getUser(int pUid)
        {
            ISession session = m_Session;
            try
            {
                string hql = string.Format("FROM UserMap WHERE ID={0}", pUid);
                IQuery q = session.CreateQuery(hql);
                IList<UserMap> lu = q.List<UserMap>();
                if (lu.Count >= 1)
                {
                    return lu[0];
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("getUser(uID) ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Unpaged form of GetUsersWithPaging: same filters and the same object[] rows of user,
        /// department and group.
        /// </summary>
        public IList<Object> getUsersBySearchOption(string pFirstName, string pLastName, string pUserID, int? pDepartmentID, int? pGroupID)
        {
            ISession session = m_Session;
            try
            {
                string searcFirstString = "";
                if (pFirstName != null) searcFirstString = "user.FirstName like :firstName";
                else searcFirstString = "1=1";

                string searchLastString = "";
                if (pLastName != null) searchLastString = "user.LastName like :lastName";
                else searchLastString = "1=1";

                string searchUserIDString = "";
                if (pUserID != null) searchUserIDString = "user.UserID like :userID";
                else searchUserIDString = "1=1";

                string searchDeptString = "";
                if (pDepartmentID != null) searchDeptString = "dept.DeptID = " + pDepartmentID;
                else searchDeptString = "1=1";

                string searchGrpString = "";
                if (pGroupID != null) searchGrpString = "grp.GroupID = " + pGroupID;
                else searchGrpString = "1=1";

                IQuery query = session.CreateQuery(
                    "from UserMap user left join user.UserDeptMap dept left join user.UserGroupMap grp where "
                    + searcFirstString + " AND " + searchLastString + " AND " + searchUserIDString + " AND " + searchDeptString + " AND " + searchGrpString + "");
                SetNameSearchParameters(query, pFirstName, pLastName, pUserID);
                IList<Object> lstuser = query.List<Object>();
                return lstuser;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersBySearchOption() ERROR:" + ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Department filter only; null lists all users. Elements are object[] pairs of user and
        /// department row.
        /// </summary>
        public IList<Object> getUsersByDeptID(int? pDepartmentID)
        {
            ISession session = m_Session;
            try
            {
                string searchDeptString = "";
                if (pDepartmentID != null) searchDeptString = "dept.DeptID = " + pDepartmentID;
                else searchDeptString = "1=1";

                IQuery query = session.CreateQuery(
                    "from UserMap user left join user.UserDeptMap dept where " + searchDeptString + "");
                IList<Object> lstuser = query.List<Object>();
                return lstuser;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUsersByDeptID() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns the name of the user's first department in UserDeptMap enumeration order.
        /// Returns an empty string when the user is missing or has no department.
        /// </summary>
        public string getUserDepartment(string userID)
        {
            UserMap uMap = getUser(userID);
            if (uMap != null)
            {
                int nDeptID = 0;
                if (uMap.UserDeptMap.Count > 0)
                {
                    foreach (UserDeptMap uDeptMap in uMap.UserDeptMap)
                    {
                        nDeptID = uDeptMap.DeptID;
                        break;
                    }


                    DepartmentDAO dDao = new DepartmentDAO(nHibernateSession.Instance);
                    DepartmentMap dMap = dDao.getDepartment(nDeptID);
                    return dMap.DepartmentName;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the pending entries of one kind for a terminal, oldest first and at most
        /// Common.MAX_QUERY_RESULT of them. If none are pending, it instead returns at most one
        /// entry of that kind already marked HasSync.TRUE. UPDATE lists are filtered further below.
        /// </summary>
        public IList<UserSyncMap> getUserSync(string status, string terminalID)
        {
            ISession session = m_Session;

            try
            {
                IQuery q = session.CreateQuery("FROM UserSyncMap WHERE terminalID = :terminalID and Status = :status and HasSync= " + Convert.ToInt32(HasSync.FALSE) + " order by tm asc");
                q.SetParameter("terminalID", terminalID);
                q.SetParameter("status", status);
                q.SetMaxResults(Common.MAX_QUERY_RESULT);
                IList<UserSyncMap> tempSyncList = q.List<UserSyncMap>();
                List<UserSyncMap> lstREALSync = new List<UserSyncMap>();
                TerminalDAO terminalDAO = new TerminalDAO(session.SessionFactory);
                IList<TerminalMap> terminals = terminalDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
                // For UPDATE, a leading run is kept while each ID equals the previous ID plus the
                // terminal count. Once the run breaks, each remaining row is kept only if its user
                // has no pending NEW on this terminal, even if the spacing resumes later. Example
                // with 3 terminals and IDs 10, 13, 16, 20: rows 10, 13 and 16 are kept, and row 20
                // is kept only if no NEW is pending for its user.
                if (status == "UPDATE")
                {
                    bool strt = true;
                    for (int i = 0; i < tempSyncList.Count; i++)
                    {
                        if (i == 0)
                            lstREALSync.Add(tempSyncList[i]);
                        else if (tempSyncList[i].ID == (tempSyncList[i - 1].ID + terminals.Count) && strt != false)
                            lstREALSync.Add(tempSyncList[i]);
                        else
                        {
                            strt = false;
                            string userid = tempSyncList[i].UserID;
                            IQuery q1 = session.CreateQuery("FROM UserSyncMap WHERE terminalID = :terminalID and Status = 'NEW' and HasSync= " + Convert.ToInt32(HasSync.FALSE) + " and userID = :userID order by tm asc");
                            q1.SetParameter("terminalID", terminalID);
                            q1.SetParameter("userID", userid);
                            q1.SetMaxResults(1);
                            IList<UserSyncMap> tempUqlist = q1.List<UserSyncMap>();
                            if (tempUqlist.Count < 1)
                                lstREALSync.Add(tempSyncList[i]);
                        }
                    }
                }
                else
                    lstREALSync = (List<UserSyncMap>)tempSyncList;

                // The fallback checks tempSyncList, the unfiltered list, so it triggers only when
                // nothing was pending at all, not when the UPDATE filter dropped every row.
                if (tempSyncList.Count == 0)
                {
                    q = session.CreateQuery("FROM UserSyncMap WHERE terminalID = :terminalID and Status = :status and HasSync= " + Convert.ToInt32(HasSync.TRUE) + " order by tm asc");
                    q.SetParameter("terminalID", terminalID);
                    q.SetParameter("status", status);
                    q.SetMaxResults(1);
                    tempSyncList = q.List<UserSyncMap>();
                    lstREALSync = (List<UserSyncMap>)tempSyncList;
                }

                return lstREALSync;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUserSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Public wrapper over _getUserSync on m_Session that adds error logging.
        /// </summary>
        public IList<UserSyncMap> getUserSync(string user_ID, string status, string terminalID)
        {
            ISession session = m_Session;
            try
            {
                IList<UserSyncMap> lstUSync = _getUserSync(session, user_ID, status, terminalID);
                return lstUSync;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUserSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns the pending (HasSync.FALSE) entries for one user, terminal and kind, ordered by
        /// ID and capped at Common.MAX_QUERY_RESULT, using the given session.
        /// </summary>
        private IList<UserSyncMap> _getUserSync(ISession pSession, string pUser_ID, string pStatus, string pTerminalID)
        {
            try
            {
                string hql = "FROM UserSyncMap WHERE terminalID = :terminalID AND ";
                hql = hql + " UserID = :userID AND ";
                hql = hql + "Status = :status";
                hql = hql + " AND HasSync= " + Convert.ToInt32(HasSync.FALSE);
                hql = hql + " order by ID asc";

                IQuery q = pSession.CreateQuery(hql);
                q.SetParameter("terminalID", pTerminalID);
                q.SetParameter("userID", pUser_ID);
                q.SetParameter("status", pStatus);
                q.SetMaxResults(Common.MAX_QUERY_RESULT);
                IList<UserSyncMap> lstUSync = q.List<UserSyncMap>();
                return lstUSync;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUserSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns all MSG entries for a terminal in ID order, whatever their HasSync value.
        /// </summary>
        public IList<UserSyncMap> getUserMsgSync(string terminalID)
        {
            ISession session = m_Session;
            try
            {
                string hql = "FROM UserSyncMap WHERE TerminalID = :terminalID AND Status ='MSG'";
                hql = hql + " order by ID asc";

                IQuery q = session.CreateQuery(hql);
                q.SetParameter("terminalID", terminalID);
                IList<UserSyncMap> lstUSync = q.List<UserSyncMap>();

                return lstUSync;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUserMsgSync() ERROR: " + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns the terminal-side queue rows for one terminal, newest tm first. These are the
        /// TerminalSyncMap halves, of every sync type.
        /// </summary>
        public IList<TerminalSyncMap> getUserSyncByTerminal(string terminalID)
        {
            ISession session = m_Session;
            try
            {
                string hql = "FROM TerminalSyncMap WHERE TerminalID = :terminalID ";
                hql = hql + "order by tm desc";

                IQuery q = session.CreateQuery(hql);
                q.SetParameter("terminalID", terminalID);
                IList<TerminalSyncMap> tSync = q.List<TerminalSyncMap>();

                return tSync;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("getUserSyncByTerminal(string terminalID) ERROR: " + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Draws the next user UID from GenerateID and records it against the user and terminal in
        /// UserUIDMap. GenerateID commits its own transaction first, so the counter advance stands
        /// even if saving the mapping here rolls back.
        /// </summary>
        public int requestUID(string userID, string terminalID)
        {
            int UID = GenerateID();
            BaseDAO.Log.Info(string.Format("generated uid : {0} ", UID));
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        UserUIDMap userUID = new UserUIDMap();
                        userUID.ID = UID;
                        userUID.UserID = userID;
                        userUID.TerminalID = terminalID;
                        session.Save(userUID);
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
                BaseDAO.Log.Error("requestUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return UID;
        }

        /// <summary>
        /// Returns the UID recorded by requestUID for this user and terminal, or -1 when there is
        /// none.
        /// </summary>
        public int GetExistingUID(string userID, string terminalID)
        {
            int nID = -1;
            ISession session = m_Session;
            try
            {
                IQuery q = session.CreateQuery("FROM UserUIDMap WHERE userID = :userID and terminalID = :terminalID");
                q.SetParameter("userID", userID);
                q.SetParameter("terminalID", terminalID);
                q.SetMaxResults(1);
                IList<UserUIDMap> uUIDList = q.List<UserUIDMap>();

                if (uUIDList.Count > 0)
                {
                    nID = uUIDList[0].ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetExistingUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nID;
        }

        /// <summary>
        /// True when the user has a UserDeptMap row for deptID; the ID is written quoted into the
        /// query text.
        /// </summary>
        public bool ValidateDeptExist(string userID, int deptID)
        {
            ISession session = m_Session;
            bool bexist = false;
            try
            {
                IQuery q = session.CreateQuery(string.Format("FROM UserDeptMap WHERE User_ID = :userID and Dept_ID='{0}'", deptID));
                q.SetParameter("userID", userID);
                IList<UserDeptMap> lstUserDeptmap = q.List<UserDeptMap>();

                if (lstUserDeptmap.Count > 0)
                {
                    bexist = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("ValidateDeptExist() ERROR:" + ex.ToString());
                throw ex;
            }
            return bexist;
        }

        /// <summary>
        /// True when the user has a UserGroupMap row for groupID; the ID is written quoted into the
        /// query text.
        /// </summary>
        public bool ValidateGroupExist(string userID, int groupID)
        {
            ISession session = m_Session;
            bool bexist = false;
            try
            {
                IQuery q = session.CreateQuery(string.Format("FROM UserGroupMap WHERE User_ID = :userID and Group_ID='{0}'", groupID));
                q.SetParameter("userID", userID);
                IList<UserGroupMap> lstUserGrpmap = q.List<UserGroupMap>();

                if (lstUserGrpmap.Count > 0)
                {
                    bexist = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("ValidateGroupExist() ERROR:" + ex.ToString());
                throw ex;
            }
            return bexist;
        }

        /// <summary>
        /// Deletes only the first matching UserUIDMap row; when there is none, no transaction is
        /// opened.
        /// </summary>
        public void DeleteValidatedUID(string userID, string terminalID)
        {
            ISession session = m_Session;
            try
            {
                IQuery q = session.CreateQuery("FROM UserUIDMap WHERE userID = :userID and terminalID = :terminalID");
                q.SetParameter("userID", userID);
                q.SetParameter("terminalID", terminalID);
                q.SetMaxResults(1);
                IList<UserUIDMap> uUIDList = q.List<UserUIDMap>();
                if (uUIDList.Count > 0)
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            session.Delete(uUIDList[0]);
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
                Log.Error("DeleteValidatedUID() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Advances the USER row of RIDMap by one and returns the new value, committing in its own
        /// transaction. Example: an RID of 99 becomes 100, and 100 is returned. The row is
        /// required: with no USER row, indexing the empty list throws inside the transaction, which
        /// is rolled back and rethrown.
        /// </summary>
        public override int GenerateID()
        {
            int nID = 0;
            ISession session = m_Session;
            try
            {
                IQuery q = session.CreateQuery("FROM RIDMap WHERE table_type='USER' ");
                q.SetMaxResults(1);
                IList<RIDMap> ridMapList = q.List<RIDMap>();

                if (ridMapList.Count > 0)
                {
                    nID = ridMapList[0].RID;
                    nID++;
                }
                BaseDAO.Log.Info(string.Format("generated uid : {0} ", nID));
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        RIDMap rMap = ridMapList[0];
                        rMap.RID = nID;
                        session.Update(rMap);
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
                Log.Error("GenerateID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nID;
        }

        /// <summary>
        /// Sets the USER counter to val with a bulk update; no transaction is opened here.
        /// </summary>
        public void UpdateAccessManagerUserUid(int val)
        {
            ISession session = null;
            try
            {
                session = m_Session;
                string hql = string.Format("UPDATE RIDMap SET RID = {0}  WHERE table_type='USER'", val);
                IQuery q = session.CreateQuery(hql);
                q.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                Log.Error("UpdateAccessManagerUserUid() ERROR:" + ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Returns the current USER counter value without advancing it; 1 when the row is missing.
        /// </summary>
        public int GetLastAccessManagerUserUID()
        {
            int nUID = 1;
            ISession session = m_Session;
            try
            {
                string hql = "FROM RIDMap WHERE table_type='USER' ";
                IQuery q = session.CreateQuery(hql);
                IList<RIDMap> lstRIDMap = q.List<RIDMap>();

                if (lstRIDMap.Count > 0)
                {
                    nUID = lstRIDMap[0].RID;
                }
                else
                {
                    nUID = 1;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetExistingUID() ERROR:" + ex.ToString());
                throw ex;
            }
            return nUID;
        }

        /// <summary>
        /// Brings the per-terminal UID counters and the global USER counter to the same value, the
        /// larger of the two. Example: an RID of 50 with a terminal maximum of 45 sets every
        /// terminal counter to 50. An RID of 30 with a maximum of 45 sets every terminal counter
        /// and the RID to 45. With no terminal rows the maximum is -1, so the first branch loops
        /// over an empty list and nothing changes.
        /// </summary>
        public void SyncUserUidCounters()
        {
            int nAccessManagerGenerator = 1;
            int nTerminalUidGenerator = 1;
            string hql;

            ISession session = m_Session;
            try
            {
                // Sorted descending so that element 0 holds the highest terminal counter.
                hql = "FROM TerminalUserUIDMap ORDER BY Unique_ID DESC";
                IQuery q = session.CreateQuery(hql);
                IList<TerminalUserUIDMap> terminalUserUidL = q.List<TerminalUserUIDMap>();

                if (terminalUserUidL.Count > 0)
                {
                    nTerminalUidGenerator = terminalUserUidL[0].Unique_ID;
                }
                else {
                    nTerminalUidGenerator = -1;
                }

                hql = "FROM RIDMap WHERE table_type='USER' ";
                q = session.CreateQuery(hql);
                IList<RIDMap> ridMapU = q.List<RIDMap>();

                if (ridMapU.Count > 0)
                {
                    nAccessManagerGenerator = ridMapU[0].RID;
                }
                else
                {
                    nAccessManagerGenerator = 1;
                }

                using (ITransaction transaction = session.BeginTransaction())
                {
                    if (nAccessManagerGenerator >= nTerminalUidGenerator)
                    {
                        for (int nCount = 0; nCount < terminalUserUidL.Count; nCount++)
                        {
                            terminalUserUidL[nCount].Unique_ID = nAccessManagerGenerator;
                            session.Save(terminalUserUidL[nCount]);
                        }
                    }
                    else if (nAccessManagerGenerator < nTerminalUidGenerator)
                    {
                        for (int nCount = 0; nCount < terminalUserUidL.Count; nCount++)
                        {
                            terminalUserUidL[nCount].Unique_ID = nTerminalUidGenerator;
                            session.Save(terminalUserUidL[nCount]);
                        }

                        ridMapU[0].RID = nTerminalUidGenerator;
                        session.Save(ridMapU[0]);
                    }

                    session.Transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                session.Transaction.Rollback();
                Log.Error("SyncUserUidCounters() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Counts all TerminalSyncMap rows across every terminal and sync type.
        /// </summary>
        public int SyncCount()
        {
            int val = 0;
            ISession session = m_Session;
            try
            {
                val = Convert.ToInt32(session.CreateQuery("select count(*) from TerminalSyncMap").UniqueResult());
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("UserSyncCount() ERROR: " + ex.ToString());
                throw ex;
            }
            return val;
        }

        public int UserCount()
        {
            int val = 0;
            ISession session = m_Session;
            try
            {
                val = Convert.ToInt32(session.CreateQuery("select count(*) from UserMap").UniqueResult());
                
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("UserCount() ERROR:" + ex.ToString());
                throw ex;
            }
            return val;
        }

        /// <summary>
        /// True when at least one user row has this UserID.
        /// </summary>
        public bool UserExists(string pUserID)
        {
            int nCount = 0;
            ISession session = m_Session;
            bool bStatus = false;
            try
            {
                string hql = "select count(*) from UserMap WHERE UserID = :userID";
                IQuery q = session.CreateQuery(hql);
                q.SetParameter("userID", pUserID);
                nCount = Convert.ToInt32(q.UniqueResult());
                if(nCount>=1)
                {
                    bStatus=true;
                }
                else
                {
                    bStatus=false;
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("UserExists() ERROR:" + ex.ToString());
                throw ex;
            }
            return bStatus;

        }

        /// <summary>
        /// True when the card serial belongs to a user other than pUserID, so a user's own card
        /// does not count as a clash.
        /// </summary>
        public bool UserCardExists(string pUserID,string pCardNo)
        {
            int nCount = 0;
            ISession session = m_Session;
            bool bStatus = false;
            try
            {
                string hql = "select count(*) from UserMap WHERE UserID != :userID AND CardSN = :cardNo";
                IQuery q = session.CreateQuery(hql);
                q.SetParameter("userID", pUserID);
                q.SetParameter("cardNo", pCardNo);
                nCount = Convert.ToInt32(q.UniqueResult());
                if (nCount >= 1)
                {
                    bStatus = true;
                }
                else
                {
                    bStatus = false;
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("UserCardExists () ERROR:" + ex.ToString());
                throw ex;
            }
            return bStatus;

        }

        /// <summary>
        /// Returns how many users the criteria query loads: all users when deptID is -1, otherwise
        /// the users joined to that department. The count is the size of the loaded list, so every
        /// matching user is materialised.
        /// </summary>
        public int UserCountByDept(int deptID)
        {
            int val = 0;
            ISession session = m_Session;
            try
            {
                val = Convert.ToInt32(session.CreateQuery("select count(*) from UserMap").UniqueResult());
                ICriteria c = session.CreateCriteria<UserMap>();
                ICriteria c2;
                if (deptID != -1)
                {
                    c2 = c.CreateCriteria("UserDeptMap");
                    c2.Add(NHibernate.Criterion.Restrictions.Eq("DeptID", deptID));
                }
                IList<UserMap> lstuser = c.List<UserMap>();
                if (lstuser != null)
                {
                    val = lstuser.Count;
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("UserCountByDept ERROR:" + ex.ToString());
                throw ex;
            }
            return val;
        }

        /// <summary>
        /// Returns all fingerprint rows of a user. Unlike most methods here, it catches errors,
        /// logs them and returns null, so callers must handle null.
        /// </summary>
        public IList<UserFPMap> getAllUserFP(string pUserID)
        {
            ISession session = m_Session;
            IList<UserFPMap> lstUSerFP = null;
            try
            {
                string hql = "FROM UserFPMap WHERE UserID = :userID";
                IQuery q = session.CreateQuery(hql);
                q.SetParameter("userID", pUserID);
                lstUSerFP = q.List<UserFPMap>();
            }
            catch (Exception ex)
            {
                lstUSerFP = null;
                BaseDAO.Log.Error("getAllUserFP() ERROR:" + ex.ToString());
            }
            return lstUSerFP;
        }

        /// <summary>
        /// Returns the fingerprint rows of one type; the enum name is written into the query as
        /// text. Same null-on-error contract as getAllUserFP.
        /// </summary>
        public IList<UserFPMap> getUserFP(string pUserID,TERMINAL_FPTYPE pFpType)
        {
            ISession session = m_Session;
            IList<UserFPMap> lstUSerFP = null;
            try
            {
                string hql = string.Format("FROM UserFPMap WHERE UserID = :userID AND FP_Type='{0}'", pFpType.ToString());
                IQuery q = session.CreateQuery(hql);
                q.SetParameter("userID", pUserID);
                lstUSerFP = q.List<UserFPMap>();
            }
            catch (Exception ex)
            {
                lstUSerFP = null;
                BaseDAO.Log.Error("getAllUserFP() ERROR:" + ex.ToString());
            }
            return lstUSerFP;
        }

        /// <summary>
        /// Inserts or updates one fingerprint row in its own transaction.
        /// </summary>
        public void SaveOrUpdateUserFP(UserFPMap userFP)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.SaveOrUpdate(userFP);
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
                BaseDAO.Log.Error("SaveOrUpdateUserFP() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Deletes one fingerprint row in its own transaction.
        /// </summary>
        public void deleteUserFP(UserFPMap pUserFP)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Delete(pUserFP);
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
                BaseDAO.Log.Error("Commiting session deleteUserFP() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first SMS/email settings row of the user, or null. There is no try/catch
        /// here, so query errors reach the caller without being logged.
        /// </summary>
        public UserSMS_EmailMap getUser_SMS_EMail(string pUserID)
        {
            ISession session = m_Session;
            string hql = "FROM UserSMS_EmailMap WHERE UserID = :userID";
            IQuery q = session.CreateQuery(hql);
            q.SetParameter("userID", pUserID);
            IList<UserSMS_EmailMap> users =q.List<UserSMS_EmailMap>();
            if (users.Count > 0)
            {
                return users[0];
            
            }
            return null;
        }

        /// <summary>
        /// True when a user with numeric ID uID exists.
        /// </summary>
        public bool IsUIDExist(int uID)
        {
            ISession session = m_Session;
            bool bStatus = false;
            try
            {
                string hql = string.Format("FROM UserMap WHERE ID={0}", uID);
                IQuery q = session.CreateQuery(hql);
                IList<UserMap> users = q.List<UserMap>();
                if (users.Count > 0)
                {
                    bStatus = true;
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("IsUIDExist() ERROR:" + ex.ToString());
                throw ex;
            }

            return bStatus;
        }

        /// <summary>
        /// Loads every user ordered by ID and returns the last one's ID, that is, the highest;
        /// returns 0 when there are no users.
        /// </summary>
        public int GetUserLastID()
        {
            ISession session = m_Session;
            try { 
            string hql = string.Format("FROM UserMap ORDER BY ID ASC");
            IQuery q = session.CreateQuery(hql);
                IList<UserMap> users = q.List<UserMap>();
                if (users.Count > 0)
                {
                    return users[(users.Count)-1].ID;
                }
            }
            catch(Exception ex)
            {
                BaseDAO.Log.Error("UserDAO GetUserLastID() ERROR:" + ex.ToString());
                throw ex;
            }
            return 0;
        }

        /// <summary>
        /// Merges one user into a terminal in one transaction. The user is saved only when no row
        /// with that UserID exists. It is then mapped to terminalID if it is not mapped there yet
        /// and the terminal has a free slot. The mapping uses usr.ID from the passed object even
        /// when the stored user was kept. Nothing is queued.
        /// </summary>
        public void SaveMergeUser(UserMap usr, string terminalID)
        {
            ISession session = m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        UserMap uMap = getUser(usr.UserID);
                        if (uMap == null)
                        {
                            session.Save(usr);
                        }

                        TerminalUserDAO tUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
                        TerminalDAO terminalDAO = new TerminalDAO(nHibernateSession.Instance);
                        if (!tUserDAO.IsTerminalUserExist(usr.UserID, terminalID))
                        {
                            TerminalMap tMap = new TerminalMap();
                            tMap = terminalDAO.getTerminalByTerminalID(terminalID);
                            int nMax = tMap.MaxUser;
                            int nCount = tUserDAO.TerminalUserCount(tMap.TerminalID);
                            int nAvl = nMax - nCount;
                            // Example: MaxUser 10 with 10 mappings gives nAvl 0, so the user is
                            // not mapped, but the user save still commits.
                            if (nAvl > 0)
                            {
                                TerminalUserMap tUserMap = new TerminalUserMap(terminalID, usr.UserID, usr.ID);
                                session.Save(tUserMap);
                            }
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
                Log.Error("Commiting session Save in SaveMasterUser() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Fills every terminal with users it does not have yet, up to its free capacity, and saves
        /// the mappings on m_Session. Nothing is queued and no transaction is opened here. Users
        /// come from a second UserDAO, and each terminal's current mappings come from
        /// TerminalUserDAO.
        /// </summary>
        public void SyncMergeUser_ADD_ToTerminals()
        {
            ISession session = m_Session;
            try
            {
                UserDAO uDAO = new UserDAO(nHibernateSession.Instance);
                IList<UserMap> uMapList = new List<UserMap>();
                uMapList = uDAO.RetrieveAll();
                uDAO.Dispose();

                TerminalDAO tmnlDAO = new TerminalDAO(nHibernateSession.Instance);
                IList<TerminalMap> terminals = new List<TerminalMap>();
                terminals = tmnlDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);

                TerminalUserDAO terminalUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
                IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
     
                foreach (TerminalMap terminalMap in terminals)
                {
                    TerminalMap tMap = new TerminalMap();
                    tMap = tmnlDAO.getTerminalByTerminalID(terminalMap.TerminalID);
               
                    int nMax = tMap.MaxUser;
                    int nCount = terminalUserDAO.TerminalUserCount(terminalMap.TerminalID);
                    int nAvl = nMax - nCount;
                    IList<TerminalUserMap> allUserList = new List<TerminalUserMap>();
                    allUserList = terminalUserDAO.getListTerminalUser(terminalMap.TerminalID);
                    // Candidates are users, in RetrieveAll order, whose UserID is not among the
                    // terminal's mapped IDs. Take(nAvl) then caps them; for example, MaxUser 10
                    // with 7 mapped and 5 candidates gives the first 3. Take with 0 or a negative
                    // count yields none.
                    var will_sync = from user in Enumerable.Range(0, uMapList.Count)
                                    where !Enumerable.Range(0, allUserList.Count).Select(j => allUserList[j].UserID).Contains(uMapList[user].UserID)
                                         select uMapList[user].UserID;
                   
                    string[] arrUserIds = will_sync.Take(nAvl).ToArray();

                    for (int i = 0; i < arrUserIds.Length; i++)
                    {
                       // Each candidate is reloaded by UserID through getUser only to obtain the
                       // numeric ID for the mapping.
                       UserMap usr = getUser(arrUserIds[i]);
                       tUserMapList.Add(new TerminalUserMap(terminalMap.TerminalID, arrUserIds[i],usr.ID));
                    }
                   
                }
                tmnlDAO.Dispose();

                foreach (TerminalUserMap tUserMap in tUserMapList)
                {
                    session.Save(tUserMap);
                }
                
            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in SyncMergeUser_ADD_ToTerminals() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Same fill as SyncMergeUser_ADD_ToTerminals, limited to the terminals in terminalID's
        /// department group.
        /// </summary>
        public void SyncMergeUser_ADD_ToDeptTerminals(string terminalID)
        {
            ISession session = m_Session;
            try
            {
                UserDAO uDAO = new UserDAO(nHibernateSession.Instance);
                IList<UserMap> uMapList = new List<UserMap>();
                uMapList = uDAO.RetrieveAll();
                uDAO.Dispose();

                TerminalDeptDAO departmentDAO = new TerminalDeptDAO(nHibernateSession.Instance);
                IList<TerminalDept> terminals = null;

                terminals = departmentDAO.GetTerminalsInDepartmentGroup(terminalID);
                departmentDAO.Dispose();

                TerminalUserDAO terminalUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
                TerminalDAO tmnlDAO = new TerminalDAO(nHibernateSession.Instance);

                IList<TerminalUserMap> tUserMapList = new List<TerminalUserMap>();
                TerminalMap tMap;
               foreach (TerminalDept tDept in terminals)
                {
                    tMap = new TerminalMap();
                    tMap = tmnlDAO.getTerminalByTerminalID(tDept.TerminalID);

                    int nMax = tMap.MaxUser;
                    int nCount = terminalUserDAO.TerminalUserCount(tDept.TerminalID);
                    int nAvl = nMax - nCount;
                    IList<TerminalUserMap> allUserList = new List<TerminalUserMap>();
                    allUserList = terminalUserDAO.getListTerminalUser(tDept.TerminalID);
                    var will_sync = from user in Enumerable.Range(0, uMapList.Count)
                                    where !Enumerable.Range(0, allUserList.Count).Select(j => allUserList[j].UserID).Contains(uMapList[user].UserID)
                                    select uMapList[user].UserID;
                    
                    // Example: a group member with MaxUser 20 and 20 mappings gives nAvl 0, so no
                    // users are added to it.
                    string[] arrUserIds = will_sync.Take(nAvl).ToArray();

                    for (int i = 0; i < arrUserIds.Length; i++)
                    {
                        UserMap usr = getUser(arrUserIds[i]);
                        tUserMapList.Add(new TerminalUserMap(tDept.TerminalID, arrUserIds[i], usr.ID));
                    }
                }

                foreach (TerminalUserMap tUserMap in tUserMapList)
                {
                    session.Save(tUserMap);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in SyncMergeUser_ADD_ToDeptTerminals() ERROR:" + ex.ToString());
                throw ex;
            }
        }

    }
}
