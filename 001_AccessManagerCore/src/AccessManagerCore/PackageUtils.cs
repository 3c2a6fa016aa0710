using System;
using System.IO;
using ICSharpCode.SharpZipLib.Tar;

namespace AccessManagerCore
{
    /// <summary>
    /// Helpers that build a terminal's SQL package: the dump folders, the per-user SQL lines and
    /// fingerprint files, and the tar that is sent to the terminal.
    /// </summary>
    public class PackageUtils
    {
        private const int STATUS1_ACTIVE = 0x01, STATUS1_AUTOMATCH = 0x02, STATUS1_SMARTCARD = 0x04, STATUS1_PASSWORD = 0x08,
            STATUS1_FINGERPRINT = 0x10, STATUS1_SMARTCARDACC = 0x20, STATUS1_PASSWORDACC = 0x40, STATUS1_FINGERPRINTACC = 0x80;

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

        public void CreateTar(string outputTarFilename, string sourceDirectory)
        {
            using (FileStream fs = new FileStream(outputTarFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (TarArchive tarArchive = TarArchive.CreateOutputTarArchive(fs))
                {
                    AddDirectoryFilesToTar(tarArchive, sourceDirectory, true);
                }
            }

        }

        public void AddDirectoryFilesToTar(TarArchive tarArchive, string sourceDirectory, bool recurse)
        {
             
            if (recurse)
            {
                string[] directories = Directory.GetDirectories(sourceDirectory);
                foreach (string directory in directories)
                    AddDirectoryFilesToTar(tarArchive, directory, recurse);
            }

            string[] filenames = Directory.GetFiles(sourceDirectory);
            foreach (string filename in filenames)
            {
                // Names such as ".\T1/dbdump.sql" (backslash paths on Mono) go into the tar as "T1/dbdump.sql".
                TarEntry tarEntry = TarEntry.CreateEntryFromFile(filename.Replace('\\', '/'));

                tarArchive.WriteEntry(tarEntry, true);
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
            string grp = "", dpt = "", role = "P";
            foreach (UserGroupMap g in user.UserGroupMap) grp += g.GroupID + ";";
            foreach (UserDeptMap d in user.UserDeptMap) dpt += d.DeptID + ";";
            if (grp != "") grp = ";" + grp;
            if (dpt != "") dpt = ";" + dpt;
            switch (user.AdminLevel)
            {
                case "SUPERADMIN": role = "B"; break;
                case "NETWORKADMIN": role = "S"; break;
                case "USERADMIN": role = "U"; break;
                case "DEPTADMIN": role = "D"; break;
            }
            DateTime expiry = new DateTime(1970, 1, 1);
            if (user.ExpiryDate != null && ((DateTime)user.ExpiryDate).Year != 1970)
            {
                expiry = (DateTime)user.ExpiryDate;
                try { expiry = TimeZoneInfo.ConvertTimeToUtc(expiry, TimeZoneInfo.FindSystemTimeZoneById(timezone)); }
                catch (Exception ex) { Log.Error("getUserSQLLine expiry date: " + ex.Message); }
            }
            uint expirySeconds = Convert.ToUInt32(Math.Abs((expiry - new DateTime(1970, 1, 1)).TotalSeconds));
            bool fp = terminal.TerminalProperties.FP;
            return String.Format("INSERT INTO DB_EMPLOYEEINFO_T (id, employeeID, firstname, lastname, othername, roleString, jobString, deptString, " +
                "password, status, cardsn, fpTemplateid1, fpTemplateid2, fpTemplateid3, fpID, fpLevel, AdminLevel, message, expiryDate) " +
                "VALUES({0}, '{1}', '{2}', '{3}', '{4}', ';0;', '{5}', '{6}', '{7}', '{8}', '{9}', 0, 0, 0, 0, {10}, '{11}', '{12}', {13});\n" +
                "INSERT INTO DB_FINGERPRINT_INDEX_T(ID,EMPLOYEEID,FPID,GROUPID,AUTOMATCH) VALUES({0},'{1}',0,{14},{15});\n",
                user.ID, SqlText(user.UserID), user.getSQL_FirstName(), user.getSQL_LastName(), user.getSQL_OtherName(), grp, dpt,
                SqlText(user.Password), Status1(user, fp), SqlText(user.CardSN), user.FPLevel, role, user.getSQL_Message(), expirySeconds,
                fp ? user.FPGroupID : 0, fp && user.AutoMatch ? 1 : 0);
        }

        /// <summary>
        /// Writes the user's template of the terminal's fingerprint type to fam\ID.idk (FLI, the IDKit
        /// template) or fam\ID.tp (FAM, the TouchChip template) in the dump folder; other types and terminals without fingerprint
        /// write nothing.
        /// </summary>
        public void writeFPTemplateToFile(UserMap user, TerminalMap terminal, string dumpDir)
        {
            if (!terminal.TerminalProperties.FP) return;
            string ext = terminal.TerminalProperties.FPType == TERMINAL_FPTYPE.FLI ? "idk"
                : terminal.TerminalProperties.FPType == TERMINAL_FPTYPE.FAM ? "tp" : null;
            byte[] template = user.getFPTemplate(terminal.TerminalProperties.FPType);
            if (ext == null || template == null) return;
            File.WriteAllBytes(Path.Combine(Path.Combine(dumpDir, "fam"), user.ID + "." + ext), template);
        }

        /// <summary>
        /// Packs a 48-character '0'/'1' pattern into 6 bytes, 8 characters per byte, with the
        /// first character of each group as the lowest bit. Example: "10000000" gives 0x01 and
        /// "00000001" gives 0x80, so 48 '1's give "FFFFFFFFFFFF". A pattern shorter than 48
        /// characters throws IndexOutOfRangeException.
        /// </summary>
        public String GetDayRole(String tm_pattern)
        {
            String dayRole = tm_pattern;
            int[] arr = new int[6];

            for (int x = 0; x < 6; x++)
            {
                arr[x] = 0;

                for (int i = 0; i < 8; i++)
                {
                    var index = (x + 1) * 8 - i - 1;
                    arr[x] = arr[x] << 1;
                    arr[x] |= dayRole[index] == '1' ? 1 : 0;
                }
            }

            String hex = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
            arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]);
            return hex;
        }

        /// <summary>
        /// STAT1 as the terminal reads it: the access flags in the top byte over 0x83, eight hex
        /// digits; the password bit is always set. Without fingerprint the FP flags are left out.
        /// </summary>
        private static string Status1(UserMap user, bool fp)
        {
            int mask = STATUS1_PASSWORD;
            if (user.Active) mask |= STATUS1_ACTIVE;
            if (user.UseCard) mask |= STATUS1_SMARTCARD | STATUS1_SMARTCARDACC;
            if (fp && user.UseFP) mask |= STATUS1_FINGERPRINT | STATUS1_FINGERPRINTACC | (user.AutoMatch ? STATUS1_AUTOMATCH : 0);
            if (user.UsePass) mask |= STATUS1_PASSWORDACC;
            return ((mask << 24) | 0x83).ToString("X8");
        }

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
