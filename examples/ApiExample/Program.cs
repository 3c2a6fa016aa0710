// Example of the DRADEREX API library: run it against the databases that setup/setup.sh made
// (see the README). It adds two employees in a new department and access group, lists them back,
// logs in and validates an API session, and prints what came back.
using System;
using System.Collections.Generic;
using System.Linq;
using AccessManagerCore;
using DRADEREX.API;

class Program
{
    static void Main(string[] args)
    {
        // With no arguments the account and password are both admin; the first argument is the
        // account and the second the password.
        string account = args.Length > 0 ? args[0] : "admin", password = args.Length > 1 ? args[1] : "admin";

        var departments = new API_DAO_Departments();
        // Ticks make the name unique per run, so Single below finds exactly the department just
        // added; Single throws if none or several match.
        string deptName = "Example dept " + DateTime.Now.Ticks;
        departments.AddOrUpdateDepartments(new List<Department> { new Department { DepartmentID = -1, DepartmentName = deptName } }, true);
        Department dept = departments.getDepartments().Single(d => d.DepartmentName == deptName);
        Console.WriteLine("Department {0}: {1}", dept.DepartmentID, dept.DepartmentName);

        var groups = new API_DAO_AccessGroups();
        // Max throws on an empty list, so at least one access group must already exist; with
        // groups 1 to 4 present, the new one gets 5.
        int groupID = groups.getAccessGroups().Max(g => g.GroupID) + 1;
        Console.Write(groups.AddAccessGroup(new List<AccessGroup> { new AccessGroup { GroupID = groupID, GroupName = "Example group", DeptID = dept.DepartmentID, GroupAccessRights = new AccessRight[0] } }).Message);

        var employees = new API_DAO_Employee();
        string stamp = DateTime.Now.ToString("HHmmss");
        var added = new List<Employee>();
        // UserIDs are built from the clock and the first letter of the name, e.g. EX140309A and
        // EX140309G at 14:03:09, so two runs within the same second produce the same IDs.
        foreach (string name in new[] { "Ada", "Grace" })
            added.Add(new Employee { UserID = "EX" + stamp + name.Substring(0, 1), FirstName = name, LastName = "Example", Active = true, UpdateStatus = UPDATE_TYPE.ADD,
                DepartmentIDList = new List<int> { dept.DepartmentID }, GroupIDList = new List<int> { groupID }, ExpiryDate = new DateTime(1970, 1, 1) });
        Console.Write(employees.AddEmployee(added).Message);
        // Reads back by the new department's ID, so only the employees added in this run match.
        foreach (Employee e in employees.getEmployees(new getEmployeeCriteria { departmentIDField = dept.DepartmentID, hasDepartmentIDField = true, pageSize = 10 }))
            Console.WriteLine("Employee {0} {1} {2}, groups {3}", e.ID, e.UserID, e.FirstName, string.Join(",", e.GroupIDList));

        var control = new SysControlDAO();
        SvcRepsonse session = control.AuthenticateSession(account, password, "127.0.0.1");
        Console.WriteLine("Login: {0} {1} session {2}", session.ResponseStatus, session.Message, session.SessionID);
        // Validates whatever session ID the login returned, whether or not the login succeeded.
        SvcRepsonse valid = control.ValidateSession(session.SessionID);
        Console.WriteLine("Session: {0} {1}", valid.ResponseStatus, valid.Message);
    }
}
