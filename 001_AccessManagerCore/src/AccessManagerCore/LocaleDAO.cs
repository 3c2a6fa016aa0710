/*
 * Reads and writes LocaleMap records through NHibernate. Every method except RetrieveAll opens its
 * own session from the stored factory and closes it in a finally block. Save, Update and Delete
 * each wrap one operation in a transaction, roll back on failure, log through BaseDAO.Log and
 * rethrow. The two lookups run the same HQL query, matching both LoginUser and Password, and use
 * only the first row returned. The factory is the only state between calls, so once a constructor
 * has set it the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using NHibernate;
using NHibernate.Criterion;

namespace AccessManagerCore
{
    /// <summary>
    /// Every method here depends on m_SessionFactory, which both constructors set and nothing else
    /// changes.
    /// </summary>
    public class LocaleDAO : BaseDAO
    {
        public LocaleDAO(ISessionFactory SessionFactory)
        {
            this.m_SessionFactory = SessionFactory;
        }

        /// <summary>
        /// Only the wrapper's SessionFactory is kept; the rest of the nSession object is not
        /// stored.
        /// </summary>
        public LocaleDAO(nHibernateSession nSession)
        {
            this.m_SessionFactory = nSession.SessionFactory;
        }

        #region Save
        public void Save(LocaleMap lmap)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    // The inner catch rolls back before rethrowing so a failed save is not
                    // committed, and the outer catch then logs that same exception and passes it
                    // on.
                    try
                    {
                        session.Save(lmap);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception Ex)
            {
                BaseDAO.Log.Error("LocaleDAO Save() ERROR:" +
                       Ex.ToString());

                throw Ex;
            }
            finally
            {
                session.Close();

            }

        }

        #endregion

        #region Update LocaleMap
        public void Update(LocaleMap lmap)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        // Update attaches lmap to this freshly opened session, and the change is
                        // written when the commit flushes it.
                        session.Update(lmap);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception Ex)
            {
                BaseDAO.Log.Error("LocaleDAO Update() ERROR:" +
                       Ex.ToString());

                throw Ex;
            }
            finally
            {
                session.Close();
            }
        }
        #endregion

        #region Delete LocaleMap
        public void Delete(LocaleMap lmap)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                using (ITransaction tx = session.BeginTransaction())
                {
                    try
                    {
                        // Delete only schedules removal of lmap's row; the SQL runs when the
                        // transaction commits, so a commit failure falls to the rollback below.
                        session.Delete(lmap);
                        session.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        session.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception Ex)
            {
                BaseDAO.Log.Error("LocaleDAO Delete() ERROR:" +
                       Ex.ToString());

                throw Ex;
            }
            finally
            {
                session.Close();
            }
        }
        #endregion

        public LocaleMap getLocaleSetting(string loginUser, string password)
        {
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                // Both the user name and the password must match for a row to be returned; the
                // values go in as named parameters rather than being joined into the query text.
                IQuery q = session.CreateQuery("FROM LocaleMap WHERE LoginUser=:loginUser and Password=:password")
                                  .SetString("loginUser", loginUser)
                                  .SetString("password", password);

                IList<LocaleMap> result = q.List<LocaleMap>();

                // With several matching rows only the first is returned, and with none the result
                // is null, so callers must check for null.
                LocaleMap lMap = result.Count > 0 ? result[0] : null;

                return lMap;
            }
            catch (Exception Ex)
            {
                BaseDAO.Log.Error("LocaleDAO getLocaleSetting() ERROR:" +
                       Ex.ToString());

                throw Ex;
            }
            finally
            {
                session.Close();
            }
        }

        public string getLocale(string loginUser, string password)
        {
            // Kept as the result when no row matches, so callers get an empty string instead of
            // null.
            string locale = string.Empty;
            ISession session = m_SessionFactory.OpenSession();
            try
            {
                IList<LocaleMap> lMap = new List<LocaleMap>();
                IQuery q = session.CreateQuery("FROM LocaleMap WHERE LoginUser=:loginUser and Password=:password")
                                  .SetString("loginUser", loginUser)
                                  .SetString("password", password);


                lMap = q.List<LocaleMap>();

                // As in getLocaleSetting, the first matching row decides when several rows match.
                if (lMap.Count > 0)
                    locale = lMap[0].Culture;
            }
            catch (Exception Ex)
            {
                BaseDAO.Log.Error("LocaleDAO getLocale() ERROR:" +
                       Ex.ToString());

                throw Ex;
            }
            finally
            {
                session.Close();
            }
            // Culture was already read into a plain string, so returning it after the session has
            // closed needs no open session.
            return locale;
        }

        public IList<LocaleMap> RetrieveAll()
        {
            // Session handling here is left to the generic base-class method through the
            // SessionAction value, unlike the methods above.
            IList<LocaleMap> LocaleMaps = this.RetrieveAll<LocaleMap>(SessionAction.BeginAndEnd);

            return LocaleMaps;
        }
        
    }
}
