/*
 * Keeps two application-wide switches, maintenance mode and automatic sync, as config rows
 * accessed through a ConfigDAO built on an nHibernateSession's session factory. Maintenance is
 * read once at construction and then cached, while auto-sync is reread from the store on every
 * property access. Each setter writes the new value back, and turning auto-sync on also runs
 * UserDAO.SyncUserUidCounters on the same session. Dispose releases the ConfigDAO.
 */
using System;
using System.Timers;
using System.Net.Sockets;

using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;

using NHibernate;
using NHibernate.Criterion;
using NHibernate.Cfg;
using NHibernate.Transaction;


namespace AccessManagerCore
{
    #region Settings ...

    public class AppSettings : IDisposable
    {
        private bool _IsMaintenance = false;
        private bool _AutoSync = false;
        private ConfigDAO m_cfg;
        nHibernateSession m_nSession;

        public AppSettings(nHibernateSession nSession)
        {
            m_nSession = nSession;
            m_cfg = new ConfigDAO(nSession.SessionFactory);
            // Only the exact string "1" turns maintenance on; any other stored value leaves it
            // off.
            if (m_cfg.readIsMaintenance() == "1") this._IsMaintenance = true; else this._IsMaintenance = false;

            // This is only a starting value, since IsAutoSync overwrites it from the store on each
            // read.
            _AutoSync = true;
        }

        public AppSettings()
        {
            // The parameterless form opens its own session with Common.DB_DEFAULT_TIMEOUT instead
            // of sharing a caller's session.
            nHibernateSession nSession = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_nSession = nSession;
            m_cfg = new ConfigDAO(nSession.SessionFactory);
            if (m_cfg.readIsMaintenance() == "1") this._IsMaintenance = true; else this._IsMaintenance = false;

            _AutoSync = true;
        }

        ~AppSettings()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false, so m_cfg is disposed only through an explicit Dispose
            // call, and the session itself is never disposed here.
            if (disposing)
            {
                m_cfg.Dispose();
            }
        }

        public bool IsMaintenance
        {
            get { return _IsMaintenance; }
        }

        public void SetMaintenance(bool val)
        {
            _IsMaintenance = val;
            if (this._IsMaintenance) m_cfg.writeIsMaintenance("1"); else m_cfg.writeIsMaintenance("0");
        }

        public bool IsAutoSync
        {
            get 
            {
                // Any stored value other than 1 reads as false.
                if (m_cfg.getValue(ConfigType.AutoSync) == 1)
                    _AutoSync = true;
                else
                    _AutoSync = false;
                return _AutoSync; 
            }
        }
        public void SetAutoSync(bool val, string descriptions)
        {
            _AutoSync = val;
            ConfigMap c = m_cfg.getConfigMap(ConfigType.AutoSync);
            if (_AutoSync)
            {
                c.Value = 1;
                // The counters are synchronized before the config row is updated, so they have
                // already run if Update later fails.
                UserDAO p = new UserDAO(m_nSession);
                p.SyncUserUidCounters();
            }
            else
                c.Value = 0;
            c.Descriptions = descriptions;
            m_cfg.Update(c);
        }
    }

    #endregion

}
