/*
 * Finds the directory for a local database and seeds it with .mdf and _log.ldf files copied from
 * the application's data folder when they are absent. The directory comes from a LocalDB.txt file
 * under the common application data folder. That file is itself copied from the application's data
 * folder on first use. An empty file or any failure while copying or reading falls back to the
 * fixed default directory. Both SetupLocalDB overloads only choose the database name and pass it
 * to _SetupLocalDB, which does the directory and file work.
 */
using System.Data.SqlClient;
using System;
using System.IO;
using System.Reflection;
using log4net;

namespace AccessManagerCore
{
    public sealed class LocalDB
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Belsanix\\AccessManager\\";
        public const string DEFAULT_LOCALDB_NAME = "DRADEREXLocalDB";
        public const string DEAFULT_LOCALDB_DIR = @"C:\BelsaNixLocalDB";
        public const string DEAFULT_LOCALDB_SERVER_INSTANCE = "(LocalDb)\\v11.0";
        public static string LOCALDB_TXT
        {
            get
            {
                // The path is rebuilt on every read rather than cached, so it follows the current
                // machine's common application data location.
                return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Belsanix\\AccessManager\\LocalDB.txt";
            }
        }
        public static string SOURCE_LOCALDB_TXT
        {
            get
            {
                // BaseDirectory normally ends with a separator, which is why "data\\" is appended
                // without one.
                return String.Format("{0}data\\LocalDB.txt", AppDomain.CurrentDomain.BaseDirectory);
            }
        }
        public static string SOURCE_LOCALDB_MDF
        {
            get
            {
                // The template file names always use DEFAULT_LOCALDB_NAME, whatever database name
                // is later passed to SetupLocalDB.
                return String.Format("{0}data\\{1}.mdf", AppDomain.CurrentDomain.BaseDirectory, DEFAULT_LOCALDB_NAME);
            }
        }
        public static string SOURCE_LOCALDB_LDF
        {
            get
            {
                return String.Format("{0}data\\{1}_log.ldf", AppDomain.CurrentDomain.BaseDirectory, DEFAULT_LOCALDB_NAME);
            }
        }

        /// <summary>
        /// Reads the whole text file and trims it, so a file holding "D:\Data" followed by a
        /// newline yields "D:\Data". Whitespace-only content, or an exception from the copy or the
        /// read, returns DEAFULT_LOCALDB_DIR instead. Callers therefore always get a non-empty
        /// path, but cannot tell whether it came from the file.
        /// </summary>
        public static string get_LOCALDB_DIR()
        {
            string chk = "";
            try
            {
                if (!File.Exists(LOCALDB_TXT))
                {
                    // The template is copied only when the file is missing, so an edited
                    // LocalDB.txt is never overwritten.
                    Common.CopyFile(SOURCE_LOCALDB_TXT, LOCALDB_TXT);
                }
                StreamReader sr = new StreamReader(LOCALDB_TXT);
                chk = sr.ReadToEnd().Trim();
                sr.Close();
                if (String.IsNullOrEmpty(chk.Trim()))
                {
                    chk = DEAFULT_LOCALDB_DIR;
                }
            }
            catch (Exception e)
            {
                e.ToString();
                chk = DEAFULT_LOCALDB_DIR;
            }
            return chk;
        }
        /// <summary>
        /// The directory is re-read from LocalDB.txt on each call, so editing the file changes the
        /// target of the next setup.
        /// </summary>
        public static void SetupLocalDB(string pDBName)
        {
            _SetupLocalDB(get_LOCALDB_DIR(), pDBName);
        }
        public static void SetupLocalDB()
        {
            _SetupLocalDB(get_LOCALDB_DIR(), DEFAULT_LOCALDB_NAME); 
        }
        /// <summary>
        /// Creates the directory if needed, then copies each data file only when that file is
        /// missing. The .mdf and .ldf are checked independently, so an existing database is never
        /// overwritten. For pLocalDBDir "C:\BelsaNixLocalDB" and pDBName "X", the targets are
        /// C:\BelsaNixLocalDB\X.mdf and X_log.ldf. Both are copied from the DRADEREXLocalDB
        /// template files.
        /// </summary>
        private static void _SetupLocalDB(string pLocalDBDir, string pDBName)
        {
            if (!Directory.Exists(pLocalDBDir))
            {
                Directory.CreateDirectory(pLocalDBDir);
            }
            string dbFile = String.Format(@"{0}\{1}.mdf",pLocalDBDir,pDBName);
            string dbFile2 = String.Format(@"{0}\{1}_log.ldf", pLocalDBDir, pDBName);
            if (!File.Exists(dbFile))
            {
                Common.CopyFile(SOURCE_LOCALDB_MDF, dbFile);
            }
            if (!File.Exists(dbFile2))
            {
                Common.CopyFile(SOURCE_LOCALDB_LDF, dbFile2);
            }
        }
    }

}
