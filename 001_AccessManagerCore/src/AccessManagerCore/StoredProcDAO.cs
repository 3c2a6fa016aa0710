/*
 * Runs stored procedures through NHibernate named queries, using the session factory and logger
 * from BaseDAO. Each method opens its own session, binds its parameters by name, runs the query
 * with UniqueResult, and closes the session in finally whatever the outcome. Errors are logged
 * with a method label and rethrown. run_SP_SortAutoEventLog_All_Users first lists the distinct
 * user IDs, then calls the per-user method once for each ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHibernate;

namespace AccessManagerCore
{
    public class StoredProcDAO: BaseDAO
    {
        public StoredProcDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }

        /// <summary>
        /// Reuses the factory of an existing session wrapper, so both work against the same
        /// factory.
        /// </summary>
        public StoredProcDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// Builds a new nHibernateSession with the default timeout and keeps only its session
        /// factory.
        /// </summary>
        public  StoredProcDAO()
        {
            nHibernateSession nSession = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// The HQL names the mapped EventAutoLogsMap entity, not a table. Each user is handled in a
        /// session opened by run_SP_SortAutoEventLog while this one stays open. For 50 users that
        /// means 51 sessions, with at most two open at once. The first failing user ends the loop,
        /// so later users are not processed. That error is logged in the inner method and again
        /// here before it propagates.
        /// </summary>
        public void run_SP_SortAutoEventLog_All_Users()
        {
            const string query = "SELECT DISTINCT UserID from EventAutoLogsMap";
            IList<string> userIDList = null;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IQuery q = session.CreateQuery(query);
                userIDList = q.List<string>();
                for (int i = 0; i < userIDList.Count; i++)
                {
                    run_SP_SortAutoEventLog(userIDList[i]);
                }
            }
            catch (Exception err)
            {
                Log.Error("StordProcDAO run_SP_SortAutoEventLog_All_Users() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                session.Close();
            }
        }

        public void run_SP_SortAutoEventLog(string pUserID)
        {
            ISession session = m_SessionFactory.OpenSession();
            
            try
            {                
                // SP_SortAutoEventLog must be registered as a named query on the session factory,
                // and pUserID must match the parameter name declared there. UniqueResult accepts
                // at most one result row.
                IQuery query = session.GetNamedQuery("SP_SortAutoEventLog");                
                query.SetString("pUserID", pUserID);
                // make sure that query is executed
                query.UniqueResult();
                                        
            }            
            catch(Exception err)
            {
                Log.Error("StordProcDAO run_SP_SortAutoEventLog() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Takes no parameters and returns nothing, so any effect of the procedure is only visible
        /// in the database.
        /// </summary>
        public void run_SP_CopyLogsToAutoLogTable()
        {
            ISession session = m_SessionFactory.OpenSession();

            try
            {
                IQuery query = session.GetNamedQuery("SP_CopyLogsToAutoLogTable");
                // make sure that query is executed
                query.UniqueResult();

            }
            catch (Exception err)
            {
                Log.Error("StordProcDAO run_SP_SortAutoEventLog() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                session.Close();
            }
        }

        public void run_SP_CopyLogsToShiftReportTable()
        {
            ISession session = m_SessionFactory.OpenSession();

            try
            {
                IQuery query = session.GetNamedQuery("SP_CopyLogsToShiftReportTable");
                // make sure that query is executed
                query.UniqueResult();

            }
            catch (Exception err)
            {
                Log.Error("StordProcDAO SP_CopyLogsToShiftReportTable() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                session.Close();
            }
        }


        /// <summary>
        /// pStart and pEnd are bound as pStartDate and pEndDate without checking their order; the
        /// named query decides what an inverted range does.
        /// </summary>
        public void run_SP_CreateMainShiftReport(string pUserID, DateTime pStart, DateTime pEnd)
        {
            ISession session = m_SessionFactory.OpenSession();

            try
            {
                IQuery query = session.GetNamedQuery("SP_CreateMainShiftReport");
                query.SetString("pUserID",pUserID);
                query.SetDateTime("pStartDate", pStart);
                query.SetDateTime("pEndDate", pEnd);

                // make sure that query is executed
                query.UniqueResult();

            }
            catch (Exception err)
            {
                Log.Error("StordProcDAO SP_CreateMainShiftReport() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                session.Close();
            }
        }


        /// <summary>
        /// Binds the same date range as run_SP_CreateMainShiftReport but no user ID, so the named
        /// query chooses the users.
        /// </summary>
        public void run_SP_CreateMainShiftReportAllUsers(DateTime pStart, DateTime pEnd)
        {
            ISession session = m_SessionFactory.OpenSession();

            try
            {
                IQuery query = session.GetNamedQuery("SP_CreateMainShiftReportAllUsers");                
                query.SetDateTime("pStartDate", pStart);
                query.SetDateTime("pEndDate", pEnd);

                // make sure that query is executed
                query.UniqueResult();

            }
            catch (Exception err)
            {
                Log.Error("StordProcDAO SP_CreateMainShiftReportAllUsers() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                session.Close();
            }
        }
    }
}
