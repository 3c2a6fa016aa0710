using System;
using System.Linq;
using System.Xml.Linq;
using AccessManagerCore;
using Xunit;

namespace AccessManager.Tests
{
    /// <summary>Departments, groups and rights, triggers, holidays, bell and door schedules: one terminal sends, another receives.</summary>
    [Collection("db")]
    public class ScheduleJobs
    {
        static string Call(string method, params object[] args) => Soap.Result("AccessService", Soap.Access, method, args);
        static XElement Id(string id) => Soap.Arg("terminalID", id);
        static XElement Sync(string sync) => Soap.Arg("lastsync", sync);
        static XElement Item(string type, params object[] fields) => new XElement(Soap.Access + type, fields.Cast<object[]>().Select(f => new XElement((string)f[0], f[1])));
        static object[] F(string name, object value) => new[] { name, value };
        static readonly string AllDay = new string('1', 48), Mornings = new string('1', 16) + new string('0', 32);

        static XElement[] Get(string method, string terminal, string sync) =>
            Soap.Call("AccessService", Soap.Access, method, Id(terminal), Sync(sync)).Elements().SelectMany(r => r.Elements()).ToArray();

        static XElement[] TimeSpecs(string pattern) =>
            Enum.GetNames(typeof(Weekday)).Select(d => new XElement("timeSpec", new XElement("weekday", d), new XElement("timePattern", pattern))).ToArray();

        static NHibernate.ISessionFactory Factory => nHibernateSession.Instance.SessionFactory;

        [Fact]
        public void DepartmentsGoFromOneTerminalToTheOther()
        {
            Terminals.Register("T-dep1");
            Terminals.Register("T-dep2");
            Assert.Equal("OK", Call("sendDepartments", Id("T-dep1"), Sync("DEPARTMENT-ADD"), Soap.Arg("departments",
                Item("Department", F("departmentID", 41), F("departmentName", "Sales"), F("departmentDescription", "Sales floor")))));
            XElement sales = Get("getDepartments", "T-dep2", "DEPARTMENT-ADD").Single(d => d.Child("departmentID").Value == "41");
            Assert.Equal("Sales", sales.Child("departmentName").Value);
            Assert.Empty(Get("getDepartments", "T-dep1", "DEPARTMENT-ADD"));

            new DepartmentDAO(Factory).Delete(41, "T-dep1");
            Assert.Equal("41", Call("getDeleteDepartment", Id("T-dep2")));
        }

        [Fact]
        public void GroupsWithAccessRightsGoFromOneTerminalToTheOther()
        {
            Terminals.Register("T-grp1");
            Terminals.Register("T-grp2");
            var right = new XElement("accessRight", new XElement("accessID", 7), new XElement("quickAccess", true), new XElement("terminalSN", "T-grp2"), TimeSpecs(Mornings));
            Assert.Equal("OK", Call("sendGroups", Id("T-grp1"), Sync("GROUPS-ADD"), Soap.Arg("groups",
                new XElement(Soap.Access + "Group", new XElement("groupID", 51), new XElement("groupName", "Night shift"), new XElement("departmentID", 0), right))));
            XElement group = Get("getGroups", "T-grp2", "GROUPS-ADD").Single(g => g.Child("groupID").Value == "51");
            Assert.Equal("Night shift", group.Child("groupName").Value);
            XElement[] specs = group.Child("accessRight").Elements().Where(e => e.Name.LocalName == "timeSpec").ToArray();
            Assert.Equal(8, specs.Length);
            Assert.All(specs, t => Assert.Equal(Mornings, t.Child("timePattern").Value));

            new GroupDAO(Factory).Delete(new GroupDAO(Factory).getGroups(51), "T-grp1");
            Assert.Equal("51", Call("getDeleteGroup", Id("T-grp2")));
        }

        [Fact]
        public void TriggersAreStoredPerTerminalAndServerChangesAreQueued()
        {
            Terminals.Register("T-tr1");
            Assert.Equal("OK", Call("sendTriggers", Id("T-tr1"), Sync("TRIGGERS-ADD"), Soap.Arg("triggers",
                new XElement(Soap.Access + "Trigger", new XElement("triggerName", "Lunch"), new XElement("triggerType", "F3"), TimeSpecs(Mornings)))));
            Assert.Equal("Lunch", new TriggerDAO(Factory).GetTriggerTermByTerminalIDAndTriggerID("T-tr1", (int)triggerType.F3).TriggerName);
            Assert.Empty(Get("getTriggers", "T-tr1", "TRIGGERS-UPDATE"));

            var reschedule = new Trigger { triggerName = "Lunch", triggerType = triggerType.F3, timeSpec = new[] { new Timespec { weekday = new[] { Weekday.MONDAY }, timePattern = AllDay } } };
            new AMWebService.TriggerController(nHibernateSession.Instance).AddUpdateTerminalTrigger(reschedule, "T-tr1", true);
            XElement sent = Get("getTriggers", "T-tr1", "TRIGGERS-UPDATE").Single();
            Assert.Equal("Lunch", sent.Child("triggerName").Value);
            Assert.Equal("F3", sent.Child("triggerType").Value);
            Assert.Equal(AllDay, sent.Elements().Where(e => e.Name.LocalName == "timeSpec").ElementAt((int)Weekday.MONDAY).Child("timePattern").Value);
        }
    }
}
