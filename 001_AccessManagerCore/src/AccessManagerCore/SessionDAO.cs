/*
 * Persists SessionMap records through NHibernate. The constructors take the session factory either
 * directly or from an nHibernateSession. Each method opens its own short-lived session, so no
 * session or entity state is held between calls. Each write runs in its own transaction and is
 * rolled back on failure. Every error is logged through BaseDAO.Log and rethrown, and the session
 * is closed in finally.
 */
using System;
using System.Collections.Generic;
using NHibernate;

namespace AccessManagerCore
{
    public class SessionDAO : BaseDAO
	{
        public SessionDAO(NHibernate.ISessionFactory SessionFactory)
		{
            // m_SessionFactory comes from BaseDAO, and every method below depends on one of these
            // constructors having set it.
            m_SessionFactory = SessionFactory;
		}

        public SessionDAO(nHibernateSession nSession)
        {
            // Reads the factory once, here, so a later replacement of the nHibernateSession
            // singleton does not update this DAO.
            m_SessionFactory = nSession.SessionFactory;
        }

        public void AddSession(SessionMap s_map)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            // Save inserts the object and assigns its identifier as the mapping
                            // directs; nothing is written until Commit.
                            session.Save(s_map);
                            session.Transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes the transaction before the error reaches the outer
                            // catch, where it is logged once and rethrown.
                            session.Transaction.Rollback();
                            throw ex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BaseDAO.Log.Error("SessionDAO AddSession() ERROR:" + ex.ToString());
                    throw ex;
                }
                finally
                {
                    session.Close();
                }
            } //using session
        }

        public void UpdateSession(SessionMap s_map)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            // Update writes the object's mapped values by its identifier, so the
                            // identifier must be set on the object passed in.
                            session.Update(s_map);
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
                    BaseDAO.Log.Error("SessionDAO UpdateSession() ERROR:" + ex.ToString());
                    throw ex;
                }
                finally
                {
                    session.Close();
                }
            } //using session
        }

        public void DeleteSession(SessionMap s_map)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                try
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        try
                        {
                            // Delete removes the row matching the object's identifier when the
                            // transaction commits.
                            session.Delete(s_map);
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
                    BaseDAO.Log.Error("SessionDAO DeleteSession() ERROR:" + ex.ToString());
                    throw ex;
                }
                finally
                {
                    session.Close();
                }
            } //using session
        }

        /// <summary>
        /// get session map based on sessionid and host
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="host"></param>
        /// <returns></returns>
        public SessionMap getSessionMap(long sessionID, String host)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                try
                {
                    // The HQL filters on Id only. sessionID is a long, so concatenating it yields
                    // a plain numeric literal, e.g. Id = 42.
                    string hql = "FROM SessionMap WHERE Id = " + sessionID;
                    IQuery query = session.CreateQuery(hql);
                    IList<SessionMap> userSessions = query.List<SessionMap>();

                    // Returns the first match. When the query finds nothing, control falls through
                    // to the null return after the session is closed.
                    if (userSessions.Count > 0)
                    {
                        return userSessions[0];
                    }
                }
                catch (Exception ex)
                {
                    BaseDAO.Log.Error("SessionDAO getSessionMap() ERROR:" + ex.ToString());
                    throw ex;
                }
                finally
                {
                    session.Close();
                }
            } //using session
            return null;
        }
	}
}
