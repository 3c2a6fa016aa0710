/*
 * Exercises AccessService the way a terminal uses it: registration, settings, synchronize polling
 * with the fetch calls that follow it, and the database package sent at registration. Terminals
 * are set up with Terminals.Register, and Call, Id, Sync, Drain and Get come from Terminals
 * through the static using. Several tests put data in through DAOs or controllers and then check
 * what synchronize and the get and delete calls hand out. DumpOf opens the base64 tar that
 * getSyncDB and getUpdateSyncDB answer and returns its SQL dump.
 */
using System;
using System.Collections.Generic;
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
            // This goes through registerDevice itself, not Terminals.Register, so the device's own
            // registration path produces the answer.
            var terminal = Soap.Arg("terminal", new object[] {
                new XElement("terminalID", "T-lic"), new XElement("terminalSN", "T-lic"),
                new XElement("terminalStatus", new XElement("modelNumber", "ACTA3-FAM-1K")) });
            Assert.Equal("error_config", Call("registerDevice", terminal));
            // A refused registration leaves no record for that serial number.
            Assert.Equal("no", Call("isRegistered", Soap.Arg("terminalSN", "T-lic")));
        }

        [Fact]
        public void RegisteredTerminalIsKnownUntilUnregistered()
        {
            Terminals.Register("T-reg");
            Assert.Equal("yes", Call("isRegistered", Soap.Arg("terminalSN", "T-reg")));
            Assert.Equal("success", Call("unregisterDevice", Soap.Arg("terminalSN", "T-reg")));
            Assert.Equal("no", Call("isRegistered", Soap.Arg("terminalSN", "T-reg")));
            // A second unregister finds nothing and answers norecord instead of success.
            Assert.Equal("norecord", Call("unregisterDevice", Soap.Arg("terminalSN", "T-reg")));
            // Unregistering must leave the shared session factory open, since the DAOs in every
            // test of the collection use it.
            Assert.False(nHibernateSession.Instance.SessionFactory.IsClosed);
        }

        [Fact]
        public void GeneralSettingsComeFromTheTerminalGroup()
        {
            Terminals.Register("T-set");
            XElement reply = Soap.Call("AccessService", Soap.Access, "getGeneralSettings", Id("T-set"));
            Assert.Equal("belsanix", reply.Child("magicstring").Value);
            Assert.Equal("UTC", reply.Child("timezone").Value);
            // getServerSettings nests its values inside a getServerSettingsResult element.
            // getGeneralSettings, by contrast, puts its fields on the response element itself.
            Assert.Equal("AgentService.asmx", Soap.Call("AccessService", Soap.Access, "getServerSettings", Id("T-set"))
                .Child("getServerSettingsResult").Child("agentEndpoint").Value);

            var update = Soap.Arg("terminal", new object[] { new XElement("terminalSN", "T-set"), new XElement("terminalName", "Front door"),
                new XElement("terminalStatus", new XElement("modelNumber", "ACTA3-FAM-1K")) });
            Assert.Equal("OK", Call("updateTerminalSettings", update));
            // The new name is checked in the database rather than over SOAP.
            Assert.Equal("Front door", new TerminalDAO(nHibernateSession.Instance.SessionFactory).getTerminalByTerminalID("T-set").TerminalName);
        }

        [Fact]
        public void SynchronizeAnswersWhatIsQueued()
        {
            // An unregistered terminal ID answers NONE rather than a fault.
            Assert.Equal("NONE", Call("synchronize", Id("T-unknown")));
            Terminals.Register("T-sync");
            Assert.Equal("NONE", Call("synchronize", Id("T-sync")));
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(new UserMap { ID = 9201, UserID = "sync-9201", Active = true }, true);
            Assert.Equal("USER-ADD", Call("synchronize", Id("T-sync")));
        }

        [Fact]
        public void PollingFetchesEachQueuedItemOnceUntilNone()
        {
            foreach (string t in new[] { "T-qa", "T-qb", "T-qc" }) Terminals.Register(t);
            // Draining first clears anything that earlier tests in the shared database queued for
            // these terminals, so only what this test queues is counted later.
            Drain("T-qa");
            Drain("T-qc");
            // Each send from T-qb is queued for the other registered terminals and not for T-qb.
            // Both T-qa and T-qc are expected to receive every item in sent.
            Call("sendUsers", Id("T-qb"), Sync("USER-ADD"), Soap.Arg("users", new object[] { UserJobs.User(7601, "U7601"), UserJobs.User(7602, "U7602") }));
            Call("sendDepartments", Id("T-qb"), Sync("DEPARTMENT-ADD"), Soap.Arg("departments", ScheduleJobs.Item("Department",
                ScheduleJobs.F("departmentID", 111), ScheduleJobs.F("departmentName", "Stores"), ScheduleJobs.F("departmentDescription", "Stores"))));
            Call("sendGroups", Id("T-qb"), Sync("GROUPS-ADD"), Soap.Arg("groups", ScheduleJobs.Item("Group",
                ScheduleJobs.F("groupID", 112), ScheduleJobs.F("groupName", "Porters"), ScheduleJobs.F("departmentID", 0))));
            Call("sendHolidaySchedule", Id("T-qb"), Sync("HOLIDAYS-ADD"), Soap.Arg("holidays", new object[] {
                ScheduleJobs.Item("Holiday", ScheduleJobs.F("id", 113), ScheduleJobs.F("day", 1), ScheduleJobs.F("month", 1), ScheduleJobs.F("year", 2027), ScheduleJobs.F("description", "New year")),
                ScheduleJobs.Item("Holiday", ScheduleJobs.F("id", 114), ScheduleJobs.F("day", 1), ScheduleJobs.F("month", 5), ScheduleJobs.F("year", 2027), ScheduleJobs.F("description", "Labour day")) }));
            // The triggers T-qa sends do not reach T-qc, whose expected list is just sent.
            Call("sendTriggers", Id("T-qa"), Sync("TRIGGERS-ADD"), Soap.Arg("triggers", new XElement(Soap.Access + "Trigger",
                new XElement("triggerName", "Break"), new XElement("triggerType", "F4"), ScheduleJobs.TimeSpecs(new string('1', 48)))));
            var f = nHibernateSession.Instance.SessionFactory;
            // These direct controller and DAO calls with true queue entries for T-qa itself. The
            // drain expects them as TRIGGERS-UPDATE, DOORSCHEDULE-UPDATE and two BELLSCHEDULE-ADD
            // entries.
            new AMWebService.TriggerController(nHibernateSession.Instance).AddUpdateTerminalTrigger(new Trigger { triggerName = "Break", triggerType = triggerType.F4, timeSpec = new Timespec[0] }, "T-qa", true);
            new DoorScheduleDAO(f).Update(new DoorScheduleMap { TerminalID = "T-qa", TimeSession = 5, DoorStatus = "0" }, "T-qa", true);
            var bells = new BellScheduleDAO(f);
            foreach (int time in new[] { 480, 720 }) bells.SaveOrUpdate(new BellScheduleMap { TerminalID = "T-qa", Day = 1, Time = time, Duration = 5, Bell = true }, "T-qa");
            // The generated row IDs are read back because the drained key for a bell schedule is
            // its scheduleID.
            int[] bellIDs = { bells.getBellSchedule("T-qa", 1, 480).BellSchedID, bells.getBellSchedule("T-qa", 1, 720).BellSchedID };

            // Drain reports each item as SYNC:key, for example USER-ADD:U7601, with the key field
            // chosen per kind in Terminals.Fetches.
            var sent = new[] { "USER-ADD:U7601", "USER-ADD:U7602", "DEPARTMENT-ADD:111", "GROUPS-ADD:112", "HOLIDAYS-ADD:New year", "HOLIDAYS-ADD:Labour day" };
            // Both sides are sorted because the order in which synchronize hands out the kinds is
            // not asserted. A door schedule has no key field, so Drain adds the count of items
            // getDoorOpenSchedule answers, which must be 384.
            Assert.Equal(sent.Concat(new[] { "TRIGGERS-UPDATE:F4", "DOORSCHEDULE-UPDATE:384", "BELLSCHEDULE-ADD:" + bellIDs[0], "BELLSCHEDULE-ADD:" + bellIDs[1] }).OrderBy(x => x),
                Drain("T-qa").OrderBy(x => x));
            Assert.Equal(sent.OrderBy(x => x), Drain("T-qc").OrderBy(x => x));

            new BellScheduleDAO(f).Delete(bellIDs[0], "T-qa");
            // Deleting one bell schedule queues a single delete, and getDeleteBellSchedule answers
            // that row's ID.
            Assert.Equal(new[] { "BELLSCHEDULE-DELETE:" + bellIDs[0] }, Drain("T-qa"));
            // Once the queued delete has been fetched, the delete call answers -1.
            Assert.Equal("-1", Call("getDeleteBellSchedule", Id("T-qa")));
        }

        [Fact]
        public void RegistrationPackageHoldsUsersAndDepartments()
        {
            Terminals.Register("T-pkg");
            var user = new UserMap { ID = 9101, UserID = "pkg-9101", FirstName = "Grace", Active = true };
            // This links the user to department 0, which the dump lists as Default.
            user.AddDept(new UserDeptMap(0));
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(user, true);
            // Creates two access rights of group 89 for this terminal. Select's index gives
            // AccessID 1 with quick access false and AccessID 2 with quick access true.
            var rights = new[] { false, true }.Select((quick, i) => new DRADEREX.API.AccessRight(new List<GroupRightsMap>()) { GroupID = 89, AccessID = i + 1, TerminalID = "T-pkg", QuickAccess = quick, AccessRightName = "Door" });
            new DRADEREX.API.API_DAO_AccessGroups().AddAccessGroup(new List<DRADEREX.API.AccessGroup> { new DRADEREX.API.AccessGroup { GroupID = 89, GroupName = "Pkg group", DeptID = 0, GroupAccessRights = rights.ToArray() } });

            string sql = DumpOf(Call("getSyncDB", Id("T-pkg")));
            // The user was saved as pkg-9101 but appears upper-cased in the dump.
            Assert.Contains("'PKG-9101'", sql);
            Assert.Contains("INSERT INTO DB_EMPLOYEEDEPT_T (DepartmentID, DeptShortDesc, DeptLongDesc, RoleID) VALUES(0, 'Default'", sql);
            System.Threading.Thread.Sleep(1100); // a package's folder is named by the second
            // The update package is requested with lastsync GET-SYNCDB and must hold the same
            // user.
            sql = DumpOf(Call("getUpdateSyncDB", Id("T-pkg"), Soap.Arg("lastsync", "GET-SYNCDB")));
            Assert.Contains("'PKG-9101'", sql);
            Assert.Matches(@"VALUES\(1, '[^']*', 'FALSE', 'T-pkg'", sql); // each access right keeps its own quick access
            Assert.Matches(@"VALUES\(2, '[^']*', 'TRUE', 'T-pkg'", sql);
        }

        /// <summary>
        /// Reads the tar entries in order and keeps the contents of ./T-pkg/dbdump.sql, so it only
        /// fits the T-pkg terminal. It returns null when the archive has no such entry.
        /// </summary>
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
