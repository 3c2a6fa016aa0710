/*
 * Manages each terminal's sync queue (TerminalSyncMap rows) and terminal records through
 * NHibernate HQL. A terminal's next job is its lowest-ID queue row. That row's kind selects a
 * detail table, whose matching rows are gathered into a SyncInfoObj as pairs of item ID and data
 * ID; removeSync later deletes those same IDs from the detail table and from the queue. Every
 * public method opens its own session from the inherited m_SessionFactory and closes it in a
 * finally block. Most writes run in their own transaction, and failures are logged and rethrown.
 * Registration helpers seed or reset RIDMap counters and TerminalUserUIDMap values, clear door
 * schedules and drop queue entries; the remaining methods answer lookups such as existence, count,
 * pending work and time zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccessManagerCore
{
    /// <summary>
    /// The only state an instance uses is m_SessionFactory, set by one of the constructors. No
    /// session is kept between calls, so successive calls on one instance each work in a fresh
    /// session and see only committed data.
    /// </summary>
    public class TerminalDAO : BaseDAO
    {
        ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SessionFactory">FluentNHibernate Session Factory</param>
        public TerminalDAO(NHibernate.ISessionFactory SessionFactory)
        {
            // The factory is stored as given and not checked. A null here only shows up as a
            // NullReferenceException at the first OpenSession call in a later method.
            this.m_SessionFactory = SessionFactory;
        }


        ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nSession">NHibernate session holder</param>
        public TerminalDAO(nHibernateSession nSession)
        {
            // Only the holder's SessionFactory is kept. The holder object itself is not referenced
            // again by this class.
            this.m_SessionFactory = nSession.SessionFactory;
        }
        ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TerminalDAO()
        {
            // The default constructor asks nHibernateSession for a new instance with the default
            // timeout and keeps its session factory.
            nHibernateSession nSession = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            this.m_SessionFactory = nSession.SessionFactory;
        }
        ///////////////////////////////////////////////////////////////////////////////////////////

        public IList<TerminalSyncMap> getTerminalSyncData(string pTerminalID)
        {
            // Returns every queue row for the terminal, fully loaded by List before the session is
            // closed in finally. An unknown terminal gives an empty list, not null.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                // Rows are ordered by the tm time stamp here, while getSyncData orders by ID. The
                // two orders agree only if IDs grow along with time stamps.
                NHibernate.IQuery query = pSession.CreateQuery("FROM TerminalSyncMap WHERE TerminalID = :terminalID Order by tm asc");
                query.SetString("terminalID", pTerminalID);
                IList<TerminalSyncMap> terminals = query.List<TerminalSyncMap>();

                return terminals;
            }
            catch (Exception e)
            {
                // The exception is logged with the method name and then thrown again, so callers
                // still have to handle it.
                Log.Error("TerminalDAO getTerminalSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }

        /// <summary>
        /// Returns the queue row with the lowest ID for the terminal, or null when the terminal has
        /// none. getSyncInfoObj relies on this row to decide which job the terminal gets next.
        /// </summary>
        public TerminalSyncMap getSyncData(string terminalID)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string pQuery = "";

                pQuery = "FROM TerminalSyncMap WHERE TerminalID = :terminalID Order by ID asc";


                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", terminalID);

                IList<TerminalSyncMap> terminals = query.List<TerminalSyncMap>();
                // The whole list is loaded but only its first element is used. An empty list falls
                // through to the null return after the session has been closed.
                if (terminals.Count > 0)
                {
                    return terminals[0];
                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
            return null;
        }
        /// <summary>
        /// Does the same as the one-argument overload but considers only queue rows of the named
        /// kind. For example, "DOORSCHEDULE_ADD" returns the oldest-ID DOORSCHEDULE_ADD row for the
        /// terminal, or null.
        /// </summary>
        public TerminalSyncMap getSyncData(string terminalID, string synctype)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            // Enum.Parse accepts either a member name or a numeric string and is case-sensitive by
            // default. Text that matches neither throws ArgumentException. This call runs before
            // the try block, so that exception is not logged by this method's catch.
            SyncType stype = (SyncType)Enum.Parse(typeof(SyncType), synctype);
            try
            {
                string pQuery = "";

                // The kind is compared as its integer value written inside quotes. If stype's
                // value were 3, the clause would read syncType ='3'.
                pQuery = "FROM TerminalSyncMap WHERE TerminalID = :terminalID AND syncType ='" + ((int)stype).ToString() + "' Order by ID asc";


                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", terminalID);

                IList<TerminalSyncMap> terminals = query.List<TerminalSyncMap>();
                if (terminals.Count > 0)
                {
                    return terminals[0];
                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
            return null;
        }

        /// <summary>
        /// Builds the next job for a terminal. It reads the lowest-ID queue row through getSyncData
        /// and switches on that row's kind. The add, update and delete kinds are sent to a helper
        /// that fills the object from the matching detail table. The setting and whole-table kinds
        /// turn the queue row itself into the single item. Callers later pass the item IDs and the
        /// kind to removeSync once the job is done.
        /// </summary>
        public SyncInfoObj getSyncInfoObj(string pTerminalID)
        {
            SyncInfoObj sObj = new SyncInfoObj();

            TerminalSyncMap terminalSync = null;
            terminalSync = this.getSyncData(pTerminalID);
            // When the terminal has no queue rows, the object is returned with kind NONE, no items
            // and no TerminalID, and no detail table is queried.
            if (terminalSync == null)
            {
                sObj.syncType = SyncType.NONE;
                return sObj;
            }

            // The stored integer is cast straight to SyncType. A value that is not a member of the
            // enum matches no case and ends in the default branch as NONE.
            sObj.syncType = (SyncType)terminalSync.syncType;

            SyncType syncType = (SyncType)terminalSync.syncType;
            // Each helper sets TerminalID and overwrites syncType with the kind it receives. A
            // helper may still change syncType to NONE when it finds no detail rows, even though
            // the queue row that chose it exists.
            switch (syncType)
            {
                // Example: the first queue row is USER_UPDATE. UserSyncMap holds row 41 with
                // status UPDATE and user "A7", and row 42 with status NEW. Only row 41 matches, so
                // the result is kind USER_UPDATE with the single item (41, "A7").
                case SyncType.USER_ADD:
                    this.getSyncInfoObj_User(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.USER_UPDATE:
                    this.getSyncInfoObj_User(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.USER_DELETE:
                    this.getSyncInfoObj_User(pTerminalID, syncType, ref sObj);
                    break;

                // SENDUSERID takes its items from the queue table itself rather than from a detail
                // table, gathering every queue row of that kind for the terminal.
                case SyncType.SENDUSERID:
                    this.getSyncInfoObj_SendUSerID(pTerminalID, syncType, ref sObj);
                    break;

                case SyncType.DEPARTMENT_ADD:
                    this.getSyncInfoObj_Dept(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.DEPARTMENT_UPDATE:
                    this.getSyncInfoObj_Dept(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.DEPARTMENT_DELETE:
                    this.getSyncInfoObj_Dept(pTerminalID, syncType, ref sObj);
                    break;

                case SyncType.GROUPS_ADD:
                    this.getSyncInfoObj_Groups(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.GROUPS_UPDATE:
                    this.getSyncInfoObj_Groups(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.GROUPS_DELETE:
                    this.getSyncInfoObj_Groups(pTerminalID, syncType, ref sObj);
                    break;

                // Only TRIGGERS_UPDATE is sent to the trigger helper. TRIGGERS_ADD and
                // TRIGGERS_DELETE have no case here and end as NONE.
                case SyncType.TRIGGERS_UPDATE:
                    this.getSyncInfoObj_Trigger(pTerminalID, syncType, ref sObj);
                    break;

                case SyncType.BELLSCHEDULE_ADD:
                    this.getSyncInfoObj_Bell(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.BELLSCHEDULE_UPDATE:
                    this.getSyncInfoObj_Bell(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.BELLSCHEDULE_DELETE:
                    this.getSyncInfoObj_Bell(pTerminalID, syncType, ref sObj);
                    break;

                case SyncType.DOORSCHEDULE_ADD:
                    this.getSyncInfoObj_Door(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.DOORSCHEDULE_UPDATE:
                    this.getSyncInfoObj_Door(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.DOORSCHEDULE_DELETE:
                    this.getSyncInfoObj_Door(pTerminalID, syncType, ref sObj);
                    break;

                // For the setting and whole-table kinds, the job is the queue row itself: the item
                // ID and data ID are both its ID, so row 57 gives (57, "57"). TerminalID is not
                // set on the object in these branches.
                case SyncType.GENERAL_SETTING:
                    sObj.syncType = SyncType.GENERAL_SETTING;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                case SyncType.USER_SYNC:
                    sObj.syncType = SyncType.USER_SYNC;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                case SyncType.DEPARTMENT_SYNC:
                    sObj.syncType = SyncType.DEPARTMENT_SYNC;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                case SyncType.GROUPS_SYNC:
                    sObj.syncType = SyncType.GROUPS_SYNC;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                case SyncType.DOORSCHEDULE_SYNC:
                    sObj.syncType = SyncType.DOORSCHEDULE_SYNC;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                case SyncType.BELLSCHEDULE_SYNC:
                    sObj.syncType = SyncType.BELLSCHEDULE_SYNC;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                // The helper assigns its own pSyncType argument to syncType, so the HOLIDAYS_ADD
                // written in these three branches is replaced by the queue row's actual kind, or
                // by NONE if no holiday rows match.
                case SyncType.HOLIDAYS_ADD:
                    sObj.syncType = SyncType.HOLIDAYS_ADD;
                    this.getSyncInfoObj_Holiday(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.HOLIDAYS_UPDATE:
                    sObj.syncType = SyncType.HOLIDAYS_ADD;
                    this.getSyncInfoObj_Holiday(pTerminalID, syncType, ref sObj);
                    break;
                case SyncType.HOLIDAYS_DELETE:
                    sObj.syncType = SyncType.HOLIDAYS_ADD;
                    this.getSyncInfoObj_Holiday(pTerminalID, syncType, ref sObj);
                    break;
                 // USERMSGUPDATE follows the same pattern as the setting kinds: a single item
                 // whose item and data IDs are both the queue row's ID.
                 case SyncType.USERMSGUPDATE:
                    sObj.syncType = SyncType.USERMSGUPDATE;
                    sObj.addSyncItemaIDandDataID(terminalSync.ID, terminalSync.ID.ToString());
                    break;

                // NONE and every kind without its own case (for example TRIGGERS_ADD,
                // HOLIDAYS_SYNC, FIRMWARE) give an object with kind NONE and no items.
                case SyncType.NONE:
                default:
                    sObj.syncType = SyncType.NONE;
                    break;
            }

            return sObj;
        }


        /// <summary>
        /// Deletes finished sync items. Each ID in pSyncID is removed from the detail table chosen
        /// by pSyncType and from TerminalSyncMap. The IDs are the item IDs that getSyncInfoObj
        /// placed in the SyncInfoObj, so the two calls are used as a pair with the same kind.
        /// </summary>
        public void removeSync(int[] pSyncID, SyncType pSyncType)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string deleteEntryHQL = "";
                string deleteStartsyncHQL = "";
                string table_name = "";

                // The kind selects the HQL entity name of the detail table. The add, update and
                // delete kinds of one family share a table, because the status column, not the
                // table, separates them.
                switch (pSyncType)
                {
                    case SyncType.USER_ADD:
                        table_name = "UserSyncMap";
                        break;
                    case SyncType.USER_UPDATE:
                        table_name = "UserSyncMap";
                        break;
                    case SyncType.USER_DELETE:
                        table_name = "UserSyncMap";
                        break;

                    // SENDUSERID and GENERAL_SETTING leave table_name empty. Only the queue rows
                    // are deleted for them, which fits their items being queue row IDs.
                    case SyncType.SENDUSERID:
                        table_name = "";
                        break;

                    case SyncType.DEPARTMENT_ADD:
                        table_name = "DepartmentSyncMap";
                        break;
                    case SyncType.DEPARTMENT_UPDATE:
                        table_name = "DepartmentSyncMap";
                        break;
                    case SyncType.DEPARTMENT_DELETE:
                        table_name = "DepartmentSyncMap";
                        break;

                    case SyncType.GROUPS_ADD:
                        table_name = "GroupSyncMap";
                        break;
                    case SyncType.GROUPS_UPDATE:
                        table_name = "GroupSyncMap";
                        break;
                    case SyncType.GROUPS_DELETE:
                        table_name = "GroupSyncMap";
                        break;

                    case SyncType.TRIGGERS_UPDATE:
                        table_name = "TriggerSyncMap";
                        break;

                    case SyncType.BELLSCHEDULE_ADD:
                        table_name = "BellScheduleSyncMap";
                        break;
                    case SyncType.BELLSCHEDULE_UPDATE:
                        table_name = "BellScheduleSyncMap";
                        break;
                    case SyncType.BELLSCHEDULE_DELETE:
                        table_name = "BellScheduleSyncMap";
                        break;

                    case SyncType.DOORSCHEDULE_ADD:
                        table_name = "DoorScheduleSyncMap";
                        break;
                    case SyncType.DOORSCHEDULE_UPDATE:
                        table_name = "DoorScheduleSyncMap";
                        break;  
                    case SyncType.DOORSCHEDULE_DELETE:
                        table_name = "DoorScheduleSyncMap";
                        break;

                    case SyncType.GENERAL_SETTING:
                        table_name = "";
                        break;

                    // All whole-table kinds share the SyncDBMap table. Their item ID is the queue
                    // row's ID, and that value is used for the SyncDBMap delete as well.
                    case SyncType.USER_SYNC:
                        table_name = "SyncDBMap";
                        break;

                    case SyncType.DEPARTMENT_SYNC:
                        table_name = "SyncDBMap";
                        break;

                    case SyncType.GROUPS_SYNC:
                        table_name = "SyncDBMap";
                        break;

                    case SyncType.DOORSCHEDULE_SYNC:
                        table_name = "SyncDBMap";
                        break;

                    case SyncType.BELLSCHEDULE_SYNC:
                        table_name = "SyncDBMap";
                        break;

                    // These kinds also leave table_name empty, so only TerminalSyncMap rows are
                    // deleted for them.
                    case SyncType.GROUPS_RIGHT_DELETE:
                        break;
                    case SyncType.TRIGGERS_ADD:
                        break;
                    case SyncType.TRIGGERS_DELETE:
                        break;
                    case SyncType.TRIGGERS_SYNC:
                        break;
                    case SyncType.HOLIDAYS_ADD:
                        table_name = "HolidaySyncMap";
                        break;
                    case SyncType.HOLIDAYS_UPDATE:
                        table_name = "HolidaySyncMap";
                        break;
                    case SyncType.HOLIDAYS_DELETE:
                        table_name = "HolidaySyncMap";
                        break;
                    case SyncType.HOLIDAYS_SYNC:
                        break;
                    case SyncType.DELETEFP:
                        break;
                    case SyncType.FIRMWARE:
                        break;
                    case SyncType.REGISTRATION:
                        break;
                    case SyncType.BACKUPDB:
                        break;
                    case SyncType.RESTOREDB:
                        break;
                }

                // Each ID is deleted from the detail table and then from TerminalSyncMap with the
                // same value. This assumes a detail row and its queue row share one ID, as the
                // items built by getSyncInfoObj do for the setting and whole-table kinds. An empty
                // array deletes nothing. All the deletes are committed together.
                pSession.BeginTransaction();
                for (int i = 0; i < pSyncID.Length; i++)
                {
                    // The detail delete is skipped when no table was chosen. The queue delete
                    // below runs for every ID regardless of kind.
                    if (String.IsNullOrEmpty(table_name) == false)
                    {
                        // The ID is written into the HQL text as an integer. For example, with
                        // UserSyncMap and ID 41 the statement is DELETE FROM UserSyncMap WHERE ID
                        // = 41. An ID with no matching row deletes nothing and raises no error.
                        deleteEntryHQL = string.Format("DELETE FROM {0} WHERE ID = {1}", table_name, pSyncID[i]);
                        NHibernate.IQuery qUserEntry = pSession.CreateQuery(deleteEntryHQL);
                        qUserEntry.ExecuteUpdate();
                    }
                    deleteStartsyncHQL = string.Format("DELETE FROM TerminalSyncMap WHERE ID = {0}", pSyncID[i]);
                    NHibernate.IQuery qSmap = pSession.CreateQuery(deleteStartsyncHQL);
                    qSmap.ExecuteUpdate();
                }
                // If any delete throws, Commit is not reached. The catch logs and rethrows, and
                // the session is closed in finally.
                pSession.Transaction.Commit();
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO removeSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }

        /// <summary>
        /// Fills the job for a user add, update or delete. It selects the terminal's UserSyncMap
        /// rows whose Status matches the kind, oldest tm first, and adds each as (row ID, UserID).
        /// The object is modified in place; the ref parameter is never reassigned.
        /// </summary>
        private void getSyncInfoObj_User(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                // The kind is mapped to the Status text stored in the detail table. Any other kind
                // leaves the text empty, and the query then matches only rows whose Status is an
                // empty string.
                switch (pSyncType)
                {
                    case SyncType.USER_ADD:
                        tempStatus = "NEW";
                        break;
                    case SyncType.USER_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.USER_DELETE:
                        tempStatus = "DELETE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                // The status text is placed inside quotes in the HQL, while the terminal ID is
                // bound as a parameter.
                string pQuery = string.Format("FROM UserSyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                // At most Common.MAX_QUERY_RESULT rows are taken, oldest first. Once removeSync
                // deletes them, rows beyond the limit are picked up by a later call, as long as a
                // queue row of this kind is still first.
                query.SetMaxResults(Common.MAX_QUERY_RESULT);
                IList<UserSyncMap> userSync = query.List<UserSyncMap>();

                // When no rows match, the job is turned into NONE and an error is logged. The
                // queue row that selected this kind is not deleted here.
                if (userSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_User() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (UserSyncMap snc in userSync)
                    {
                        // The item ID is the UserSyncMap row ID, which removeSync later deletes.
                        // The data ID is the user identifier the terminal works with.
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.UserID);
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminalSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Builds the SENDUSERID job from the queue table itself. Every queue row of this kind for
        /// the terminal, oldest tm first and capped at Common.MAX_QUERY_RESULT, becomes an item
        /// with an empty data ID.
        /// </summary>
        private void getSyncInfoObj_SendUSerID(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                // tempStatus is never assigned, so the log message below shows empty brackets.
                string tempStatus = "";

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                // The kind's integer value is placed in quotes in the HQL, in the same way
                // getSyncData compares it.
                string pQuery = string.Format("FROM TerminalSyncMap WHERE TerminalID = :terminalID AND syncType = '{0}' order by tm asc", (int)pSyncType);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                query.SetMaxResults(Common.MAX_QUERY_RESULT);
                IList<TerminalSyncMap> userSync = query.List<TerminalSyncMap>();

                if (userSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_User() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (TerminalSyncMap snc in userSync)
                    {
                        // Only the queue row ID is carried. removeSync with SENDUSERID then
                        // deletes just these queue rows, since no detail table is mapped for that
                        // kind.
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, "");
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncInfoObj_SendUSerID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Fills a department job from DepartmentSyncMap by status, oldest tm first, with items of
        /// (row ID, DepartmentID as text). Unlike the user helper, it places no limit on the number
        /// of rows.
        /// </summary>
        private void getSyncInfoObj_Dept(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                switch (pSyncType)
                {
                    case SyncType.DEPARTMENT_ADD:
                        tempStatus = "NEW";
                        break;
                    case SyncType.DEPARTMENT_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.DEPARTMENT_DELETE:
                        tempStatus = "DELETE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                string pQuery = string.Format("FROM DepartmentSyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                IList<DepartmentSyncMap> deptSync = query.List<DepartmentSyncMap>();

                if (deptSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_Dept() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (DepartmentSyncMap snc in deptSync)
                    {
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.DepartmentID.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncInfoObj_Dept() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Fills a group job from GroupSyncMap by status, oldest tm first, with items of (row ID,
        /// GroupID as text) and no row limit.
        /// </summary>
        private void getSyncInfoObj_Groups(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                switch (pSyncType)
                {
                    case SyncType.GROUPS_ADD:
                        tempStatus = "NEW";
                        break;
                    case SyncType.GROUPS_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.GROUPS_DELETE:
                        tempStatus = "DELETE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                string pQuery = string.Format("FROM GroupSyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                IList<GroupSyncMap> grpSync = query.List<GroupSyncMap>();

                if (grpSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_User() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (GroupSyncMap snc in grpSync)
                    {
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.GroupID.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminalSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Fills a trigger job from TriggerSyncMap. Every trigger kind maps to the status "UPDATE",
        /// so the query always selects UPDATE rows whichever of the three kinds is passed.
        /// </summary>
        private void getSyncInfoObj_Trigger(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                switch (pSyncType)
                {
                    case SyncType.TRIGGERS_ADD:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.TRIGGERS_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.TRIGGERS_DELETE:
                        tempStatus = "UPDATE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                string pQuery = string.Format("FROM TriggerSyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                IList<TriggerSyncMap> triggerSync = query.List<TriggerSyncMap>();

                if (triggerSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_Trigger() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (TriggerSyncMap snc in triggerSync)
                    {
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.TriggerID.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminalSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Fills a bell schedule job from BellScheduleSyncMap by status, oldest tm first, with
        /// items of (row ID, BellSchedID as text).
        /// </summary>
        private void getSyncInfoObj_Bell(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                switch (pSyncType)
                {
                    case SyncType.BELLSCHEDULE_ADD:
                        tempStatus = "NEW";
                        break;
                    case SyncType.BELLSCHEDULE_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.BELLSCHEDULE_DELETE:
                        tempStatus = "DELETE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                string pQuery = string.Format("FROM BellScheduleSyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                IList<BellScheduleSyncMap> bellSync = query.List<BellScheduleSyncMap>();

                if (bellSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_Bell() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (BellScheduleSyncMap snc in bellSync)
                    {
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.BellSchedID.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncInfoObj_Bell() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        /// <summary>
        /// Fills a door schedule job from DoorScheduleSyncMap by status.
        /// </summary>
        private void getSyncInfoObj_Door(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                switch (pSyncType)
                {
                    case SyncType.DOORSCHEDULE_ADD:
                        tempStatus = "NEW";
                        break;
                    case SyncType.DOORSCHEDULE_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.DOORSCHEDULE_DELETE:
                        tempStatus = "DELETE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                string pQuery = string.Format("FROM DoorScheduleSyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                IList<DoorScheduleSyncMap> doorSync = query.List<DoorScheduleSyncMap>();

                if (doorSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_Door() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (DoorScheduleSyncMap snc in doorSync)
                    {
                        // The data ID is the detail row's own ID, not a schedule field, so row 12
                        // gives (12, "12").
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.ID.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncInfoObj_Door() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        private void getSyncInfoObj_Holiday(string pTerminalID, SyncType pSyncType, ref SyncInfoObj pSyncObj)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                string tempStatus = "";

                switch (pSyncType)
                {
                    case SyncType.HOLIDAYS_ADD:
                        tempStatus = "NEW";
                        break;
                    case SyncType.HOLIDAYS_UPDATE:
                        tempStatus = "UPDATE";
                        break;
                    case SyncType.HOLIDAYS_DELETE:
                        tempStatus = "DELETE";
                        break;
                }

                pSyncObj.TerminalID = pTerminalID;
                pSyncObj.syncType = pSyncType;

                string pQuery = string.Format("FROM HolidaySyncMap WHERE terminalID = :terminalID AND Status = '{0}' order by tm asc", tempStatus);
                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pTerminalID);

                IList<HolidaySyncMap> doorSync = query.List<HolidaySyncMap>();

                if (doorSync.Count == 0)
                { // there could be something wrong in this case
                    pSyncObj.syncType = SyncType.NONE;
                    BaseDAO.Log.Error(string.Format("TerminalDAO getSyncInfoObj_Holiday() ERROR: Did not find any sync items[{0}] in the user sync table", tempStatus));
                }
                else
                {
                    foreach (HolidaySyncMap snc in doorSync)
                    {
                        pSyncObj.addSyncItemaIDandDataID(snc.ID, snc.holidayID.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getSyncInfoObj_Holiday() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }


        ///////////////////////////////////////////////////////////////////////////////////////////
        public void AddTerminal(TerminalMap term)
        {
            // Saves a new terminal in its own transaction. A failed Save or Commit is rolled back
            // and rethrown to the outer catch, which logs it once and rethrows it again.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                using (var txn = pSession.BeginTransaction())
                {
                    try
                    {
                        pSession.Save(term);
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
                Log.Error("TerminalDAO AddTerminal() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                pSession.Close();
            }
        }

        /// <summary>
        /// Updates the terminal first, in a separate session and transaction. When pSync is true it
        /// then queues a GENERAL_SETTING job for that terminal, so the terminal later receives an
        /// item whose IDs are the new queue row's ID.
        /// </summary>
        public void UpdateTerminal(TerminalMap pTerm, bool pSync)
        {
            UpdateTerminal(pTerm);

            if (pSync)
            {
                NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
                try
                {
                    // The queue time stamp is taken in UTC, the same as the time stamps written by
                    // SyncMergeRegistrationPackage.
                    DateTime saveTime = DateTime.Now.ToUniversalTime();
                    TerminalSyncMap pTermSync = new TerminalSyncMap(pTerm.TerminalID, SyncType.GENERAL_SETTING, saveTime);
                    // The queue row is saved in a fresh session without beginning a transaction.
                    // This is unlike the other write methods, which commit explicitly.
                    pSession.Save(pTermSync);
                    // Close sits inside the try and there is no finally here, so it is reached
                    // only when Save succeeds. The catch rethrows without logging.
                    pSession.Close();
                }
                catch (Exception pEx) { throw pEx; }
            }
        }

        /// <summary>
        /// Writes the detached terminal object back through Update inside a transaction. It is
        /// rolled back and rethrown on failure, and logged by the outer catch.
        /// </summary>
        public void UpdateTerminal(TerminalMap term)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                using (var txn = pSession.BeginTransaction())
                {
                    try
                    {
                        pSession.Update(term);
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }

                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO UpdateTerminal() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }

        /// <summary>
        /// Deletes the given terminal entity in a transaction. This removes only the TerminalMap
        /// row; nothing here touches that terminal's queue or detail rows.
        /// </summary>
        public void DeleteTerminal(TerminalMap term)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                using (var txn = pSession.BeginTransaction())
                {
                    try
                    {
                        pSession.Delete(term);
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }

                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO DeleteTerminal() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }

        /// <summary>
        /// Deletes one queue row by entity, unlike removeSync, which deletes by ID and also clears
        /// the detail table.
        /// </summary>
        public void deleteSyncData(TerminalSyncMap termsync)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                using (var txn = pSession.BeginTransaction())
                {
                    try
                    {
                        pSession.Delete(termsync);
                        pSession.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        pSession.Transaction.Rollback();
                        throw ex;
                    }

                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO deleteSyncData() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }

        //this is for registration use
        public void InitRID(int uid)
        {
            // Reads the highest existing ID for each table before changing anything, so all RID
            // values come from the same starting point. Each helper DAO is built on this
            // instance's factory and disposed right after use.
            DepartmentDAO dao = new DepartmentDAO(m_SessionFactory);
            int deptID = dao.getDepartmentLastID();
            dao.Dispose();
            Log.Info(string.Format("deptID : {0}", deptID));

            GroupDAO gao = new GroupDAO(m_SessionFactory);
            int grpID = gao.getGroupsLastID();
            Log.Info(string.Format("groupID : {0}", grpID));
            int grpRightID = gao.getAccessRightsLastID();
            gao.Dispose();

            HolidayDAO hdao = new HolidayDAO(m_SessionFactory);
            int holidayid = hdao.getHolidayLastID();
            hdao.Dispose();

            BellScheduleDAO bdao = new BellScheduleDAO(m_SessionFactory);
            int belld = bdao.getLastBellScheduleID();
            bdao.Dispose();

            // Each updateRID call uses its own session and transaction. If a later call fails, the
            // earlier RID values stay stored. A table type with no RIDMap row is skipped without
            // error.
            updateRID("USER", uid);
            updateRID("DEPARTMENT", deptID);
            updateRID("GROUPS", grpID);
            updateRID("GROUPS_RIGHT", grpRightID);
            updateRID("HOLIDAY", holidayid);
            updateRID("BELLSCHEDULE", belld);

            // Every TerminalUserUIDMap row gets Unique_ID set to uid, whichever terminal it
            // belongs to.
            updateAllTerminalUID(uid);
            
        }
        //this is for registration use
        public void ResetAllRIDCounters()
        {
            // Sets RID to 0 on every RIDMap row in one bulk HQL update. No transaction is begun
            // around it.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                string hqlUpdate = "UPDATE RIDMap SET RID = 0 ";
                NHibernate.IQuery q = pSession.CreateQuery(hqlUpdate);
                q.ExecuteUpdate();
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO ResetAllRIDCounters() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        //this is for registration use
        public void CleanUpTerminalDoorSchedule(string terminalID)
        {
            // Removes all DoorScheduleMap rows for the terminal, loading them and deleting them
            // one by one inside a single transaction.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                using (var txn = pSession.BeginTransaction())
                {
                    NHibernate.IQuery query = pSession.CreateQuery("FROM DoorScheduleMap WHERE TerminalID = :terminalID");
                    query.SetString("terminalID", terminalID);
                    IList<DoorScheduleMap> doorScheds = query.List<DoorScheduleMap>();

                    // When the terminal has no door schedules, the using block disposes the
                    // transaction without a commit, and nothing is written.
                    if (doorScheds.Count > 0)
                    {
                        try
                        {
                            foreach (DoorScheduleMap doorSched in doorScheds)
                            {
                                pSession.Delete(doorSched);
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
            catch (Exception e)
            {
                Log.Error("TerminalDAO CleanUpTerminalDoorSchedule() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        //this is for registration use
        public void UnSync(string terminalID, SyncType stype, DateTime time_stamp)
        {
            // Deletes the terminal's queue rows of one kind whose time stamp is strictly older
            // than time_stamp, all in one transaction.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            string myTimeStamp = "";
            try
            {
                // The time stamp is formatted with 24-hour time and a fixed dash separator, then
                // compared as a quoted literal. Fractions of a second are dropped, so a row
                // stamped within the same second as time_stamp is kept.
                myTimeStamp = time_stamp.ToString("yyyy'-'MM'-'dd HH:mm:ss");

                NHibernate.IQuery query = pSession.CreateQuery(string.Format("FROM TerminalSyncMap WHERE terminalID = :terminalID and synctype={0} and tm<'{1}'", (int)stype, myTimeStamp));
                query.SetString("terminalID", terminalID);
                IList<TerminalSyncMap> sync_entries = query.List<TerminalSyncMap>();
                // Rows are loaded first and then deleted one at a time. When none match, no
                // transaction is started.
                if (sync_entries.Count > 0)
                {
                    using (var txn = pSession.BeginTransaction())
                    {
                        try
                        {
                            foreach (TerminalSyncMap entry in sync_entries)
                            {
                                pSession.Delete(entry);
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
            catch (Exception e)
            {
                Log.Error("TerminalDAO UnSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        //this is for registration use
        public void UnSync(string terminalID, SyncType stype)
        {
            // Deletes every queue row of one kind for the terminal, whatever its time stamp, in
            // one transaction.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                NHibernate.IQuery query = pSession.CreateQuery(string.Format("FROM TerminalSyncMap WHERE terminalID = :terminalID and synctype={0}", (int)stype));
                query.SetString("terminalID", terminalID);
                IList<TerminalSyncMap> sync_entries = query.List<TerminalSyncMap>();
                if (sync_entries.Count > 0)
                {
                    using (var txn = pSession.BeginTransaction())
                    {
                        try
                        {
                            foreach (TerminalSyncMap entry in sync_entries)
                            {
                                pSession.Delete(entry);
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
            catch (Exception e)
            {
                Log.Error("TerminalDAO UnSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }


        //this is for registration use
        private void updateRID(string table_type, int val)
        {
            // Sets RID to val on the RIDMap row whose table_type matches, for example
            // "GROUPS_RIGHT".
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                NHibernate.IQuery query = pSession.CreateQuery("FROM RIDMap WHERE table_type = :tableType");
                query.SetString("tableType", table_type);
                // Only the first matching row is loaded and updated. Any further rows with the
                // same table_type keep their old RID.
                query.SetMaxResults(1);
                IList<RIDMap> RIDMaps = query.List<RIDMap>();

                // When no row matches, nothing is inserted and no error is raised.
                if (RIDMaps.Count > 0)
                {
                    using (var txn = pSession.BeginTransaction())
                    {
                        try
                        {
                            RIDMap ridMapping = RIDMaps[0];
                            ridMapping.RID = val;
                            pSession.Update(ridMapping);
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
            catch (Exception e)
            {
                Log.Error("TerminalDAO updateRID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
        //this is for registration use
        private void updateAllTerminalUID(int val)
        {
            // Sets Unique_ID to val on every TerminalUserUIDMap row in one bulk HQL update, with
            // no terminal filter and no explicit transaction.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                string hqlUpdate = string.Format("UPDATE TerminalUserUIDMap  SET Unique_ID = {0}", val);

                NHibernate.IQuery q = pSession.CreateQuery(hqlUpdate);
                q.ExecuteUpdate();
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO updateRID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        public IList<TerminalMap> getTerminals()
        {
            // Returns every TerminalMap row. The list is loaded fully before the session is
            // closed.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            IList<TerminalMap> terminals = new List<TerminalMap>();

            try
            {
                NHibernate.IQuery query = pSession.CreateQuery("FROM TerminalMap");
                terminals = query.List<TerminalMap>();
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminals() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return terminals;

        }
        /// <summary>
        /// Returns the first terminal with the given TerminalID, or null when there is none. With
        /// duplicate IDs, which row is first is not fixed, because the query has no ORDER BY.
        /// </summary>
        public TerminalMap getTerminalByTerminalID(string pTerminalID)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            try
            {
                NHibernate.IQuery query = pSession.CreateQuery("FROM TerminalMap WHERE TerminalID = :terminalID");
                query.SetString("terminalID", pTerminalID);
                IList<TerminalMap> terminals = query.List<TerminalMap>();

                if (terminals.Count > 0)
                {
                    return terminals[0];
                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminalByTerminalID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return null;

        }

        /// <summary>
        /// Reports whether any terminal has the given group name. It loads the matching rows to
        /// check, rather than counting them.
        /// </summary>
        public Boolean IsTerminalGroupAttached(string pTerminalGroup)
        {
            bool bRetVal = false;
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                NHibernate.IQuery query = pSession.CreateQuery("FROM TerminalMap WHERE TerminalGroup = :terminalGroup");
                query.SetString("terminalGroup", pTerminalGroup);
                IList<TerminalMap> terminaldev = query.List<TerminalMap>();

                if (terminaldev.Count > 0)
                {
                    bRetVal = true;
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO IsTerminalGroupAttached() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return bRetVal;

        }
        /// <summary>
        /// Checks by numeric group ID, which is written into the HQL as an integer. True when at
        /// least one terminal has it.
        /// </summary>
        public Boolean IsTerminalGroupAttached(int pTerminalGroupID)
        {
            bool bRetVal = false;
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            string sqlQuery = "";
            try
            {
                sqlQuery = string.Format("FROM TerminalMap WHERE TerminalGroupID = {0}", pTerminalGroupID);
                NHibernate.IQuery query = pSession.CreateQuery(sqlQuery);

                IList<TerminalMap> terminaldev = query.List<TerminalMap>();

                if (terminaldev.Count > 0)
                {
                    bRetVal = true;
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO IsTerminalGroupAttached(int) ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return bRetVal;

        }
        /// <summary>
        /// True when at least one terminal has this TerminalID; otherwise false, which is returned
        /// after the session is closed.
        /// </summary>
        public Boolean TerminalExists(string pTerminalID)
        {
            NHibernate.ISession pSession;
            NHibernate.IQuery query;

            IList<TerminalMap> terminaldev = null;

            pSession = this.m_SessionFactory.OpenSession();
            try
            {
                query = pSession.CreateQuery("FROM TerminalMap WHERE TerminalID = :terminalID");
                query.SetString("terminalID", pTerminalID);
                terminaldev = query.List<TerminalMap>();

                if (terminaldev.Count >= 1)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO TerminalExists() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                // Only clears the local reference; the returned value is already decided at this
                // point.
                terminaldev = null;
                pSession.Close();
            }

            return false;
        }

        /// <summary>
        /// True when the terminal has at least one queue row of any kind, including kinds that
        /// getSyncInfoObj would turn into NONE.
        /// </summary>
        public Boolean PendingSync(string pterminalSN)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            string pQuery;
            Boolean retVal = false;

            try
            {

                pQuery = "FROM TerminalSyncMap WHERE TerminalID = :terminalID ";

                NHibernate.IQuery query = pSession.CreateQuery(pQuery);
                query.SetString("terminalID", pterminalSN);

                IList<TerminalSyncMap> syncEntries = query.List<TerminalSyncMap>();

                if (syncEntries.Count > 0)
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO PendingSync() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return retVal;
        }
        ///////////////////////////////////////////////////////////////////////////////////////////

        public int TerminalCount()
        {
            // Returns the number of terminals.
            int ret = 0;
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            try
            {
                // Convert.ToInt32 converts the boxed count whatever its integer type, and throws
                // OverflowException if the count exceeds Int32.MaxValue.
                ret = Convert.ToInt32(pSession.CreateQuery("select count(*) from TerminalMap").UniqueResult());
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO TerminalCount() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return ret;
        }
        ///////////////////////////////////////////////////////////////////////////////////////////
        public string getTerminalTimeZone(string pterminalSN)
        {
            // Finds the terminal by ID and returns its group's time zone. "NO TIMEZONE" is
            // returned when the terminal does not exist.
            NHibernate.ISession pSession;
            NHibernate.IQuery query;

            IList<TerminalMap> terminals = null;

            pSession = this.m_SessionFactory.OpenSession();

            string rVal = "NO TIMEZONE";

            try
            {
                query = pSession.CreateQuery("FROM TerminalMap WHERE TerminalID = :terminalID");
                query.SetString("terminalID", pterminalSN);
                terminals = query.List<TerminalMap>();

                if (terminals.Count >= 1)
                {
                    // The open session is passed in so the settings query runs in the same
                    // session. The helper does not close it.
                    rVal = this._getTerminalTimeZone(terminals[0], pSession);
                }

            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminalTimeZone() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return rVal;
        }
        /// <summary>
        /// Looks up the time zone for a terminal object the caller already has, in a new session
        /// that is closed here.
        /// </summary>
        public string getTerminalTimeZone(TerminalMap pTerminal)
        {
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();
            string rVal = "";
            try
            {
                rVal = this._getTerminalTimeZone(pTerminal, pSession);
            }
            catch (Exception e)
            {
                Log.Error("TerminalDAO getTerminalTimeZone() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }

            return rVal;
        }
        /// <summary>
        /// Uses the caller's session and leaves closing it to the caller. The settings row is
        /// matched by the terminal's group name text, and the first match's timezone is returned.
        /// When nothing matches, the initial value of TerminalTimeZone is returned.
        /// </summary>
        private string _getTerminalTimeZone(TerminalMap pTerminal, NHibernate.ISession pSession)
        {
            NHibernate.IQuery query;
            string TerminalTimeZone = "NO TIMSEZONE";
            try
            {
                //get terminal info
                string termgrp = pTerminal.TerminalGroup;

                query = pSession.CreateQuery("FROM TerminalSettingsMap WHERE Terminal_Group = :terminalGroup");
                query.SetString("terminalGroup", termgrp);
                IList<TerminalSettingsMap> termSettings = query.List<TerminalSettingsMap>();

                if (termSettings.Count > 0)
                {
                    TerminalTimeZone = termSettings[0].timezone;
                    return TerminalTimeZone;
                }

            }
            catch (Exception ex)
            {
                Log.Error("TerminalDAO _getTerminalTimeZone() ERROR:" + ex.ToString());
                throw ex;
            }
            return TerminalTimeZone;
        }

        //this is for registration use
        public void InitRIDMerging(int uid)
        {
            // Reads the last user ID through UserDAO into deptID, then sets every
            // TerminalUserUIDMap row's Unique_ID to that value. RIDMap is not touched here, unlike
            // InitRID, and the uid argument is not used.
            UserDAO dao = new UserDAO(m_SessionFactory);
            int deptID = dao.GetUserLastID();
            dao.Dispose();
            Log.Info(string.Format("deptID : {0}", deptID));

            updateAllTerminalUID(deptID);
        }

        public void SyncMergeRegistrationPackage()
        {
            // Queues one DEPARTMENT_SYNC job for every terminal, so that each terminal's next
            // getSyncInfoObj call may return a whole-table department item once earlier queue rows
            // are removed.
            NHibernate.ISession pSession = this.m_SessionFactory.OpenSession();

            List<TerminalSyncMap> syncList = new List<TerminalSyncMap>();
            // One UTC time stamp is shared by all the new queue rows.
            DateTime timeNow = DateTime.Now.ToUniversalTime();
            try
            {
                IList<TerminalMap> terminals = null;

                // The terminals are loaded through the inherited RetrieveAll, apart from pSession;
                // pSession is used only for the saves below.
                terminals = this.RetrieveAll<TerminalMap>(SessionAction.BeginAndEnd);

                foreach (TerminalMap terminal in terminals)
                {
                    syncList.Add(new TerminalSyncMap(terminal.TerminalID, SyncType.DEPARTMENT_SYNC, timeNow));
                }

                // All queue rows are saved in one transaction. If any Save throws, Commit is not
                // reached, and the catch logs and rethrows.
                using (var txn = pSession.BeginTransaction())
                {
                    for (int x = 0; x < syncList.Count; x++)
                    {
                        pSession.Save(syncList[x]);
                        int id = syncList[x].ID;
                    }
                    pSession.Transaction.Commit();
                }
            }
            catch (Exception e)
            {
                Log.Error("SyncMergeRegistrationPackage() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                pSession.Close();
            }
        }
    }
}
