using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AccessManagerCore;
using BlowfishNET;
using Xunit;

namespace AccessManager.Tests
{
    [Collection("db")]
    public class AgentJobs
    {
        const string Magic = "belsanix"; // setup's AM_MAGIC default
        static readonly XNamespace Agent = Soap.Agent;

        static string Call(string method, params object[] args) => Soap.Result("AgentService", Agent, method, args);

        static byte[] Encrypt(string line, string magic = Magic)
        {
            byte[] plain = Encoding.UTF8.GetBytes(line), key = Encoding.UTF8.GetBytes(magic), cipher = new byte[plain.Length];
            new BlowfishCFB(key, 0, key.Length).Encrypt(plain, 0, cipher, 0, plain.Length);
            return cipher;
        }

        static string Line(long seconds, string user, string terminal) => seconds + "\t" + user + "\t" + "IN" + "\t" + terminal + "\t127.0.0.1\tremark\tFP";

        static EventLogsMap[] Stored(string terminal) =>
            new EventLogsDAO(nHibernateSession.Instance.SessionFactory).getLogBySearchOption(null, null, false, null, null, null, terminal, null, null, 0, 100, "TimeStamps", "ASC").ToArray();

        [Fact]
        public void PlainLogIsStored()
        {
            var log = new XElement("unencryptedLog", new XElement("logID", 1), new XElement("userID", "A1"),
                new XElement("timestamp", "2026-03-01T08:30:00Z"), new XElement("trigger", "OUT"), new XElement("terminalSN", "T-log"), new XElement("sender", "10"));
            Assert.Equal("OK", Call("log", new XElement("magic", Magic), log));
            Assert.Throws<SoapFault>(() => Call("log", new XElement("magic", "not-the-magic"), log));
            EventLogsMap stored = Stored("T-log").Single();
            Assert.Equal(new object[] { "A1", "OUT", new DateTime(2026, 3, 1, 8, 30, 0) }, new object[] { stored.UserID, stored.EventID, stored.TimeStamps });
        }

        [Fact]
        public void EncryptedLogWithPhotoIsDecryptedAndStored()
        {
            var photo = new XElement("photo", new XElement("hasPhoto", true), new XElement("photoData", Convert.ToBase64String(new byte[] { 9, 8, 7 })));
            Assert.Equal("OK", Call("encryptLog", new XElement("encryptedLog", Convert.ToBase64String(Encrypt(Line(1772355600, "B2", "T-enc")))), photo));
            EventLogsMap stored = Stored("T-enc").Single();
            Assert.Equal("B2", stored.UserID);
            Assert.Equal(new byte[] { 9, 8, 7 }, stored.Photo);
        }

        [Fact]
        public void BatchStopsAtALogThatDoesNotParseAndKeepsTheOnesBefore()
        {
            XElement Item(byte[] cipher) => new XElement("elogs", new XElement("encryptedLog", Convert.ToBase64String(cipher)));
            var batch = new XElement("encryptedLogs", Item(Encrypt(Line(1772355601, "C1", "T-multi"))), Item(Encrypt(Line(1772355602, "C2", "T-multi"))),
                Item(Encrypt(Line(1772355603, "C3", "T-multi"), "wrong-key")), Item(Encrypt(Line(1772355604, "C4", "T-multi"))));
            Assert.Throws<SoapFault>(() => Call("encryptLogMultiple", batch));
            Assert.Equal(new[] { "C1", "C2" }, Stored("T-multi").Select(l => l.UserID));
        }

        [Fact]
        public void SyncAnswersThePendingSyncOfARegisteredTerminal()
        {
            Assert.Equal("NOTREGISTERED", Call("sync", new XElement("magic", Magic), new XElement("registrationID", "T-agent")));
            Terminals.Register("T-agent");
            Assert.Equal("NONE", Call("sync", new XElement("magic", Magic), new XElement("registrationID", "T-agent")));
        }
    }
}
