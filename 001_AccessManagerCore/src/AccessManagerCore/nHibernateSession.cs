/*
 * Keeps one process-wide NHibernate session factory, and the wrapper object that owns it, in
 * static fields. Instance creates the wrapper on first use with the default timeout. The
 * getNewInstance methods and newInstance dispose the current factory and build a replacement from
 * a timeout, an explicit DbConnectionInfo or hibernate.cfg.xml. Building turns connection details
 * into an NHibernate property dictionary (dialect, driver, connection string) for SQL Server, SQL
 * Express, LocalDB, Oracle or MySQL, then loads the mappings from the AccessManagerCore assembly.
 * Every constructor configures log4net after building the factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using System.IO;
using System.Linq;
using System.Reflection;
using AccessManagerCore;
using System.Data.SqlServerCe;

namespace AccessManagerCore 
{
    /// <summary>
    /// to build a singleton instance of the NHibernit SessionFactory
    /// </summary>
    public class nHibernateSession 
    {
        /// <summary>
        /// Passed to Configuration.AddAssembly, so the entity mappings are loaded from the assembly
        /// with this name.
        /// </summary>
        public const string AssemblyName = "AccessManagerCore";

        /// <summary>
        /// get a instance method
        /// </summary>
        private static nHibernateSession _nSession;

        /// <summary>
        /// Rebuilds lazily with the default timeout when the shared factory is null, for example
        /// after a configure call returned without building one. If the rebuild also finds no
        /// usable properties, null is returned; build errors propagate.
        /// </summary>
        public NHibernate.ISessionFactory SessionFactory 
        {
            get 
            {
                if (_SessionFactory == null)
                {
                    ConfigureNHibernate(Common.DB_DEFAULT_TIMEOUT);
                }

                return _SessionFactory;
            }
        }
                
        private nHibernateSession()
        {
            // The factory is built before log4net is configured. A build exception therefore
            // leaves log4net unconfigured by this constructor, and no instance is returned.
            ConfigureNHibernate(Common.DB_DEFAULT_TIMEOUT);
            ConfigureLog4Net();
        }

        private nHibernateSession(int pTimeOut)
        {
            // The timeout is forwarded to ConfigureNHibernate, which uses it only when positive.
            ConfigureNHibernate(pTimeOut);
            ConfigureLog4Net();
        }

        /// <param name="type"></param> Config in hibernate.cfg.xml
        private nHibernateSession(nHibernateConfigType type)
        {
            // Builds from hibernate.cfg.xml rather than from database settings read in code.
            xmlConfigureNHibernate();
            ConfigureLog4Net();
        }

        private nHibernateSession(DbConnectionInfo dbInfo)
        {
            // Uses the caller's DbConnectionInfo as given, including its DbTimeOut, with no lookup
            // of stored settings.
            ConfigureNHibernate(dbInfo);
            ConfigureLog4Net();
        }

        /// <summary>
        /// get Instance
        /// </summary>
        public static nHibernateSession Instance
        {
            get 
            {
                // Created on first read with the default timeout, then reused until Dispose or a
                // getNewInstance call clears or replaces it.
                if (_nSession == null)
                {
                    _nSession = new nHibernateSession();
                }
                
                return _nSession;
            }
        }

        public static nHibernateSession getNewInstance(DbConnectionInfo dbInfo)
        {
            // Dispose clears both static fields first. If the constructor then throws, _nSession
            // stays null and the next Instance read starts over with the default settings.
            if (_nSession != null) _nSession.Dispose();

            _nSession = new nHibernateSession(dbInfo);

            return _nSession;
        }

        public static nHibernateSession getNewInstance(nHibernateConfigType type)
        {
            // Same replace-then-build sequence as above, but the new factory comes from
            // hibernate.cfg.xml.
            if (_nSession != null) _nSession.Dispose();

            _nSession = new nHibernateSession(type);

            return _nSession;
        }

        /// <summary>
        /// Every read disposes the current factory and builds a new one with the default timeout,
        /// so this is not a cheap accessor.
        /// </summary>
        public static nHibernateSession newInstance
        {
            get { return getNewInstance(Common.DB_DEFAULT_TIMEOUT); }
        }

        /// <summary>
        /// A pTimeOut of zero or less falls back to the default timeout inside ConfigureNHibernate.
        /// </summary>
        public static nHibernateSession getNewInstance(int pTimeOut)
        {
            if (_nSession != null) _nSession.Dispose();

            _nSession = new nHibernateSession(pTimeOut);

            return _nSession;
        }

        /// <summary>
        /// Static Dispose
        /// </summary>
        private void Dispose()
        {
            // A configure call that returned early left no factory to dispose.
            if (_SessionFactory != null) _SessionFactory.Dispose();
            // Both static fields are cleared, so any later Instance or SessionFactory read
            // rebuilds. In this class every caller assigns a new wrapper right afterwards.
            _SessionFactory = null;
            _nSession = null;
        }

        /// <summary>
        /// configure log file
        /// </summary>
        private void ConfigureLog4Net()
        {
            // Reads the log4net settings from the application configuration file; this runs again
            // each time a constructor rebuilds the singleton.
            log4net.Config.XmlConfigurator.Configure();
        }

        /// <summary>
        /// configure hibernate...
        /// </summary>
        private void ConfigureNHibernate(int pTimeOut)
        {
            // Connection details come from SysControlDAO.get_DBCon_Info_FromCE, and only the
            // timeout is overridden here.
            NHibernate.Cfg.Configuration cfg = new NHibernate.Cfg.Configuration();

            IDictionary<String, String> props = new Dictionary<String, String>();

            DbConnectionInfo dbInfo = SysControlDAO.get_DBCon_Info_FromCE();
            // Zero or negative timeouts are replaced by Common.DB_DEFAULT_TIMEOUT, e.g. 30 stays
            // 30 while 0 becomes the default.
            if(pTimeOut>0)
                dbInfo.DbTimeOut = pTimeOut;
            else
                dbInfo.DbTimeOut = Common.DB_DEFAULT_TIMEOUT;

            if (get_NHibernate_Properties_Config(ref props, dbInfo))
            {
                cfg.SetProperties(props);
            }
            else
            {
                // With no usable properties (NO_DATABASE or an unlisted type) this returns without
                // building, leaving _SessionFactory unchanged; it is null after Dispose.
                return;
            }

            try
            {
                // Mappings must be added before BuildSessionFactory. Any error from either step is
                // rethrown to the constructor or getter that called this.
                cfg.AddAssembly(AssemblyName);
                
                _SessionFactory = cfg.BuildSessionFactory();
            }
            catch (Exception ex)
            {
                ex.ToString();

                throw ex;
            }
        }

        /// <summary>
        /// configure hibernate...
        /// </summary>
        private void ConfigureNHibernate(DbConnectionInfo dbInfo)
        {
            // Same steps as the timeout overload, but the DbConnectionInfo is used as passed, so
            // its DbTimeOut is taken even when zero.
            NHibernate.Cfg.Configuration cfg = new NHibernate.Cfg.Configuration();

            IDictionary<String, String> props = new Dictionary<String, String>();

            if (get_NHibernate_Properties_Config(ref props, dbInfo))
            {
                cfg.SetProperties(props);
            }
            else
            {
                return;
            }
            
            try
            {
                cfg.AddAssembly(AssemblyName);

                _SessionFactory = cfg.BuildSessionFactory();
            }
            catch (Exception ex)
            {
                ex.ToString();

                throw ex;
            }
        }

        /// <summary>
        /// configure hibernate...
        /// </summary>
        private void xmlConfigureNHibernate()
        {
            NHibernate.Cfg.Configuration cfg = new NHibernate.Cfg.Configuration();

            IDictionary<String, String> props = new Dictionary<String, String>();

            // Configure() with no argument reads hibernate.cfg.xml; the mappings from
            // AccessManagerCore are then added on top of that file's settings.
            cfg.Configure();//hibernate.cfg.xml

            try
            {
                cfg.AddAssembly(AssemblyName);

                _SessionFactory = cfg.BuildSessionFactory();
            }
            catch (Exception ex)
            {
                ex.ToString();

                throw ex;
            }
        }

        /// <summary>
        /// get info from Ce
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private bool getPropertiesFromCE(ref IDictionary<String, String> props, int pTimeOut)
        {
            // Sets the AppDomain flag that SQL Server Compact checks before allowing use inside a
            // web-hosted process, before any SqlCeConnection is opened.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            String _dbControlPath = SysControlDAO.ControlDB_File();
            // Without the control database file there is nothing to read, so false is returned and
            // props is left empty.
            if (File.Exists(_dbControlPath) == false)
            {
                return false;
            }

            String RConnStr = "";
            int RDatabaseType = 0;
            bool _result;
            using (DataTable RdtDept = new DataTable())
            {
                String RServerIP = "";
                String RDatabaseName = "";
                String RUserName = "";
                String RPassword = "";
                String RInstanceName = "";
                String RDatabasePort = "";
                String ConnStr;
                String ServerTimeOut = Common.DB_DEFAULT_TIMEOUT.ToString();
                ConnStr = SysControlDAO.ControlDB_ConnectionString();

                SqlCeConnection myConn = new SqlCeConnection(ConnStr);
                
                try
                {
                    myConn.Open();

                    // Only rows for the ACCESSMANAGER application ID are read, and only the first
                    // row is used when several match.
                    String sql = "SELECT * FROM access_database_setup WHERE ApplicationID=" + (int)Common.APPLICATION_ID.ACCESSMANAGER;
                    using(SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter(sql, myConn))
                    {
                        dataAdapter.Fill(RdtDept);
                        // With no matching row every value stays empty and RDatabaseType stays 0,
                        // which the switch below treats as whichever DATABASE_TYPE has that value.
                        if(RdtDept.Rows.Count >= 1)
                        {
                            RDatabaseType = Convert.ToInt32(RdtDept.Rows[0]["DatabaseType"].ToString());
                            RServerIP = RdtDept.Rows[0]["DatabaseServer"].ToString();
                            RUserName = RdtDept.Rows[0]["DatabaseUser"].ToString();
                            RPassword = RdtDept.Rows[0]["DatabasePassword"].ToString();
                            RDatabaseName = RdtDept.Rows[0]["DatabaseName"].ToString();
                            RInstanceName = RdtDept.Rows[0]["DatabaseInstance"].ToString();
                            RDatabasePort = RdtDept.Rows[0]["DatabasePort"].ToString();
                            // The timeout argument is used only when positive; otherwise the
                            // default stays.
                            if (pTimeOut > 0)
                            {
                                ServerTimeOut = pTimeOut.ToString();
                            }
                            else
                            {
                                ServerTimeOut = Common.DB_DEFAULT_TIMEOUT.ToString();
                            }
                        }; 
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();

                    // Any failure reading the setup row is swallowed, and the type is set to -1
                    // for the switch below.
                    RDatabaseType = -1;
                }
                finally
                {
                    // The connection is closed and disposed whether or not the read succeeded.
                    myConn.Close();
                    myConn.Dispose();
                }

                string IP;

                // Each supported type adds exactly three provider entries and sets _result true.
                // The connection string is added once after the switch, so a fresh dictionary
                // never sees a duplicate key.
                switch ((DATABASE_TYPE)RDatabaseType)
                {
                    case DATABASE_TYPE.SQLSERVER:
                        IP = RServerIP;
                        // Data source example: server db1, instance INST and port 1500 give
                        // db1\INST,1500; with neither instance nor port it is just db1.
                        if (RInstanceName.Length > 0)
                        {
                            IP = RServerIP + @"\" + RInstanceName;
                        }
                        if(RDatabasePort.Length > 0)
                        {
                            IP = IP + "," + RDatabasePort;
                        }
                        props.Add("dialect", "NHibernate.Dialect.MsSql2000Dialect");
                        props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                        props.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");
                        // An empty user name selects Windows integrated security; otherwise the
                        // stored user and password go into the string.
                        if (RUserName == "")
                        {
                            RConnStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;Connect Timeout={2}", IP, RDatabaseName, ServerTimeOut);
                        }
                        else
                        {
                             RConnStr = string.Format("server={0};database={1};uid={2};pwd={3};Connect Timeout={4}", IP, RDatabaseName, RUserName, RPassword, ServerTimeOut);
                        }

                        _result = true;
                        break;

                    case DATABASE_TYPE.ORACLE:
                        if(RDatabasePort.Length == 0)
                        {
                            // This only fills in the default port 1521 when the stored port is
                            // empty. Host and port written as "host:port" are split, and the
                            // parsed host is used as HOST.
                            getIPandPort(RServerIP, out IP, out RDatabasePort, DATABASE_TYPE.ORACLE);
                            RServerIP = IP;
                        }

                        props.Add("dialect", "NHibernate.Dialect.Oracle10gDialect");
                        props.Add("connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                        props.Add("connection.driver_class", "NHibernate.Driver.OracleDataClientDriver");

                        // Builds an Oracle descriptor with HOST and PORT from above and the
                        // database name as SERVICE_NAME, then appends the quoted user and
                        // password.
                        RConnStr = String.Format("Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))) ",
                            RServerIP, RDatabasePort);
                        RConnStr += String.Format("(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME={0})));",
                           RDatabaseName);
                        RConnStr += String.Format("User Id=\"{0}\";Password=\"{1}\";", RUserName, RPassword);

                        _result = true;
                        break;

                    case DATABASE_TYPE.MYSQL:
                        // MySQL falls back to port 3306 when none is stored; host:port forms are
                        // not split here.
                        if (RDatabasePort.Length <= 0) { RDatabasePort = "3306"; }

                        props.Add("dialect", "NHibernate.Dialect.MySQLDialect");
                        props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                        props.Add("hibernate.connection.driver_class", "NHibernate.Driver.MySqlDataDriver");

                        RConnStr = string.Format("Server={0};port={1};Database={2};uid={3};Password={4};Connect Timeout={5}",
                            RServerIP, RDatabasePort, RDatabaseName, RUserName, RPassword, ServerTimeOut);
                        _result = true;
                        break;

                    case DATABASE_TYPE.SQLEXPRESS:
                        IP = RServerIP;
                        // SQL Express defaults the instance to SQLExpress, so server db1 with no
                        // instance gives db1\SQLExpress.
                        if (RInstanceName.Length <= 0)
                        {
                            IP = RServerIP + @"\" + "SQLExpress";
                        }
                        else
                        {
                            IP = RServerIP + @"\" + RInstanceName;
                        }
                        if (RDatabasePort.Length > 0)
                        {
                            IP = IP + "," + RDatabasePort;
                        }
                        props.Add("dialect", "NHibernate.Dialect.MsSql2000Dialect");
                        props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                        props.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");
                        if (RUserName == "")
                        {
                            RConnStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;Connect Timeout={2}", IP, RDatabaseName, ServerTimeOut);
                        }
                        else
                        {
                            RConnStr = string.Format("Data Source={0};Initial Catalog={1};uid={2};Password={3};Connect Timeout={4}", IP, RDatabaseName, RUserName, RPassword, ServerTimeOut);
                        }

                        _result = true;
                        break;

                    case DATABASE_TYPE.LOCALDB:
                        String _targetFolder = LocalDB.get_LOCALDB_DIR();

                        // LocalDB uses a fixed 45 second timeout here and ignores pTimeOut. The
                        // database file is always DRADEREXLocalDB.mdf in the LocalDB folder.
                        ServerTimeOut = "45";
                        // The stored server address is replaced in both branches. The instance
                        // decides the data source, e.g. MyInst gives (LocalDb)\MyInst, and no port
                        // is used.
                        IP = RServerIP;
                        if (RInstanceName.Length <= 0)
                        {
                            IP = LocalDB.DEAFULT_LOCALDB_SERVER_INSTANCE;
                        }
                        else
                        {
                            IP = @"(LocalDb)\"+RInstanceName;
                        }
                        props.Add("dialect", "NHibernate.Dialect.MsSql2008Dialect");
                        props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                        props.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");

                        string _db_file_path = string.Format("{0}\\{1}.mdf", _targetFolder, LocalDB.DEFAULT_LOCALDB_NAME);
                        RConnStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;AttachDBFilename={2};Connect Timeout={3}", IP, LocalDB.DEFAULT_LOCALDB_NAME, _db_file_path, ServerTimeOut);

                        _result = true;
                        break;

                    // Any other type value adds no provider entries and returns false.
                    default:
                        _result = false;
                        break;

                }
            }
            // The connection string is added even when _result is false, as an empty string in
            // that case.
            props.Add("connection.connection_string", RConnStr);
            return _result;
        }

        /// <summary>
        /// get Appropriate nHibernate properties info
        /// </summary>
        /// <param name="props"></param>
        /// <param name="dbInfo"></param>
        /// <returns></returns>
        private bool get_NHibernate_Properties_Config(ref IDictionary<String, String> props, DbConnectionInfo dbInfo)
        {
            // Copies the DbConnectionInfo into locals and fills props for its DbType much like
            // getPropertiesFromCE. Here, though, instance and port are tested with IsNullOrEmpty,
            // and the numeric DbTimeOut goes straight into Connect Timeout. Returns false for
            // NO_DATABASE or any unlisted type, and callers then skip building the factory. props
            // must start empty, since Dictionary.Add throws on a key already present.
            bool _result;
            String _RConnStr = "";
            String _RServerIP = "";
            String _RDatabaseName = "";
            String _RUserName = "";
            String _RPassword = "";
            String _RInstanceName = "";
            String _RDatabasePort = "";
            String ServerTimeOut = "";
            int _DbTimeOut;

            String _RDataDir = dbInfo.DbDataDir;
            DATABASE_TYPE _DatabaseType = dbInfo.DbType;
            _RServerIP = dbInfo.DbServerIP;
            _RUserName = dbInfo.DbUser;
            _RPassword = dbInfo.DbPassword;
            _RDatabaseName = dbInfo.DbName;
            _RDatabasePort = dbInfo.DbPort;
            _RInstanceName = dbInfo.DbInstance;
            _DbTimeOut = dbInfo.DbTimeOut;
            switch (_DatabaseType)
            {
                case DATABASE_TYPE.SQLSERVER:
                    _RConnStr = _RServerIP;
                    if (!String.IsNullOrEmpty(_RInstanceName))
                    {
                        _RConnStr = _RServerIP + @"\" + _RInstanceName;
                    }
                    if (!String.IsNullOrEmpty(_RDatabasePort))
                    {
                        _RConnStr = _RConnStr + "," + _RDatabasePort;
                    }
                    props.Add("dialect", "NHibernate.Dialect.MsSql2000Dialect");
                    props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                    props.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");
                    // Only an empty user name selects integrated security; a null DbUser goes to
                    // the uid/pwd form.
                    if (_RUserName == "")
                    {
                        _RConnStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;Connect Timeout={2}", 
                            _RConnStr, _RDatabaseName, _DbTimeOut);
                    }
                    else
                    {
                        _RConnStr = string.Format("server={0};database={1};uid={2};pwd={3};Connect Timeout={4}", 
                            _RConnStr, _RDatabaseName, _RUserName, _RPassword, _DbTimeOut);
                    }
                    _result = true;
                    break;

                case DATABASE_TYPE.ORACLE:
                    // With no port given, getIPandPort supplies 1521 and splits host:port, e.g.
                    // dbhost:1600 becomes HOST dbhost and PORT 1600.
                    if (string.IsNullOrEmpty(_RDatabasePort))
                    {
                        string _ip;
                        getIPandPort(_RServerIP, out _ip, out _RDatabasePort, DATABASE_TYPE.ORACLE);
                        _RServerIP = _ip;
                    }

                    props.Add("dialect", "NHibernate.Dialect.Oracle10gDialect");
                    props.Add("connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                    props.Add("connection.driver_class", "NHibernate.Driver.OracleDataClientDriver");

                    _RConnStr = String.Format("Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))) ",
                        _RServerIP, _RDatabasePort);
                    _RConnStr += String.Format("(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME={0})));",
                       _RDatabaseName);
                    _RConnStr += String.Format("User Id=\"{0}\";Password=\"{1}\";", _RUserName, _RPassword);

                    _result = true;
                    break;

                case DATABASE_TYPE.MYSQL:
                    // A missing port becomes 3306; the server address is used as given.
                    if (String.IsNullOrEmpty(_RDatabasePort)) { _RDatabasePort = "3306"; }

                    props.Add("dialect", "NHibernate.Dialect.MySQLDialect");
                    props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                    props.Add("hibernate.connection.driver_class", "NHibernate.Driver.MySqlDataDriver");

                    _RConnStr = string.Format("Server={0};port={1};Database={2};uid={3};Password={4};Connect Timeout={5}",
                       _RServerIP, _RDatabasePort, _RDatabaseName, _RUserName, _RPassword, _DbTimeOut);

                    _result = true;
                    break;

                case DATABASE_TYPE.SQLEXPRESS:
                    string IP = _RServerIP;
                    // Without an instance the data source becomes server\SQLExpress; a port, if
                    // set, is appended after a comma.
                    if (String.IsNullOrEmpty(_RInstanceName))
                    {
                        IP = _RServerIP + @"\" + "SQLExpress";
                    }
                    else
                    {
                        IP = _RServerIP + @"\" + _RInstanceName;
                    }
                    _RConnStr = IP;
                    if (!String.IsNullOrEmpty(_RDatabasePort))
                    {
                        _RConnStr = _RConnStr + "," + _RDatabasePort;
                    }
                    props.Add("dialect", "NHibernate.Dialect.MsSql2000Dialect");
                    props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                    props.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");
                    if (_RUserName == "")
                    {
                        _RConnStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;Connect Timeout={2}", 
                            _RConnStr, _RDatabaseName, _DbTimeOut);
                    }
                    else
                    {
                        _RConnStr = string.Format("Data Source={0};Initial Catalog={1};uid={2};Password={3};Connect Timeout={4}",
                             _RConnStr, _RDatabaseName, _RUserName, _RPassword, _DbTimeOut);
                    }
                    _result = true;
                    break;

                case DATABASE_TYPE.LOCALDB:
                    String _targetFolder = LocalDB.get_LOCALDB_DIR();

                    // LocalDB ignores DbTimeOut and always uses 15 seconds here. It attaches the
                    // .mdf named after LocalDB.DEFAULT_LOCALDB_NAME in the LocalDB folder.
                    ServerTimeOut = "15";
                    IP = _RServerIP;
                    if (String.IsNullOrEmpty(_RInstanceName))
                    {
                        IP = LocalDB.DEAFULT_LOCALDB_SERVER_INSTANCE;
                    }
                    else
                    {
                        IP = "(LocalDb)\\" + _RInstanceName;
                    }
                    props.Add("dialect", "NHibernate.Dialect.MsSql2008Dialect");
                    props.Add("hibernate.connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                    props.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");
                    string _db_file_path = string.Format("{0}\\{1}.mdf", _targetFolder, LocalDB.DEFAULT_LOCALDB_NAME);
                    _RConnStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;AttachDBFilename={2};Connect Timeout={3}", IP, LocalDB.DEFAULT_LOCALDB_NAME, _db_file_path, ServerTimeOut);
                    
                    _result = true;
                    break;

                // NO_DATABASE leaves the connection string empty and returns false, so no factory
                // is built.
                case DATABASE_TYPE.NO_DATABASE:
                    _result = false;
                    break;

                default:
                    _result = false;
                    break;
            }
            // Added on every path, including the false ones, so the key is always present, with an
            // empty value on those paths.
            props.Add("connection.connection_string", _RConnStr);
            return _result;
        }

        /// <summary>
        /// getIPandPort by server name
        /// </summary>
        /// <param name="_server"></param>
        /// <param name="_IP"></param>
        /// <param name="_port"></param>
        /// <param name="_dbType"></param>
        private void getIPandPort(String _server, out String _IP, out String _port, DATABASE_TYPE _dbType)
        {
            // Starts from the default port for the type (3306, 1521, else 1433), then takes host
            // and port from the server text split on colons.
            switch (_dbType)
            {
                case DATABASE_TYPE.MYSQL:
                    _port = "3306";
                    break;
                case DATABASE_TYPE.ORACLE:
                    _port = "1521";
                    break;
                case DATABASE_TYPE.SQLSERVER:
                    _port = "1433";
                    break;
                default:
                    _port = "1433";
                    break;
            }

            String[] strarr = _server.Split(':');
            int count = strarr.Length;

            switch (count)
            {
                case 1:
                    _IP = _server;
                    return;
                case 2:
                    // ToUpper makes the HTTP test case-insensitive, and Contains also matches
                    // HTTPS.
                    if (strarr[0].ToUpper().Contains("HTTP"))
                    {
                        _IP = _server;
                        return;
                    }
                    else
                    {
                        _IP = strarr[0].Trim();
                        _port = strarr[1].Trim();
                        return;
                    }
                case 3:
                    _IP = strarr[0].Trim()+ ":" + strarr[1].Trim();
                    _port = strarr[2].Trim();
                    return;
                default:
                    _IP = "localhost";
                    return;
            }
        }

        /// <summary>
        /// Static, so every wrapper, the SessionFactory getter and Dispose share one factory.
        /// Replacing the wrapper disposes and replaces it for every later SessionFactory read.
        /// </summary>
        private static NHibernate.ISessionFactory _SessionFactory = null;
    }
}
