/*
 * Checks how schedule data travels between terminals through the SOAP service. One registered
 * terminal sends departments, groups with access rights, triggers, holidays, bell or door
 * schedules. The other terminal, or the same one after a server-side change, then receives the
 * items or the ID of a deleted one. Call, Id, Sync and Get come from Terminals, and the helpers
 * here build the SOAP items and weekday patterns.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AccessManagerCore;
using Xunit;
using static AccessManager.Tests.Terminals;

namespace AccessManager.Tests
{
    /// <summary>Departments, groups and rights, triggers, holidays, bell and door schedules: one terminal sends, another receives.</summary>
    [Collection("db")]
    public class ScheduleJobs
    {
        /// <summary>
        /// Each field must be an object[] of a string name and a value, as F makes; the cast fails
        /// on anything else.
        /// </summary>
        internal static XElement Item(string type, params object[] fields) => new XElement(Soap.Access + type, fields.Cast<object[]>().Select(f => new XElement((string)f[0], f[1])));
        internal static object[] F(string name, object value) => new[] { name, value };
        /// <summary>
        /// A pattern has 48 characters, one per half hour; Mornings enables the first 16, from
        /// 00:00 to 08:00.
        /// </summary>
        static readonly string AllDay = new string('1', 48), Mornings = new string('1', 16) + new string('0', 32);

        /// <summary>
        /// One timeSpec for each Weekday name, all with the same pattern, in the enum's order.
        /// </summary>
        internal static XElement[] TimeSpecs(string pattern) =>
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
            // The sending terminal does not get its own departments back.
            Assert.Empty(Get("getDepartments", "T-dep1", "DEPARTMENT-ADD"));

            // Deleting with T-dep1 as origin hands the ID to T-dep2 as a delete.
            new DepartmentDAO(Factory).Delete(41, "T-dep1");
            Assert.Equal("41", Call("getDeleteDepartment", Id("T-dep2")));
        }

        [Fact]
        public void GroupsWithAccessRightsGoFromOneTerminalToTheOther()
        {
            Terminals.Register("T-grp1");
            Terminals.Register("T-grp2");
            // Access 7 on T-grp2, with the morning pattern on every weekday.
            var right = new XElement("accessRight", new XElement("accessID", 7), new XElement("quickAccess", true), new XElement("terminalSN", "T-grp2"), TimeSpecs(Mornings));
            Assert.Equal("OK", Call("sendGroups", Id("T-grp1"), Sync("GROUPS-ADD"), Soap.Arg("groups",
                new XElement(Soap.Access + "Group", new XElement("groupID", 51), new XElement("groupName", "Night shift"), new XElement("departmentID", 0), right))));
            XElement group = Get("getGroups", "T-grp2", "GROUPS-ADD").Single(g => g.Child("groupID").Value == "51");
            Assert.Equal("Night shift", group.Child("groupName").Value);
            XElement[] specs = group.Child("accessRight").Elements().Where(e => e.Name.LocalName == "timeSpec").ToArray();
            // All 8 weekday specs come through, each unchanged.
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
            // Triggers are kept per terminal and looked up by terminal and the numeric trigger
            // type.
            Assert.Equal("Lunch", new TriggerDAO(Factory).GetTriggerTermByTerminalIDAndTriggerID("T-tr1", (int)triggerType.F3).TriggerName);
            // The terminal's own send is not queued back to it as an update.
            Assert.Empty(Get("getTriggers", "T-tr1", "TRIGGERS-UPDATE"));

            var reschedule = new Trigger { triggerName = "Lunch", triggerType = triggerType.F3, timeSpec = new[] { new Timespec { weekday = new[] { Weekday.MONDAY }, timePattern = AllDay } } };
            // A server-side change through the controller queues a TRIGGERS-UPDATE for T-tr1.
            new AMWebService.TriggerController(nHibernateSession.Instance).AddUpdateTerminalTrigger(reschedule, "T-tr1", true);
            XElement sent = Get("getTriggers", "T-tr1", "TRIGGERS-UPDATE").Single();
            Assert.Equal("Lunch", sent.Child("triggerName").Value);
            Assert.Equal("F3", sent.Child("triggerType").Value);
            // ElementAt uses Monday's enum position, so the sent specs must follow the Weekday
            // order.
            Assert.Equal(AllDay, sent.Elements().Where(e => e.Name.LocalName == "timeSpec").ElementAt((int)Weekday.MONDAY).Child("timePattern").Value);
        }

        [Fact]
        public void HolidaysGoFromOneTerminalToTheOther()
        {
            Terminals.Register("T-hol1");
            Terminals.Register("T-hol2");
            Assert.Equal("OK", Call("sendHolidaySchedule", Id("T-hol1"), Sync("HOLIDAYS-ADD"), Soap.Arg("holidays",
                Item("Holiday", F("id", 61), F("day", 25), F("month", 12), F("year", 2026), F("description", "Christmas")))));
            XElement christmas = Get("getHolidaySchedule", "T-hol2", "HOLIDAYS-ADD").Single(h => h.Child("description").Value == "Christmas");
            Assert.Equal(new[] { "25", "12", "2026" }, new[] { "day", "month", "year" }.Select(f => christmas.Child(f).Value));

            var dao = new HolidayDAO(Factory);
            dao.Delete(dao.getHolidays().Single(h => h.descriptions == "Christmas"), "T-hol1");
            // The delete hands T-hol2 the same ID it received with the holiday.
            Assert.Equal(christmas.Child("id").Value, Call("getDeleteHoliday", Id("T-hol2")));
        }

        [Fact]
        public void BellSchedulesAreStoredAndServerChangesAreQueued()
        {
            Terminals.Register("T-bell");
            Assert.Equal("OK", Call("sendBellSchedule", Id("T-bell"), Sync("BELLSCHEDULE-ADD"), Soap.Arg("bellschedule",
                Item("BellSchedule", F("scheduleID", 71), F("iday", 2), F("itime", 540), F("iduration", 5), F("onbell", true), F("onbuzzer", false)))));
            var dao = new BellScheduleDAO(Factory);
            // Bell schedules are found by their time value, and the duration sent, 5, is stored.
            Assert.Equal(5, dao.RetrieveAll().Single(b => b.Time == 540).Duration);

            // A server-side save for T-bell queues a BELLSCHEDULE-ADD to that terminal; Single
            // below also shows the terminal's own send was not queued back.
            new BellScheduleDAO(Factory).SaveOrUpdate(new BellScheduleMap { TerminalID = "T-bell", Day = 3, Time = 600, Duration = 10, Bell = false, Buzzer = true }, "T-bell");
            XElement bell = Get("getBellSchedule", "T-bell", "BELLSCHEDULE-ADD").Single();
            // Booleans come back in lower case, as XML writes them.
            Assert.Equal(new[] { "3", "600", "10", "false", "true" }, new[] { "iday", "itime", "iduration", "onbell", "onbuzzer" }.Select(f => bell.Child(f).Value));

            new BellScheduleDAO(Factory).Delete(int.Parse(bell.Child("scheduleID").Value), "T-bell");
            Assert.Equal(bell.Child("scheduleID").Value, Call("getDeleteBellSchedule", Id("T-bell")));
        }

        [Fact]
        public void DoorSchedulesStartWithTheDefaultAndTakeTheTerminalsChanges()
        {
            Terminals.Register("T-door");
            var dao = new DoorScheduleDAO(Factory);
            // Registration gives the terminal a default door schedule of 384 sessions with status
            // "0".
            Assert.Equal(384, dao.getTerminalDoorSchedule("T-door").Count(d => d.DoorStatus == "0"));
            // This send answers with an empty string rather than "OK".
            Assert.Equal("", Call("sendDoorOpenSchedule", Id("T-door"), Sync("DOORSCHEDULE-UPDATE"), Soap.Arg("dooropenschedule",
                Item("DoorSchedule", F("timesession", 3), F("doorstatus", "1")))));
            // The status "1" sent for session 3 is stored as "66".
            Assert.Equal("66", new DoorScheduleDAO(Factory).getTerminalDoorSchedule("T-door").Single(d => d.TimeSession == 3).DoorStatus);

            // A server-side update of session 4 queues a DOORSCHEDULE-UPDATE for T-door.
            new DoorScheduleDAO(Factory).Update(new DoorScheduleMap { TerminalID = "T-door", TimeSession = 4, DoorStatus = "0" }, "T-door", true);
            XElement[] week = Get("getDoorOpenSchedule", "T-door", "DOORSCHEDULE-UPDATE");
            Assert.Equal(384, week.Length); // a pending update sends the terminal's whole schedule
            Assert.Equal("66", week.Single(d => d.Child("timesession").Value == "3").Child("doorstatus").Value);
            // The first get consumes the pending update, so a second get finds nothing.
            Assert.Empty(Get("getDoorOpenSchedule", "T-door", "DOORSCHEDULE-UPDATE"));

            // An extra row, session 384 with status "1", is saved before the default is generated
            // again.
            new DoorScheduleDAO(Factory).Save(new DoorScheduleMap { TerminalID = "T-door", TimeSession = 384, DoorStatus = "1" });
            new AMWebService.DoorScheduleController(nHibernateSession.Instance).GenerateDefaultDoorSchedule("T-door");
            // Regenerating leaves 384 sessions with status "0" again, although session 3 had held
            // "66".
            Assert.Equal(384, new DoorScheduleDAO(Factory).getTerminalDoorSchedule("T-door").Count(d => d.DoorStatus == "0"));
        }
    }
}
