using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AccessManagerCore;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;
using static AccessManager.Tests.Terminals;

namespace AccessManager.Tests
{
    [Collection("db")]
    public class TerminalJobs
    {

        [Fact]
        public void RegisterDeviceAnswersErrorConfigWithoutLicence()
        {
            var terminal = Soap.Arg("terminal", new object[] {
                new XElement("terminalID", "T-lic"), new XElement("terminalSN", "T-lic"),
                new XElement("terminalStatus", new XElement("modelNumber", "ACTA3-FAM-1K")) });
            Assert.Equal("error_config", Call("registerDevice", terminal));
            Assert.Equal("no", Call("isRegistered", Soap.Arg("terminalSN", "T-lic")));
        }

        [Fact]
        public void RegisteredTerminalIsKnownUntilUnregistered()
        {
            Terminals.Register("T-reg");
            Assert.Equal("yes", Call("isRegistered", Soap.Arg("terminalSN", "T-reg")));
            Assert.Equal("success", Call("unregisterDevice", Soap.Arg("terminalSN", "T-reg")));
            Assert.Equal("no", Call("isRegistered", Soap.Arg("terminalSN", "T-reg")));
            Assert.Equal("norecord", Call("unregisterDevice", Soap.Arg("terminalSN", "T-reg")));
        }

        [Fact]
        public void GeneralSettingsComeFromTheTerminalGroup()
        {
            Terminals.Register("T-set");
            XElement reply = Soap.Call("AccessService", Soap.Access, "getGeneralSettings", Id("T-set"));
            Assert.Equal("belsanix", reply.Child("magicstring").Value);
            Assert.Equal("UTC", reply.Child("timezone").Value);
            Assert.Equal("AgentService.asmx", Soap.Call("AccessService", Soap.Access, "getServerSettings", Id("T-set"))
                .Child("getServerSettingsResult").Child("agentEndpoint").Value);

            var update = Soap.Arg("terminal", new object[] { new XElement("terminalSN", "T-set"), new XElement("terminalName", "Front door"),
                new XElement("terminalStatus", new XElement("modelNumber", "ACTA3-FAM-1K")) });
            Assert.Equal("OK", Call("updateTerminalSettings", update));
            Assert.Equal("Front door", new TerminalDAO(nHibernateSession.Instance.SessionFactory).getTerminalByTerminalID("T-set").TerminalName);
        }

        [Fact]
        public void SynchronizeAnswersWhatIsQueued()
        {
            Assert.Equal("NONE", Call("synchronize", Id("T-unknown")));
            Terminals.Register("T-sync");
            Assert.Equal("NONE", Call("synchronize", Id("T-sync")));
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(new UserMap { ID = 9201, UserID = "sync-9201", Active = true }, true);
            Assert.Equal("USER-ADD", Call("synchronize", Id("T-sync")));
        }

        [Fact]
        public void RegistrationPackageHoldsUsersAndDepartments()
        {
            Terminals.Register("T-pkg");
            var user = new UserMap { ID = 9101, UserID = "pkg-9101", FirstName = "Grace", Active = true };
            user.AddDept(new UserDeptMap(0));
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(user, true);

            string sql = DumpOf(Call("getSyncDB", Id("T-pkg")));
            Assert.Contains("'PKG-9101'", sql);
            Assert.Contains("INSERT INTO DB_EMPLOYEEDEPT_T (DepartmentID, DeptShortDesc, DeptLongDesc, RoleID) VALUES(0, 'Default'", sql);
            System.Threading.Thread.Sleep(1100); // a package's folder is named by the second
            Assert.Contains("'PKG-9101'", DumpOf(Call("getUpdateSyncDB", Id("T-pkg"), Soap.Arg("lastsync", "GET-SYNCDB"))));
        }

        static string DumpOf(string base64)
        {
            byte[] tar = Convert.FromBase64String(base64);
            string sql = null;
            using (var input = new TarInputStream(new MemoryStream(tar), Encoding.UTF8))
                for (TarEntry e; (e = input.GetNextEntry()) != null;)
                    if (e.Name == "./T-pkg/dbdump.sql") { var ms = new MemoryStream(); input.CopyEntryContents(ms); sql = Encoding.UTF8.GetString(ms.ToArray()); }
            return sql;
        }
    }
}
