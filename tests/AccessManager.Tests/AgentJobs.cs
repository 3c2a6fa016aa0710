/*
 * Posts logs to the agent SOAP service as a terminal would, reads them back through EventLogsDAO
 * by terminal serial, and polls sync for a terminal's pending work. The tests share the "db"
 * collection's databases, so each uses its own serial or clears its rows first, and a setting
 * switched on is reset in a finally block.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AccessManagerCore;
using Xunit;

namespace AccessManager.Tests
{
    [Collection("db")]
    public class AgentJobs
    {
        const string Magic = "belsanix"; // setup's AM_MAGIC default
        static readonly XNamespace Agent = Soap.Agent;

        /// <summary>
        /// Returns the method's result text; a SOAP fault comes back as a SoapFault exception,
        /// which the tests assert on.
        /// </summary>
        static string Call(string method, params object[] args) => Soap.Result("AgentService", Agent, method, args);

        /// <summary>
        /// Made with another Blowfish implementation (64-bit CFB, zero IV, key "belsanix"), the log
        /// "1797235200\tK9\tIN\tT-kat\t10.1.1.5\tok\tCARD".
        /// </summary>
        static readonly byte[] Kat = Convert.FromBase64String("4rdWHC1h9w0j8rbQzFIushZbfeRQaKcOFHf6r9Nx0PWmtxxPaNyP");
        static readonly byte[] NotALog = Encoding.ASCII.GetBytes("not a log line");

        /// <summary>
        /// Every search option is empty but the terminal serial; page 0 of up to 100 rows, oldest
        /// first, is copied to an array before callers delete or count them.
        /// </summary>
        static EventLogsMap[] Stored(string terminal) =>
            new EventLogsDAO(nHibernateSession.Instance.SessionFactory).getLogBySearchOption(null, null, false, null, null, null, terminal, null, null, 0, 100, "TimeStamps", "ASC").ToArray();

        /// <summary>Both tests send the same log, which is stored once: each starts without it.</summary>
        static void RemoveKatLogs()
        {
            foreach (EventLogsMap log in Stored("T-kat")) new EventLogsDAO(nHibernateSession.Instance.SessionFactory).DeleteLogsByID(log.ID);
        }

        [Fact]
        public void PlainLogIsStored()
        {
            // The 08:30Z timestamp is asserted below as 08:30, so the UTC clock time is kept
            // without a shift.
            var log = new XElement("unencryptedLog", new XElement("logID", 1), new XElement("userID", "A1"),
                new XElement("timestamp", "2026-03-01T08:30:00Z"), new XElement("trigger", "OUT"), new XElement("terminalSN", "T-log"), new XElement("sender", "10"));
            Assert.Equal("OK", Call("log", new XElement("magic", Magic), log));
            // Single below needs exactly one T-log row, so the refused call stored nothing.
            Assert.Throws<SoapFault>(() => Call("log", new XElement("magic", "not-the-magic"), log));
            EventLogsMap stored = Stored("T-log").Single();
            Assert.Equal(new object[] { "A1", "OUT", new DateTime(2026, 3, 1, 8, 30, 0) }, new object[] { stored.UserID, stored.EventID, stored.TimeStamps });

            // With SMS notification on, a new log writes its user's SMS file (the folder is the installer's).
            var f = nHibernateSession.Instance.SessionFactory;
            new UserDAO(f).Save(new UserSMS_EmailMap { UserID = "A-sms", UserHp = "5551234", UserMessage = "at the door", useSMS = true });
            System.IO.Directory.CreateDirectory(AMWebService.Utility.smsFolder);
            // Removing a leftover file first makes the read below prove that this call wrote it.
            System.IO.File.Delete(AMWebService.Utility.smsFolder + "SMSA-sms.txt");
            // The finally block sets SMSversion back to 0 so later tests in the collection write
            // no SMS files.
            new ConfigDAO(f).Update(ConfigType.SMSversion, 1);
            try
            {
                log.Element("userID").Value = "A-sms";
                Assert.Equal("OK", Call("log", new XElement("magic", Magic), log));
                // The phone number is followed by three empty comma fields, and the message takes
                // the second line.
                Assert.Equal(new[] { "5551234,,,", "at the door" }, System.IO.File.ReadAllLines(AMWebService.Utility.smsFolder + "SMSA-sms.txt"));
            }
            finally { new ConfigDAO(f).Update(ConfigType.SMSversion, 0); }
        }

        [Fact]
        public void EncryptedLogWithPhotoIsDecryptedAndStored()
        {
            RemoveKatLogs();
            var photo = new XElement("photo", new XElement("hasPhoto", true), new XElement("photoData", Convert.ToBase64String(new byte[] { 9, 8, 7 })));
            Assert.Equal("OK", Call("encryptLog", new XElement("encryptedLog", Convert.ToBase64String(Kat)), photo));
            EventLogsMap stored = Stored("T-kat").Single();
            // 1797235200 Unix seconds are 347 days and 8 hours after the start of 2026 in UTC,
            // which gives 14 December 08:00.
            Assert.Equal(new object[] { "K9", "IN", new DateTime(2026, 12, 14, 8, 0, 0) }, new object[] { stored.UserID, stored.EventID, stored.TimeStamps });
            Assert.Equal(new byte[] { 9, 8, 7 }, stored.Photo);
        }

        [Fact]
        public void BatchStopsAtALogThatDoesNotParseAndKeepsTheOnesBefore()
        {
            RemoveKatLogs();
            XElement Batch(params byte[][] logs) => new XElement("encryptedLogs", logs.Select(l => new XElement("elogs", new XElement("encryptedLog", Convert.ToBase64String(l)))));
            // With the bad log first, the batch faults before reaching the valid one, so nothing
            // is stored.
            Assert.Throws<SoapFault>(() => Call("encryptLogMultiple", Batch(NotALog, Kat)));
            Assert.Empty(Stored("T-kat"));
            // Logs are taken in order and not rolled back: the valid log before the failing one
            // stays stored.
            Assert.Throws<SoapFault>(() => Call("encryptLogMultiple", Batch(Kat, NotALog)));
            Assert.Equal(new[] { "K9" }, Stored("T-kat").Select(l => l.UserID));
        }

        [Fact]
        public void SyncAnswersThePendingSyncOfARegisteredTerminal()
        {
            Assert.Equal("NOTREGISTERED", Call("sync", new XElement("magic", Magic), new XElement("registrationID", "T-agent")));
            Terminals.Register("T-agent");
            // Registration alone leaves nothing pending; the active user saved below brings a
            // USER-ADD.
            Assert.Equal("NONE", Call("sync", new XElement("magic", Magic), new XElement("registrationID", "T-agent")));
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(new UserMap { ID = 9601, UserID = "agent-9601", Active = true }, true);
            Assert.Equal("USER-ADD", Call("sync", new XElement("magic", Magic), new XElement("registrationID", "T-agent")));
        }
    }
}
