/*
 * Reads, saves and deletes per-terminal sync records through one SyncDBDAO, and writes a record's
 * stored package out as a dbdump.sql file under a folder for that terminal. GetSync, SaveSync and
 * DeleteSync catch and log every exception, so callers see a null or nothing instead of an error.
 * The dump path is checked by ResolveTerminalPath so that it stays inside the site's tmp folder.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.Design;
using System.Text;
using System.Reflection;
using log4net;

using AccessManagerCore;
using NHibernate;
using NHibernate.Linq;

namespace AMWebService
{
    public class SyncDBController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private SyncDBDAO _syncDBAccess;
        private nHibernateSession _nSession;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _syncDBAccess.Dispose();
            }
        }

        public SyncDBController(nHibernateSession nSession)
        {
            _nSession = nSession;
            _syncDBAccess = new SyncDBDAO(_nSession.SessionFactory);
        }

        /// <summary>
        /// The syncType is cast to the core enum by numeric value; null is returned both when
        /// nothing is found and when the lookup throws.
        /// </summary>
        public SyncDBMap GetSync(string pTerminalID, syncType pSyncType)
        {
            SyncDBMap sync = null;
            try
            {
                Log.Info("GetSync with terminalID: [" + pTerminalID + "]" );
                sync = _syncDBAccess.GetSync(pTerminalID, (AccessManagerCore.SyncType)pSyncType);
            }
            catch (Exception ex)
            {
                Log.Info("GetSync exception: " + ex.Message);
            }
            return sync;
        }

        public void DeleteSync(SyncDBMap pSyncMap)
        {
            try
            {
                _syncDBAccess.Delete(pSyncMap);
            }
            catch (Exception ex)
            {
                Log.Info("DeleteSync exception: " + ex.Message);
            }
        }

        public void SaveSync(SyncDBMap pSyncMap)
        {
            try
            {
                _syncDBAccess.Save(pSyncMap);
            }
            catch (Exception ex)
            {
                Log.Info("SaveSync exception: " + ex.Message);
            }
        }

        // To generate dbdump
        public void DumpPackage2SQLite(SyncDBMap syncMap, string terminalID)
        {
            // Needs a live HTTP request, since the tmp folder is found through the current
            // HttpContext.
            string serverTmpPath = System.Web.HttpContext.Current.Server.MapPath(@"~/tmp");

            // check for terminalid folder in tmp area; create if not existing
            string terminalpath = ResolveTerminalPath(serverTmpPath, terminalID);
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(terminalpath);

            string fileName = System.IO.Path.Combine(terminalpath, "dbdump.sql");

            // FileMode.Create overwrites any earlier dbdump.sql for this terminal.
            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            System.IO.StreamWriter writeStream = new System.IO.StreamWriter(fs);

            int i = syncMap.SyncPackage.Length; //get byte array length
            Byte[] encodedBytes = new Byte[i];
            encodedBytes = syncMap.SyncPackage; //dump it to byte array

            // The package bytes are read as UTF-8 text and written out unchanged as the script.
            string encodedString = System.Text.Encoding.UTF8.GetString(encodedBytes);
            writeStream.Write(encodedString);

            writeStream.Close();
            writeStream.Dispose();

        }

        /// <summary>
        /// Resolves basePath\terminalID to a full path and rejects any result outside basePath:
        /// with C:\site\tmp, "T1" gives C:\site\tmp\T1, while "..\x" gives C:\site\x, fails the
        /// prefix check and throws ArgumentException.
        /// </summary>
        private static string ResolveTerminalPath(string basePath, string terminalID)
        {
            string baseFull = System.IO.Path.GetFullPath(basePath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFull, terminalID ?? string.Empty));
            string trimmed = fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            // A null or empty terminalID resolves to the base folder itself, which the first test
            // accepts; both comparisons ignore case.
            if (!string.Equals(trimmed, baseFull, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(baseFull + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid terminal ID: " + terminalID, "terminalID");
            }
            return fullPath;
        }

        /// <summary>
        /// Unlike the methods above, exceptions from the DAO here reach the caller.
        /// </summary>
        public void RemoveSync(int syncID)
        {
            _syncDBAccess.RemoveSyncDBSync(syncID);
        }
    }
}
