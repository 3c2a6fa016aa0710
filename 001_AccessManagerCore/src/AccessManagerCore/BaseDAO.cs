/*
 * Provides shared NHibernate data access for DAO subclasses: each subclass sets m_SessionFactory,
 * and the generic Save, Delete and query helpers open sessions from it. Most helpers open and
 * close their own session on every call. The SessionAction overloads of RetrieveAll and
 * RetrieveEquals instead keep one session in m_Session across calls, so a caller passes Begin on
 * the first call, End on the last, or BeginAndEnd for a single call. Dispose closes that shared
 * session if it is still open.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Config;

using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Transaction;
using System.Collections.Generic;
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;


namespace AccessManagerCore
{
    public abstract class BaseDAO : IDisposable
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Must be assigned by the subclass constructor, because every helper here opens its
        /// sessions from it.
        /// </summary>
        protected ISessionFactory m_SessionFactory;
        /// <summary>
        /// Shared session used only by the SessionAction overloads; it stays open from a Begin call
        /// until an End call.
        /// </summary>
        protected ISession m_Session;
        protected DATABASE_TYPE m_databaseType;
        
        public BaseDAO() { }
        public void Dispose() 
        {
            if (m_Session != null && m_Session.IsOpen)
            {
                m_Session.Close();
            }
        }

        public DATABASE_TYPE DatabaseType
        {
            get { 
                return m_databaseType; 
            }
            set
            {
                m_databaseType = value;
            }
        }

        /// <summary>
        /// The base implementation returns 0; subclasses may override it.
        /// </summary>
        public virtual Int32 GenerateID() { return 0; }

        public virtual void Delete<T>(T item)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    // The fresh session is flushed before the item is deleted inside the
                    // transaction, and the delete is then committed.
                    session.Flush();
                    session.Delete(item);
                    session.Transaction.Commit();
                }
            }
        }

        public virtual void Save<T>(T item)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    session.Save(item);
                    session.Transaction.Commit();
                }
            }
        }

        public virtual IList<T> RetrieveAll<T>(SessionAction sessionAction)
        {
            // Begin or BeginAndEnd opens a new session into m_Session and replaces any earlier
            // reference; End alone reuses the session opened by an earlier Begin call.
            if (sessionAction == SessionAction.Begin || sessionAction == SessionAction.BeginAndEnd)
            {
                m_Session = m_SessionFactory.OpenSession();
            }
            
            // Criteria with no restrictions, so every persisted row of T is listed.
            ICriteria requestedObject = m_Session.CreateCriteria(typeof(T));
            IList<T> _items = requestedObject.List<T>();

            if (sessionAction == SessionAction.End || sessionAction == SessionAction.BeginAndEnd)
            {
                m_Session.Close();
            }

            return _items;
        }

        public virtual IList<T> RetrieveEquals<T>(String propertyName, Object propertyValue)
        {
            using (ISession session = m_SessionFactory.OpenSession())
            {
                ICriteria _requestedObject = session.CreateCriteria(typeof (T));
                // Restricts the query to rows whose mapped property equals the value; the list is
                // loaded before the using block closes the session.
                _requestedObject.Add(NHibernate.Criterion.Restrictions.Eq(propertyName, propertyValue));
                IList<T> _items = _requestedObject.List<T>();
                return _items;
            }
        }


        public virtual IList<T> RetrieveEquals<T>(String propertyName, Object propertyValue,SessionAction sessionAction)
        {
            if (sessionAction == SessionAction.Begin || sessionAction == SessionAction.BeginAndEnd)
            {
                m_Session = m_SessionFactory.OpenSession();
            }

            ICriteria _requestedObject = m_Session.CreateCriteria(typeof(T));
            _requestedObject.Add(NHibernate.Criterion.Restrictions.Eq(propertyName, propertyValue));
            IList<T> _items = _requestedObject.List<T>();

            if (sessionAction == SessionAction.End || sessionAction == SessionAction.BeginAndEnd)
            {
                m_Session.Close();
            }

            return _items;
        }
    }
}
