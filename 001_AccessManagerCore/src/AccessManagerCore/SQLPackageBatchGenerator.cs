/*
 * Walks the user list in slices of pBatchSize, from pStartIndex up to pUserCount, and turns each
 * slice into one queued package. Users come either from the user table, being assigned to the
 * terminal on the way, or from the terminal's own user list. PackageUtils writes their SQL lines
 * and fingerprint files into a fresh dump folder, which is tarred and saved through SyncDBDAO. The
 * batch number keeps the folders apart and limits the delete statements to the first package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AccessManagerCore.Tasks
{
    /// <summary>
    /// Builds the users that did not fit into a terminal's registration package as further
    /// packages of pBatchSize users each, queued for the terminal as USER_SYNC packages.
    /// </summary>
    public class SQLPackageBatchGenerator
    {
        public void createUserSQL_BatchPackage(TerminalMap pTerminal, int pStartIndex, int pBatchSize, int pUserCount, Boolean pAutoSync, Boolean pClearUsers)
        {
            PackageUtils myPackage = new PackageUtils();
            UserDAO userDAO = new UserDAO(nHibernateSession.Instance);
            TerminalUserDAO termUserDAO = new TerminalUserDAO(nHibernateSession.Instance);
            string terminalID = pTerminal.TerminalID;
            int batch = 0;
            // E.g. start 100, size 50 and count 220 give starts 100, 150 and 200 as batches 1 to
            // 3; a size of zero or less makes no package at all.
            for (int start = pStartIndex; start < pUserCount && pBatchSize > 0; start += pBatchSize)
            {
                batch++;
                IList<UserMap> users;
                if (pAutoSync)
                {
                    users = userDAO.GetUserByTerminalMaxUserCount(pBatchSize, start);
                    userDAO.AddUserListToTerminal(users, terminalID);
                }
                else
                {
                    // Users that getUser no longer finds are dropped, so a package can hold fewer
                    // than pBatchSize users.
                    users = termUserDAO.getListTerminalUserByTerminalMaxUserCount(terminalID, pBatchSize, start)
                        .Select(m => userDAO.getUser(m.UserID)).Where(u => u != null).ToList();
                }

                FileStream SQLFile = null;
                string dumpDir = myPackage.CreateDumpLocations(terminalID, ref SQLFile, batch);
                // Packages already saved for earlier batches stay queued when a later folder
                // cannot be made.
                if (dumpDir == null)
                    return;
                // Points at the terminalID folder that holds fam, where writeFPTemplateToFile puts
                // the template files.
                string fileName = Path.Combine(dumpDir, terminalID);
                using (StreamWriter sw = new StreamWriter(SQLFile))
                {
                    if (pClearUsers && batch == 1)
                        sw.Write("delete from db_employeeinfo_t where id >= 1;\ndelete from db_fingerprint_index_t;\n");
                    foreach (UserMap user in users)
                    {
                        sw.Write(myPackage.getUserSQLLine(user, pTerminal, pTerminal.timezone));
                        myPackage.writeFPTemplateToFile(user, pTerminal, fileName);
                    }
                }

                string dumpFile = dumpDir + "\\" + terminalID + ".tgz";
                // SetCurrentDirectory changes the whole process and CreateTar is given a relative
                // path, so the change and the tar run under one lock.
                lock (typeof(Directory))
                {
                    Directory.SetCurrentDirectory(dumpDir);
                    myPackage.CreateTar(dumpFile, ".\\" + terminalID);
                }
                SyncDBMap package = new SyncDBMap();
                package.TerminalID = terminalID;
                package.SyncDBType = SyncType.USER_SYNC;
                package.SyncPackage = myPackage.FileToByteArray(dumpFile);
                package.tm = DateTime.UtcNow;
                new SyncDBDAO(nHibernateSession.Instance).Save(package);
            }
        }
    }
}
