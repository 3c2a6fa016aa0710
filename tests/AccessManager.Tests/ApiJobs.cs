/*
 * Exercises the DRADEREX API data classes directly against the set-up databases. Employees are
 * added, updated, filtered, paged and deleted, and departments and access groups go through their
 * add, update and delete calls. Event logs are read by criteria, and sessions are checked for
 * login and expiry. Each test uses its own IDs and names, because the "db" collection shares one
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessManagerCore;
using DRADEREX.API;
using Xunit;
using ApiDepartment = DRADEREX.API.Department;
using ApiRight = DRADEREX.API.AccessRight;

namespace AccessManager.Tests
{
    /// <summary>The DRADEREX API library over the set-up databases.</summary>
    [Collection("db")]
    public class ApiJobs
    {
        /// <summary>
        /// Builds a new employee in one department and group 0, marked for adding, with an expiry
        /// of 1 January 1970.
        /// </summary>
        static Employee Emp(string id, string first, int dept) => new Employee
        {
            UserID = id, FirstName = first, LastName = "Api", Active = true, UpdateStatus = UPDATE_TYPE.ADD,
            DepartmentIDList = new List<int> { dept }, GroupIDList = new List<int> { 0 }, ExpiryDate = new DateTime(1970, 1, 1),
        };

        [Fact]
        public void EmployeesAreAddedFilteredPagedAndDeleted()
        {
            var api = new API_DAO_Employee();
            // Department 77 is made first so that two of the employees below can belong to it.
            new API_DAO_Departments().AddOrUpdateDepartments(new List<ApiDepartment> { new ApiDepartment { DepartmentID = 77, DepartmentName = "Api dept" } }, true);
            // An empty message means all three were added; adding API-1 again is reported in the
            // message rather than thrown.
            Assert.Equal("", api.AddEmployee(new List<Employee> { Emp("API-1", "Ann", 77), Emp("API-2", "Bob", 77), Emp("API-3", "Cy", 0) }).Message);
            Assert.Contains("User API-1 already exist", api.AddEmployee(new List<Employee> { Emp("API-1", "Again", 77) }).Message);

            var update = Emp("API-2", "Bobby", 77);
            // ADDORUPDATE lets the existing API-2 take the new first name instead of being refused
            // as a duplicate.
            update.UpdateStatus = UPDATE_TYPE.ADDORUPDATE;
            api.AddOrUpdateEmployee(new List<Employee> { update });

            // departmentIDField filters only when hasDepartmentIDField is set; API-3, in
            // department 0, is left out.
            var inDept = new getEmployeeCriteria { departmentIDField = 77, hasDepartmentIDField = true, pageSize = 10, pageIndex = 0 };
            Assert.Equal(new[] { "Ann", "Bobby" }, api.getEmployees(inDept).Select(e => e.FirstName).OrderBy(n => n));
            Assert.All(api.getEmployees(inDept), e => Assert.Equal(new[] { 0 }, e.GroupIDList));
            inDept.pageSize = 1;
            // With pageSize 1, the same filter yields one of the two employees.
            Assert.Single(api.getEmployees(inDept));
            // Without hasDepartmentIDField the department value is ignored, so an employee outside
            // 77 comes back too.
            var unfiltered = new getEmployeeCriteria { departmentIDField = 77, pageSize = 100, pageIndex = 0 };
            Assert.Contains(api.getEmployees(unfiltered), e => e.DepartmentIDList.All(d => d != 77));
            // "PI-2" finds "API-2", so the partial ID matches anywhere in the user ID, not just at
            // its start.
            Assert.Equal(new[] { "API-2" }, api.getEmployees(new getEmployeeCriteria { partialUserIDField = "PI-2", pageSize = 10 }).Select(e => e.UserID));

            api.DeleteEmployee(new List<string> { "API-1" });
            Assert.Equal(new[] { "API-2" }, api.getEmployees(new getEmployeeCriteria { departmentIDField = 77, hasDepartmentIDField = true, pageSize = 10, pageIndex = 0 }).Select(e => e.UserID));
        }

        [Fact]
        public void EmployeeWithoutFingerprintReachesTheTerminals()
        {
            Terminals.Register("T-api-fp");
            // Draining right after registration clears whatever registration queued, so the drain
            // below sees only this add.
            Terminals.Drain("T-api-fp");
            new API_DAO_Employee().AddEmployee(new List<Employee> { Emp("API-NOFP", "Nofp", 0) });
            // An employee with no fingerprint still reaches the terminal, as a USER-ADD item
            // carrying the user ID.
            Assert.Equal(new[] { "USER-ADD:API-NOFP" }, Terminals.Drain("T-api-fp"));
        }

        [Fact]
        public void DepartmentsAreAddedUpdatedAndDeleted()
        {
            var api = new API_DAO_Departments();
            // DepartmentID -1 asks for a generated ID, which the next lines find by name and
            // require to be positive.
            Assert.Equal(SVC_RESPONSE_STATUS.OK, api.AddOrUpdateDepartments(new List<ApiDepartment> { new ApiDepartment { DepartmentID = -1, DepartmentName = "Generated" } }, true).ResponseStatus);
            ApiDepartment made = api.getDepartments().Single(d => d.DepartmentName == "Generated");
            Assert.True(made.DepartmentID > 0);
            api.UpdateDepartments(new List<ApiDepartment> { new ApiDepartment { DepartmentID = made.DepartmentID, DepartmentName = "Renamed", Description = "d" } });
            Assert.Equal("Renamed", api.getDepartments().Single(d => d.DepartmentID == made.DepartmentID).DepartmentName);
            // Updating with the department's own name is not a duplicate, so only the description
            // changes.
            Assert.Equal(SVC_RESPONSE_STATUS.OK, api.UpdateDepartments(new List<ApiDepartment> { new ApiDepartment { DepartmentID = made.DepartmentID, DepartmentName = "Renamed", Description = "kept name" } }).ResponseStatus);
            Assert.Equal("kept name", api.getDepartments().Single(d => d.DepartmentID == made.DepartmentID).Description);
            // AddOrUpdate with an existing ID updates that department and still answers OK.
            Assert.Equal(SVC_RESPONSE_STATUS.OK, api.AddOrUpdateDepartments(new List<ApiDepartment> { new ApiDepartment { DepartmentID = made.DepartmentID, DepartmentName = "Renamed", Description = "again" } }, true).ResponseStatus);
            var clash = new List<ApiDepartment> { new ApiDepartment { DepartmentID = 77, DepartmentName = "Renamed" } };
            // Another ID with a taken name is refused: AddOrUpdate names the clash in its message,
            // and Update answers WARNING.
            Assert.Contains("Duplicate Department Name:Renamed", api.AddOrUpdateDepartments(clash, true).Message);
            Assert.Equal(SVC_RESPONSE_STATUS.WARNING, api.UpdateDepartments(clash).ResponseStatus);
            Assert.Equal(SVC_RESPONSE_STATUS.WARNING, api.UpdateDepartments(new List<ApiDepartment> { new ApiDepartment { DepartmentID = 99999, DepartmentName = "Nowhere" } }).ResponseStatus);
            api.DeleteDepartments(new List<int> { made.DepartmentID });
            Assert.DoesNotContain(api.getDepartments(), d => d.DepartmentID == made.DepartmentID);
        }

        [Fact]
        public void AccessGroupsAndRightsAreKept()
        {
            var api = new API_DAO_AccessGroups();
            // Right 5 of group 88 on T-api; its Monday schedule then gets the 08:00 slot enabled.
            var right = new ApiRight(new List<GroupRightsMap>()) { GroupID = 88, AccessID = 5, TerminalID = "T-api", QuickAccess = true, AccessRightName = "Door" };
            right.Mon_Schedule.h08_00_29 = Schedule_Status.ENABLE;
            api.AddAccessGroup(new List<AccessGroup> { new AccessGroup { GroupID = 88, GroupName = "Api group", DeptID = 0, GroupAccessRights = new[] { right } } });
            AccessGroup group = api.getAccessGroups().Single(g => g.GroupID == 88);
            Assert.Equal("Api group", group.GroupName);

            api.UpdateAccessGroup(new List<AccessGroup> { new AccessGroup { GroupID = 88, GroupName = "Api group 2", DeptID = 0, GroupAccessRights = new ApiRight[0] } });
            Assert.Equal("Api group 2", api.getAccessGroups().Single(g => g.GroupID == 88).GroupName);

            right.Tue_Schedule.h09_00_29 = Schedule_Status.ENABLE;
            api.AddUpdateAccessRights(new List<ApiRight> { right });
            var dao = new GroupDAO(nHibernateSession.Instance.SessionFactory);
            IList<GroupRightsMap> rows = dao.getGroupRights(88, 5, "T-api");
            // The right is stored as 8 rows, one per weekday entry, for group 88, access 5 and
            // T-api.
            Assert.Equal(8, rows.Count);
            // Each pattern has one character per half hour, so the 09:00 slot enabled above is
            // index 9 × 2 = 18 of Tuesday's pattern.
            Assert.Equal('1', rows.Single(r => r.WeekDay == "TUESDAY").TimePattern[18]);

            api.DeleteAccessRights(new List<ApiRight> { right });
            Assert.Empty(new GroupDAO(nHibernateSession.Instance.SessionFactory).getGroupRights(88, 5, "T-api"));
            api.DeleteAccessGroup(new List<int> { 88 });
            Assert.DoesNotContain(api.getAccessGroups(), g => g.GroupID == 88);
        }

        [Fact]
        public void EventLogsAreReadByCriteria()
        {
            var dao = new EventLogsDAO(nHibernateSession.Instance.SessionFactory);
            foreach (var (user, when) in new[] { ("EV-1", new DateTime(2026, 5, 1, 8, 0, 0)), ("EV-2", new DateTime(2026, 5, 1, 9, 0, 0)) })
                dao.Save(new EventLogsMap { UserID = user, EventID = "IN", TerminalSN = "T-ev", TimeStamps = when, LocalTimeStamps = when, RecLogDatetime = when });
            // The time range must cover the logs; the user filter then leaves only EV-2.
            var criteria = new getEvent_LogCritera { userIDField = "EV-2", StartTime = new DateTime(2026, 1, 1), EndTime = new DateTime(2027, 1, 1) };
            Assert.Equal(new[] { "EV-2" }, new API_DAO_Event_Logs().getEvent_Logs(criteria).Select(l => l.UserID));
            var paged = new getEvent_LogCritera { TerminalIDField = "T-ev", StartTime = new DateTime(2026, 1, 1), EndTime = new DateTime(2027, 1, 1), pageSize = 1 };
            // With pageSize 1 and pageIndex left at 0, the earlier log, EV-1, comes back.
            Assert.Equal(new[] { "EV-1" }, new API_DAO_Event_Logs().getEvent_Logs(paged).Select(l => l.UserID));
            paged.pageIndex = 2;
            Assert.Equal(new[] { "EV-2" }, new API_DAO_Event_Logs().getEvent_Logs(paged).Select(l => l.UserID));
        }

        [Fact]
        public void SessionsNeedTheAccountAndExpire()
        {
            var ctl = new SysControlDAO();
            // The set-up admin account validates; a wrong password below gives LOGINFAIL and no
            // session.
            Assert.Equal(LOGIN_RESPONSE.OK, ctl.ValidateAccountLogin("admin", "admin").LoginStatus);
            Assert.Equal(SVC_RESPONSE_STATUS.LOGINFAIL, ctl.AuthenticateSession("admin", "nope", "10.1.1.1").ResponseStatus);
            SvcRepsonse session = ctl.AuthenticateSession("admin", "admin", "10.1.1.1");
            Assert.Equal(SVC_RESPONSE_STATUS.OK, session.ResponseStatus);
            Assert.True(ctl.isValidSession(session.SessionID));

            // The sqlite3 shell binds the session ID as :id and moves its login time back two
            // days, so the next check sees an old session without waiting.
            ServerFixture.Run("sqlite3", "/usr/share/Belsanix/AccessManager/AccessManager_Config \".param set :id " + session.SessionID +
                "\" \"UPDATE access_session SET Session_Login = datetime('now', '-2 days') WHERE Session_ID = :id\"");
            Assert.Equal(SVC_RESPONSE_STATUS.SESSION_EXPIRED, ctl.ValidateSession(session.SessionID).ResponseStatus);
        }
    }
}
