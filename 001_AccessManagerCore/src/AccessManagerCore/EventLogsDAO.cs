/*
 * Reads and writes event log records, plus the terminal settings, department and auto log tables,
 * through NHibernate. Each constructor opens one session into m_Session; the filtered search and
 * count methods and getLogwithNoSearchOption run their HQL on that shared session and never close
 * it, while most other methods open their own session from m_SessionFactory and close it in
 * finally. Search methods build a WHERE clause from conditions that fall back to '1=1' when a
 * filter is off, then bind values through SetEventLogsCriteriaParameters or
 * SetSearchOptionParameters, so each list method and its count method must keep matching clauses.
 * Inserts run in a transaction that is rolled back on failure. Most methods that catch errors log
 * them through Log.Error and rethrow; getDefaultAgentServerSettings instead returns null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NHibernate;
using NHibernate.Criterion;

namespace AccessManagerCore
{
    public class EventLogsDAO : BaseDAO
    {
        /// <summary>
        /// Takes a session factory from the caller and opens one session at once into m_Session.
        /// The search and count methods reuse that session and nothing here closes it, while the
        /// other query methods open and close their own sessions from m_SessionFactory.
        /// </summary>
        public EventLogsDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Only the wrapper's SessionFactory is read; a new session is opened from it, as in the
        /// factory constructor.
        /// </summary>
        public EventLogsDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }

        /// <summary>
        /// Builds a factory through nHibernateSession.getNewInstance with
        /// Common.DB_DEFAULT_TIMEOUT, then opens the shared session as the other constructors do.
        /// </summary>
        public EventLogsDAO()
        {
            nHibernateSession nses = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_SessionFactory = nses.SessionFactory;
            m_Session = m_SessionFactory.OpenSession();
        }
        /**
         * CRUD Operations on AccessLogs 
         */

        public void Save(EventLogsMap evt)
        {
            // Opens a short-lived session just for this write and closes it in finally, so the
            // shared m_Session is not touched.
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                // The insert and the commit run inside one transaction. If either throws, the
                // inner catch rolls back before the exception moves to the outer catch, which logs
                // it once and rethrows it to the caller.
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(evt);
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
                Log.Error("EventLogsDAO Save() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }
        }
        /***
         * SELECTS
         */
        /***
         * Checks if the event log exists 
         * Please note that only UserID, TerminalSN and TimeStamps are part of the search
         */
        public bool IsExist(EventLogsMap evt)
        {
            // Uses its own session, which the finally block closes on every path, including the
            // early return of true.
            ISession session = m_SessionFactory.OpenSession();

            try
            {
                ICriteria crit = session.CreateCriteria<EventLogsMap>();
                crit.Add(Expression.Eq("UserID", evt.UserID));
                crit.Add(Expression.Eq("TerminalSN", evt.TerminalSN));
                // TimeStamps is compared for exact equality with evt.TimeStamps.
                crit.Add(Expression.Eq("TimeStamps", evt.TimeStamps));
                
                IList<EventLogsMap> evtlist = crit.List<EventLogsMap>();
                // Any match returns true at once; the finally block still closes the session.
                if (evtlist.Count > 0) return true;
            }
            catch (Exception e)
            {
                // This fallback runs only when the Criteria query throws. It repeats the match in
                // HQL, turning the timestamp into text and back through the database's
                // to_timestamp function.
                try
                {
                    // The .NET format gives year/month/day and 24-hour time to whole seconds, and
                    // the to_timestamp pattern must describe the same layout. Any fraction of a
                    // second in evt.TimeStamps is dropped, so this path compares at whole-second
                    // precision.
                    var query = session.CreateQuery(string.Format("FROM EventLogsMap WHERE UserID = :userID and TerminalSN = :terminalSN and Timestamps =to_timestamp('{0:yyyy/MM/dd HH:mm:ss}', 'yyyy/mm/dd hh24:mi:ss')", evt.TimeStamps));
                    query.SetParameter("userID", evt.UserID);
                    query.SetParameter("terminalSN", evt.TerminalSN);
                    IList<EventLogsMap> evtlist = query.List<EventLogsMap>();
                  
                    if (evtlist.Count > 0)
                    {
                        return true;
                    }
                }
                catch (Exception x)
                {
                    // If the fallback also fails, the second error is the one logged, but the
                    // first exception e is the one rethrown.
                    Log.Error("EventLogsDAO IsExist() ERROR:" + x.ToString());
                    throw e;
                }
      


            }
            finally
            {
                session.Close();
            }

            // Reached when neither query found a row.
            return false;
        }

        /// <summary>
        /// Looks up terminal settings by agent_server_ip and returns magic_str from the first row.
        /// Because the query has no ORDER BY, the row picked from several matches depends on
        /// database order. Returns null and logs when nothing matches; query errors are logged and
        /// rethrown.
        /// </summary>
        public string getMagicString(string serverIP)
        {
            string magicString = null;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // The transaction wraps only a read and is never committed; it ends when the using
                // block disposes it.
                using (ITransaction transaction = session.BeginTransaction())
                {
                    var query = session.CreateQuery("FROM TerminalSettingsMap WHERE agent_server_ip = :serverIP");
                    query.SetParameter("serverIP", serverIP);
                    IList<TerminalSettingsMap> list = query.List<TerminalSettingsMap>();
                    if (list.Count > 0)
                    {
                        magicString = list[0].magic_str;
                    }
                    else
                    {
                        magicString = null;
                        Log.Error("No terminal settings found , no magic string");
                    }

                }
            }
            catch (Exception e)
            {
                magicString = null;
                Log.Error("EventLogsDAO getMagicString(string serverIP) ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return magicString;
        }

        /// <summary>
        /// Purpose: get Agent Server setting based on server IP
        /// Inputs:
        //  --serverIP the agent server's IP
        /// </summary>
        public TerminalSettingsMap getAgentServerSettings(string serverIP)
        {
            // Returns the whole first TerminalSettingsMap row whose agent or access server IP
            // equals serverIP, or null with an error log when none does.
            TerminalSettingsMap settingsmap = null;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    // The single :serverIP placeholder appears twice, so one SetParameter call
                    // binds both comparisons.
                    String str_Query = "FROM TerminalSettingsMap WHERE agent_server_ip = :serverIP OR access_server_ip = :serverIP";
                    var query = session.CreateQuery(str_Query);
                    query.SetParameter("serverIP", serverIP);
                    IList<TerminalSettingsMap> list = query.List<TerminalSettingsMap>();
                    if (list.Count > 0)
                    {
                        settingsmap = list[0];
                    }
                    else
                    {
                        settingsmap = null;
                        Log.Error("No terminal settings found");
                    }

                }
            }
            catch (Exception e)
            {
                settingsmap = null;
                Log.Error("EventLogsDAO getServerSettings(string serverIP) ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return settingsmap;

        }

        /// <summary>
        /// Picks the settings row with the lowest Terminal_GroupID as the default. Unlike the
        /// lookups above, a query error is logged but not rethrown, so callers get null both for an
        /// empty table and for a failure.
        /// </summary>
        public TerminalSettingsMap getDefaultAgentServerSettings()
        {
            TerminalSettingsMap settingsmap = null;
            ISession session = m_SessionFactory.OpenSession();
            
            try
            {
                string strQuery = "FROM TerminalSettingsMap ORDER BY Terminal_GroupID";
                var query = session.CreateQuery(strQuery);
                IList<TerminalSettingsMap> list = query.List<TerminalSettingsMap>();
                if (list.Count > 0)
                {
                    settingsmap = list[0];
                }
                else
                {
                    settingsmap = null;
                    Log.Error("No terminal settings found");
                }


            }
            catch (Exception e)
            {
                settingsmap = null;
                Log.Error("getDefaultAgentServerSettings : " + e.ToString());
            }
            finally
            {

                session.Close();

            }
            return settingsmap;


        }

        /// <summary>
        /// Maps a user to department names in two steps. It reads the user's UserDeptMap rows, then
        /// runs one DepartmentMap query per row, so the number of queries grows with the user's
        /// department count.
        /// </summary>
        public IList<string> getDepartmentNameList(string userID)
        {
            
            IList<string> deptNameList = new List<string>();
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    var query = session.CreateQuery("FROM UserDeptMap WHERE User_ID = :userID");
                    query.SetParameter("userID", userID);
                    IList<UserDeptMap> listUserDept = query.List<UserDeptMap>();

                    // A user with no UserDeptMap rows yields null, not an empty list. A user whose
                    // rows all point at missing departments yields an empty list.
                    if (listUserDept.Count > 0)
                    {
                        for (int tmp = 0; tmp < listUserDept.Count; tmp++)
                        {
                            int deptID = listUserDept[tmp].DeptID;
                            // deptID is an int, so it is written into the query text as a plain
                            // number.
                            var queryDep = session.CreateQuery("FROM DepartmentMap WHERE DepartmentID=" + deptID);
                            IList<DepartmentMap> department = queryDep.List<DepartmentMap>();

                            // Department IDs with no DepartmentMap row are skipped without
                            // logging. For example, rows pointing at departments 3 and 7, where
                            // only 3 exists, give a one-name list.
                            if (department.Count > 0)
                            {
                                deptNameList.Add(department[0].DepartmentName);
                            }
                           
                        }
                    }                   
                     else
                        {
                            deptNameList = null;
                            Log.Error("No user found , no department can be assigned");
                        }

                }
            }
            catch (Exception e)
            {
                // The list is set to null here, but the rethrow means that null never reaches the
                // caller.
                deptNameList = null;
                Log.Error("EventLogsDAO getDepartmentName(string userID) ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return deptNameList;

        }

        /// <summary>
        /// Builds and runs a paged, sorted HQL search over event logs from a getEventLogsCriteria,
        /// on the shared m_Session, which it does not close. getEventLogsCount builds the same
        /// WHERE clause, so a filter added here needs the same change there and a matching binding
        /// in SetEventLogsCriteriaParameters.
        /// </summary>
        public IList<EventLogsMap> getEventLogs(getEventLogsCriteria pCriteria)
        {
            IList<EventLogsMap> evtlist = new List<EventLogsMap>();
            ISession session = m_Session;
            try
            {

                #region "Criteria building"
                // Each filter starts as the always-true '1=1', so all ten conditions can be joined
                // with AND unconditionally; a set flag swaps in the real condition with a named
                // placeholder.
                string strLastName = "1=1";
                if (pCriteria.hasLastName)
                {
                    strLastName = "log.UserMap.LastName like :lastName";
                }

                string strFirstName = "1=1";
                if (pCriteria.hasFirstName)
                {
                    strFirstName = "log.UserMap.FirstName like :firstName";
                }

                string strUserID = "1=1";
                // An exact user ID wins over a partial one when both flags are set. Both forms use
                // the same :userID placeholder, and SetEventLogsCriteriaParameters follows the
                // same precedence when binding it.
                if (pCriteria.hasUserID)
                {
                    strUserID = "log.UserID = :userID";
                }
                else if (pCriteria.hasPartialUserID)
                {
                    strUserID = "log.UserID like :userID";
                }

                string strTerminalSN = "1=1";
                if (pCriteria.hasTerminalID)
                {
                    strTerminalSN = "log.TerminalSN like :terminalSN";
                }
                else
                {
                    strTerminalSN = "1=1";
                }

                string strDepartment = "1=1";
                if (pCriteria.hasDeptID)
                {
                    // departmentIDField is formatted into the text rather than bound. The
                    // condition refers to the usrDept alias, which exists only in the joined FROM
                    // clause chosen below when hasDeptID is set.
                    strDepartment = string.Format("usrDept.DeptID={0}", pCriteria.departmentIDField);
                }

                string strEvent = "1=1";
                if (pCriteria.hasEventID)
                {
                    strEvent = "log.EventID like :eventID";
                }

                string strDateTimeRange = "1=1";
                if (pCriteria.hasDate)
                {
                    // useUTCTime chooses which column the range applies to, TimeStamps or
                    // LocalTimeStamps. BETWEEN includes both StartTime and EndTime.
                    if (pCriteria.useUTCTime)
                    {
                        strDateTimeRange = "log.TimeStamps between :startTime AND :endTime";
                    }
                    else
                    {
                        strDateTimeRange = "log.LocalTimeStamps between :startTime AND :endTime";
                    }

                }

                string strLogID = "1=1";
                if (pCriteria.hasLogID)
                {
                    string strQuantifer = pCriteria.getLogIDQuantifer();
                    // The text from getLogIDQuantifer goes straight after 'log.ID ' and directly
                    // before the LogID value, with no space between them, and is not bound as a
                    // parameter.
                    strLogID = string.Format("log.ID {0}{1}", strQuantifer, pCriteria.LogID);
                }

                string strAccessMethod = "1=1";
                if (pCriteria.hasAccessMethod)
                {
                    strAccessMethod = "log.AccessMethod like :accessMethod";

                }

                string strAccessRemark = "1=1";
                if (pCriteria.hasAccessRemark)
                {
                    strAccessRemark = "log.Remarks like :accessRemark";

                }
                #endregion


                #region "Sort expression"
                string strSortExpression = "";
                // The enum member name of SortByDirection becomes the direction keyword in the HQL
                // text.
                string strSortDirection = pCriteria.SortByDirection.ToString();

                switch(pCriteria.SortByField)
                {
                    case SORTEXPRESSIOM.FIRSTNAME:
                        strSortExpression = string.Format(" Order by log.UserMap.FirstName {0}", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.LASTNAME:
                        strSortExpression = string.Format(" Order by log.UserMap.LastName {0} ", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.LOGID:
                        strSortExpression = string.Format(" Order by log.ID {0}", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.TERMINALSN:
                         strSortExpression = string.Format(" Order by log.TerminalSN {0}", strSortDirection);
                         break;
                    case SORTEXPRESSIOM.TERMINALNAME:
                        strSortExpression = string.Format(" Order by log.TerminalMap.TerminalName {0}", strSortDirection);
                         break;
                    case SORTEXPRESSIOM.USERID:
                        strSortExpression = string.Format(" Order by log.UserID {0}", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.TIMESTAMPS:
                        strSortExpression = string.Format(" Order by log.TimeStamps {0}", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.LOCALTIMESTAMPS:
                        strSortExpression = string.Format(" Order by log.LocalTimeStamps {0}", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.EVENTID:
                        strSortExpression = string.Format(" Order by log.EventID {0}", strSortDirection);
                        break;
                    case SORTEXPRESSIOM.DEPTID:
                        strSortExpression = string.Format(" Order by usrDept.DeptID {0}", strSortDirection);
                        break;

                    // Any SortByField not listed falls back to LocalTimeStamps, the same column
                    // getLogwithNoSearchOption sorts by.
                    default:
                        strSortExpression = string.Format(" Order by log.LocalTimeStamps {0}", strSortDirection);
                        break;
                }
                #endregion


                #region "Query statement building"
                string strQuery;
                // The joined FROM is needed both to filter and to sort by department, since
                // usrDept is referenced in either case. Otherwise the plain FROM avoids the joins.
                if (pCriteria.hasDeptID)
                {
                    strQuery = "FROM EventLogsMap log LEFT JOIN log.UserMap usr LEFT JOIN usr.UserDeptMap usrDept ";
                }
                else if (pCriteria.SortByField == SORTEXPRESSIOM.DEPTID)//but no department search
                {
                    strQuery = "FROM EventLogsMap log LEFT JOIN log.UserMap usr LEFT JOIN usr.UserDeptMap usrDept ";

                }
                else
                {
                    strQuery = "FROM EventLogsMap log  ";
                }

                // Placeholders 0 to 9 are the filters. Placeholder 10 is the ORDER BY fragment,
                // appended after the last condition without AND.
                string strQueryCriteria = string.Format
                    (" WHERE {0} AND {1} AND {2} AND {3} AND {4} AND {5} AND {6} AND {7} AND {8} AND {9} {10} ",
                                    strLastName, 
                                    strFirstName, 
                                    strUserID, 
                                    strTerminalSN, 
                                    strDepartment, 
                                    strEvent, 
                                    strDateTimeRange,
                                    strLogID,
                                    strAccessMethod,
                                    strAccessRemark  ,
                                    strSortExpression);

                strQuery += strQueryCriteria;
                #endregion

                IQuery query = session.CreateQuery(strQuery);
                SetEventLogsCriteriaParameters(query, pCriteria);

                // The date placeholders are bound here rather than in
                // SetEventLogsCriteriaParameters, so any caller of that helper with a date filter
                // has to bind them itself.
                if (pCriteria.hasDate)
                {
                    query.SetParameter("startTime", pCriteria.StartTime);
                    query.SetParameter("endTime", pCriteria.EndTime);
                }
                // pageIndex is passed to SetFirstResult, so it is a row offset, not a page number.
                // For example, pageSize 50 and pageIndex 100 return rows 101 to 150 of the sorted
                // result.
                if (pCriteria.hasPageSize)
                {
                    query.SetMaxResults(pCriteria.pageSize);
                }
                if(pCriteria.hasPageIndex)
                {
                    query.SetFirstResult(pCriteria.pageIndex);
                }

                IList<object> list1 = null;
                IList<EventLogsMap> list2 = null;
                // With joins and no select clause, each result row is an object array holding the
                // log, user and department entities, and element 0 is the log. The test must match
                // the one that chose the joined FROM clause above.
                if (pCriteria.hasDeptID || pCriteria.SortByField == SORTEXPRESSIOM.DEPTID)
                {
                    list1 = query.List<object>();
                    foreach (object[] objects in list1)
                    {
                        evtlist.Add((EventLogsMap)objects[0]);
                    }
                }
                else
                {
                    // Without joins, the query returns log entities directly.
                    list2 = query.List<EventLogsMap>();
                    evtlist = (List<EventLogsMap>)list2;
                }

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getEventLogs() ERROR:" + e.ToString());
                throw e;
            }
            return evtlist;

        }
        /// <summary>
        /// To get the count of logs , currently a simplied version of getEventLogs
        /// </summary>
        /// <param name="pCriteria"></param>
        /// <returns></returns>
        public int getEventLogsCount(getEventLogsCriteria pCriteria)
        {
            // Counts the rows getEventLogs would match before paging: same filter clauses and
            // bindings, but no sort and no SetMaxResults or SetFirstResult. It joins only when
            // hasDeptID is set, so sorting by department in the list query does not change the
            // FROM clause here.
            int evtlist = 0;
            ISession session = m_Session;
            try
            {
                #region "Search Criteria"
                string strLastName = "1=1";
                if (pCriteria.hasLastName)
                {
                    strLastName = "log.UserMap.LastName like :lastName";
                }

                string strFirstName = "1=1";
                if (pCriteria.hasFirstName)
                {
                    strFirstName = "log.UserMap.FirstName like :firstName";
                }

                string strUserID = "1=1";
                if (pCriteria.hasUserID)
                {
                    strUserID = "log.UserID = :userID";
                }
                else if (pCriteria.hasPartialUserID)
                {
                    strUserID = "log.UserID like :userID";
                }

                string strTerminalSN = "1=1";
                if (pCriteria.hasTerminalID)
                {
                    strTerminalSN = "log.TerminalSN like :terminalSN";
                }
                else
                {
                    strTerminalSN = "1=1";
                }

                string strDepartment = "1=1";
                if (pCriteria.hasDeptID)
                {
                    strDepartment = string.Format("usrDept.DeptID={0}", pCriteria.departmentIDField);
                }

                string strEvent = "1=1";
                if (pCriteria.hasEventID)
                {
                    strEvent = "log.EventID like :eventID";
                }

                string strDateTimeRange = "1=1";
                if (pCriteria.hasDate)
                {
                    if (pCriteria.useUTCTime)
                    {
                        strDateTimeRange = "log.TimeStamps between :startTime AND :endTime";
                    }
                    else
                    {
                        strDateTimeRange = "log.LocalTimeStamps between :startTime AND :endTime";
                    }
                }

                string strLogID = "1=1";
                if (pCriteria.hasLogID)
                {
                    string strQuantifer = pCriteria.getLogIDQuantifer();
                    strLogID = string.Format("log.ID {0}{1}", strQuantifer, pCriteria.LogID);
                }

                string strAccessMethod = "1=1";
                if (pCriteria.hasAccessMethod)
                {
                    strAccessMethod = "log.AccessMethod like :accessMethod";

                }

                string strAccessRemark = "1=1";
                if (pCriteria.hasAccessRemark)
                {
                    strAccessRemark = "log.Remarks like :accessRemark";
                }
                #endregion

                
                string strQuery;
                if (pCriteria.hasDeptID)
                {
                    strQuery = "SELECT COUNT(*) from EventLogsMap log LEFT JOIN log.UserMap usr LEFT JOIN usr.UserDeptMap usrDept ";
                }
                else
                {
                    strQuery = "SELECT COUNT(*) from EventLogsMap log ";
                }
                // Joins the ten conditions in the same order as getEventLogs. A change to one must
                // be mirrored in the other, or the count and the page contents will disagree.
                strQuery = strQuery + " WHERE " + strLastName + " AND " + strFirstName + " AND " + strUserID + " AND " + strTerminalSN + " AND " + strDepartment + " AND " + strEvent + " AND " + strDateTimeRange + " AND " + strLogID + " AND " + strAccessMethod + " AND " + strAccessRemark;

                IQuery query = session.CreateQuery(strQuery);
                SetEventLogsCriteriaParameters(query, pCriteria);
                if (pCriteria.hasDate)
                {
                    query.SetParameter("startTime", pCriteria.StartTime);
                    query.SetParameter("endTime", pCriteria.EndTime);
                }
                
                // COUNT(*) comes back as a single scalar, which is converted to int.
                evtlist = Convert.ToInt32(query.UniqueResult());

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getEventLogs() ERROR:" + e.ToString());
                throw e;
            }
            return evtlist;

        }

        /// <summary>
        /// Binds the text placeholders added by the event log builders, each under the same has*
        /// flag that added it; a placeholder left unbound makes the query fail. Every pattern
        /// except the exact user ID is wrapped in %, so it matches anywhere in the column; for
        /// example, lastNameField 'an' becomes '%an%'. Department, log ID and date values are not
        /// handled here.
        /// </summary>
        private void SetEventLogsCriteriaParameters(IQuery query, getEventLogsCriteria pCriteria)
        {
            if (pCriteria.hasLastName)
            {
                query.SetParameter("lastName", "%" + pCriteria.lastNameField + "%");
            }
            if (pCriteria.hasFirstName)
            {
                query.SetParameter("firstName", "%" + pCriteria.firstNameField + "%");
            }
            if (pCriteria.hasUserID)
            {
                // For an exact match, userIDField is converted to a string and bound without
                // wildcards.
                query.SetParameter("userID", Convert.ToString(pCriteria.userIDField));
            }
            else if (pCriteria.hasPartialUserID)
            {
                query.SetParameter("userID", "%" + pCriteria.partialUserIDField + "%");
            }
            if (pCriteria.hasTerminalID)
            {
                query.SetParameter("terminalSN", "%" + pCriteria.TerminalIDField + "%");
            }
            if (pCriteria.hasEventID)
            {
                query.SetParameter("eventID", "%" + pCriteria.EventID + "%");
            }
            if (pCriteria.hasAccessMethod)
            {
                query.SetParameter("accessMethod", "%" + pCriteria.AccessMethod + "%");
            }
            if (pCriteria.hasAccessRemark)
            {
                query.SetParameter("accessRemark", "%" + pCriteria.AccessRemark + "%");
            }
        }

        /// <summary>
        /// Get total count of event logs
        /// </summary>
        /// <returns>Count of log number</returns>
        public int EventLogCount()
        {
            // Counts every event log with no filter, on a short-lived session.
            int evtlistCount = 0;
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                evtlistCount = Convert.ToInt32(session.CreateQuery("select count(*) from EventLogsMap").UniqueResult());



            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO EventLogCount() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return evtlistCount;

        }

        /// <summary>
        /// Reads the RID value stored for TableType 'EVENTLOG' in RIDMap rather than querying the
        /// log table itself.
        /// </summary>
        public int getlastLogID()
        {
            ISession session = m_SessionFactory.OpenSession();
            int evtlastid = 0;
            try
            {
                string strQuery = "SELECT RID from RIDMap WHERE TableType= 'EVENTLOG'";
              

                // If no row matches, UniqueResult returns null and Convert.ToInt32 turns it into
                // 0. More than one matching row makes UniqueResult throw.
                evtlastid = Convert.ToInt32(session.CreateQuery(strQuery).UniqueResult());

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getlastLogID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return evtlastid;

        }

        //to get the event log count
        public int getLogCountBySearchOption(string pUserID, string pUserName, string pFirstName, DateTime? pStartDate, DateTime? pEndDate, string pTerminalSN, string pDepartment, string pEvent)
        {
            // Counts logs for the string-based search that getLogBySearchOption pages through, on
            // the shared m_Session. A null argument leaves its filter off. An empty string still
            // adds the clause, and its bound pattern '%%' matches any non-null value.
            ISession session = m_Session;
            int evtcount = 0;
            try
            {
                string strQuery;
                string strLogName = "";
                if (pUserName != null)
                {
                    strLogName = "log.UserMap.LastName like :lastName";
                }
                else
                {
                    strLogName = "1=1";

                }

                string strFirstName = "";
                if (pFirstName != null)
                {
                    strFirstName = "log.UserMap.FirstName like :firstName";

                }
                else
                {
                    strFirstName = "1=1";
                }

                string strUserID = "";
                if (pUserID != null)
                {
                    // Unlike getEventLogs, the user ID here is always matched partially with LIKE.
                    strUserID = "log.UserID like :userID";

                }
                else
                {
                    strUserID = "1=1";
                }

                string strTerminalSN = "";
                if (pTerminalSN != null)
                {
                    strTerminalSN = "log.TerminalSN like :terminalSN";
                }
                else
                {
                    strTerminalSN = "1=1";
                }

                string strDepartment = "";
                bool searchUsrDept;
                if (pDepartment != null)
                {
                    // Only a department filter needs the joined FROM clause, because usrDept
                    // appears nowhere else in this count.
                    searchUsrDept = true;
                    strDepartment = "usrDept.DeptID = :deptID";
                }
                else
                {
                    searchUsrDept = false;
                    strDepartment = "1=1";
                }

                string strEvent = "";
                if (pEvent != null)
                {
                    strEvent = "log.EventID like :eventID";
                }
                else
                {
                    strEvent = "1=1";
                }

                string strDateTimeRange = "";
                // The date range applies only when both ends are given; a start date alone or an
                // end date alone is ignored.
                if (pStartDate.HasValue && pEndDate.HasValue)
                {
                    strDateTimeRange = "log.TimeStamps between :startTime AND :endTime";
                }
                else
                {
                    strDateTimeRange = "1=1";
                }

                if (searchUsrDept)
                {
                    strQuery = "SELECT COUNT(*) from EventLogsMap log LEFT JOIN log.UserMap usr LEFT JOIN usr.UserDeptMap usrDept ";
                }
                else
                {
                    strQuery = "SELECT COUNT(*) from EventLogsMap log ";
                }

                strQuery = strQuery + " WHERE " + strLogName + " AND " + strFirstName + " AND " + strUserID + " AND " + strTerminalSN + " AND " + strDepartment + " AND " + strEvent + " AND " + strDateTimeRange;

                IQuery query = session.CreateQuery(strQuery);
                // pDepartment is parsed to an int during binding, so a non-numeric value throws a
                // FormatException, which is logged and rethrown.
                SetSearchOptionParameters(query, pUserID, pUserName, pFirstName, pTerminalSN, pDepartment, pEvent);
                if (pStartDate.HasValue && pEndDate.HasValue)
                {
                    query.SetParameter("startTime", pStartDate.Value);
                    query.SetParameter("endTime", pEndDate.Value);
                }

                evtcount = Convert.ToInt32(query.UniqueResult());

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogCountBySearchOption() ERROR:" + e.ToString());
                throw e;
            }
            return evtcount;

        }

        /// <summary>
        /// Returns one page of logs for the same filters as getLogCountBySearchOption, adding
        /// sorting and paging, on the shared m_Session. The two methods must keep identical WHERE
        /// clauses for page counts to line up with the pages.
        /// </summary>
        public List<EventLogsMap> getLogBySearchOption(string pUserID, string pUserName, bool pPartial, string pFirstName, DateTime? pStartDate, DateTime? pEndDate, string pTerminalSN, string pDepartment, string pEvent, int pStartIndex, int pPageSize, string pSortExpression, string pSortDirection)
        {
            ISession session = m_Session;
            try
            {
                string strQuery;
                string strLogName = "";
                if (pUserName != null)
                {
                    strLogName = "log.UserMap.LastName like :lastName";
                }
                else
                {
                    strLogName = "1=1";

                }

                string strFirstName = "";
                if (pFirstName != null)
                {
                    strFirstName = "log.UserMap.FirstName like :firstName";

                }
                else
                {
                    strFirstName = "1=1";
                }

                string strUserID = "";
                if (pUserID != null)
                {
                    strUserID = "log.UserID like :userID";

                }
                else
                {
                    strUserID = "1=1";
                }

                string strTerminalSN = "";
                if (pTerminalSN != null)
                {
                    strTerminalSN = "log.TerminalSN like :terminalSN";
                }
                else
                {
                    strTerminalSN = "1=1";
                }

                string strDepartment = "";
                bool searchUsrDept;
                if (pDepartment != null)
                {
                    searchUsrDept = true;
                    strDepartment = "usrDept.DeptID = :deptID";
                }
                else
                {
                    searchUsrDept = false;
                    strDepartment = "1=1";
                }

                string strEvent = "";
                if (pEvent != null)
                {
                    strEvent = "log.EventID like :eventID";
                }
                else
                {
                    strEvent = "1=1";
                }

                // This flag records whether the date range filter is on. It decides whether
                // startTime and endTime are bound below, not how results are sorted.
                bool isSortByTimestamp;
                string strDateTimeRange = "";
                if (pStartDate.HasValue && pEndDate.HasValue)
                {
                    isSortByTimestamp = true;
                    strDateTimeRange = "log.TimeStamps between :startTime AND :endTime";
                }
                else
                {
                    isSortByTimestamp = false;
                    strDateTimeRange = "1=1";
                }

                string strSortExpression = "";
                // Checked before any query runs: a bad direction throws ArgumentException out of
                // this method.
                string strSortDirection = GetSortDirection(pSortDirection);
                // FirstName, LastName and TerminalName map to properties on related entities. Any
                // other expression is taken as a property path on the log itself; for example,
                // 'TimeStamps' with 'desc' gives ' Order by log.TimeStamps desc'. A null
                // expression reaches GetSortProperty and throws.
                if (pSortExpression == "FirstName")
                {
                    strSortExpression = " Order by log.UserMap.FirstName " + strSortDirection;
                }
                else if (pSortExpression == "LastName")
                {
                    strSortExpression = " Order by log.UserMap.LastName " + strSortDirection;
                }
                else
                    if (pSortExpression == "TerminalName")
                    {
                        strSortExpression = " Order by log.TerminalMap.TerminalName " + strSortDirection;
                    }
                    else
                    {
                        strSortExpression = " Order by log." + GetSortProperty(pSortExpression) + " " + strSortDirection;
                    }

                if (searchUsrDept)
                {
                    strQuery = "FROM EventLogsMap log LEFT JOIN log.UserMap usr LEFT JOIN usr.UserDeptMap usrDept ";
                }
                else
                {
                    strQuery = "FROM EventLogsMap log  ";
                }

                strQuery = strQuery + " WHERE " + strLogName + " AND " + strFirstName + " AND " + strUserID + " AND " + strTerminalSN + " AND " + strDepartment + " AND " + strEvent + " AND " + strDateTimeRange + strSortExpression;

                IQuery query = session.CreateQuery(strQuery);
                SetSearchOptionParameters(query, pUserID, pUserName, pFirstName, pTerminalSN, pDepartment, pEvent);

                if (isSortByTimestamp)
                {
                    query.SetParameter("startTime", pStartDate.Value);
                    query.SetParameter("endTime", pEndDate.Value);

                }
                // pStartIndex is a row offset and pPageSize the row limit, both applied after
                // sorting.
                query.SetMaxResults(pPageSize);
                query.SetFirstResult(pStartIndex);

                List<EventLogsMap> evtlist = new List<EventLogsMap>();
                IList<object> list1 = null;
                IList<EventLogsMap> list2 = null;
                // Joined results come back as object arrays with the log entity at element 0, as
                // in getEventLogs.
                if (searchUsrDept)
                {
                    list1 = query.List<object>();
                    foreach (object[] objects in list1)
                    {
                        evtlist.Add((EventLogsMap)objects[0]);
                    }
                }
                else
                {
                    list2 = query.List<EventLogsMap>();
                    evtlist = (List<EventLogsMap>)list2;
                }
                return evtlist;

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogBySearchOption() ERROR:" + e.ToString());
                throw e;
            }

        }

        /// <summary>
        /// Normalises a sort direction for direct use in HQL text. Null becomes empty, which leaves
        /// the database's default ascending order. Otherwise the trimmed text is returned, keeping
        /// its original case, if it is empty or 'asc' or 'desc' in any case, so ' DESC ' returns
        /// 'DESC'. Anything else throws ArgumentException.
        /// </summary>
        private static string GetSortDirection(string pSortDirection)
        {
            if (pSortDirection == null) return "";
            string direction = pSortDirection.Trim();
            if (direction.Length == 0
                || direction.Equals("asc", StringComparison.OrdinalIgnoreCase)
                || direction.Equals("desc", StringComparison.OrdinalIgnoreCase))
            {
                return direction;
            }
            throw new ArgumentException("Invalid sort direction: " + pSortDirection, "pSortDirection");
        }

        /// <summary>
        /// Accepts only a dotted path of identifiers, each starting with a letter or underscore,
        /// and returns it unchanged. 'UserMap.LastName' passes, while 'ID desc' or '1ID' throw
        /// ArgumentException. The \z anchor means a trailing newline is rejected too.
        /// </summary>
        private static string GetSortProperty(string pSortExpression)
        {
            if (pSortExpression == null || !Regex.IsMatch(pSortExpression, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*\z"))
            {
                throw new ArgumentException("Invalid sort expression: " + pSortExpression, "pSortExpression");
            }
            return pSortExpression;
        }

        /// <summary>
        /// Binds the placeholders of the string-based search builders, and each check must use the
        /// same null test as the builder that added the placeholder. Text values become contains
        /// patterns, so pUserID 'ab' binds '%ab%'. pDepartment is converted to an int for the
        /// DeptID equality and throws FormatException if it is not numeric. Dates and access method
        /// are bound by the callers.
        /// </summary>
        private void SetSearchOptionParameters(IQuery query, string pUserID, string pUserName, string pFirstName, string pTerminalSN, string pDepartment, string pEvent)
        {
            if (pUserName != null)
            {
                query.SetParameter("lastName", "%" + pUserName + "%");
            }
            if (pFirstName != null)
            {
                query.SetParameter("firstName", "%" + pFirstName + "%");
            }
            if (pUserID != null)
            {
                query.SetParameter("userID", "%" + pUserID + "%");
            }
            if (pTerminalSN != null)
            {
                query.SetParameter("terminalSN", "%" + pTerminalSN + "%");
            }
            if (pDepartment != null)
            {
                query.SetParameter("deptID", Convert.ToInt32(pDepartment));
            }
            if (pEvent != null)
            {
                query.SetParameter("eventID", "%" + pEvent + "%");
            }
        }


        /// <summary>
        /// Returns the 1000 most recent logs by LocalTimeStamps, with no filters, on the shared
        /// m_Session.
        /// </summary>
        public List<EventLogsMap> getLogwithNoSearchOption()
        {
            ISession session = m_Session;
            try
            {
                string strQuery;
               
                string strSortExpression = "";
                strSortExpression = " Order by log.LocalTimeStamps desc";

                strQuery = "FROM EventLogsMap log ";

                strQuery = strQuery + strSortExpression;

                IQuery query = session.CreateQuery(strQuery);
                query.SetMaxResults(1000);
                query.SetFirstResult(0);


                List<EventLogsMap> evtlist = new List<EventLogsMap>();
                IList<EventLogsMap> list2 = null;
                list2 = query.List<EventLogsMap>();
                evtlist = (List<EventLogsMap>)list2;

                return evtlist;

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogBySearchOption() ERROR:" + e.ToString());
                throw e;
            }

        }

        /// <summary>
        /// Returns the newest logsize logs ordered by id, highest first. It uses its own session,
        /// which the finally block closes after the list has been read and before the method
        /// returns.
        /// </summary>
        public List<EventLogsMap> getLogwithNoSearchOptionOrderbyID(int logsize)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string strQuery;

                string strSortExpression = "";
                strSortExpression = " Order by log.id desc";

                strQuery = "FROM EventLogsMap log ";

                strQuery = strQuery + strSortExpression;

                IQuery query = session.CreateQuery(strQuery);
                query.SetMaxResults(logsize);
                query.SetFirstResult(0);


                List<EventLogsMap> evtlist = new List<EventLogsMap>();
                IList<EventLogsMap> list2 = null;
                list2 = query.List<EventLogsMap>();
                evtlist = (List<EventLogsMap>)list2;

                return evtlist;

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogBySearchOption() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

        }


        /// <summary>
        /// Get event log by timestamps and terminal serial number
        /// </summary>
        /// <param name="pTimestamp">Get the time stamps</param>
        /// <param name="pTerminalSN">Terminal serial number</param>
        /// <returns>Return matched logs</returns>
        public IList<EventLogsMap> getLogByTimestampAndTerminalSN(DateTime pTimestamp, string pTerminalSN)
        {
            // The timestamp is written into the query as text in year-month-day hour:minute:second
            // form, so the match is exact to the second and any fraction is dropped. The terminal
            // serial number is bound as a parameter. Returns every match, possibly none.
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery query = session.CreateQuery("from EventLogsMap log where log.TimeStamps='" + pTimestamp.ToString("yyyy'-'MM'-'dd HH:mm:ss") + "' AND log.TerminalSN= :TerminalSN").SetParameter("TerminalSN", pTerminalSN);
                IList<EventLogsMap> evtlist = query.List<EventLogsMap>();


                return evtlist;
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogByTimestampAndTerminalSN() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }


        }

        /// <summary>
        /// Looks up by primary key with an int parameter and returns a list that is empty when no
        /// log has that ID.
        /// </summary>
        public IList<EventLogsMap> getLogByLogID(int pID)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery query = session.CreateQuery("from EventLogsMap log where log.ID = :LogID");
                query.SetParameter<int>("LogID", pID);
                IList<EventLogsMap> evtlist = query.List<EventLogsMap>();
                return evtlist;
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogByLogID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Get manual log count
        /// </summary>
        /// <returns></returns>
        public int ManualEventLogCount()
        {
            // Counts only logs whose accessmethod is exactly 'mnl'; unlike
            // getManualLogBySearchOption, there is no LIKE match.
            int evtlistCount = 0;
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                evtlistCount = Convert.ToInt32(session.CreateQuery("select count(*) from EventLogsMap where accessmethod='mnl'").UniqueResult());



            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO ManualEventLogCount() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return evtlistCount;

        }

        /// <summary>
        /// Search manual logs only
        /// </summary>
        /// <param name="pAccessMethod">Access method</param>
        /// <param name="pUserID">Search user id</param>
        /// <param name="pUserName">Last Name</param>
        /// <param name="pFirstName">First Name</param>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End date</param>
        /// <param name="pTerminalSN">Terminal serial number</param>
        /// <param name="pDepartment">Department ID</param>
        /// <param name="pEvent">Event Id</param>
        /// <param name="pSortExpression">Sorting filed </param>
        /// <param name="pSortDirection">Sorting direction</param>
        /// <returns></returns>
        public List<EventLogsMap> getManualLogBySearchOption(string pAccessMethod, string pUserID, string pUserName, string pFirstName, DateTime? pStartDate, DateTime? pEndDate, string pTerminalSN, string pDepartment, string pEvent, string pSortExpression, string pSortDirection)
        {
            // Works like getLogBySearchOption, but with an access method filter that is always
            // present and no paging, so every matching row is loaded on the shared m_Session.
            ISession session = m_Session;
            try
            {
                // This clause is not optional. A null pAccessMethod concatenates to the pattern
                // '%%', which matches any non-null AccessMethod.
                string strAccessMethodQuery = "log.AccessMethod like :accessMethod";
                string strQuery;
                string strLogName = "";
                if (pUserName != null)
                {
                    strLogName = "log.UserMap.LastName like :lastName";
                }
                else
                {
                    strLogName = "1=1";

                }

                string strFirstName = "";
                if (pFirstName != null)
                {
                    strFirstName = "log.UserMap.FirstName like :firstName";

                }
                else
                {
                    strFirstName = "1=1";
                }

                string strUserID = "";
                if (pUserID != null)
                {
                    strUserID = "log.UserID like :userID";
                }
                else
                {
                    strUserID = "1=1";
                }

                string strTerminalSN = "";
                if (pTerminalSN != null)
                {
                    strTerminalSN = "log.TerminalSN like :terminalSN";
                }
                else
                {
                    strTerminalSN = "1=1";
                }

                string strDepartment = "";
                bool searchUsrDept;
                if (pDepartment != null)
                {
                    searchUsrDept = true;
                    strDepartment = "usrDept.DeptID = :deptID";
                }
                else
                {
                    searchUsrDept = false;
                    strDepartment = "1=1";
                }

                string strEvent = "";
                if (pEvent != null)
                {
                    strEvent = "log.EventID like :eventID";
                }
                else
                {
                    strEvent = "1=1";
                }

                bool isSortByTimestamp;
                string strDateTimeRange = "";
                if (pStartDate.HasValue && pEndDate.HasValue)
                {
                    isSortByTimestamp = true;
                    strDateTimeRange = "log.TimeStamps between :startTime AND :endTime";
                }
                else
                {
                    isSortByTimestamp = false;
                    strDateTimeRange = "1=1";
                }

                string strSortExpression = "";
                string strSortDirection = GetSortDirection(pSortDirection);
                if (pSortExpression == "FirstName")
                {
                    strSortExpression = " Order by log.UserMap.FirstName " + strSortDirection;
                }
                else if (pSortExpression == "LastName")
                {
                    strSortExpression = " Order by log.UserMap.LastName " + strSortDirection;
                }
                else if (pSortExpression == "TerminalName")
                {
                    strSortExpression = " Order by log.TerminalMap.TerminalName " + strSortDirection;
                }
                else
                {
                    strSortExpression = " Order by log." + GetSortProperty(pSortExpression) + " " + strSortDirection;
                }

                if (searchUsrDept)
                {
                    strQuery = "FROM EventLogsMap log LEFT JOIN log.UserMap usr LEFT JOIN usr.UserDeptMap usrDept ";
                }
                else
                {
                    strQuery = "FROM EventLogsMap log  ";
                }

                strQuery = strQuery + " WHERE " + strAccessMethodQuery + " AND " + strLogName + " AND " + strFirstName + " AND " + strUserID + " AND " + strTerminalSN + " AND " + strDepartment + " AND " + strEvent + " AND " + strDateTimeRange + strSortExpression;

                IQuery query = session.CreateQuery(strQuery);
                // Bound separately because SetSearchOptionParameters has no access method
                // argument.
                query.SetParameter("accessMethod", "%" + pAccessMethod + "%");
                SetSearchOptionParameters(query, pUserID, pUserName, pFirstName, pTerminalSN, pDepartment, pEvent);

                if (isSortByTimestamp)
                {
                    query.SetParameter("startTime", pStartDate.Value);
                    query.SetParameter("endTime", pEndDate.Value);
                }

                List<EventLogsMap> evtlist = new List<EventLogsMap>();
                IList<object> list1 = null;
                IList<EventLogsMap> list2 = null;
                // Joined results come back as object arrays with the log entity at element 0.
                if (searchUsrDept)
                {
                    list1 = query.List<object>();
                    foreach (object[] objects in list1)
                    {
                        evtlist.Add((EventLogsMap)objects[0]);
                    }
                }
                else
                {
                    list2 = query.List<EventLogsMap>();
                    evtlist = (List<EventLogsMap>)list2;
                }

                return evtlist;

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getLogBySearchOption() ERROR:" + e.ToString());
                throw e;
            }

        }

        /// <summary>
        /// Delete logs
        /// </summary>
        /// <param name="pID">Delete by log ID</param>
        public void DeleteLogsByID(int pID)
        {
            // Runs an HQL bulk delete for one ID, written into the text as a number. No
            // transaction is opened here, and the affected row count from ExecuteUpdate is
            // discarded, so deleting an ID that does not exist completes without error.
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                string strQuery = string.Format("delete from EventLogsMap WHERE ID = {0}", pID);
                IQuery query = session.CreateQuery(strQuery);
                query.ExecuteUpdate();
            }
            catch (Exception e)
            {
                Log.Error("Commiting session Save in DeleteLogsByID() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }
        }


        /// <summary>
        /// Save event auto logs for attendance
        /// </summary>
        /// <param name="pEvtLog">Event log to be saved</param>
        /// <param name="pSortedRemark">Sorted  remark</param>
        /// <param name="pSortedEvent">Sorted event</param>
        public void SaveEventAutoLog(EventLogsMap pEvtLog, string pSortedRemark, string pSortedEvent)
        {

            // Copies an event log into a new EventAutoLogsMap, adds the sorted event and remark
            // supplied by the caller, and saves it through SaveOrUpdateEventAutoLog. Field names
            // differ between the two maps: Remarks goes to AccessRemarks, TimeStamps to
            // Timestamp_UTC and LocalTimeStamps to Timestamp_Local.
            EventAutoLogsMap log = new EventAutoLogsMap();

            log.UserID = pEvtLog.UserID;
            log.AccessMethod = pEvtLog.AccessMethod;
            log.AccessRemarks = pEvtLog.Remarks;
            log.EventID = pEvtLog.EventID;
            log.TerminalSN = pEvtLog.TerminalSN;
            log.Timestamp_Local = pEvtLog.LocalTimeStamps;
            log.Timestamp_UTC = pEvtLog.TimeStamps;
            log.SortedEventID = pSortedEvent;
            log.SortedRemarks = pSortedRemark;

            SaveOrUpdateEventAutoLog(log);
        }


        /// <summary>
        /// Save or update event auto log
        /// </summary>
        /// <param name="pAutoLog"></param>
        public void SaveOrUpdateEventAutoLog(EventAutoLogsMap pAutoLog)
        {
            // Passes the log to session.Save in its own session and transaction, with the same
            // rollback, log and rethrow pattern as Save.
            ISession session = m_SessionFactory.OpenSession();

            try
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    try
                    {
                        session.Save(pAutoLog);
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
                Log.Error("EventLogsDAO SaveOrUpdateEventAutoLog() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

        }

        public IList<EventAutoLogsMap> getAutoLogByCriteria()
        {
            IList<EventAutoLogsMap> evtlist = null;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                
            }
            finally
            {
                session.Close();

            }

            return evtlist;

        }

        public int getAutoLogByCriteriaCount()
        {
            int evtlist = 0;


            return evtlist;

        }

        /// <summary>
        /// Counts every auto log row on a short-lived session.
        /// </summary>
        public int getAutoLogCount()
        {
            int evtlistCount = 0;
            ISession session = m_SessionFactory.OpenSession();
            try
            {

                evtlistCount = Convert.ToInt32(session.CreateQuery("select count(*) from EventAutoLogsMap").UniqueResult());



            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getAutoLogCount() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();

            }
            return evtlistCount;
        }

        /// <summary>
        /// Returns at most one auto log, the one with the highest ID, as a list that is empty when
        /// the table is empty.
        /// </summary>
        public IList<EventAutoLogsMap> getLastSyncedLog()
        {
            ISession session = m_SessionFactory.OpenSession();
            IList<EventAutoLogsMap> evtlist = new List<EventAutoLogsMap>();
            try
            {                
                string strQuery = "";
                strQuery = "FROM EventAutoLogsMap ORDER BY ID DESC";
                IQuery query = session.CreateQuery(strQuery);
                query.SetMaxResults(1);

                evtlist = query.List<EventAutoLogsMap>();
                
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO GetAutoInOutLogs() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

            return evtlist;
        }

        /// <summary>
        /// Same as getLastSyncedLog, but only among rows whose SortedEventID is 'IN' or 'OUT'.
        /// </summary>
        public IList<EventAutoLogsMap> getLastSortedLog()
        {
            ISession session = m_SessionFactory.OpenSession();
            IList<EventAutoLogsMap> evtlist = new List<EventAutoLogsMap>();
            try
            {
                string strQuery = "";
                strQuery = "FROM EventAutoLogsMap WHERE SortedEventID='IN' OR SortedEventID='OUT' ORDER BY ID DESC";
                IQuery query = session.CreateQuery(strQuery);
                query.SetMaxResults(1);

                evtlist = query.List<EventAutoLogsMap>();

            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO GetAutoInOutLogs() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

            return evtlist;
        }

        /// <summary>
        /// Get all auto in/out logs of a user
        /// </summary>
        /// <param name="pUserID">The user id.</param>
        /// <returns></returns>
        public IList<EventAutoLogsMap> GetAutoInOutLogs(string pUserID)
        {
            // Returns all of one user's auto logs whose EventID, not SortedEventID, is 'IN' or
            // 'OUT' or starts with 'F'. There is no ORDER BY, so the order is whatever the
            // database returns.
            ISession session = m_SessionFactory.OpenSession();
            IList<EventAutoLogsMap> evtlist = new List<EventAutoLogsMap>();
            try
            {

                string strQuery = "";
                strQuery = "FROM EventAutoLogsMap WHERE UserID = :userID AND (EventID='IN' OR EventID='OUT' OR EventID LIKE 'F%')";

                IQuery query = session.CreateQuery(strQuery);
                query.SetParameter("userID", pUserID);


                evtlist = query.List<EventAutoLogsMap>();
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO GetAutoInOutLogs() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

            return evtlist;
        }

        /// <summary>
        /// Returns every EventAutoLogsMap row; the WHERE 1 = 1 clause filters nothing.
        /// </summary>
        public IList<EventAutoLogsMap> GetAutoInOutLogs(getAutoEventLogsCiteria pLogCriteria)
        {
            ISession session = m_SessionFactory.OpenSession();
            IList<EventAutoLogsMap> evtlist = new List<EventAutoLogsMap>();
            try
            {


                string strQuery = "";
                strQuery = "FROM EventAutoLogsMap WHERE 1 = 1";

                IQuery query = session.CreateQuery(strQuery);


                evtlist = query.List<EventAutoLogsMap>();
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO GetAutoInOutLogs() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                session.Close();
            }

            return evtlist;
        }
    }
}
