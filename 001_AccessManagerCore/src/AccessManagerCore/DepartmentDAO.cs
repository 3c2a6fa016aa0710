/*
 * Stores departments and a per-terminal queue of department sync rows, all through the one
 * NHibernate session that the constructor opens. The Save, Update and Delete overloads that take a
 * terminal ID change the department. In the same transaction they call SyncToALLTerminals, which
 * queues a TerminalSyncMap row and a DepartmentSyncMap row with the same ID for every other
 * terminal. The queue is read with getDepartmentSync and trimmed with DepartmentUnsync or
 * RemoveDepartmentSync. CleanDeptSync calls TerminalDAO.UnSync for a terminal once no rows of a
 * status remain. GenerateID and UpdateUID read and write the DEPARTMENT counter row in RIDMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Cfg;

namespace AccessManagerCore
{
    /// <summary>
    /// Every query and transaction in this class goes through m_Session, so all methods of one
    /// instance share its first-level cache. An NHibernate session is not thread-safe, so an
    /// instance must not be used from two threads at once.
    /// </summary>
    public class DepartmentDAO : BaseDAO
    {
        #region constructors
        /// <summary>
        /// Constructor accepts the nHibernate context,  that will be used for all CRUD methods
        /// Throughout the class
        /// </summary>
        /// <param name="SessionFactory"></param>
        public DepartmentDAO(NHibernate.ISessionFactory SessionFactory)
        {
            // The factory is kept so that CleanDeptSync can build a TerminalDAO on it. The session
            // opened here serves every method of this instance.
            m_SessionFactory = SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Takes only the factory from the given nHibernateSession and still opens a separate
        /// session for this DAO.
        /// </summary>
        public DepartmentDAO(AccessManagerCore.nHibernateSession nSession)
        {
            this.m_SessionFactory = nSession.SessionFactory;
            this.m_Session = this.m_SessionFactory.OpenSession();
        }

        public DepartmentDAO()
        {
            // Builds a new nHibernateSession with Common.DB_DEFAULT_TIMEOUT instead of using
            // nHibernateSession.Instance, which the other callers in this file pass in.
            nHibernateSession nAccess = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);  
                            
            m_SessionFactory = nAccess.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        #endregion

        /// <summary>
        /// Queues department sync rows for each terminal except terminalID, using the caller's
        /// session and open transaction, so the rows commit or roll back with the department
        /// change. Existing pending rows decide whether anything is queued. Nothing is saved until
        /// the loop has checked every terminal.
        /// </summary>
        private void SyncToALLTerminals(ISession session, int deptID, Common.Sync_Status Sync_stat, string terminalID)
        {
            List<TerminalSyncMap> tsm = new List<TerminalSyncMap>();
            IList<DepartmentSyncMap> deptSyncMap = new List<DepartmentSyncMap>();

            IList<TerminalMap> terminals = null;
            // The terminal list is read by a separate DAO on nHibernateSession.Instance, outside
            // the caller's transaction on session.
            TerminalDAO terminalDAO = new TerminalDAO(nHibernateSession.Instance);
            terminals = terminalDAO.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);
            terminalDAO.Dispose();//need to do this so the feedback connection is released.

            foreach (TerminalMap tm in terminals)
            {
                // The UTC stamp is taken once per terminal, and that one stamp goes on both rows
                // queued for it.
                DateTime timestamp = DateTime.Now.ToUniversalTime();

                // The terminal that made the change is skipped, so it never gets a sync row for
                // its own edit.
                if (tm.TerminalID != terminalID)
                {
                    switch (Sync_stat)
                    {
                        case Common.Sync_Status.NEW:
                            {
                                // A NEW pair is queued only when none is already pending for this
                                // terminal and department, so saving the same department ID twice
                                // before the terminal syncs queues one NEW.
                                IList<DepartmentSyncMap> ALLsync = getDepartmentSyncByID(Common.Sync_Status.NEW.ToString(), tm.TerminalID, deptID);
                                if (ALLsync.Count == 0)
                                {
                                    tsm.Add(new TerminalSyncMap(tm.TerminalID, SyncType.DEPARTMENT_ADD, timestamp));
                                    deptSyncMap.Add(new DepartmentSyncMap(deptID, tm.TerminalID, Common.Sync_Status.NEW.ToString(), timestamp));
                                }
                            }
                            break;
                        case Common.Sync_Status.UPDATE:
                            {
                                // No UPDATE is queued while a NEW or an earlier UPDATE is pending.
                                // For example, if dept 5 is added and then updated twice before
                                // terminal T2 syncs, T2 is left with just the NEW row.
                                IList<DepartmentSyncMap> ALLSync_N = getDepartmentSyncByID(Common.Sync_Status.NEW.ToString(), tm.TerminalID, deptID);
                                IList<DepartmentSyncMap> ALLSync_U = getDepartmentSyncByID(Common.Sync_Status.UPDATE.ToString(), tm.TerminalID, deptID);

                                //update only where "NEW" and "UPDATE" are not found
                                if (ALLSync_U.Count == 0 && ALLSync_N.Count == 0)
                                {
                                    deptSyncMap.Add(new DepartmentSyncMap(deptID, tm.TerminalID, Common.Sync_Status.UPDATE.ToString(), timestamp));
                                    tsm.Add(new TerminalSyncMap(tm.TerminalID, SyncType.DEPARTMENT_UPDATE, timestamp));
                                }

                            }

                            break;
                        case Common.Sync_Status.DELETE:
                            {
                                #region upDate

                                // A delete first clears the terminal's pending UPDATE rows. If a
                                // NEW row was still pending, that is also removed and nothing is
                                // queued: adding dept 5 and then deleting it before T2 syncs
                                // leaves T2 with no rows for dept 5.
                                IList<DepartmentSyncMap> ALLSync_N = getDepartmentSyncByID(Common.Sync_Status.NEW.ToString(), tm.TerminalID, deptID);
                                IList<DepartmentSyncMap> ALLSync_U = getDepartmentSyncByID(Common.Sync_Status.UPDATE.ToString(), tm.TerminalID, deptID);

                                //remove pending department update sync items for this terminal
                                if (ALLSync_U.Count >= 1)
                                {
                                    // Each removal deletes both the DepartmentSyncMap row and the
                                    // TerminalSyncMap row that share its ID.
                                    for (int i = 0; i <= ALLSync_U.Count - 1; i++)
                                    {
                                        // Removed inside the caller's transaction on session.
                                        _RemoveDepartmentSync(session, ALLSync_U[i].ID);
                                    }
                                }

                                //remove pending department add sync items, otherwise queue a delete sync
                                if (ALLSync_N.Count >= 1)
                                {
                                    for (int i = 0; i <= ALLSync_N.Count - 1; i++)
                                    {
                                        _RemoveDepartmentSync(session, ALLSync_N[i].ID);
                                    }
                                }
                                else
                                {
                                    // Reached only when no NEW row was found for this terminal, so
                                    // a DELETE pair is queued. Any UPDATE rows were already
                                    // removed above.
                                    deptSyncMap.Add(new DepartmentSyncMap(deptID, tm.TerminalID, Common.Sync_Status.DELETE.ToString(), timestamp));
                                    tsm.Add(new TerminalSyncMap(tm.TerminalID, SyncType.DEPARTMENT_DELETE, timestamp));
                                }

                                break;
                                #endregion
                            }

                    }
                }
            }

            // tsm and deptSyncMap are always appended together, so index i pairs a terminal row
            // with its department row. The terminal row is saved first so its ID can be copied
            // onto the department row, and _RemoveDepartmentSync relies on that shared ID when it
            // deletes both.
            for (int i = 0; i < tsm.Count; i++)
            {
                session.Save(tsm[i]);
                deptSyncMap[i].ID = tsm[i].ID;
                session.Save(deptSyncMap[i]);

            }
        }

        #region Department specific functions

        /// <summary>
        /// Add department sync
        /// </summary>
        /// <param name="pDepartmentID"></param>
        /// <param name="pStatus"></param>
        /// <param name="pTerminalID"></param>
        public void AddDepartmentSync(int pDepartmentID, string pStatus, string pTerminalID)
        {
            // Queues one sync pair for a single terminal in its own transaction. Unlike
            // SyncToALLTerminals, it does no check for pending rows, so repeated calls add
            // duplicate pairs.
            ISession session = this.m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        DateTime dt = DateTime.Now.ToUniversalTime();
                        DepartmentSyncMap ds = new DepartmentSyncMap(pDepartmentID, pTerminalID, pStatus, dt);

                        TerminalSyncMap tdt = null;

                        // pStatus must be exactly "NEW", "UPDATE" or "DELETE", the Sync_Status
                        // names that SyncToALLTerminals writes. Any other value leaves tdt null.
                        switch (pStatus)
                        {
                            case "NEW":
                                tdt = new TerminalSyncMap(pTerminalID, SyncType.DEPARTMENT_ADD, dt);
                                break;
                            case "UPDATE":
                                tdt = new TerminalSyncMap(pTerminalID, SyncType.DEPARTMENT_UPDATE, dt);
                                break;
                            case "DELETE":
                                tdt = new TerminalSyncMap(pTerminalID, SyncType.DEPARTMENT_DELETE, dt);
                                break;
                        }


                        session.Save(tdt);
                        // The department row takes the terminal row's ID, as in SyncToALLTerminals.
                        ds.ID = tdt.ID;
                        session.Save(ds);


                        //commit save of sync
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes both saves. The exception then goes to the outer
                        // catch, which logs it with the method name and rethrows it. Every public
                        // method that writes follows this pattern.
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO AddDepartmentSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// check if department name exist in database before performing save
        /// used to verify if department name field is dirty before saving.
        /// </summary>
        /// <param name="pDepartmentID"></param>
        /// <param name="pDepartmentName"></param>
        /// <returns></returns>
        public bool IsDepartmentNameExist(int pDepartmentID, string pDepartmentName)
        {
            ISession session = this.m_Session;
            bool status = false;
            try
            {
                string strQuery = "select count(*) from DepartmentMap WHERE DepartmentID != :departmentID AND DepartmentName = :departmentName";
                // Counts departments with the given name while excluding pDepartmentID itself.
                // Renaming dept 3 to "Sales" while dept 7 is "Sales" gives a count of 1 and
                // returns true. Dept 3 keeping its own name gives 0 and returns false.
                int i = Convert.ToInt32(session.CreateQuery(strQuery).SetInt32("departmentID", pDepartmentID).SetString("departmentName", pDepartmentName).UniqueResult());
                if (i > 0)
                    status = true;
                else
                    status = false;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO IsDepartmentNameExist() ERROR:" + ex.ToString());
                throw ex;
            }

            return status;
        }

        /// <summary>
        /// Custom save for departments and department sync's.
        /// </summary>
        public void Save(DepartmentMap dept, string terminalID)
        {
            ISession session = this.m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        // The department insert and its NEW sync rows commit together. If the
                        // fan-out throws, the rollback also undoes the insert.
                        session.Save(dept);

                        // dept.DepartmentID is read after session.Save, so the sync rows carry the
                        // ID the department was saved with.
                        SyncToALLTerminals(session, dept.DepartmentID, Common.Sync_Status.NEW, terminalID);

                        //commit save, department and sync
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
                BaseDAO.Log.Error("DepartmentDAO Save() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Custom save for departments and department sync's.
        /// </summary>
        /// <param name="dept"></param>
        public void Update(DepartmentMap dept, string terminalID)
        {
            ISession session = this.m_Session;
            try
            {

                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        // The update also fans out an UPDATE, which pending NEW or UPDATE rows
                        // suppress per terminal.
                        session.Update(dept);

                        SyncToALLTerminals(session, dept.DepartmentID, Common.Sync_Status.UPDATE, terminalID);

                        //commit save of department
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
                BaseDAO.Log.Error("DepartmentDAO Update() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Custom delete from departments and department sync's.
        /// </summary>
        /// <param name="dept"></param>
        public void Delete(DepartmentMap dept, string terminalID)
        {
            ISession session = this.m_Session;
            try
            {

                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        // The ID is read from the deleted object, so the DELETE rows carry the ID
                        // it had. Pending NEW rows cancel instead of queuing a DELETE.
                        session.Delete(dept);

                        SyncToALLTerminals(session, dept.DepartmentID, Common.Sync_Status.DELETE, terminalID);

                        //commit save of department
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
                BaseDAO.Log.Error("DepartmentDAO Delete() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Custom delete from departments and department sync's.
        /// </summary>
        public void Delete(int pDeptID,string pTerminalID)
        {
            // An unknown ID returns without an exception or a log entry, and no sync rows are
            // queued.
            DepartmentMap myDept = getDepartment(pDeptID);

            if (myDept != null)
                Delete(myDept, pTerminalID);
        }

        /// <summary>
        /// Returns the auto-generated ID, within the RIDMap table where key="department"
        /// This works similar to identity(x,x) in SQL.
        /// </summary>
        /// <returns></returns>
        public override int GenerateID()
        {
            // Returns the stored DEPARTMENT counter plus one and writes that value back. A stored
            // RID of 41 returns 42 and leaves 42 in RIDMap, so the next call returns 43.
            int returnValue = 0;
            ISession session = this.m_Session;
            try
            {
                // SetMaxResults(1) takes only the first DEPARTMENT row, even if more exist.
                NHibernate.IQuery query = session.CreateQuery("FROM RIDMap WHERE table_type='DEPARTMENT' ");
                query.SetMaxResults(1);
                IList<RIDMap> Items = query.List<RIDMap>();

                if (Items.Count > 0)
                {
                    returnValue = Items[0].RID;
                    returnValue++; //increment the RID parameter
                }

                //save the RID back to database
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        // The write-back runs in its own transaction after the read, so reading
                        // and incrementing the counter are two separate steps.
                        RIDMap rid = (RIDMap)Items[0];
                        rid.RID = returnValue;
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
                BaseDAO.Log.Error("DepartmentDAO GenerateID() ERROR:" + ex.ToString());
                throw ex;
            }

            return returnValue;
        }

        /// <summary>
        /// Get all departments
        /// </summary>
        /// <returns></returns>
        public IList<DepartmentMap> RetrieveAll()
        {
            // Retrieves every department through the BaseDAO helper with
            // SessionAction.BeginAndEnd. Unlike getDepartments, it does not replace empty
            // descriptions.
            IList<DepartmentMap> deptList = this.RetrieveAll<DepartmentMap>(SessionAction.BeginAndEnd);
            return deptList;
        }

        /// <summary>
        /// Get department sync by status and terminalID
        /// </summary>
        /// <param name="status"></param>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        public IList<DepartmentSyncMap> getDepartmentSync(string status, string terminalID)
        {
            IList<DepartmentSyncMap> pTerSyncMapList = new List<DepartmentSyncMap>();
            try
            {
                // Rows come back oldest first by tm, so callers receive a terminal's queued
                // changes in the order they were created.
                NHibernate.IQuery pTargetList = m_Session.CreateQuery("FROM DepartmentSyncMap WHERE terminalID = :terminalID and Status = :status order by tm asc");
                pTargetList.SetString("terminalID", terminalID);
                pTargetList.SetString("status", status);
                pTerSyncMapList = pTargetList.List<DepartmentSyncMap>();

                return pTerSyncMapList;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO getDepartmentSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Get department sync by status, terminalID and department id
        /// </summary>
        /// <param name="status"></param>
        /// <param name="terminalID"></param>
        /// <param name="deptID"></param>
        /// <returns></returns>
        public IList<DepartmentSyncMap> getDepartmentSyncByID(string status, string terminalID, int deptID)
        {
            IList<DepartmentSyncMap> pTerSyncMapList = new List<DepartmentSyncMap>();
            try
            {
                // deptID is concatenated into the HQL as an integer, while the terminal ID and
                // status are bound as parameters. SyncToALLTerminals calls this three ways to see
                // what is already pending.
                NHibernate.IQuery pTargetList = m_Session.CreateQuery("FROM DepartmentSyncMap WHERE terminalID = :terminalID and DepartmentID=" + deptID + " and Status = :status order by tm asc");
                pTargetList.SetString("terminalID", terminalID);
                pTargetList.SetString("status", status);
                pTerSyncMapList = pTargetList.List<DepartmentSyncMap>();

                return pTerSyncMapList;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO getDepartmentSyncByID() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns Department map list by its id from database
        /// </summary>
        /// <param name="deptID"></param>
        /// <returns></returns>
        public DepartmentMap getDepartment(int deptID)
        {
            // Takes the first match. A description that is exactly empty becomes "default" on the
            // returned object. A null description is left unchanged.
            IList<DepartmentMap> deptList = this.RetrieveEquals<DepartmentMap>("DepartmentID", deptID, SessionAction.Continue);
            if (deptList.Count > 0)
            {
                if (deptList[0].DepartmentDesc == "")
                {
                    deptList[0].DepartmentDesc = "default";
                }
                return deptList[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns Department map list by its name from database
        /// </summary>
        /// <param name="deptName"></param>
        /// <returns></returns>
        public DepartmentMap getDepartment(string deptName)
        {
            // Same lookup as the ID overload, but matched on DepartmentName, with the same
            // "default" substitution for an empty description.
            IList<DepartmentMap> deptList = this.RetrieveEquals<DepartmentMap>("DepartmentName", deptName, SessionAction.Continue);
            if (deptList.Count > 0)
            {
                if (deptList[0].DepartmentDesc == "")
                {
                    deptList[0].DepartmentDesc = "default";
                }
                return deptList[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns department table  list from database
        /// </summary>
        /// <returns></returns>
        public IList<DepartmentMap> getDepartments()
        {
            ISession session = this.m_Session;

            try
            {
                // Ordering by DepartmentID ascending lets getDepartmentLastID take the last
                // element as the highest ID.
                NHibernate.IQuery query = session.CreateQuery("FROM DepartmentMap Order By DepartmentID asc");
                IList<DepartmentMap> deptList = query.List<DepartmentMap>();

                foreach (DepartmentMap dept in deptList)
                {
                    if (dept.DepartmentDesc == "")
                    {
                        dept.DepartmentDesc = "default";
                    }
                }

                return deptList;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO getDepartments() ERROR:" + ex.ToString());
                throw ex;
            }

            
        }

        /// <summary>
        /// Get the last department id in the department table.
        /// </summary>
        /// <returns></returns>
        public int getDepartmentLastID()
        {
            // Depends on the ascending order from getDepartments. With department IDs 0, 1 and 4
            // it returns 4, and with no departments it returns 0.
            IList<DepartmentMap> DeptList = getDepartments();
            if (DeptList.Count > 0)
            {                
                return DeptList[DeptList.Count - 1].DepartmentID;
            }
            else
            {
                return 0;
            }


        }

        /// <summary>
        /// check for empty department sync
        /// </summary>
        public void CleanDeptSync(SyncType stype, string terminalID, DateTime time_stamp)
        {
            IList<DepartmentSyncMap> targetList = new List<DepartmentSyncMap>();

            string dataStatus = "";
            string time = "";

            ISession session = this.m_Session;
            try
            {

                // Only the three department sync types set dataStatus. The names match the Status
                // values that SyncToALLTerminals writes.
                switch (stype)
                {
                    case SyncType.DEPARTMENT_ADD:
                        {
                            dataStatus = Common.Sync_Status.NEW.ToString();
                            break;
                        }
                    case SyncType.DEPARTMENT_UPDATE:
                        {
                            dataStatus = Common.Sync_Status.UPDATE.ToString();
                            break;
                        }
                    case SyncType.DEPARTMENT_DELETE:
                        {
                            dataStatus = Common.Sync_Status.DELETE.ToString();
                            break;
                        }
                }

                // The stamp is formatted to whole seconds, so 10:15:30.700 compares as 10:15:30.
                time = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");

                // Looks only at rows for this terminal and status that are older than time_stamp.
                // Rows queued at or after the stamp do not block the UnSync below.
                NHibernate.IQuery query = session.CreateQuery(string.Format("FROM DepartmentSyncMap WHERE terminalID = :terminalID and Status = '{0}' and tm < '{1}' ", dataStatus, time));
                query.SetString("terminalID", terminalID);
                targetList = query.List<DepartmentSyncMap>();

                //if there is no more sync for department, then set the sync to 0.
                if (targetList.Count == 0)
                {
                    // UnSync runs through a new TerminalDAO on the same factory, which opens its
                    // own session. It receives the same time_stamp.
                    TerminalDAO dao = new TerminalDAO(m_SessionFactory);
                    dao.UnSync(terminalID, stype, time_stamp);
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO CleanDeptSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// check for empty department sync
        /// </summary>
        public void CleanDeptSync(SyncType stype, string terminalID)
        {
            IList<DepartmentSyncMap> targetList = new List<DepartmentSyncMap>();

            string dataStatus = "";

            ISession session = this.m_Session;

            try
            {

                switch (stype)
                {
                    case SyncType.DEPARTMENT_ADD:
                        {
                            dataStatus = Common.Sync_Status.NEW.ToString();
                            break;
                        }
                    case SyncType.DEPARTMENT_UPDATE:
                        {
                            dataStatus = Common.Sync_Status.UPDATE.ToString();
                            break;
                        }
                    case SyncType.DEPARTMENT_DELETE:
                        {
                            dataStatus = Common.Sync_Status.DELETE.ToString();
                            break;
                        }
                }

                // Without a stamp, every pending row of this status counts, so UnSync runs only
                // when the terminal has no rows of that status at all.
                NHibernate.IQuery query = session.CreateQuery(string.Format("FROM DepartmentSyncMap WHERE terminalID = :terminalID and Status = '{0}' ", dataStatus));
                query.SetString("terminalID", terminalID);
                targetList = query.List<DepartmentSyncMap>();

                //if there is no more sync for department, then set the sync to 0.
                if (targetList.Count == 0)
                {
                    TerminalDAO dao = new TerminalDAO(m_SessionFactory);
                    dao.UnSync(terminalID, stype);
                }

            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO CleanDeptSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary> 
        /// remove department sync
        /// </summary>
        public void DepartmentUnsync(SyncType stype, String terminalID, int deptID, DateTime tm)
        {
            string dataStatus = "";

            // Maps the sync type to the Status string stored on DepartmentSyncMap rows, the same
            // mapping that CleanDeptSync uses.
            switch (stype)
            {
                case SyncType.DEPARTMENT_ADD:
                    {
                        dataStatus = Common.Sync_Status.NEW.ToString();
                        break;
                    }
                case SyncType.DEPARTMENT_UPDATE:
                    {
                        dataStatus = Common.Sync_Status.UPDATE.ToString();
                        break;
                    }
                case SyncType.DEPARTMENT_DELETE:
                    {
                        dataStatus = Common.Sync_Status.DELETE.ToString();
                        break;
                    }
            }

            ISession session = this.m_Session;
            try
            {

                // Pick up sync target list from target table
                NHibernate.IQuery query = session.CreateQuery(string.Format("from DepartmentSyncMap WHERE DepartmentID = {0} and terminalID = :terminalID and Status = '{1}' and tm < :tm", deptID, dataStatus));
                query.SetString("terminalID", terminalID);
                // tm is bound as a parameter here, while CleanDeptSync formats its stamp into the
                // query text. Only rows strictly older than tm are selected.
                query.SetDateTime("tm", tm);
				IList<DepartmentSyncMap> department_sync_map = query.List<DepartmentSyncMap>();

				// Loop through target list
                if (department_sync_map.Count > 0)
                {
                    // A transaction opens only when rows were found, and all deletes commit or
                    // roll back together. Only DepartmentSyncMap rows are deleted here, so
                    // TerminalSyncMap rows with the same IDs remain.
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (DepartmentSyncMap d in department_sync_map)
                            {
                                session.Delete(d);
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
                BaseDAO.Log.Error("DepartmentDAO DepartmentUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// remove department sync
        /// </summary>
        public void DepartmentUnsync(SyncType stype, String terminalID, int deptID)
        {
            string dataStatus = "";

            switch (stype)
            {
                case SyncType.DEPARTMENT_ADD:
                    {
                        dataStatus = Common.Sync_Status.NEW.ToString();
                        break;
                    }
                case SyncType.DEPARTMENT_UPDATE:
                    {
                        dataStatus = Common.Sync_Status.UPDATE.ToString();
                        break;
                    }
                case SyncType.DEPARTMENT_DELETE:
                    {
                        dataStatus = Common.Sync_Status.DELETE.ToString();
                        break;
                    }
            }

            ISession session = this.m_Session;
            try
            {

                // Pick up sync target list from target table
                NHibernate.IQuery query = session.CreateQuery(string.Format("from DepartmentSyncMap WHERE DepartmentID = {0} and terminalID = :terminalID and Status = '{1}'", deptID, dataStatus));
                // Unlike the overload that takes a time, this selects every matching row whatever
                // its age before deleting it.
                query.SetString("terminalID", terminalID);
                IList<DepartmentSyncMap> department_sync_map = query.List<DepartmentSyncMap>();

                // Loop through target list
                if (department_sync_map.Count > 0)
                {
                    using (ITransaction tx = session.BeginTransaction())
                    {
                        try
                        {
                            foreach (DepartmentSyncMap d in department_sync_map)
                            {
                                session.Delete(d);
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
                BaseDAO.Log.Error("DepartmentDAO DepartmentUnsync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Remove a department sync by its id number
        /// </summary>
        /// <param name="sync_id"></param>
        public void RemoveDepartmentSync(int sync_id)
        {
            // Wraps _RemoveDepartmentSync in its own transaction for outside callers.
            // SyncToALLTerminals calls the private form inside the caller's transaction instead.
            ISession session = this.m_Session;
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        _RemoveDepartmentSync(session, sync_id);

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
                BaseDAO.Log.Error("DepartmentDAO RemoveDepartmentSync() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        private void _RemoveDepartmentSync(ISession session, int sync_id)
        {
            // Deletes the department row and then the terminal row that has the same ID, which
            // relies on the shared ID set when the pair was saved. An ID with no match deletes
            // nothing.
            string hql = string.Format("delete from DepartmentSyncMap WHERE ID = {0}", sync_id);
            NHibernate.IQuery pTergetList = session.CreateQuery(hql);
            pTergetList.ExecuteUpdate();

            hql = string.Format("delete from TerminalSyncMap WHERE ID = {0}", sync_id);
            pTergetList = session.CreateQuery(hql);
            pTergetList.ExecuteUpdate();
        }

        /// <summary>
        /// Checks if department ID exist
        /// </summary>
        /// <param name="pDepartmentID"></param>
        /// <returns></returns>
        public bool IsDeptIDExist(int pDepartmentID)
        {
            ISession session = this.m_Session;
            try
            {
                // Loads the matching rows and reports true if any come back. The ID is
                // concatenated into the HQL.
                NHibernate.IQuery kQuery = session.CreateQuery("FROM DepartmentMap WHERE DepartmentID =" + pDepartmentID);

                IList<DepartmentMap> deptList = kQuery.List<DepartmentMap>();
                if (deptList.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO IsDeptIDExist() ERROR:" + ex.ToString());
                throw ex;
            }


        }

        /// <summary>
        /// Check department name exist
        /// </summary>
        /// <param name="pDepartmentName"></param>
        /// <returns></returns>
        public bool IsDeptNameExist(string pDepartmentName)
        {
            ISession session = this.m_Session;
            try
            {
                // Matches any department with exactly this name, including one being edited.
                // IsDepartmentNameExist lets a caller exclude its own ID instead.
                NHibernate.IQuery kQuery = session.CreateQuery("FROM DepartmentMap WHERE DepartmentName = :departmentName");
                kQuery.SetString("departmentName", pDepartmentName);

                IList<DepartmentMap> deptList = kQuery.List<DepartmentMap>();
                if (deptList.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO IsDeptNameExist() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Save the department 
        /// </summary>
        /// <param name="dept"></param>
        public void Save(DepartmentMap dept)
        {
            ISession session = this.m_Session;
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        // Inserts the department only. No sync rows are queued for any terminal,
                        // unlike Save(dept, terminalID).
                        session.Save(dept);

                        //commit save of department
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
                BaseDAO.Log.Error("DepartmentDAO Save() ERROR:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// update the department id number the RIDMap
        /// </summary>
        /// <param name="uID"></param>
        public void UpdateUID(int uID)
        {
            ISession session = this.m_Session;
            try
            {
                // Sets the DEPARTMENT counter directly, and no transaction is opened here. After
                // UpdateUID(100), the next GenerateID returns 101.
                string strQuery = string.Format("UPDATE RIDMap SET RID={0} WHERE table_type='DEPARTMENT'", uID);
                NHibernate.IQuery query = session.CreateQuery(strQuery);
                query.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                BaseDAO.Log.Error("DepartmentDAO UpdateUID() ERROR:" + ex.ToString());
                throw ex;
            }
        }
        #endregion
    }
}
