/*
 * Reads licensing data from two password-protected SQL Server Compact files in the shared
 * application folder, both opened in shared read mode. ValidateLicense checks whether a terminal
 * serial is registered in one file. GetLimitedTerminalAndUserCount reads an activation key from
 * the other, preferring the MAIN row and falling back to DEMO. It decrypts the key with Triple DES
 * and splits the plain text into the fields of an ActivationKeyObj. Validation errors are logged
 * and reported as false, while activation-key errors propagate to the caller.
 */
using System;
using System.Data;
using System.Security.Permissions; 
using log4net;
using System.Reflection;
using System.Data.SqlServerCe;

namespace AMWebService.utils
{

    public class LicenseManager
    { 
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The underlying values 1, 2 and 3 serve as row ids in access_license_key, and this class
        /// reads only MAIN and DEMO.
        /// </summary>
        public enum  ACCESS_KEY {
            MAIN = 1, RFID, DEMO 
        };

        public static string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Belsanix\AccessManager";
        public static string licenseDatabaseFile = commonFolder + @"\AccessManager.lc";
        public static string licenseKeyDatabaseFile = commonFolder + @"\AccessManager_ac" ;
        private String connectionString;
        private String password = "<license-db-password>";

        public LicenseManager()
        {
            // Built once per instance; shared read mode lets other connections read the same file
            // at the same time.
            connectionString = "Data Source= " + licenseDatabaseFile
                + ";Password=" + password + ";File Mode=shared read;Persist Security Info=False;";
            Log.Info(" constr :" + licenseDatabaseFile);
        }

        /// <summary>
        /// Returns true when at least one access_terminal row has TerminalSN equal to terminalID. A
        /// null terminalID is sent as DBNull, which no row equals, and any error is logged and
        /// returns false.
        /// </summary>
        public Boolean ValidateLicense(String terminalID)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            SqlCeConnection con = new SqlCeConnection();
            SqlCeDataAdapter da = new SqlCeDataAdapter();
            DataTable dt = new DataTable();
            String sqlSelect;
            Boolean ret = false;

            try
            {
                con.ConnectionString = connectionString;
                if (con.State == ConnectionState.Closed)
                    con.Open();

                sqlSelect = "SELECT  * "
                            + "from access_terminal where TerminalSN=@TerminalSN";

                SqlCeCommand cmd = new SqlCeCommand(sqlSelect, con);
                cmd.Parameters.AddWithValue("@TerminalSN", (object)terminalID ?? DBNull.Value);

                da = new SqlCeDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count >= 1)
                {
                    ret = true; //terminal found
                }
                else
                {
                    ret = false; //not found
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                ret = false; 
            }
            finally
            {
                con.Close();
                con.Dispose();
                da.Dispose();
            }
            return ret;
        }
       
        private static String GetActivateKeyConnectionString()
        {
            return "Data Source= " + licenseKeyDatabaseFile + ";Password=<activation-key-db-password>;File Mode=shared read;Persist Security Info=False;";
                 
        }

        /// <summary>
        /// Fills obj in place from the MAIN key, or from the DEMO key when no MAIN row exists; with
        /// neither, obj is left unchanged. After a split, a missing terminal count becomes "0",
        /// while uCount can stay null.
        /// </summary>
        public static void  GetLimitedTerminalAndUserCount(ActivationKeyObj obj)
        {
            String activation_key = string.Empty;
            try
            {
                activation_key = GetActivationKey(ACCESS_KEY.MAIN);
                if (activation_key == null)
                {
                    activation_key = GetActivationKey(ACCESS_KEY.DEMO);
                }
                if (activation_key != null)
                {
                    SplitKey(obj, activation_key.Trim());
                    if (obj.tCount == null)
                        obj.tCount = "0";
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        
        /// <summary>
        /// Returns the value column of the first row whose id equals the enum's number, or null
        /// when there is none. The connection is closed on every path, and errors reach the caller.
        /// </summary>
        private static String GetActivationKey(ACCESS_KEY keyType)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true); 
            SqlCeConnection con = new SqlCeConnection(GetActivateKeyConnectionString());
            SqlCeDataAdapter da = null;
            DataTable dt = null;
            string key = string.Empty;

            try
            {
                con.Open();

                string sqlSelect = "SELECT * FROM access_license_key WHERE id=@Id";

                SqlCeCommand cmd = new SqlCeCommand(sqlSelect, con);
                SqlCeParameter param = new SqlCeParameter("@Id", SqlDbType.Int);
                param.Value = Convert.ToInt32(keyType);
                cmd.Parameters.Add(param);

                da = new SqlCeDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
                if (dt.Rows.Count >= 1)
                {
                    key = dt.Rows[0]["value"].ToString();
                }
                else
                {
                    key = null;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                con.Close();
            }
            return key;
        }

        /// <summary>
        /// Accepts two plain-text layouts. Comma-separated text fills mac, date, keyType, tCount
        /// and uCount in that order, and fewer than five fields throw. Otherwise characters 0-31 go
        /// to mac and 32-41 to date, and the total length decides the rest.
        /// </summary>
        private static void SplitKey(ActivationKeyObj obj, String key)
        {
            try
            {
                String cipher = Decrypt(key, true);
                if (cipher.IndexOf(",") != -1)
                {
                    String[] splittedText = cipher.Split(new char[] { ',' }); ;
                    obj.mac = splittedText[0];
                    obj.date = splittedText[1];
                    obj.keyType = splittedText[2];
                    obj.tCount = splittedText[3];
                    obj.uCount = splittedText[4]; 
                }
                else
                {

                    obj.mac = cipher.Substring(0, 32);
                    obj.date = cipher.Substring(32, 10);
                    // Length 43 adds keyType from character 42, and length 42 sets keyType to "1".
                    // Length 55 (13 past 42) reads keyType, a 5-character tCount and a 7-character
                    // uCount, while length 54 (12 past 42) sets keyType "1" and reads the counts
                    // from 42. Other lengths leave those three fields unset, and under 42
                    // characters Substring throws.
                    if (cipher.Length == 43)
                    {
                        obj.keyType = cipher.Substring(42, 1);
                    }
                    else if (cipher.Length == 42)
                    {
                        obj.keyType = "1";
                    }
                    else if (cipher.Substring(42, (cipher.Length - 42)).Length == 13)//13
                    {
                        obj.keyType = cipher.Substring(42, 1);
                        obj.tCount = cipher.Substring(43, 5);
                        obj.uCount = cipher.Substring(48, 7);
                    } else if (cipher.Substring(42, (cipher.Length - 42)).Length == 12)//12
                    {
                        obj.keyType = "1";
                        obj.tCount = cipher.Substring(42, 5);
                        obj.uCount = cipher.Substring(47, 7);
                    }
                }
            }
            catch (Exception exp)
            {
             
                throw exp;
            }
        }

        //For now it only supports 3DES, ECB, PKCS7Padding
        private static string Decrypt(string cipherString, bool useHashing)
        {
            // Expects Base64 input. With useHashing, as SplitKey always passes, the fixed key text
            // is hashed with MD5 to 16 bytes, which TripleDES takes as a two-key key. The
            // decrypted bytes are read as UTF-8.
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            String key = "<license-decryption-key>";
            
            if (useHashing)
            {
                System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = System.Text.UTF8Encoding.UTF8.GetBytes(key);

            System.Security.Cryptography.TripleDESCryptoServiceProvider tdes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();

            tdes.Key = keyArray;
            tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
            tdes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            System.Security.Cryptography.ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return System.Text.UTF8Encoding.UTF8.GetString(resultArray);
        }

    }  

    /// <summary>
    /// Plain holder for the fields SplitKey extracts. Each stays null until set, and which ones get
    /// set depends on the key's layout.
    /// </summary>
    public class ActivationKeyObj
    {
        public string mac;
        public string date;
        public string keyType;
        public string tCount;
        public string uCount;

        public ActivationKeyObj()
        {
            this.mac = null;
            this.date = null;
            this.keyType = null;
            this.tCount = null;
            this.uCount = null;
        }
    }
}
