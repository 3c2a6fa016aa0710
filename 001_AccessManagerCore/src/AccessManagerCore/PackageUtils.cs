using System;
using System.IO;
using ICSharpCode.SharpZipLib.Tar;

namespace AccessManagerCore
{
    /// <summary>
    /// What SyncDBDAO uses to build a terminal's SQL package: the dump folders, the per-user SQL
    /// lines and fingerprint files, the day roles, and the tar that is sent to the terminal.
    /// </summary>
    public class PackageUtils
    {
        const int EMPLOYEE_STATUS1_ACTIVE = 0x00000001;
        const int EMPLOYEE_STATUS1_AUTOMATCH = 0x00000002;
        const int EMPLOYEE_STATUS1_SMARTCARD = 0x00000004;
        const int EMPLOYEE_STATUS1_PASSWORD = 0x00000008;
        const int EMPLOYEE_STATUS1_FINGERPRINT = 0x00000010;
        const int EMPLOYEE_STATUS1_SMARTCARDACC = 0x00000020;
        const int EMPLOYEE_STATUS1_PASSWORDACC = 0x00000040;
        const int EMPLOYEE_STATUS1_FINGERPRINTACC = 0x00000080;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PackageUtils));

        private static string tmpFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BelsaNix\AccessManager\tmp";

        public String[] wkday = new String[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY", "HOLIDAY" };

        public string getTempFolder()
        {
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            return tmpFolder;
        }

        /// <summary>
        /// Makes tmp\terminalID_yyyyMMddHHmmss[_batch]\terminalID\fam and opens dbdump.sql beside fam.
        /// Returns the dump folder, or null when it could not be made.
        /// </summary>
        public string CreateDumpLocations(string terminalID, ref FileStream fs, int batch)
        {
            try
            {
                string root = Path.Combine(getTempFolder(), terminalID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + (batch > 0 ? "_" + batch : ""));
                string loc = Path.Combine(root, terminalID);
                Directory.CreateDirectory(Path.Combine(loc, "fam"));
                fs = new FileStream(Path.Combine(loc, "dbdump.sql"), FileMode.Create, FileAccess.Write);
                return root;
            }
            catch (Exception ex)
            {
                Log.Error("CreateDumpLocations:" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Every file below sourceDirectory, as Utility.CreateTar in the web service packs them: on
        /// Mono a name such as ".\T1/dbdump.sql" keeps its backslash, so it goes in as "./T1/dbdump.sql".
        /// </summary>
        public void CreateTar(string outputTarFilename, string sourceDirectory)
        {
            using (FileStream fs = new FileStream(outputTarFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (TarArchive tarArchive = TarArchive.CreateOutputTarArchive(fs))
                {
                    foreach (string filename in Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories))
                    {
                        TarEntry tarEntry = TarEntry.CreateEntryFromFile(filename.Replace('\\', '/'));

                        tarArchive.WriteEntry(tarEntry, true);
                    }
                }
            }
        }

        public byte[] FileToByteArray(string _FileName)
        {
            return File.ReadAllBytes(_FileName);
        }

        /// <summary>
        /// The user's rows in DB_EMPLOYEEINFO_T and DB_FINGERPRINT_INDEX_T, as the terminal's
        /// SQLite database holds them; the expiry date goes out as UTC seconds since 1970.
        /// </summary>
        public string getUserSQLLine(UserMap user, TerminalMap terminal, string timezone)
        {
            string usr1 = ";0;";
            string grp1 = "";
            string dpt1 = "";
            string role1 = "P";
            bool fp = terminal.TerminalProperties.FP;

            if (user.UserGroupMap.Count > 0)
            {
                grp1 = ";";
                foreach (UserGroupMap grp in user.UserGroupMap)
                {
                    grp1 += grp.GroupID.ToString() + ";";
                }
            }
            if (user.UserDeptMap.Count > 0)
            {
                dpt1 = ";";
                foreach (UserDeptMap dept in user.UserDeptMap)
                {
                    dpt1 += dept.DeptID.ToString() + ";";
                }
            }

            if (user.AdminLevel == "SUPERADMIN")
            {
                role1 = "B";
            }
            else if (user.AdminLevel == "NETWORKADMIN")
            {
                role1 = "S";
            }
            else if (user.AdminLevel == "USERADMIN")
            {
                role1 = "U";
            }
            else if (user.AdminLevel == "DEPTADMIN")
            {
                role1 = "D";
            }

            DateTime expDate = new DateTime(1970, 1, 1);
            if (user.ExpiryDate != null && ((DateTime)user.ExpiryDate).Year != 1970)
            {
                expDate = (DateTime)user.ExpiryDate;
                try
                {
                    expDate = TimeZoneInfo.ConvertTimeToUtc(expDate, TimeZoneInfo.FindSystemTimeZoneById(timezone));
                }
                catch (Exception ex)
                {
                    Log.Error("getUserSQLLine expiry date: " + ex.Message);
                }
            }
            uint newDate = Convert.ToUInt32(Math.Abs((expDate - new DateTime(1970, 1, 1)).TotalSeconds));

            string SQLcmd = String.Format("INSERT INTO DB_EMPLOYEEINFO_T (id, employeeID, firstname, lastname, othername, roleString, jobString, deptString, " +
                "password, status, cardsn, fpTemplateid1, fpTemplateid2, fpTemplateid3, fpID, fpLevel, AdminLevel, message, expiryDate) " +
                "VALUES({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', 0, 0, 0, 0, {11}, '{12}', '{13}', {14});\n",
                user.ID, EscapeSqlText(user.UserID), user.getSQL_FirstName(), user.getSQL_LastName(), user.getSQL_OtherName(),
                usr1, grp1, dpt1, EscapeSqlText(user.Password), reverse_status(user, fp), EscapeSqlText(user.CardSN), user.FPLevel, role1, user.getSQL_Message(), newDate);

            // Without fingerprint the terminal gets no group and no automatch.
            SQLcmd += String.Format("INSERT INTO DB_FINGERPRINT_INDEX_T(ID,EMPLOYEEID,FPID,GROUPID,AUTOMATCH) VALUES({0},'{1}',0,{2},{3});\n",
                user.ID, EscapeSqlText(user.UserID), fp ? user.FPGroupID : 0, fp && user.AutoMatch ? 1 : 0);
            return SQLcmd;
        }

        /// <summary>
        /// Writes the user's template of the terminal's fingerprint type to fam\ID.idk (FLI, the IDKit
        /// template) or fam\ID.tp (FAM, the TouchChip template) in the dump folder; other types and
        /// terminals without fingerprint write nothing.
        /// </summary>
        public void writeFPTemplateToFile(UserMap user, TerminalMap terminal, string dumpDir)
        {
            if (!terminal.TerminalProperties.FP)
            {
                return;
            }
            string fpFile = null;
            switch (terminal.TerminalProperties.FPType)
            {
                case TERMINAL_FPTYPE.FLI:
                    fpFile = String.Format("{0}.idk", user.ID);
                    break;
                case TERMINAL_FPTYPE.FAM:
                    fpFile = String.Format("{0}.tp", user.ID);
                    break;
            }
            byte[] template = user.getFPTemplate(terminal.TerminalProperties.FPType);
            if (fpFile != null && template != null)
            {
                File.WriteAllBytes(Path.Combine(Path.Combine(dumpDir, "fam"), fpFile), template);
            }
        }

        /// <summary>
        /// Packs a 48-character '0'/'1' pattern into 6 bytes, 8 characters per byte, with the
        /// first character of each group as the lowest bit. Example: "10000000" gives 0x01 and
        /// "00000001" gives 0x80, so 48 '1's give "FFFFFFFFFFFF". A pattern shorter than 48
        /// characters throws IndexOutOfRangeException.
        /// </summary>
        public String GetDayRole(String tm_pattern)
        {
            int[] arr = new int[6];

            for (int x = 0; x < 6; x++)
            {
                arr[x] = 0;

                for (int i = 0; i < 8; i++)
                {
                    var index = (x + 1) * 8 - i - 1;
                    arr[x] = arr[x] << 1;
                    arr[x] |= tm_pattern[index] == '1' ? 1 : 0;
                }
            }

            String hex = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
            arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]);
            return hex;
        }

        /// <summary>
        /// STAT1 as the terminal reads it: the access flags in the top byte over 0x83, eight hex
        /// digits. Without fingerprint the fingerprint and automatch flags are left out.
        /// </summary>
        private string reverse_status(UserMap usr, bool fp)
        {
            int mask = 0;

            if (usr.Active)
            {
                mask |= EMPLOYEE_STATUS1_ACTIVE;
            }

            if (usr.UseCard)
            {
                mask |= EMPLOYEE_STATUS1_SMARTCARD;
                mask |= EMPLOYEE_STATUS1_SMARTCARDACC;
            }

            if (fp && usr.UseFP)
            {
                mask |= EMPLOYEE_STATUS1_FINGERPRINT;
                mask |= EMPLOYEE_STATUS1_FINGERPRINTACC;

                if (usr.AutoMatch)
                {
                    mask |= EMPLOYEE_STATUS1_AUTOMATCH;
                }
            }

            if (usr.UsePass)
            {
                mask |= EMPLOYEE_STATUS1_PASSWORDACC;
            }

            // The password bit is always set, whatever UsePass says.
            mask |= EMPLOYEE_STATUS1_PASSWORD;

            mask = mask << 24;
            mask |= 0x83;

            return mask.ToString("X8");
        }

        private static string EscapeSqlText(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }
    }
}
