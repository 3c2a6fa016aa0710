/*
 * Static helpers shared across the service: fixed folder and file paths under the machine-wide
 * application data directory, IPv4 lookup for this host, tar packing of a directory tree and
 * whole-file reading. It also covers Unix-time conversion both ways, Blowfish CFB decryption, a
 * bounds-checked unsafe byte copy and the connection string for the config database. The path
 * fields are computed when the class is first used, and only the temp folder is created here, on
 * demand.
 */
using System;
using System.Collections;
using System.Net;
using System.Text; 
using ICSharpCode.SharpZipLib.Tar;
using System.IO;
using BlowfishNET;

namespace AMWebService
{
    public class Utility
    {
        public static string smsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BelsaNix\AccessManager\SMStexts\";
        public static string emailFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BelsaNix\AccessManager\Emailtexts\";
        private static string tmpFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BelsaNix\AccessManager\tmp";
        /// <summary>
        /// Its parent folder segment differs in letter case from the three paths above; Windows
        /// file names are case-insensitive, so both spellings reach one directory.
        /// </summary>
        public  static string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Belsanix\AccessManager";
        public static string controlDatabaseFile = commonFolder + @"\AccessManager_Config"; 
        public static string getTempFolder() 
        {
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            return tmpFolder;
        }

        public static String GetIPAddress()
        {
            string HostName = Dns.GetHostName(); //Getting Ip Address Of Machine//
            String IPAddr = "";
            IPHostEntry IpEntry = Dns.GetHostEntry(HostName);
            foreach (IPAddress item  in IpEntry.AddressList)
            {
                IPAddr = item.ToString();
                if (IPAddr.IndexOf(":") == -1)
                {
                    break;
                } 
            }
            return IPAddr;
        }


        /// <summary>
        /// Collects every colon-free (IPv4) address as a string in DNS order; the list is empty
        /// when there are none.
        /// </summary>
        public static ArrayList GetAllIPAddress()
        {
            string HostName = Dns.GetHostName(); //Getting Ip Address Of Machine//
            ArrayList aList = new ArrayList();
            String IPAddr;
            IPHostEntry IpEntry = Dns.GetHostEntry(HostName);
            foreach (IPAddress item in IpEntry.AddressList)
            {
                IPAddr = item.ToString();
                if (IPAddr.IndexOf(":") == -1)
                {

                    aList.Add(item.ToString());
                }
            }
            return aList;
        }

        public static void CreateTar(string outputTarFilename, string sourceDirectory)
        {
            using (FileStream fs = new FileStream(outputTarFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (TarArchive tarArchive = TarArchive.CreateOutputTarArchive(fs))
                {
                    AddDirectoryFilesToTar(tarArchive, sourceDirectory, true);
                }
            }

        }

        /// <summary>
        /// Walks depth-first, adding subdirectory contents before this directory's own files. Only
        /// files become entries, so empty directories leave no trace in the archive.
        /// </summary>
        public static void AddDirectoryFilesToTar(TarArchive tarArchive, string sourceDirectory, bool recurse)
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
                // On Mono a name such as ".\T1/dbdump.sql" keeps its backslash: it goes in as "./T1/dbdump.sql".
                TarEntry tarEntry = TarEntry.CreateEntryFromFile(filename.Replace('\\', '/'));

                tarArchive.WriteEntry(tarEntry, true);
            }
        }

        /// <summary>
        /// Reads the whole file in one call sized by FileInfo's length. Once the stream was opened,
        /// finally closes it and the reader, and errors reach the caller.
        /// </summary>
        public static byte[] FileToByteArray(string _FileName)
        {
            byte[] _Buffer = null;
            System.IO.FileStream _FileStream = null;
            System.IO.BinaryReader _BinaryReader = null;

            try {
                _FileStream = new FileStream(_FileName, FileMode.Open, FileAccess.Read);
                _BinaryReader = new System.IO.BinaryReader(_FileStream);

                long _TotalBytes = new System.IO.FileInfo(_FileName).Length;
                _Buffer = _BinaryReader.ReadBytes((Int32)_TotalBytes);
            } catch (Exception ex) {
                throw ex; 
            }
            finally
            {
                if (_FileStream != null)
                {
                    _FileStream.Close();
                    _FileStream.Dispose();
                    _BinaryReader.Close();
                }
            }
            return _Buffer;
        }

        /// <summary>
        /// Counts seconds from 1970-01-01 00:00 using dtm's value as is, with no time-zone
        /// conversion: one day and 30 seconds after that point gives 86430. Math.Abs makes earlier
        /// times count forward, so 60 seconds before it also gives 60, and Convert.ToUInt32 rounds
        /// fractional seconds to the nearest whole.
        /// </summary>
        public static UInt32 Convert2Time_t(DateTime dtm)
        {
            DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan ts = dtm - t;

            UInt32 result = Convert.ToUInt32(Math.Abs(ts.TotalSeconds));

            return result;
        }

        /// <summary>
        /// Inverse of Convert2Time_t for non-negative input, so 86430 gives one day and 30 seconds
        /// after the epoch; negative input lands before the epoch.
        /// </summary>
        public static DateTime ConvertTime(double pTime)
        {
            DateTime d1 = new DateTime(1970, 1, 1);
            DateTime currtime = DateTime.MinValue;
            currtime = d1 + TimeSpan.FromSeconds(pTime);
            return currtime;
        }


        /// <summary>
        /// Uses the UTF-8 bytes of magic as the Blowfish key and decrypts in CFB mode into a buffer
        /// as long as the input. The result is then decoded as UTF-8 text.
        /// </summary>
        public static string Decrypt(string magic, byte[] data)
        {
            byte[] bOut = new byte[data.Length];
            byte[] keyBytes = Encoding.UTF8.GetBytes(magic);

            BlowfishCFB bf;
            bf = new BlowfishCFB(keyBytes, 0, keyBytes.Length);

            bf.Decrypt(data, 0, bOut, 0, data.Length);

            string strOut = Encoding.UTF8.GetString(bOut);

            return strOut;
        }

        public unsafe static void Copy(byte[] src, int srcIndex, byte[] dst, int dstIndex, int count)
        {
            if (src == null || srcIndex < 0 || dst == null || dstIndex < 0 || count < 0)
            {
                throw new System.ArgumentException();
            }
            int srcLen = src.Length;
            int dstLen = dst.Length;
            // Subtracting from the lengths instead of adding index and count keeps this test from
            // overflowing. With a source of 8 bytes, srcIndex 6 and count 3, 8 - 6 = 2 < 3, so it
            // throws.
            if (srcLen - srcIndex < count || dstLen - dstIndex < count)
            {
                throw new System.ArgumentException();
            }

            fixed (byte* pSrc = src, pDst = dst)
            {
                byte* ps = pSrc + srcIndex;
                byte* pd = pDst + dstIndex;
                // Loop over the count in blocks of 4 bytes, copying an integer (4 bytes) at a time: 
                for (int i = 0; i < count / 4; i++)
                {
                    *((int*)pd) = *((int*)ps);
                    pd += 4;
                    ps += 4;
                }

                // Complete the copy by moving any bytes that weren't moved in blocks of 4: 
                for (int i = 0; i < count % 4; i++)
                {
                    *pd = *ps;
                    pd += 1;
                    ps += 1;
                }
            }

        }

        /// <summary>
        /// Points at the config database file with no password, unlike the license connection
        /// strings.
        /// </summary>
        public static String GetConfigConnectionString()
        {
            return "Data Source= " + controlDatabaseFile + "; Max Buffer Size=1024;Persist Security Info=False;";
        }
    }
}
