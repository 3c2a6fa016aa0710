/*
 * Holds the settings for one database connection and turns them into connection strings for SQL
 * Server, SQL Express, MySQL or Oracle. Callers fill the public properties and then call
 * setDatabasePort. DbType must be set first, because the default port depends on it.
 * getDBConString builds a string aimed at the configured database. getDBServerConString builds one
 * aimed at a fixed server-level database: master for the SQL Server kinds and test for MySQL. Both
 * dispatchers switch on DbType to private builders that format the fields straight into key=value
 * pairs, and LOCALDB or an unmatched type yields an empty string.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace AccessManagerCore
{
    /// <summary>
    /// wrapper class for database connection
    /// </summary>
    public class DbConnectionInfo
    {
        //Default Port
        const int MYSQL_PORT = 3306;
        const int SQLSERVER_PORT = 1433;
        const int ORACLE_PORT = 1521;

        private string _DBName;
        private string _DBServer;
        private string _DbPassword;
        private string _DbUser;
        /// <summary>
        /// Port as text; when empty, no port is appended to a SQL Server data source and the MySQL
        /// and Oracle builders fall back to their default ports.
        /// </summary>
        private string _DBPort;
        /// <summary>
        /// Numeric copy of the port, read only by the MySQL and Oracle builders and only when
        /// _DBPort is non-empty; setDatabasePort writes both copies together.
        /// </summary>
        private int _DBPort_Int;
        /// <summary>
        /// Named instance; when non-empty it is joined to the host as host\instance.
        /// </summary>
        private string _DBInstance;
        private string _DbDataDir;
        private string _DBFileDir="";
        private bool _hasConnection;
        private string _StatusMessage;
        private int _DbTimeOut;

        /// <summary>
        /// When true, the SQL Server and SQL Express builders use Integrated Security against the
        /// local machine and ignore host, port, user and password; the MySQL and Oracle builders
        /// never read it.
        /// </summary>
        private bool _WindAuthMode;
        /// <summary>
        /// Selects the builder in both dispatchers and the default port in setDatabasePort.
        /// </summary>
        private DATABASE_TYPE _DbType;

        /// <summary>
        /// Starts as LOCALDB, for which both dispatchers return an empty string, so DbType must be
        /// changed before a usable string can be built; Windows auth starts off and StatusMessage
        /// stays null.
        /// </summary>
        public DbConnectionInfo()
        {
            _DBName = "";
            _DBServer = "localhost";
            _DBPort = "";
            _DbPassword = "";
            _DbUser = "";
            _DBInstance = "";
            _hasConnection = false;
            _DbDataDir = "";

            _DbType = DATABASE_TYPE.LOCALDB;
            _DbTimeOut = 15;

        }

        /// <summary>
        /// constructor with option db type
        /// </summary>
        public DbConnectionInfo(DATABASE_TYPE pDBType)
        {
            // Same defaults as the parameterless constructor apart from the type; the port stays
            // empty until setDatabasePort runs, so the MySQL and Oracle builders use their own
            // defaults meanwhile.
            _DbType = pDBType;

            _DBName = "";
            _DBServer = "localhost";
            _DBPort = "";
            _DbPassword = "";
            _DbUser = "";
            _DBInstance = "";
            _hasConnection = false;
            _DbDataDir = "";
            _DbTimeOut = 15;
        }


        /// <summary>
        /// indicates if connection is active
        /// </summary>
        public bool hasConnection
        {
            // Only stored here; the class never updates it after construction, so callers keep it
            // current.
            get { return _hasConnection; }
            set { _hasConnection = value; }
        }


        public string DbName
        {
            get { return _DBName; }
            set { _DBName = value; }
        }

        /// <summary>
        /// Used as the host by every string that is not built for Windows auth; defaults to
        /// localhost.
        /// </summary>
        public string DbServerIP
        {
            get { return _DBServer; }
            set { _DBServer = value; }
        }

        public bool WindAuthMode
        {
            get { return _WindAuthMode; }
            set { _WindAuthMode = value; }
        }

        /// <summary>
        /// Read-only; the port changes only through setDatabasePort, which keeps the text and int
        /// copies in step.
        /// </summary>
        public string DbPort
        {
            get { return _DBPort; }

        }

        public string DbPassword
        {
            get { return _DbPassword; }
            set { _DbPassword = value; }

        }

        public string DbUser
        {
            get { return _DbUser; }
            set { _DbUser = value; }
        }

        public DATABASE_TYPE DbType
        {
            get { return _DbType; }
            set { _DbType = value; }
        }


        public string DbInstance
        {
            get { return _DBInstance; }
            set { _DBInstance = value; }
        }

        public string DbDataDir
        {
            get { return _DbDataDir; }
            set { _DbDataDir = value; }
        }

        public string StatusMessage
        {
            get { return _StatusMessage; }
            set { _StatusMessage = value; }
        }

        public int DbTimeOut
        {
            get { return _DbTimeOut; }
            set { _DbTimeOut = value; }
        }

        /// <summary>
        /// set database port using int, if none is entered will used default port.
        /// set port= 0, to use default port
        /// </summary>
        public void setDatabasePort(int pPort)
        {

            // Any positive value is stored as given, with no upper bound; zero or a negative value
            // falls through to the type's default.
            if (pPort > 0)
            {
                _DBPort = pPort.ToString().Trim();
                _DBPort_Int = pPort;
                return;
            }

            // Example: with DbType MYSQL, setDatabasePort(0) stores "3306" and 3306; with
            // SQLSERVER it stores "" and 0, so the data source carries no port.
            switch (_DbType)
            {
                case DATABASE_TYPE.SQLSERVER:
                    _DBPort = "";
                    _DBPort_Int = 0;
                    break;
                case DATABASE_TYPE.MYSQL:
                    _DBPort = MYSQL_PORT.ToString();
                    _DBPort_Int = MYSQL_PORT;
                    break;
                case DATABASE_TYPE.ORACLE:
                    _DBPort = ORACLE_PORT.ToString();
                    _DBPort_Int = ORACLE_PORT;
                    break;
                case DATABASE_TYPE.SQLEXPRESS:
                    _DBPort = "";
                    _DBPort_Int = 0;
                    break;
                case DATABASE_TYPE.LOCALDB:
                    _DBPort = "";
                    _DBPort_Int = 0;
                    break;
                // Types not listed leave both port fields as they were.
                default: break;
            }

        }


        /// <summary>
        /// set database port, if none is entered will used default port.
        /// </summary>
        public void setDatabasePort(string pPort)
        {            

            // A null argument throws here; a whitespace-only argument counts as empty and selects
            // the default below.
            if (pPort.Trim().Length > 0)
            {
                _DBPort = pPort.Trim();
                // Convert.ToInt32 throws on non-numeric text or a value beyond int range, and by
                // then _DBPort already holds the new text.
                _DBPort_Int = Convert.ToInt32(pPort);
                return;
            }

            // Same per-type defaults as the int overload.
            switch (_DbType)
            {
                case DATABASE_TYPE.SQLSERVER:
                    _DBPort = "";
                    _DBPort_Int = 0;
                    break;
                case DATABASE_TYPE.MYSQL:
                    _DBPort = MYSQL_PORT.ToString();
                    _DBPort_Int = MYSQL_PORT;
                    break;
                case DATABASE_TYPE.ORACLE:
                    _DBPort = ORACLE_PORT.ToString();
                    _DBPort_Int = ORACLE_PORT;
                    break;
                case DATABASE_TYPE.SQLEXPRESS:
                    _DBPort = "";
                    _DBPort_Int = 0;
                    break;
                case DATABASE_TYPE.LOCALDB:
                    _DBPort = "";
                    _DBPort_Int = 0;
                    break;
                default: break;
            }

        }


        /// <summary>
        /// get the connection string from a database connection
        /// </summary>
        public string getDBConString()
        {
            string nDbConStr = "";

            // LOCALDB and unknown types fall through, leaving the empty string.
            switch (_DbType)
            {
                case DATABASE_TYPE.SQLSERVER:
                    nDbConStr = SQLSERVER_DBConString();
                    break;
                case DATABASE_TYPE.SQLEXPRESS:
                    nDbConStr = SQLEXPRESS_DBConString();
                    break;
                case DATABASE_TYPE.MYSQL:
                    nDbConStr = MYSQL_DBConString();
                    break;
                case DATABASE_TYPE.ORACLE:
                    nDbConStr = ORACLE_DBConString();
                    break;
                case DATABASE_TYPE.LOCALDB:
                    break;
                default: break;
            }


            return nDbConStr;

        }


        /// <summary>
        /// get the connection string from a database connection
        /// </summary>
        public string getDBServerConString()
        {
            string nDbConStr = "";

            switch (_DbType)
            {
                case DATABASE_TYPE.SQLSERVER:
                    nDbConStr = SQLSERVER_ConString();
                    break;
                case DATABASE_TYPE.SQLEXPRESS:
                    nDbConStr = SQLEXPRESS_ConString();
                    break;
                case DATABASE_TYPE.MYSQL:
                    nDbConStr = MYSQL_ConString();
                    break;
                case DATABASE_TYPE.ORACLE:
                    // Oracle has no server-level builder, so the full string with the service name
                    // is returned here as well.
                    nDbConStr = ORACLE_DBConString();
                    break;
                case DATABASE_TYPE.LOCALDB:
                    break;
                default: break;
            }

            return nDbConStr;

        }


        /// <summary>
        /// get sql express connection string
        /// </summary>
        private string SQLEXPRESS_DBConString()
        {

            string nDbConStr, nDataSource;

            // Windows auth always targets the local machine; without an instance name, the
            // SQLExpress instance is assumed.
            if (_WindAuthMode)
            {
                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = @".\SQLExpress";
                }
                else
                {
                    nDataSource = String.Format(@".\{0}", _DBInstance);
                }

                nDbConStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;"
                  , nDataSource, _DBName);
            }
            else
            {
                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = _DBServer;
                }
                else
                {
                    nDataSource = _DBServer + @"\" + _DBInstance;
                }

                // The port follows a comma, as in the SqlClient data source syntax; for example,
                // host srv, instance SQL1 and port 1500 give srv\SQL1,1500.
                if (_DBPort.Length > 0)
                {
                    nDataSource = String.Format("{0},{1}", nDataSource, _DBPort);
                }

                // User and password are put in verbatim, so a ';' in either would split the string.
                nDbConStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};"
                       , nDataSource, _DBName, _DbUser, _DbPassword);
            }

            return nDbConStr;
        }

        /// <summary>
        /// sql server database connection string
        /// </summary>
        private string SQLSERVER_DBConString()
        {

            string nDbConStr, nDataSource;
          
                  
            if (_WindAuthMode)
            {

                if (string.IsNullOrEmpty(_DBInstance))
                {
                    // A lone dot means the local default instance, unlike the SQL Express builder,
                    // which falls back to .\SQLExpress.
                    nDataSource = @".";
                }
                else
                {
                    nDataSource = String.Format(@".\{0}", _DBInstance);
                }
                

                nDbConStr = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=true;"
                  , nDataSource, _DBName);

            }
            else
            {
                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = _DBServer;
                }
                else
                {
                    nDataSource = _DBServer + @"\" + _DBInstance;
                }

                // Same port handling as SQL Express; for example, host srv with no instance and
                // port 1500 give Data Source=srv,1500.
                if (_DBPort.Trim().Length > 0)
                {
                    nDataSource = String.Format("{0},{1}", nDataSource, _DBPort);
                }


                nDbConStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};"
                       , nDataSource, _DBName, _DbUser, _DbPassword);
            }

            return nDbConStr;
        }

        /// <summary>
        /// Windows auth and the instance name play no part in the MySQL string.
        /// </summary>
        private string MYSQL_DBConString()
        {

            int nDBport;

            // The port text only decides which branch runs; the value written out is the int copy.
            if (_DBPort.Trim().Length > 0)
            {
                nDBport = _DBPort_Int;
            }
            else
            {
                nDBport = MYSQL_PORT;
            }

            // Example: host localhost, database acc and no port set give
            // server=localhost;database=acc;port=3306;uid=...;pwd=...;
            string nDbConStr = string.Format("server={0};database={1};port={2};uid={3};pwd={4};"
                       , _DBServer, _DBName, nDBport, _DbUser, _DbPassword);
                
            return nDbConStr;
        }


        private string ORACLE_DBConString()
        {

            int nDBport;

            if (_DBPort.Trim().Length > 0)
            {
                nDBport = _DBPort_Int;
            }
            else
            {
                nDBport = ORACLE_PORT;
            }

            // DESCRIPTION is opened here and only closed by the CONNECT_DATA part on the next
            // line, so these two lines must change together; DbName is used as the SERVICE_NAME.
            string nDbConStr = string.Format("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))", _DBServer, nDBport);
            nDbConStr += string.Format("(CONNECT_DATA=(SERVICE_NAME={0})));", _DBName);
            nDbConStr += string.Format("User Id={0};Password={1};", _DbUser, _DbPassword);

            return nDbConStr;
        }



        /// <summary>
        /// sql express connection string only
        /// </summary>
        private string SQLEXPRESS_ConString()
        {

            string nDbConStr, nDataSource;

            // Chooses the data source the same way as SQLEXPRESS_DBConString.
            if (_WindAuthMode)
            {
                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = @".\SQLExpress";
                }
                else
                {
                    nDataSource = String.Format(@".\{0}", _DBInstance);
                }

                // Targets master instead of DbName, so the result does not depend on the
                // configured database name.
                nDbConStr = string.Format("Data Source={0};Initial Catalog=master;Integrated Security=true;"
                  , nDataSource);
            }
            else
            {
                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = _DBServer;
                }
                else
                {
                    nDataSource = _DBServer + @"\" + _DBInstance;
                }

                if (_DBPort.Trim().Length > 0)
                {
                    nDataSource = String.Format("{0},{1}", nDataSource, _DBPort);
                }

                // Uses uid= and master where the DB builders use User ID= and DbName; otherwise the
                // same as SQLEXPRESS_DBConString.
                nDbConStr = string.Format("Data Source={0};Initial Catalog=master;uid={1};Password={2};"
                       , nDataSource, _DbUser, _DbPassword);
            }

            return nDbConStr;

        }

        /// <summary>
        /// sql server - connection string only
        /// </summary>
        private string SQLSERVER_ConString()
        {

            string nDbConStr, nDataSource;

            
            // Chooses the data source the same way as SQLSERVER_DBConString, with the same dot
            // fallback for the local machine.
            if (_WindAuthMode)
            {

                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = @".";
                }
                else
                {
                    nDataSource = String.Format(@".\{0}", _DBInstance);
                }


                nDbConStr = string.Format("Data Source={0};Initial Catalog=master;Integrated Security=true;"
                  , nDataSource);


            }
            else
            {
                if (string.IsNullOrEmpty(_DBInstance))
                {
                    nDataSource = _DBServer;
                }
                else
                {
                    nDataSource = _DBServer + @"\" + _DBInstance;
                }


                if (_DBPort.Trim().Length > 0)
                {
                    nDataSource = String.Format("{0},{1}", nDataSource, _DBPort);
                }

                // Same as SQLSERVER_DBConString apart from the uid= key and the master database.
                nDbConStr = string.Format("Data Source={0};Initial Catalog=master;uid={1};Password={2};"
                       , nDataSource, _DbUser, _DbPassword);
            }


            return nDbConStr;
        }

        /// <summary>
        /// connection string for mysql only
        /// </summary>
        private string MYSQL_ConString()
        {

            // Port choice is the same as in MYSQL_DBConString; DbName is ignored and the database
            // name is fixed below.
            int nDBport;

            if (_DBPort.Trim().Length > 0)
            {
                nDBport = _DBPort_Int;
            }
            else
            {
                nDBport = MYSQL_PORT;
            }

            //let the connection look at mysql database during server identification process
            string nDbConStr = string.Format("server={0};database={1};port={2};uid={3};pwd={4};"
                       , _DBServer, "test", nDBport, _DbUser, _DbPassword);

            return nDbConStr;
        }

    }
}
