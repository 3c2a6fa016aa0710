/*
 * Reads, inserts and deletes TerminalDept records through NHibernate. Each method opens its own
 * session from m_SessionFactory and closes it in a finally block before returning. Every method
 * except GetTerminalsInDepartmentGroup wraps its work in a transaction: it commits on success, or
 * logs, rolls back and rethrows on failure. GetTerminalsInDepartmentGroup uses HQL, while the rest
 * build Criteria queries. The constructors set only the session factory, so calls share no other
 * state.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace AccessManagerCore
{
    public class TerminalDeptDAO : BaseDAO
    {
        /// <summary>
        /// Keeps the given factory, and each method opens a new session from it.
        /// </summary>
        public TerminalDeptDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }

        /// <summary>
        /// Takes the factory held by the nHibernateSession wrapper.
        /// </summary>
        public TerminalDeptDAO(nHibernateSession nSession)
        {
            this.m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// Method to get all the TerminalDept from the Db
        /// </summary>
        /// <returns></returns>
        public List<TerminalDept> GetAllTerminalDept()
        {
            // A new session is opened per call, so entities returned here are detached once the
            // method ends.
            ISession session = this.m_SessionFactory.OpenSession();
            ITransaction transaction = session.BeginTransaction();

            List<TerminalDept> results = null;

            try
            {
                ICriteria criteria = session.CreateCriteria<TerminalDept>();

                // An empty table yields an empty list. results stays null only on the failure
                // path, and that path rethrows.
                results = (List<TerminalDept>)criteria.List<TerminalDept>();

                transaction.Commit();
            }
            catch (Exception err)
            {
                // The error is logged and the transaction rolled back, then the exception is
                // passed on to the caller.
                Log.Error(err.Message);
                transaction.Rollback();
                throw err;
            }
            finally
            {
                // This runs on both paths, so the transaction is disposed and the session closed
                // even when the query throws.
                transaction.Dispose();
                session.Close();
            }

            return results;
        }

        /// <summary>
        /// Method to get all the TerminalDept of a department from the Db
        /// </summary>
        /// <returns></returns>
        public List<TerminalDept> GetTerminalDeptsByDeptID(int deptID)
        {
            ISession session = this.m_SessionFactory.OpenSession();
            ITransaction transaction = session.BeginTransaction();

            List<TerminalDept> results = null;

            try
            {
                ICriteria criteria = session.CreateCriteria<TerminalDept>();

                // Creating the sub-criteria joins the DepartmentMap association, so the
                // restriction below filters on the linked department's ID.
                ICriteria urs = criteria.CreateCriteria("DepartmentMap");
                urs.Add(
                    Restrictions.Eq("DepartmentID", deptID)
                );
                // The list is taken from the root criteria, so it holds TerminalDept rows and not
                // departments.
                results = (List<TerminalDept>)criteria.List<TerminalDept>();

                transaction.Commit();
            }
            catch (Exception err)
            {
                Log.Error(err.Message);
                transaction.Rollback();
                throw err;
            }
            finally
            {
                transaction.Dispose();
                session.Close();
            }

            return results;
        }

        /// <summary>
        /// Method to get all TerminalDept record by ID
        /// </summary>
        /// <param name="terminalDeptID"></param>
        /// <returns>terminal dept with same ID</returns>
        public TerminalDept GetTerminalDeptByID(int terminalDeptID)
        {
            ISession session = this.m_SessionFactory.OpenSession();
            ITransaction transaction = session.BeginTransaction();

            TerminalDept result = null;

            try
            {
                ICriteria criteria = session.CreateCriteria<TerminalDept>();
                // Filters on the record's own ID. Any matches beyond the first are ignored.
                criteria.Add(Restrictions.Eq("TerminalDeptID", terminalDeptID));
                List<TerminalDept> deptList = (List<TerminalDept>)criteria.List<TerminalDept>();
                // When no row matches, result stays null and null is returned.
                if (deptList != null && deptList.Count > 0)
                {
                    result = deptList[0];
                }
                transaction.Commit();
            }
            catch (Exception err)
            {
                Log.Error(err.Message);
                transaction.Rollback();
                throw err;
            }
            finally
            {
                transaction.Dispose();
                session.Close();
            }

            return result;
        }



        /// <summary>
        /// Get all Terminals in the department group.
        /// </summary>
        /// <param name="terminalID">The target terminal</param>
        /// <returns>
        /// A list of TerminalDept objects
        /// </returns>
        public IList<TerminalDept> GetTerminalsInDepartmentGroup(string terminalID)
        {
            // Runs two queries. The first finds the rows of the given terminal and takes the
            // department of the first row. The second returns every TerminalDept in that
            // department, including the terminal's own row. For example, terminal T1 in department
            // 4 yields all rows of department 4. A terminal with no rows gets the empty first
            // result back, and a terminal in several departments is grouped only by its first
            // row's department.
            ISession session;
            IQuery q;
            IList<TerminalDept> deptList = new List<TerminalDept>();


            session = this.m_SessionFactory.OpenSession();
            try
            {
                q = session.CreateQuery("FROM TerminalDept WHERE TerminalID = :terminalID");
                // A null terminalID is bound as an empty string.
                q.SetString("terminalID", terminalID ?? string.Empty);
                deptList = q.List<TerminalDept>();
                if (deptList.Count >= 1)
                {
                    int deptID = deptList[0].DepartmentMap.DepartmentID;
                    // The department ID is an int and is written straight into the query text.
                    q = session.CreateQuery("FROM TerminalDept WHERE DepartmentMap.DepartmentID=" + deptID);
                    deptList = q.List<TerminalDept>();
                }
            }
            catch(Exception err)
            {
                Log.Error("TerminalDeptDAO GetDeptTerminalsByTerminalID() ERROR:" + err.ToString());
                throw err;
            }
            finally
            {
                // No transaction is opened here. Only the session is closed.
                session.Close();
            }

            return deptList;
        }
        /// <summary>
        /// Method to check if the terminal and department combination exists in the DB
        /// </summary>
        /// <param name="td"></param>
        /// <returns>the existing record, or <c>null</c> otherwise.</returns>
        public TerminalDept IsExists(TerminalDept td)
        {
            // A null argument is logged and returns null, the same value as when no record
            // matches.
            if (td == null)
            {
                Log.Error("TerminalDeptDAO.IsExists : TerminalDept object is null");
                return null;
            }
            ISession session = this.m_SessionFactory.OpenSession();
            TerminalDept result = null;
            ITransaction transaction = session.BeginTransaction();

            try
            {
                ICriteria criteria = session.CreateCriteria<TerminalDept>();
                criteria.Add(Restrictions.Eq("TerminalID", td.TerminalID));
                // Matches on both the terminal and the department ID. td.DepartmentMap must be
                // set, otherwise the exception goes through the catch block below.
                criteria.Add(Restrictions.Eq("DepartmentMap.DepartmentID", td.DepartmentMap.DepartmentID));
                IList<TerminalDept> depts = (IList<TerminalDept>)criteria.List<TerminalDept>();
                if (depts != null && depts.Count > 0)
                {
                    result = depts[0];
                }
                transaction.Commit();
            }
            catch (Exception err)
            {
                Log.Error(err.Message);
                transaction.Rollback();
                throw err;
            }
            finally
            {
                transaction.Dispose();
                session.Close();
            }

            return result;
        }

        /// <summary>
        /// Method to insert a new terminal department
        /// </summary>
        /// <param name="td"></param>
        /// <returns><c>true</c> if insert successfully, <c>false</c> otherwise.</returns>
        public bool InsertTerminalDept(TerminalDept td)
        {
            // false is returned only for null input, because a failed save rethrows instead of
            // returning false.
            if (td == null)
            {
                Log.Error("TerminalDeptDA.InsertTerminalDept : TerminalDept object is null");
                return false;
            }
            ISession session = this.m_SessionFactory.OpenSession();
            bool result = false;

            ITransaction insertTerminalDept = session.BeginTransaction();

            try
            {
                // Save queues the insert, and the commit below flushes it to the database.
                session.Save(td);

                insertTerminalDept.Commit();
                result = true;
            }
            catch (Exception err)
            {
                Log.Error(err.Message);
                insertTerminalDept.Rollback();
                throw err;
            }
            finally
            {
                insertTerminalDept.Dispose();
                session.Close();
            }

            return result;
        }

        /// <summary>
        /// Method to delete a terminal department record.
        /// </summary>
        /// <param name="td"></param>
        /// <returns><c>true</c> if deleted successfully, <c>false</c> otherwise.</returns>
        public bool DeleteTerminalDept(TerminalDept td)
        {
            // false is returned only for null input, because a failed delete rethrows.
            if (td == null)
            {
                Log.Error("TerminalDeptDA.DeleteTerminalDept : TerminalDept object is null");
                return false;
            }
            ISession session = this.m_SessionFactory.OpenSession();
            bool result = false;
            ITransaction deleteTerminalDept = session.BeginTransaction();

            try
            {
                // td must be an entity NHibernate can identify, such as one loaded by the lookups
                // above.
                session.Delete(td);
                deleteTerminalDept.Commit();
                result = true;
            }
            catch (Exception err)
            {
                Log.Error(err.Message);
                deleteTerminalDept.Rollback();
                throw err;
            }
            finally
            {
                deleteTerminalDept.Dispose();
                session.Close();
            }

            return result;
        }

    }
}
