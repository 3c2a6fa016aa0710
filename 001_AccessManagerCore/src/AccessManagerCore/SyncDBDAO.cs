/*
 * Builds the SQLite script package that sets up a terminal at registration, and stores and reads
 * the SyncDBMap and TerminalSyncMap records behind terminal syncs. _RegistrationPackage drives the
 * build. It opens a dump file and has each dump method append delete, insert and update statements
 * for one group of tables to a shared StreamWriter, in a fixed order. It then closes the file,
 * tars the dump folder and returns the archive bytes. When the terminal's user count exceeds
 * MAX_USER_TO_SYNC, the users beyond the first package are handed to a SQLPackageBatchGenerator on
 * a background thread. The record methods each open and close their own NHibernate session, commit
 * writes in a transaction, and roll back, log and rethrow on failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using NHibernate.Exceptions;
using System.Collections;
using AccessManagerCore.BusinessLogic;
using AccessManagerCore.Tasks;



namespace AccessManagerCore
{
    /// <summary>
    /// The session factory and session fields are inherited from BaseDAO. Every constructor opens
    /// m_Session, but the data methods below open a fresh session from m_SessionFactory per call
    /// instead.
    /// </summary>
    public class SyncDBDAO : BaseDAO
    {

        /// <summary>
        /// Serves two purposes. It is the most users written into the first registration package,
        /// and it is the count above which the rest are sent to the background batch job.
        /// </summary>
        private int  MAX_USER_TO_SYNC = 1000;
        public SyncDBDAO(NHibernate.ISessionFactory SessionFactory)
        {
            this.m_SessionFactory = SessionFactory;
            this.m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Only the factory of the passed holder is kept; a new session is opened from it rather
        /// than reusing one.
        /// </summary>
        public SyncDBDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        public SyncDBDAO()
        {
            nHibernateSession nSession = nHibernateSession.getNewInstance(NHibernateModule.AccessManager);
            m_SessionFactory = nSession.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal: O'Brien becomes
        /// O''Brien. A null value yields null, which string.Format writes as an empty string, so
        /// the literal becomes ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Deletes one sync from both tables inside a single transaction. It relies on Save giving
        /// the SyncDBMap and its TerminalSyncMap the same ID, so one value removes both rows. A
        /// failure in either delete rolls back both.
        /// </summary>
        public void RemoveSyncDBSync(int sync_id)
        {
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction nTransaction = nSession.BeginTransaction())
                {
                    try
                    {
                        // sync_id is an int, so formatting it straight into the HQL can only
                        // produce a number.
                        string queryStr = string.Format("delete from SyncDBMap WHERE ID = {0}", sync_id);
                        NHibernate.IQuery query = nSession.CreateQuery(queryStr);
                        query.ExecuteUpdate();

                        queryStr = string.Format("delete from TerminalSyncMap WHERE ID = {0}", sync_id);
                        NHibernate.IQuery query1 = nSession.CreateQuery(queryStr);
                        query1.ExecuteUpdate();
                        // Commits through nSession.Transaction, which is the same transaction
                        // opened by the using block. The using then disposes it after the commit
                        // or rollback.
                        nSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        nSession.Transaction.Rollback();
                        // The inner catch only rolls back. The outer catch does the logging, so
                        // each failure is logged once before it reaches the caller.
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO RemoveSyncDBSync() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, so each call's private session is always
                // closed.
                nSession.Close();

            }
        }

        /// <summary>
        /// Stores a queue entry on its own. Unlike Save, no SyncDBMap is created or linked to it.
        /// </summary>
        public void SaveSyncQueue(TerminalSyncMap pTermSync)
        {
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();

            try
            {
                using (NHibernate.ITransaction nTransaction = nSession.BeginTransaction())
                {
                    try
                    {
                        nSession.Save(pTermSync);
                        nSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        nSession.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO SaveSyncQueue() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                nSession.Close();

            }
        }

        /// <summary>
        /// Records a new sync as a pair of rows. The TerminalSyncMap is built from the sync's
        /// terminal, type and the current UTC time, and is saved first. Its ID is then copied onto
        /// pSyncDB before that is saved, so both rows share one ID. Saving pSyncDB first would
        /// leave it without the shared ID.
        /// </summary>
        public void Save(SyncDBMap pSyncDB)
        {
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction nTransaction = nSession.BeginTransaction())
                {
                    try
                    {
                        DateTime dtNow = DateTime.UtcNow;
                        TerminalSyncMap nMap = new TerminalSyncMap(pSyncDB.TerminalID, pSyncDB.SyncDBType, dtNow);
                        nSession.Save(nMap);
                        pSyncDB.ID = nMap.ID;
                        nSession.Save(pSyncDB);
                        nSession.Transaction.Commit();

                    }
                    catch (Exception ex)
                    {
                        nSession.Transaction.Rollback();
                        throw ex;
                    }

                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO Save() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                nSession.Close();

            }
        }

        /// <summary>
        /// Deletes only the SyncDBMap row; the TerminalSyncMap with the same ID is left in place.
        /// Use RemoveSyncDBSync to clear both.
        /// </summary>
        public void Delete(SyncDBMap pSyncDB)
        {
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction nTransaction = nSession.BeginTransaction())
                {
                    try
                    {
                        nSession.Delete(pSyncDB);
                        nSession.Transaction.Commit();

                    }
                    catch (Exception ex)
                    {
                        nSession.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO Delete() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                nSession.Close();

            }
        }


        /// <summary>
        /// Returns the earliest (lowest ID) sync of the given type for the terminal, or null when
        /// none match. The enum is cast to int and concatenated into the HQL, while the terminal ID
        /// is bound as a parameter.
        /// </summary>
        public SyncDBMap GetSync(SyncDBType pType, string pTerminalID)
        {
            int ptype = (int)pType;
            SyncDBMap pNewSync = null;
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();
            try
            {
                NHibernate.IQuery query = nSession.CreateQuery("FROM SyncDBMap WHERE TerminalID = :terminalID"
                    + " and SyncDBType = "   + ptype + " ORDER BY ID asc");
                query.SetString("terminalID", pTerminalID);
                IList<SyncDBMap> nList = new List<SyncDBMap>();
                // The empty list created above is replaced here by the query result.
                nList = query.List<SyncDBMap>();
                if (nList.Count > 0)
                {
                    pNewSync = nList[0];
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO GetSync(SyncDBType pType, string pTerminalID) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                nSession.Close();

            }
            return pNewSync;
        }


         /// <summary>
         /// Ignores the sync type and returns the lowest-ID sync of any type for the terminal, or
         /// null when the terminal has none.
         /// </summary>
         public SyncDBMap GetSync(string pTerminalID)
         {
             SyncDBMap pNewSync = null;
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();
            try
            {
                NHibernate.IQuery query = nSession.CreateQuery("FROM SyncDBMap WHERE TerminalID = :terminalID ORDER BY ID asc");
                query.SetString("terminalID", pTerminalID);
                IList<SyncDBMap> nList = new List<SyncDBMap>();
                nList = query.List<SyncDBMap>();
                if (nList.Count > 0)
                {
                    pNewSync = nList[0];
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO GetSync(string pTerminalID) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                nSession.Close();

            }
            return pNewSync;
        }

         /// <summary>
         /// Get Terminal SyncDB by TerminalID and SyncType
         /// </summary>
         /// <param name="pTerminalID"></param>
         /// <param name="pSynctype"></param>
         /// <returns></returns>
        public SyncDBMap GetSync(string pTerminalID, SyncType pSynctype)
        {
            // Same lookup as the SyncDBType overload, but takes a SyncType. Its int value is
            // compared against the same SyncDBType column.
            SyncDBMap pNewSync = null;
            NHibernate.ISession nSession = this.m_SessionFactory.OpenSession();
            try
            {
                string queryString = "";
                queryString = string.Format("FROM SyncDBMap WHERE TerminalID = :terminalID AND  SyncDBType = {0} ORDER BY ID asc", (int)pSynctype);

                NHibernate.IQuery query = nSession.CreateQuery(queryString);
                query.SetString("terminalID", pTerminalID);
                IList<SyncDBMap> nList = new List<SyncDBMap>();
                nList = query.List<SyncDBMap>();
                if (nList.Count > 0)
                {
                    pNewSync = nList[0];
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO GetSync(string pTerminalID, SyncType pSynctype) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                nSession.Close();

            }
            return pNewSync;
        }

        /// <summary>
        /// Runs the terminal lookup on a session supplied by the caller and never closes it; the
        /// caller owns that session's lifetime. Errors are logged and rethrown.
        /// </summary>
        private SyncDBMap _GetSync(NHibernate.ISession pSession, string pTerminalID)
        {
            SyncDBMap pNewSync = null;
            try
            {
                string queryString = "";
                queryString = "FROM SyncDBMap WHERE TerminalID = :terminalID ORDER BY ID asc";
                NHibernate.IQuery query = pSession.CreateQuery(queryString);
                query.SetString("terminalID", pTerminalID);
                IList<SyncDBMap> nList = new List<SyncDBMap>();
                nList = query.List<SyncDBMap>();
                if (nList.Count > 0)
                {
                    pNewSync = nList[0];
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("SyncDBDAO _GetSync(string pTerminalID) ERROR:" + ex.ToString());
                throw ex;
            }
            return pNewSync;
        }

        /// <summary>
        /// Builds a registration package using the stored auto-sync setting. Only an empty string
        /// returns null early; a null terminal ID goes on to _RegistrationPackage.
        /// </summary>
        public byte[] RegistrationPackage(string pTerminalID)
        {

            if (pTerminalID == "")
            {
                return null;
            }
    
            // IsAutoSync picks how DumpUser2SQLite chooses users: the first users from the whole
            // user list, or the users already assigned to the terminal.
            AppSettings appSetting = new AppSettings(nHibernateSession.Instance);
            
            byte[] SQLDumpPackage = null;
            try
            {
                SQLDumpPackage = this._RegistrationPackage(pTerminalID, appSetting.IsAutoSync);
            }
            catch (Exception ex1)
            {
                BaseDAO.Log.Error("Registration package error: " + ex1.StackTrace);
                throw ex1;
            }

            return SQLDumpPackage;
        }

 

        /// <summary>
        /// Same as the overload above, but the caller supplies the auto-sync mode instead of
        /// reading it from AppSettings.
        /// </summary>
        public byte[] RegistrationPackage(string pTerminalID, Boolean pAutoSync)
        {

            if (pTerminalID == "")
            {
                return null;
            }

 
                byte[] SQLDumpPackage = null;
                try
                {
                    SQLDumpPackage = this._RegistrationPackage(pTerminalID, pAutoSync);
                }
                catch (Exception ex1)
                {
                    BaseDAO.Log.Error("Registration package error: " + ex1.StackTrace);
                    throw ex1;
                }

                return SQLDumpPackage;
            }

        /// <summary>
        /// Builds nothing. It returns the package bytes already stored on the lowest-ID SyncDBMap
        /// of that type for the terminal, read through a second DAO on nHibernateSession.Instance.
        /// </summary>
        public byte[] getSQLDumpPackage(string pTerminalID, SyncType pSyncType)
        {
            byte[] SQLDumpPackage = null;
            SyncDBDAO dao = new SyncDBDAO(nHibernateSession.Instance);
            SyncDBMap pMap = null;
            
            //DAO to find SQLDump data
            pMap = dao.GetSync(pTerminalID, pSyncType);
            SQLDumpPackage = pMap.SyncPackage;
            return SQLDumpPackage;
        }

        /// <summary>
        /// Produces the tar archive bytes, or null if the dump folder cannot be created or any step
        /// in the first try block fails. The user count from DumpUser2SQLite is kept outside that
        /// block, so the batch decision below still runs after a packaging error.
        /// </summary>
        private byte[]  _RegistrationPackage(string pTerminalID, Boolean pAutoSync)
        {
            byte[] SQLDumpPackage = null;
            int usrCount = 0;
            AccessManagerCore.PackageUtils myPackage = new AccessManagerCore.PackageUtils();
            // tmpPath is read before the dump, because the working directory is set back to it
            // after the tar.
            string tmpPath = myPackage.getTempFolder();


            FileStream SQLFile = null;
            StreamWriter SW = null;
            TerminalDAO termDAO = null;
            TerminalMap tmap = null;
            try
            {
                //step 0: create location for sqlite dump then copy over the fingerprint*.ifp
                // to the new tmp location
                string dumpDir =myPackage.CreateDumpLocations(pTerminalID, ref SQLFile,0);
                // Returning here skips both the package and the batch job. SQLFile is not assigned
                // by this path, so the finally has nothing to dispose.
                if (dumpDir == null)
                {
                    BaseDAO.Log.Error("FATAL ERROR:Unable to get create a valid tmp directory for SQL dump.");
                    return null;
                }
                termDAO = new TerminalDAO(nHibernateSession.Instance);
                // tmap supplies the timezone, user limit and registered-user count used by the
                // user dump and the batch job.
                tmap = termDAO.getTerminalByTerminalID(pTerminalID);

                // This path (dump folder plus terminal ID) is passed to DumpUser2SQLite as the
                // place for fingerprint template files. The tar below then archives the same
                // relative path.
                String fileName = System.IO.Path.Combine(dumpDir, pTerminalID);


                // All dump methods write to this one writer. The script therefore runs in the
                // order of the calls below, and each section's deletes come before its own
                // inserts.
                SW = new StreamWriter(SQLFile);


                //This SQLDump Variable packages everything, main variable of this function

                //step 1: dump out all users
                usrCount = DumpUser2SQLite(tmap, pAutoSync, fileName, SW);
                //step 2: dump out departments
                this.DumpDepartment2SQLite(pTerminalID, SW);
                //step 3: dump out jobfunction/groups
                this.DumpGroups2SQLite(pTerminalID, SW);
                //step 4: dump out trigger function
                this.DumpTrigger2SQLite(pTerminalID, SW);
                //step 5: dump out holiday
                this.DumpHoliday2SQLite(pTerminalID, SW);
                //step 6: dump out bell schedule
                this.BellSchedule2SQLite(pTerminalID, SW);
                //step 7: dump out door schedule
                this.DoorSchedule2SQLite(pTerminalID, SW);
           


                //step 8: close the file now so not locked then we can tar up the dump.
                //there is an error that happens when trying to tar without explicity
                //closing the file.
                SW.Close();
                SQLFile.Close();

                // The archive sits in the dump folder and is named after the terminal, e.g.
                // terminal T01 gives T01.tgz.
                string dumpFile = dumpDir + "\\" + pTerminalID + ".tgz";

                // CreateTar gets a relative path, so the working directory has to be the dump
                // folder first. This setting is process-wide: one package at a time changes it,
                // and it is restored whether or not the tar is made.
                lock (typeof(Directory))
                {
                    Directory.SetCurrentDirectory (dumpDir);
                    try
                    {
                        myPackage.CreateTar(dumpFile, ".\\" + pTerminalID);
                        BaseDAO.Log.Info("path " + dumpFile);
                        // The archive is read into memory while the working directory still points
                        // at the dump folder, before the finally restores it.
                        SQLDumpPackage = myPackage.FileToByteArray(dumpFile);
                    }
                    finally { Directory.SetCurrentDirectory(tmpPath); }
                }
            }
            catch (Exception ex1)
            {
                // Only the stack trace is logged and the exception is not rethrown. SQLDumpPackage
                // stays null, and usrCount keeps whatever DumpUser2SQLite returned before the
                // failure.
                BaseDAO.Log.Error("Registration package error: " + ex1.StackTrace);
            }
            finally

            {
                // Disposing again after the Close calls above does nothing for .NET streams. This
                // mainly covers the path where an exception skipped those Close calls.
                if (SW != null)
                    SW.Dispose();
                if (SQLFile != null)
                    SQLFile.Dispose();
            }

            try
            {
                // Start Batch SQL generation 
                if (usrCount > MAX_USER_TO_SYNC)
                {
                    // The batch size is taken from the terminal's MaxUser setting, not from
                    // MAX_USER_TO_SYNC.
                    int BatchSize = tmap.MaxUser;
                    SQLPackageBatchGenerator Batchjob = new SQLPackageBatchGenerator();
                    // The thread is started and not joined, so this method returns the first
                    // package while the batch job runs on. Its exceptions are not caught by the
                    // surrounding catch.
                    Thread BatchPKG = new Thread(
                                            delegate()
                                            {
                                             Batchjob.createUserSQL_BatchPackage(tmap, MAX_USER_TO_SYNC, BatchSize, usrCount, pAutoSync, false);
                                            }
                                        );
                   BatchPKG.Start();
                }
                

            }

           catch (Exception ex1)
            {
                BaseDAO.Log.Error("Registration package- User batching error: " + ex1.StackTrace);
            }

            return SQLDumpPackage;

        }

        /// <summary>
        /// Writes the user section of the script and returns a user count that the caller compares
        /// with MAX_USER_TO_SYNC. It also changes server data: it may replace the terminal's user
        /// assignments and always updates the terminal's RegisteredUser. The dumpDir argument is
        /// the per-terminal path that receives fingerprint templates.
        /// </summary>
        private int DumpUser2SQLite(TerminalMap pTerminal, Boolean IsAutoSync, string dumpDir, StreamWriter sw)
        {
            UserDAO userDAO = null;
            TerminalUserDAO termUserDAO = null;
            TerminalDAO termDAO = null;
            AccessManagerCore.PackageUtils myPackage = new AccessManagerCore.PackageUtils();
            IList<UserMap> pUserMapList = new List<UserMap>();
            string insQuery;
            int TotalCountUsered = 0;
            
            string pTerminalID = pTerminal.TerminalID;


            //step 1: delete all users in the sqlite sql pkg
            
            try
            {
                  userDAO = new UserDAO(nHibernateSession.Instance);
                 termUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
                 termDAO = new TerminalDAO(nHibernateSession.Instance);
                //clear user completely
                insQuery = string.Format("delete from db_employeeinfo_t where id >= 1;\n");
                // The employee and fingerprint index tables are always emptied first, so the
                // terminal ends up with exactly the users written below.
                sw.Write(insQuery);
                insQuery = string.Format("delete from db_fingerprint_index_t;\n");
                sw.Write(insQuery);

                //step 2: get the total users registered so we can determine
                // if this is going to a big sync over and handle in batch later
                int max = MAX_USER_TO_SYNC;
                //  if the termUserCount == 0 then 
                //              source = all users OR Max (1000)
                // else 
                //      Source from the termuser table from termUserTable Count
                TotalCountUsered = termUserDAO.TerminalUserCount(pTerminalID);

                Boolean UseTermUsrTable = true;

                // UseTermUsrTable ends up false when the terminal already has assigned users and
                // true when it has none. The branches below read it with that meaning.
                if (TotalCountUsered >= 1)
                {
                    UseTermUsrTable = false;

                    if (IsAutoSync == true)
                    {
                        // In auto-sync mode the count returned to the caller is the total number
                        // of users, not just those assigned to this terminal.
                        TotalCountUsered = userDAO.UserCount(); 
                    }
                }
                else 
                {
                   // The event log is only cleared on first registration, when the terminal has no
                   // assigned users yet.
                   insQuery = string.Format("delete from db_eventlog_t;\n");
                   sw.Write(insQuery);
                   UseTermUsrTable = true;
                   TotalCountUsered = userDAO.UserCount();
                }

                if (IsAutoSync == true)
                { 
                    // In auto-sync mode the first max users (offset 0) are taken from the whole
                    // user list. The terminal's old assignments are removed when it had any, and
                    // the fetched users are assigned in their place.
                    pUserMapList= userDAO.GetUserByTerminalMaxUserCount(max, 0);
                    if (!UseTermUsrTable)
                    {
                        termUserDAO.RemoveAllTerminalUsers(pTerminalID);
                    }
                    userDAO.AddUserListToTerminal(pUserMapList, pTerminal.TerminalID);

                }
                else
                { 

                    //if there are no users in the terminaluser table then we should place in some
                    // default user ONLY ONCE.
                    if (UseTermUsrTable == true)
                    {
                        // On first registration without auto-sync, only the user with ID "A999" is
                        // sent and assigned to the terminal. The returned count is still the total
                        // of all users, so the caller may start a batch job anyway.
                        UserMap defUser = userDAO.getUser("A999");

                        pUserMapList.Add(defUser);
                        userDAO.AddUserToTerminal("A999", pTerminalID,  defUser.ID);
                    }
                    else
                    {

                        // else pull users from terminal users until max reach
                        
                       
                        IList<TerminalUserMap> terminalUserMap = termUserDAO.getListTerminalUserByTerminalMaxUserCount(pTerminalID,max,0);

                        foreach (TerminalUserMap map in terminalUserMap)
                        {

                            UserMap defUser = userDAO.getUser(map.UserID);
                            if (defUser != null)
                            { 
                                pUserMapList.Add(defUser);
                            }
                        } 

                    }
                }

                // RegisteredUser records how many users went into this first package, not the
                // total count returned.
                pTerminal.RegisteredUser = pUserMapList.Count;
                termDAO.UpdateTerminal  (pTerminal);
                if (pUserMapList.Count > 0)
                {
                    foreach (var userMap in pUserMapList)
                    {
                        // Each user adds one SQL line, built with the terminal's timezone, plus a
                        // fingerprint template file in the terminal's dump path.
                        insQuery = (myPackage.getUserSQLLine(userMap, pTerminal, pTerminal.timezone));
                        sw.Write(insQuery);
                        myPackage.writeFPTemplateToFile(userMap, pTerminal, dumpDir);
                    }

                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DumpUser2SQLite:" + ex.ToString());
                throw ex;
            }
            finally
            {
                // All three DAOs are disposed whether the dump succeeds or throws.
                if (termDAO != null)
                    termDAO.Dispose();
                if (termUserDAO != null)
                    termUserDAO.Dispose();
                if (userDAO != null)
                    userDAO.Dispose();
                
            }

            return TotalCountUsered;

        }

        /// <summary>
        /// Rewrites the department table only when at least one department exists. With none,
        /// nothing is written and the terminal keeps its current rows. Unlike the other dump
        /// methods, errors here are logged but not rethrown, so the package build carries on.
        /// </summary>
        private void DumpDepartment2SQLite(String terminalID,StreamWriter sw)
        {
            IList<DepartmentMap> pDepartmentList = null;
            DepartmentDAO depDAO = null;
            try
            {
                depDAO = new DepartmentDAO(nHibernateSession.Instance);
                pDepartmentList = depDAO.RetrieveAll();
                if (pDepartmentList.Count > 0)
                {
                    string insQuery = string.Format("DELETE FROM DB_EMPLOYEEDEPT_T;\n");
                    sw.Write(insQuery);
                    foreach (DepartmentMap pDepartment in pDepartmentList)
                    {
                        // Every department goes to every terminal, each with RoleID 0. Names and
                        // descriptions are quote-escaped through SqlText.
                        insQuery = string.Format("INSERT INTO DB_EMPLOYEEDEPT_T (DepartmentID, DeptShortDesc, DeptLongDesc, RoleID) VALUES({0}, '{1}', '{2}',0);\n",
                       pDepartment.DepartmentID, SqlText(pDepartment.DepartmentName), SqlText(pDepartment.DepartmentDesc));
                        sw.Write(insQuery);

                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DumpDepartment2SQLite:" + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the job function table, then the role table, then each job function's list of
        /// role IDs. It may also create and save default access rights on the server when the group
        /// with ID 0 has no rights on this terminal.
        /// </summary>
        private void DumpGroups2SQLite(String terminalID, StreamWriter sw)
        {
            GroupDAO groupDAO;
            AccessManagerCore.PackageUtils myPackage = new AccessManagerCore.PackageUtils();
            try
            {
                groupDAO = new GroupDAO(nHibernateSession.Instance);
                IList<GroupMap> myGroupMap = groupDAO.RetrieveAll();

                string queryString = string.Format("DELETE FROM DB_JOB_FUNC_T;\n");
                sw.Write(queryString);

                // RoleString is the semicolon-delimited list of role IDs stored on a job function
                // row.
                string RoleString = ";0;";       // at a minimum it will be 0 (which is Admin, which will always have access to everything.

                foreach (GroupMap groupMap in myGroupMap)
                {
                    // termUser Group table always have GroupID as 0
                    if (groupMap.GroupID != 0)  // 0 group is Admin who always gets full access to all groups.
                    {
                        RoleString = "";         //reset the list
                    }
           
                    // The role string written here is only a starting value. When rights exist,
                    // the UPDATE further below overwrites it for each group that has rights on
                    // this terminal.
                    queryString = string.Format("INSERT INTO DB_JOB_FUNC_T (ID, Name, RoleString, DepartmentID) VALUES({0}, '{1}', '{2}', {3});\n",
                                                groupMap.GroupID, SqlText(groupMap.GroupName), RoleString, groupMap.DepartmentMap.DepartmentID );
                    sw.Write(queryString);
                }

                //These all need to be done whether or not the table has one user or not.

                //now with that distinct list of groups create a roles for each of these groups.

                    IList <GroupRightsMap> GroupRightMapNew = groupDAO.getGroupRights(0, terminalID);
                    // This case is chosen when the group with ID 0 has no access rights on this
                    // terminal.
                    if (GroupRightMapNew.Count == 0)
                    {
                        //  if no access defined create a default one.
                        GroupAccessRights testRights = new GroupAccessRights();

                        // The default rights are attached to the first group returned for
                        // department 0.
                        GroupMap testGroup = groupDAO.GetGroupsByDeptID(0)[0];
                        GroupRightsMap[] access_rights = new GroupRightsMap[8];

                        // One right is created for each of the eight entries in wkday, all with
                        // access ID 0 and quick access on. The pattern holds 48 characters, all
                        // '1', one per slot of the day.
                        for (int i = 0; i < 8; i++)
                        {
                            access_rights[i] = new GroupRightsMap();
                            access_rights[i].AccessID = 0;
                            access_rights[i].GroupID = testGroup.GroupID;
                            access_rights[i].QuickAccess = true;
                            access_rights[i].TerminalSN = terminalID;
                            access_rights[i].TimePattern = "111111111111111111111111111111111111111111111111";
                            access_rights[i].WeekDay = myPackage.wkday[i];
                            access_rights[i].GroupMap = testGroup;
                            access_rights[i].AccessRightName = terminalID + "-" + 0;
                        }
                        testRights.access_rights = access_rights;
                        testRights.group = testGroup;
                     
                        groupDAO.AddDefaultGroupAccessRights(testRights);


                        //and a "default role" also must exist because the device has hard coded role number of 0 to not allow any access at all.
                        queryString = string.Format("DELETE FROM DB_ROLE_T;\n");
                        sw.Write(queryString);
                        queryString = string.Format("INSERT INTO DB_ROLE_T(id, role, quickaccess, terminalID, roleName, roleDesc ) VALUES({0}, 'FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF', 'TRUE', '{1}','Default','Default');\n", 0, SqlText(terminalID));
                        sw.Write(queryString);
                    }
                    else
                    {
                        queryString = string.Format("DELETE FROM DB_ROLE_T;\n");
                        sw.Write(queryString);
                        // Every right defined for this terminal, across all groups, is read; it is
                        // used only to collect the group IDs.
                        IList<GroupRightsMap> sqlResult = groupDAO.getGroupRights(terminalID);

                        //get the unique list of group IDs that have been defined for this terminal.
                        IList<int> distinctGroupIDList = new List<int>();
                        foreach (GroupRightsMap map in sqlResult)
                        {
                            // IndexOf keeps the first occurrence of each ID, so each group is
                            // processed once, in the order it first appears.
                            if (distinctGroupIDList.IndexOf(map.GroupID) < 0)
                            {
                                distinctGroupIDList.Add(map.GroupID);
                            }
                        }

                        //then for each group get this information and create a "role"
                        foreach (int id in distinctGroupIDList)
                        {

                            //get the group name first.
                            GroupMap groupMap = groupDAO.getGroups(id);

                            sqlResult = groupDAO.getGroupRights(groupMap.GroupID, terminalID);

                            //get the unique list of access IDs that have been defined for this group.
                            IList<int> distinctAccessList = new List<int>();
                            foreach (GroupRightsMap map in sqlResult)
                            {
                                // Collects each access ID once for the group. Each one becomes one
                                // DB_ROLE_T row whose id is the access ID.
                                if (distinctAccessList.IndexOf(map.AccessID) < 0)
                                    distinctAccessList.Add(map.AccessID);
                            }
                            RoleString = "";
                            foreach (int id2 in distinctAccessList)
                            {
                                IList<GroupRightsMap> accessRights = groupDAO.getGroupRights(groupMap.GroupID, id2, terminalID);
                                string roleAsString = "";
                                string day = "";

                                Dictionary<GroupRightsMap, int> sorted_access_group_right = new Dictionary<GroupRightsMap, int>();
                                // Each right gets a sort key: Sunday 1 through Saturday 7, Holiday
                                // 8, matched without regard to case. A right with any other
                                // WeekDay value is left out of the role.
                                foreach (GroupRightsMap map in accessRights)
                                {
                                    if (map.WeekDay.ToUpper() == "SUNDAY") { sorted_access_group_right.Add(map, 1); }
                                    else if (map.WeekDay.ToUpper() == "MONDAY") { sorted_access_group_right.Add(map, 2); }
                                    else if (map.WeekDay.ToUpper() == "TUESDAY") { sorted_access_group_right.Add(map, 3); }
                                    else if (map.WeekDay.ToUpper() == "WEDNESDAY") { sorted_access_group_right.Add(map, 4); }
                                    else if (map.WeekDay.ToUpper() == "THURSDAY") { sorted_access_group_right.Add(map, 5); }
                                    else if (map.WeekDay.ToUpper() == "FRIDAY") { sorted_access_group_right.Add(map, 6); }
                                    else if (map.WeekDay.ToUpper() == "SATURDAY") { sorted_access_group_right.Add(map, 7); }
                                    else if (map.WeekDay.ToUpper() == "HOLIDAY") { sorted_access_group_right.Add(map, 8); }
                                }
                                var weekdays = from k in sorted_access_group_right.Keys orderby sorted_access_group_right[k] select k;
                                foreach (GroupRightsMap map in weekdays)
                                {
                                    // The day parts are joined in that key order. For example,
                                    // Sunday and Monday rights give GetDayRole(Sunday pattern)
                                    // followed by GetDayRole(Monday pattern).
                                    day = myPackage.GetDayRole(map.TimePattern);
                                    roleAsString += day;
                                }

                                // Quick access comes from the first right returned for this access
                                // ID, not from the sorted order.
                                queryString = string.Format("INSERT INTO DB_ROLE_T(id, role, quickaccess, terminalID, roleName, roleDesc ) VALUES({0}, '{1}', '{2}', '{3}','Default','Default');\n",
                                    id2, roleAsString, accessRights[0].QuickAccess ? "TRUE" : "FALSE", SqlText(terminalID));
                                sw.Write(queryString);
                                RoleString += ";" + id2;
                            }
                            if (RoleString != "")
                            {
                                // The list is closed with a trailing semicolon: access IDs 3 and 7
                                // give ";3;7;". A group with no access IDs keeps an empty string.
                                RoleString += ";";
                            }
                            queryString = string.Format("UPDATE DB_JOB_FUNC_T set RoleString='{0}' where ID = {1};\n", RoleString, groupMap.GroupID);
                            sw.Write(queryString);
                        }
                    }
                
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DumpGroups2SQLite:" + ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Only acts when the terminal has triggers: it renames and enables or disables them, then
        /// writes their auto-fire slots. With no triggers, the schedule part is skipped as well.
        /// </summary>
        private void DumpTrigger2SQLite(String terminalID, StreamWriter sw)
        {
            TriggerDAO trigDAO = new TriggerDAO(nHibernateSession.Instance);
            IList<TriggerTermMap> triggerTermList = null;
            try
            {
                triggerTermList = trigDAO.GetTriggerTermBySearchOption(terminalID);
                if (triggerTermList.Count > 0)
                {
                    string queryString;
                    foreach (TriggerTermMap triggerTermMap in triggerTermList)
                    {
                        // The enable flag is 'T' only when TriggerStatus equals
                        // TriggerStatusType.Enable, and 'F' for any other status.
                        queryString = string.Format("UPDATE DB_EVENTFUNCTION_T SET FUNCTIONNAME ='{0}', enable='{1}' where FUNCTIONID = '{2}';\n",
                                   SqlText(triggerTermMap.TriggerName),
                                   (triggerTermMap.TriggerStatus == (int)TriggerStatusType.Enable ? "T" : "F"),
                                   triggerTermMap.TriggerID);
                        sw.Write(queryString);
                    }

                    //mark down auto fire schedule of triggers.
                    IList<TriggerTermScheduleMap> triggerTermList_Day = trigDAO.GetTriggerTermSchd(terminalID);
                    {
                        // 12 * 32 = 384 slots, which is eight days (Sunday to Saturday plus
                        // Holiday) of 48 slots each.
                        int[] time = new int[12 * 32];
                        if (triggerTermList_Day != null)
                        {
                            foreach (TriggerTermScheduleMap triggerTermSchedMap in triggerTermList_Day)
                            {
                                string timePattern = triggerTermSchedMap.TimePattern;
                                int startindex = 0;
                                int endindex = 0;
                                // Each day maps to its own 48-slot band, e.g. Monday covers 48 to
                                // 95. A WeekDay matching no case leaves both bounds at 0, so only
                                // the first pattern character is read, into slot 0.
                                switch (triggerTermSchedMap.WeekDay.ToUpper())
                                {
                                    case "SUNDAY":
                                        startindex = 0; endindex = 47; break;
                                    case "MONDAY":
                                        startindex = 48; endindex = 95; break;
                                    case "TUESDAY":
                                        startindex = 96; endindex = 143; break;
                                    case "WEDNESDAY":
                                        startindex = 144; endindex = 191; break;
                                    case "THURSDAY":
                                        startindex = 192; endindex = 239; break;
                                    case "FRIDAY":
                                        startindex = 240; endindex = 287; break;
                                    case "SATURDAY":
                                        startindex = 288; endindex = 335; break;
                                    case "HOLIDAY":
                                        startindex = 336; endindex = 383; break;
                                }
                                int patternIndex = 0;
                                // The pattern is read one character at a time and must have at
                                // least 48 characters. Each character must be a digit, or
                                // Convert.ToInt32 throws.
                                for (int i = startindex; i <= endindex; i++)
                                {
                                    time[i] = System.Convert.ToInt32(timePattern.Substring(patternIndex, 1)); patternIndex++;
                                    if (time[i] == 1)
                                    {
                                        // triggerTime is the absolute slot index. For example, a
                                        // '1' at position 2 of a Tuesday pattern gives 96 + 2 =
                                        // 98.
                                        queryString = string.Format("UPDATE DB_TRIGGER_T SET triggerFunc='{0}' WHERE triggerTime={1};\n", triggerTermSchedMap.TriggerTermMap.TriggerID, i);
                                        sw.Write(queryString);
                                    }
                                }
                            }
                        }
                    }



                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DumpTrigger2SQLite:" + ex.ToString());
                throw ex;
            }



        }

        /// <summary>
        /// The holidays are fetched before the try block, so an error while reading them is not
        /// logged by this method's catch.
        /// </summary>
        private void DumpHoliday2SQLite(String terminalID, StreamWriter sw)
        {
            HolidayDAO holidayDAO = new HolidayDAO(nHibernateSession.Instance);
            IList<HolidayMap> pHolidayList = holidayDAO.getHolidays();

            try
            {

                // Both holiday tables are cleared even when there are no holidays, unlike the
                // department, bell and door sections, which are left alone when empty.
                string insQuery = string.Format("delete from db_holiday_t; \n");
                sw.Write(insQuery);
                insQuery = string.Format("delete from db_holiday_t2; \n");
                sw.Write(insQuery);

                if (pHolidayList.Count > 0)
                {
                   
                    foreach (HolidayMap pHoliday in pHolidayList)
                    {
                        // Each holiday is written to both tables. db_holiday_t2 also carries the
                        // ID and escaped description, while db_holiday_t holds only the date.
                        insQuery = string.Format("insert into db_holiday_t2(id, day, month, year, description) values({0}, {1}, {2}, {3}, '{4}');\n",
                            pHoliday.holidayID, pHoliday.day, pHoliday.mon, pHoliday.year, SqlText(pHoliday.descriptions));
                        sw.Write(insQuery);

                        insQuery = string.Format("insert into db_holiday_t(day, month, year) values({0}, {1}, {2});\n",
                            pHoliday.day, pHoliday.mon, pHoliday.year);
                        sw.Write(insQuery);
                    }

                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DumpHoliday2SQLite:" +ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Replaces the bell schedule only when this terminal has at least one entry; otherwise
        /// nothing is written.
        /// </summary>
        private void BellSchedule2SQLite(String terminalID, StreamWriter sw)
        {
            IList<BellScheduleMap> BellScheduleList = null;
            try
            {
                BellScheduleDAO bellDAO = new BellScheduleDAO(nHibernateSession.Instance);
                BellScheduleList = bellDAO.RetrieveAllbyTerminal(terminalID);
                if (BellScheduleList.Count > 0)
                {
                    string insQuery = string.Format("delete from db_bellschedule_t; \n");
                    sw.Write(insQuery);
                    foreach (BellScheduleMap BellSchedule in BellScheduleList)
                    {
                        // The terminalID column always gets the literal "-1", whatever terminal is
                        // being packaged; the remaining values are written unquoted.
                        insQuery = string.Format("INSERT INTO DB_BELLSCHEDULE_T (ScheduleID, terminalID, Day, Time, Duration, OnBell, OnBuzzer) VALUES({0}, '{1}', {2}, {3}, {4}, {5}, {6});\n",
                                                 BellSchedule.BellSchedID, "-1", BellSchedule.Day, BellSchedule.Time, BellSchedule.Duration, BellSchedule.Bell, BellSchedule.Buzzer);
                        sw.Write(insQuery);

                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("BellSchedule2SQLite:" +ex.ToString());
                throw ex;
            }



        }

        /// <summary>
        /// Changes door status only when the terminal has schedules. It first sets every slot to
        /// '0', then sets each scheduled TimeSession, so slots without a schedule end up closed.
        /// </summary>
        private void DoorSchedule2SQLite(String terminalID, StreamWriter sw)
        {

            try
            {
                DoorScheduleDAO doorDAO = new DoorScheduleDAO(nHibernateSession.Instance);
                IList<DoorScheduleMap> pDoorScheduleMapList = doorDAO.getTerminalDoorSchedule(terminalID);
                if (pDoorScheduleMapList.Count >0)
                {
                    string insQuery = string.Format("update db_dooropen_t set DoorStatus ='0';\n"); //clear schedule
                    sw.Write(insQuery);
                    foreach (DoorScheduleMap schedule in pDoorScheduleMapList)
                    {
                        insQuery = string.Format("update db_dooropen_t set Doorstatus = '{0}' where TimeSession = {1};\n",
                            schedule.DoorStatus, schedule.TimeSession);
                        sw.Write(insQuery);
                    }
                }
            }

            catch (Exception ex)
            {
                BaseDAO.Log.Error("DoorSchedule2SQLite" + ex.ToString());
                throw ex;
            }
        }
    }
}
