/*
 * Appends plain-text entries to files in a Log folder under the machine-wide application data
 * directory, creating the folder on first use. Each writer first opens the file with OpenOrCreate
 * only to make sure it exists, then closes it. It then reopens the file for append and writes
 * labelled lines, the local time and a separator line. Every failure is swallowed, so logging
 * never throws to its caller.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security;

namespace AMWebService
{
    public class EventLogger
    {
        
        /// <summary>
        /// Writes a block of title, message, stack trace and local time, followed by a separator,
        /// to errlog.txt.
        /// </summary>
        public static void WriteToErrorLog(string msg, string stkTrace, string title)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            FileStream fs2 = null;
            StreamWriter sw2 = null; 
            try
            {

                string sPath = Path.Combine(DataAppPath(), "Log");

                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
                string errfile = Path.Combine(sPath, "errlog.txt");
                // This first open only ensures the file exists. It is closed at once and its
                // references nulled, so the finally block skips them.
                fs = new FileStream(errfile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                sw = new StreamWriter(fs);
                sw.Close();
                fs.Close(); 
                fs = null;
                sw = null;

                // Append mode puts every write at the end, so earlier entries are kept.
                fs2 = new FileStream(errfile, FileMode.Append, FileAccess.Write);
                sw2 = new StreamWriter(fs2);
                
                sw2.Write("Title: " + title + Environment.NewLine);
                sw2.Write("Message: " + msg + Environment.NewLine);
                sw2.Write("StackTrace: " + stkTrace + Environment.NewLine);
                sw2.Write("Date/Time: " + DateTime.Now.ToString() + Environment.NewLine);
                sw2.Write("================================================" + Environment.NewLine);
            }
            catch (Exception)
            {
                 
            }
            finally
            {
                // Runs on success and failure alike, closing only the streams still referenced,
                // each writer before its stream.
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                if (sw2 != null)
                {
                    sw2.Close();
                }
                if (fs2 != null)
                {
                    fs2.Close();
                }
                sw2 = null;
                sw = null;
                fs = null;
                fs2 = null; 
            }
        }

        /// <summary>
        /// Same steps as WriteToErrorLog, but writes to log.txt with only the message, the time and
        /// the separator.
        /// </summary>
        public static void WriteToTxtLog(string msg)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            FileStream fs2 = null;
            StreamWriter sw2 = null; 
            try
            {

                string sPath = Path.Combine(DataAppPath(), "Log");

                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
                string errfile = Path.Combine(sPath, "log.txt");
                fs = new FileStream(errfile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                sw = new StreamWriter(fs);
                sw.Close();
                fs.Close(); 
                fs = null;
                sw = null;

                fs2 = new FileStream(errfile, FileMode.Append, FileAccess.Write);
                sw2 = new StreamWriter(fs2);
                 
                sw2.Write("Message: " + msg + Environment.NewLine);
                sw2.Write("Date/Time: " + DateTime.Now.ToString() + Environment.NewLine);
                sw2.Write("================================================" + Environment.NewLine);
            }
            catch (Exception)
            {
                
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                if (sw2 != null)
                {
                    sw2.Close();
                }
                if (fs2 != null)
                {
                    fs2.Close();
                }
                sw2 = null;
                sw = null;
                fs = null;
                fs2 = null; 
            }
        }

        /// <summary>
        /// Builds the folder from the machine-wide application data directory plus a fixed
        /// two-level subfolder, which is a different tree from the folders in Utility.
        /// </summary>
        private static string DataAppPath()
        {
            string dataPath = Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData);
            dataPath = Path.Combine(
            dataPath, @"BelsaNix\BelsaNixEnroll");  
            return dataPath;
        }

    }

}
