/*
 * Manages which users are registered on which terminals, each terminal's user UID counter, and the
 * sync rows that tell a terminal to add, update or delete a user, all through NHibernate. Each
 * public method opens its own short-lived session from the factory set by the constructors and
 * closes it in a finally block. Assigning a user either takes a UID from the caller or draws the
 * next one from the TerminalUserUIDMap counter. It then inserts the mapping and, if asked, queues
 * a NEW sync in the same transaction. Removal and user updates queue DELETE and UPDATE syncs the
 * same way, and every failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace AccessManagerCore
{
    /// <summary>
    /// Derives from BaseDAO, whose m_SessionFactory and m_Session fields the constructors fill;
    /// every method below depends on m_SessionFactory having been set by one of them.
    /// </summary>
    public class TerminalUserDAO : BaseDAO
    {

        /// <summary>
        /// Takes an existing factory as is and opens one session from it into m_Session.
        /// </summary>
        public TerminalUserDAO(NHibernate.ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;

            m_Session = m_SessionFactory.OpenSession();

        }
        /// <summary>
        /// Uses the factory held by the given nHibernateSession, so this DAO works against the same
        /// database configuration as that object.
        /// </summary>
        public TerminalUserDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;

            m_Session = m_SessionFactory.OpenSession();

        }

        public TerminalUserDAO()
        {
            // Gets a new nHibernateSession with the default timeout and opens a session from its
            // factory.
            nHibernateSession tSession = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_SessionFactory = tSession.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();

        }
        /// <summary>
        /// Queues a change for one user on one terminal inside the caller's session and
        /// transaction. It saves rows but never commits, so the caller decides whether they
        /// persist. stat must be exactly NEW, UPDATE or DELETE; any other value builds no terminal
        /// sync row, and then nothing is saved at all.
        /// </summary>
        private void SyncToTerminal(NHibernate.ISession session,  string userID, string stat, string terminalID)
        {
            List<TerminalSyncMap> tTSList = new List<TerminalSyncMap>();
            // Both rows built below get this same UTC instant.
            DateTime tDate = DateTime.Now.ToUniversalTime();

            IList<TerminalUserMap> tTUMList = new List<TerminalUserMap>();
            IList<UserSyncMap> tUSMList = new List<UserSyncMap>();

            // The user sync row starts unsynced, with HasSync.FALSE stored as an integer.
            tUSMList.Add(new UserSyncMap(userID, terminalID, stat, tDate, Convert.ToInt32(HasSync.FALSE)));

            // Maps the status word to a SyncType. tTSList ends with zero or one entry, so the loop
            // below runs at most once and pairs entry 0 of each list.
            if (stat == "NEW")
                tTSList.Add(new TerminalSyncMap(terminalID, SyncType.USER_ADD, tDate));
            else if (stat == "UPDATE")
                tTSList.Add(new TerminalSyncMap(terminalID, SyncType.USER_UPDATE, tDate));
            else if (stat == "DELETE")
                tTSList.Add(new TerminalSyncMap(terminalID, SyncType.USER_DELETE, tDate));

            for (int i = 0; i < tTSList.Count; i++)
            {
                // The terminal sync row is saved first so NHibernate assigns its ID. That ID is
                // then copied to the user sync row before it is saved, linking the pair, which is
                // why these three lines must stay in this order.
                session.Save(tTSList[i]);
                tUSMList[i].ID = tTSList[i].ID;
                session.Save(tUSMList[i]);
            }

            foreach (TerminalUserMap tmpTUM in tTUMList)
            {
                session.Save(tmpTUM);
            }
        }

        /// <summary>
        /// Deletes every user mapping for one terminal with a single HQL bulk delete, outside any
        /// explicit transaction. It queues no sync rows and leaves the UID counter untouched, so
        /// UIDs issued afterwards continue from the old counter value.
        /// </summary>
        public void RemoveAllTerminalUsers(string pTerminalID)
        {

            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                string strQuery = "DELETE FROM TerminalUserMap WHERE TerminalID = :terminalID";
                NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                query.SetString("terminalID", pTerminalID);
                query.ExecuteUpdate();
                pSession.Flush();
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO DeleteAllTerminalUsers() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

        }
        /// <summary>
        /// Removes one user from one terminal and, when pSyncToTerminal is true, queues a DELETE
        /// sync in the same transaction, so the delete and the sync rows commit or roll back
        /// together. The sync rows are queued even when no mapping matched.
        /// </summary>
        public void RemoveTerminalUser(string pUserID, string pTerminalID, bool pSyncToTerminal)
        {
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    try
                    {
                        string strQuery = "DELETE FROM TerminalUserMap WHERE TerminalID = :terminalID AND UserID=:userID ";
                        NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                        query.SetString("terminalID", pTerminalID);
                        query.SetString("userID", pUserID);
                        query.ExecuteUpdate();

                        if (pSyncToTerminal)
                        {
                            SyncToTerminal(pSession, pUserID, "DELETE", pTerminalID);
                        }
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolling back undoes the bulk delete as well as any sync rows; the outer
                        // handler then logs the exception and rethrows it.
                        transaction.Rollback();
                        throw ex;
                    }

                }

                
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO DeleteFromTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }
           
        }
        /// <summary>
        /// Assigns with a UID chosen by the caller, except that user A999 always gets UID 1. pUID
        /// is not checked against the counter or against other users on the same terminal.
        /// </summary>
        public void AssignTerminalUser(string userID, string terminalID,  int pUID,bool pSyncToTerminal)
        {
            int uniqueUIDVal;
            if (userID == "A999")
            {
                uniqueUIDVal = 1;
                
            }
            else
            {
                uniqueUIDVal = pUID;
            }
            TerminalUserMap tmpTermUser=new TerminalUserMap(terminalID, userID, uniqueUIDVal);
            _AssignTerminalUser(tmpTermUser, pSyncToTerminal);
        }

        /// <summary>
        /// Assigns with a UID drawn from the terminal's counter, except for A999, which gets 1. The
        /// counter is advanced in its own session before the insert starts, so a failed insert does
        /// not give the number back.
        /// </summary>
        public void AssignTerminalUser(string userID, string terminalID,  bool pSyncToTerminal)
        {
            int uniqueUIDVal;
            if (userID == "A999")
            {
                uniqueUIDVal = 1;

            }
            else
            {
                //maintain UID for each terminal by UID-Count map                
                uniqueUIDVal = generateTerminalUserUID(terminalID);
            }
            TerminalUserMap tmpTermUser = new TerminalUserMap(terminalID, userID, uniqueUIDVal);
            _AssignTerminalUser(tmpTermUser, pSyncToTerminal);
        }
        /// <summary>
        /// Assigns a prepared mapping and writes the chosen UID back into pTermUser, so the caller
        /// sees it. A999 gets 1, a UID of zero or below is replaced by the next counter value, and
        /// any positive UID is kept. For example, uniqueID 0 with a counter at 5 becomes 6.
        /// </summary>
        public void AssignTerminalUser(TerminalUserMap pTermUser, bool pSyncToTerminal)
        {

            if (pTermUser.UserID == "A999")
                pTermUser.uniqueID = 1;
            else if (pTermUser.uniqueID <= 0)
            {
                pTermUser.uniqueID = generateTerminalUserUID(pTermUser.TerminalID);
            }

            _AssignTerminalUser(pTermUser, pSyncToTerminal);
        }
        /// <summary>
        /// Inserts a fresh TerminalUserMap built from the terminal, user and UID of pTermUser. Only
        /// those three fields are stored, and the caller's instance is never attached to this
        /// session. The insert and the optional NEW sync share one transaction.
        /// </summary>
        private void _AssignTerminalUser(TerminalUserMap pTermUser, bool pSyncToTerminal)
        {
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();

            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    try
                    {
                        TerminalUserMap TerminalUser = new TerminalUserMap(pTermUser.TerminalID, pTermUser.UserID, pTermUser.uniqueID);
                        pSession.Save(TerminalUser);

                        if (pSyncToTerminal)
                            SyncToTerminal(pSession, TerminalUser.UserID, "NEW", TerminalUser.TerminalID);

                        // pSession.Transaction is the transaction begun above; committing it makes
                        // the mapping and the sync rows visible together.
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO internal _AddTerminalUser() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Queues an UPDATE sync on every terminal the user is mapped to, all in one transaction;
        /// for example, a user on three terminals yields three pairs of sync rows. With no mappings
        /// nothing is written, and the transaction is disposed without a commit.
        /// </summary>
        public void UpdateToTerminals(string userID)
        {
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    NHibernate.IQuery query = pSession.CreateQuery("FROM TerminalUserMap WHERE User_ID = :userID");
                    query.SetString("userID", userID);
                    IList<TerminalUserMap> tUDMList = query.List<TerminalUserMap>();

                    if (tUDMList.Count > 0)
                    {
                        try
                        {
                            foreach (TerminalUserMap tmpTUDM in tUDMList)
                            {
                                SyncToTerminal(pSession, tmpTUDM.UserID, "UPDATE", tmpTUDM.TerminalID);
                            }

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
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO UpdateToTerminals() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }
        }


        /// <summary>
        /// Counts the users mapped to a terminal. The HQL count(*) comes back from UniqueResult as
        /// a 64-bit number, hence the conversion to int.
        /// </summary>
        public int TerminalUserCount(string terminalID)
        {
            int result=0;
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                result = Convert.ToInt32(pSession.CreateQuery("select count(*) from TerminalUserMap WHERE terminalID = :terminalID").SetString("terminalID", terminalID).UniqueResult());
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserCount() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }
        /// <summary>
        /// Returns every mapping for a terminal ordered by uniqueID, with the transaction wrapping
        /// only the read. An unknown terminal gives an empty list.
        /// </summary>
        public IList<TerminalUserMap> getListTerminalUser(string pTerminalID)
        {
            IList<TerminalUserMap> result = new List<TerminalUserMap>();
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            string strQuery = "";
            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    strQuery = "FROM TerminalUserMap WHERE TerminalID = :terminalID ORDER BY uniqueID";


                    NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                    query.SetString("terminalID", pTerminalID);

                    result = query.List<TerminalUserMap>();
                }
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO getListTerminalUser() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns up to pageSize mappings for a terminal. pageIndex goes straight to
        /// SetFirstResult, so it counts rows to skip, not pages: pageSize 50 with pageIndex 100
        /// returns at most 50 rows starting after the first 100.
        /// </summary>
        public IList<TerminalUserMap> getListTerminalUser(int pageSize, int pageIndex, string terminalID)
        {
            IList<TerminalUserMap> result = new List<TerminalUserMap>();
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    NHibernate.IQuery query = pSession.CreateQuery("FROM TerminalUserMap WHERE TerminalID = :terminalID ");
                    query.SetString("terminalID", terminalID);
                    query.SetFirstResult(pageIndex);
                    query.SetMaxResults(pageSize);
                    result = query.List<TerminalUserMap>();
                }
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO getListTerminalUser() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }
        /// <summary>
        /// Reads a terminal's users in UID order in slices, skipping pStartIndex rows and returning
        /// at most maxCount. Calling with start 0 and max 200, then start 200 and max 200, walks
        /// the list in batches of 200 as long as the mappings do not change in between.
        /// </summary>
        public IList<TerminalUserMap> getListTerminalUserByTerminalMaxUserCount(string terminalID, int maxCount,int pStartIndex)
        {
            IList<TerminalUserMap> result = new List<TerminalUserMap>();
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                string hqlQeury = "FROM TerminalUserMap WHERE TerminalID = :terminalID order by uniqueID";
                NHibernate.IQuery query = pSession.CreateQuery(hqlQeury);
                query.SetString("terminalID", terminalID);
                query.SetFirstResult(pStartIndex);
                query.SetMaxResults(maxCount);
                result = query.List<TerminalUserMap>();
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO getListTerminalUser() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }
        /// <summary>
        /// Builds an in-memory list that pairs every UserMap with terminal ID Access and uses the
        /// user's ID as uniqueID; nothing is saved. The read runs inside a transaction, and the
        /// wrapping happens after it.
        /// </summary>
        public IList<TerminalUserMap> getListAccessManagerUser()
        {
            IList<TerminalUserMap> ataUserList = new List<TerminalUserMap>();
            IList<UserMap> userMapList = new List<UserMap>();
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    NHibernate.IQuery query = pSession.CreateQuery("FROM UserMap");
                    userMapList = query.List<UserMap>();
                    
                }
                for (int i = 0; i < userMapList.Count; i++)
                {
                    ataUserList.Add(new TerminalUserMap("Access", userMapList[i].UserID, userMapList[i].ID));
                }
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO getListTerminalUser() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return ataUserList;
        }
        /// <summary>
        /// Reports whether at least one mapping links the user to the terminal; it counts matches
        /// rather than loading them.
        /// </summary>
        public bool IsTerminalUserExist(string pUserID,string pTerminalID)
        {
            bool result = false;
            IList<TerminalUserMap> tUMList = new List<TerminalUserMap>();
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            int rowCount = 0;
            try
            {
                string strSql = "";
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {                   

                    strSql = "select count(*)  FROM TerminalUserMap WHERE TerminalID =:terminalID AND User_ID = :userID";
                    rowCount = Convert.ToInt32(pSession.CreateQuery(strSql).SetString("terminalID", pTerminalID).SetString("userID", pUserID).UniqueResult());

                    if(rowCount>0)
                        result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO IsTerminalUserExist() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }
        /// <summary>
        /// Reads the terminal's UID counter, which holds the last value generateTerminalUserUID
        /// handed out. A missing counter row gives 1, and a row created by saveTerminalUserUid that
        /// has not been used yet gives 0.
        /// </summary>
        public int getLastTerminalUserUid(string terminalID)
        {
            string strQuery;
            NHibernate.ISession pSession = null;
            int result = -1;
            try
            {
                pSession = m_SessionFactory.OpenSession();
                strQuery = "FROM TerminalUserUIDMap WHERE TerminalID=:terminalID";
                NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                query.SetString("terminalID", terminalID);
                IList<TerminalUserUIDMap> lstUIDCounters = query.List<TerminalUserUIDMap>();
                if (lstUIDCounters.Count > 0)
                {
                    result = lstUIDCounters[0].Unique_ID;
                }
                else
                {                   
                    //not yet exist by terminal
                    result = 1;//default value
                }
            }
            catch (Exception ex)
            {
                Log.Error("getCurrentTerminalUserUidCounter() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                if(pSession!=null)
                {
                    pSession.Close();
                }

            }

            return result;
        }

        /// <summary>
        /// get the unique user id assigned to the user on the terminal, -1 if none
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        public int getTerminalUserUID(string userID,string terminalID)
        {
            IList<TerminalUserMap> lstTermUserList= new List<TerminalUserMap>();
            NHibernate.ISession pSession;
            string strQuery;
            int result = -1;
            pSession = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    strQuery = "FROM TerminalUserMap WHERE TerminalID = :terminalID AND UserID=:userID";
                    NHibernate.IQuery query1 = pSession.CreateQuery(strQuery);
                    query1.SetString("terminalID", terminalID);
                    query1.SetString("userID", userID);
                    lstTermUserList = query1.List<TerminalUserMap>();
                    
                    // With more than one row for the same user and terminal, the UID of the first
                    // row returned is used.
                    if (lstTermUserList.Count >= 1)
                    {
                        result = lstTermUserList[0].uniqueID;
                    }
                    else
                        result = -1; // this mean no uid to be assign so a new should be generated    
                }
            }
            catch (Exception ex)
            {
                Log.Error("TerminalUserDAO getTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }

        /// <summary>
        /// Issues the next UID for a terminal and stores it as the counter. The stored value is
        /// read, raised to at least 1, then incremented, so the result is never below 2 and UID 1
        /// stays free for A999. Example: a counter of 5 yields 6 and stores 6, while a counter of 0
        /// yields 2.
        /// </summary>
        public int generateTerminalUserUID(string terminalID)
        {
            int result=1;
            string strQuery;
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {
                strQuery = "FROM TerminalUserUIDMap WHERE TerminalID=:terminalID";
                NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                query.SetString("terminalID", terminalID);
                query.SetMaxResults(1);//this should only return 0 or 1
                IList<TerminalUserUIDMap> lstUIDCounters = query.List<TerminalUserUIDMap>();
                // If there is no counter row, result stays 1 and the method returns 2; the row is
                // then created below with that value.
                if (lstUIDCounters.Count>0)
                {
                    result = lstUIDCounters[0].Unique_ID;                   
                    if (result <= 1)//0 or 1 use for admin for terminal, data delete or context issue
                        result = 1;
                }
                result=result+1;
                //update to database as this will synced to terminal with this uid value
                //if lost to update the value  ..then reupdate value will resume back to correct value
                strQuery = string.Format("UPDATE TerminalUserUIDMap SET  Unique_ID = {0} WHERE TerminalID=:terminalID", result);
                query = pSession.CreateQuery(strQuery);
                query.SetString("terminalID", terminalID);
                // ExecuteUpdate returns the number of rows changed. Flush writes the new counter
                // row before the session closes, since no transaction commits it here.
                if (query.ExecuteUpdate() == 0)
                {
                    TerminalUserUIDMap counter = new TerminalUserUIDMap();
                    counter.TerminalID = terminalID;
                    counter.Unique_ID = result;
                    pSession.Save(counter);
                    pSession.Flush();
                }
            }
            catch (Exception ex)
            {
                Log.Error("generateTerminalUserUID() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

            return result;
        }
        /// <summary>
        /// Creates a terminal's counter row at 0 with its group, unless a row already exists. In
        /// that case it returns at once and leaves the existing row and its group as they are.
        /// Starting at 0 means the first generated UID will be 2.
        /// </summary>
        public void saveTerminalUserUid(string terminalID ,string termGroup)
        {
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            TerminalUserUIDMap tDForSaveOrUpdate = null;
            try
            {

                string strQuery = "FROM TerminalUserUIDMap WHERE TerminalID=:terminalID ";

                NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                query.SetString("terminalID", terminalID);

                IList<TerminalUserUIDMap> lstUIDCounters = query.List<TerminalUserUIDMap>();
                if (lstUIDCounters.Count >= 1)
                {
                    // Returning from inside try still runs the finally block, so the session is
                    // closed.
                    return;//already exists
                }

                tDForSaveOrUpdate = new TerminalUserUIDMap();
                tDForSaveOrUpdate.TerminalID = terminalID;
                tDForSaveOrUpdate.TerminalGroup = termGroup;
                tDForSaveOrUpdate.Unique_ID = 0;
               
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    try
                    {
                        pSession.SaveOrUpdate(tDForSaveOrUpdate);
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }
                }


            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in saveTerminalUserUid() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }


        }

        /// <summary>
        /// Overwrites the counter with uid. Unlike generateTerminalUserUID, it does not create a
        /// missing row, so nothing changes for a terminal without one. The next generated UID is
        /// then uid + 1, or 2 when uid is 1 or below.
        /// </summary>
        public void updateTerminalUserUid(string terminalID,int uid)
        {
            NHibernate.ISession pSession = null;
            try
            {
                pSession = m_SessionFactory.OpenSession();

                // -- update 
                string strQuery = string.Format("UPDATE TerminalUserUIDMap SET Unique_ID = {0}  WHERE TerminalID=:terminalID"
                           , uid);
                NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                query.SetString("terminalID", terminalID);
                query.ExecuteUpdate();

            }
            catch (Exception ex)
            {
                Log.Error("TerminalUSerDAO: updateTerminalUserUid() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Removes the counter row. The next generateTerminalUserUID then returns 2 and creates
        /// the row again.
        /// </summary>
        public void deleteTerminalUserUid(string terminalID)
        {
            NHibernate.ISession pSession = m_SessionFactory.OpenSession();
            try
            {

                // Only the counter row is deleted; the terminal's user mappings keep their UIDs
                // while numbering restarts.
                using (NHibernate.ITransaction transaction = pSession.BeginTransaction())
                {
                    try
                    {

                        string strQuery = "delete from  TerminalUserUIDMap WHERE TerminalID = :terminalID";
                        NHibernate.IQuery query = pSession.CreateQuery(strQuery);
                        query.SetString("terminalID", terminalID);
                        query.ExecuteUpdate();
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }
                }


            }
            catch (Exception ex)
            {
                Log.Error("Commiting session Save in deleteTerminalUserUid() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }

        }

    }
}
