/*
 * Holds shared enums and constants for the access core, plus two helpers. getDBConnection gets the
 * control database connection string from SysControlDAO, opens that SQL Server Compact database
 * and queries access_database_setup for the ACCESSMANAGER application ID. It then maps the first
 * returned row into a DbConnectionInfo. Errors from opening or querying the database, and from
 * copying a file, are caught inside the helpers rather than passed to the caller.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;
using System.Data.Common;
using System.Data;
using System.Data.SqlServerCe;
using System.ServiceModel.DomainServices.Server;

namespace AccessManagerCore
{
    public sealed class Common
    {
        #region Enums

        /// <summary>
        /// Cast to int and appended to the setup query in getDBConnection, so ACCESSMANAGER selects
        /// rows whose ApplicationID is 1.
        /// </summary>
        public enum APPLICATION_ID : int
        {
            ACCESSMANAGER = 1,
            // Main Access Manager
        }

        
        /// <summary>
        /// Sync statues  NEW (0) , UPDATE (1), DELETE (2), DELETE_RIGHTS (3)
        /// </summary>
        public enum Sync_Status:int
        {
            NEW = 0,

            UPDATE = 1,

            DELETE = 2,

            DELETE_RIGHTS = 3
        }

        #endregion

        #region Constants

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const int MAX_QUERY_RESULT = 15;

        private const string CORE_VERSION = "Access Core v1.0.56 (2014.09.05 1624)";       

        /// <summary>
        /// The parameterless StoredProcDAO constructor passes this to
        /// nHibernateSession.getNewInstance.
        /// </summary>
        public const Int32 DB_DEFAULT_TIMEOUT = 90;

        public const string DEFAULT_LOCALDB_DIR = @"C:\BelsaNix";
     

        #endregion

        #region public function


        /// <summary>
        /// Only the first matching row is used. hasConnection is set true when a row was read and
        /// false when none matched. If opening or querying fails, the error is dropped and the
        /// caller gets the object with whatever fields were set before the failure, so callers
        /// should check hasConnection rather than wait for an exception. The connection string is
        /// read outside the try block, so an error there does reach the caller.
        /// </summary>
        public static DbConnectionInfo getDBConnection()
        {
            string ConnStr = SysControlDAO.ControlDB_ConnectionString();            

            SqlCeConnection Conn = null;
            DataTable dataTable = new DataTable();               
            DbConnectionInfo theConnInfo = new DbConnectionInfo();
            Int32 dbType;
            
            try
            {
                Conn = new SqlCeConnection(ConnStr);
                Conn.Open();

                string strQuery = "SELECT * FROM access_database_setup WHERE ApplicationID=" + (int)APPLICATION_ID.ACCESSMANAGER;
                SqlCeDataAdapter da = new SqlCeDataAdapter(strQuery, Conn);
                using (da)
                {
                    da.Fill(dataTable);
                    if (dataTable.Rows.Count >= 1)
                    {
                        // DatabaseType is converted through its text, so any column whose text is
                        // an integer works. Casting the int to DATABASE_TYPE does not check that
                        // it is a defined member.
                        dbType = Convert.ToInt32(dataTable.Rows[0]["DatabaseType"].ToString());
                        theConnInfo.DbServerIP = dataTable.Rows[0]["DatabaseServer"].ToString();
                        theConnInfo.DbUser = dataTable.Rows[0]["DatabaseUser"].ToString();
                        theConnInfo.DbPassword = dataTable.Rows[0]["DatabasePassword"].ToString();
                        theConnInfo.DbName = dataTable.Rows[0]["DatabaseName"].ToString();
                        theConnInfo.hasConnection = true;
                        theConnInfo.DbType = (DATABASE_TYPE)dbType;
                    }
                    else
                    {
                        theConnInfo.hasConnection = false;
                    }
                }                
            }
            catch (Exception err)
            {
                err.ToString();    
            }
            finally
            {
                // Conn is still null only if its constructor threw; otherwise it is closed and
                // disposed on every path.
                if (Conn != null)
                {
                    Conn.Close();
                    Conn.Dispose();
                }
            }

            return theConnInfo;
        }

        public static string getCoreVersion()
        {
            return CORE_VERSION;
        }


        /// <summary>
        /// Overwrites an existing destination. A missing source is skipped without notice, and copy
        /// errors are only logged, so the caller cannot tell a copy from a no-op.
        /// </summary>
        public static void CopyFile(string source, string destination)
        {        
            try
            {
                if (File.Exists(source))
                {
                    File.Copy(source, destination, true);
                }
            }
            catch (Exception err)
            {
                Log.Error("CopyDB:" + err.ToString());
            }
        }
        #endregion
    }    
}
