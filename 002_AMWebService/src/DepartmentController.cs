/*
 * Keeps department data in step between terminals and the server's AccessManagerCore store. All
 * work goes through one DepartmentDAO, built from the shared NHibernate session factory and
 * disposed with the controller. CheckDepartment compares a terminal's list with the server's and
 * queues NEW, DELETE and UPDATE sync rows for that terminal. GetDepartment and
 * GetDeletedDeparmentSync later drain those queues, removing each row as it is handed out and
 * cleaning a queue they find empty. DumpDepartment2SQLite renders the full server list as SQL text
 * for the terminal-side table, while the AddDepartment overloads and the two mapping helpers
 * convert between Department and DepartmentMap.
 */
using System;
using System.Collections.Generic;
using System.IO; 
using log4net;
using System.Reflection;
using NHibernate;
namespace AMWebService
{
	  /// <summary>
	  /// DepartmentController 
	  /// </summary>
	  /// <remarks>
	  /// </remarks>
	  public class DepartmentController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		    /// <summary>
		    /// Created in the constructor from the session factory and used by every method. It is
		    /// released only in Dispose(true), and this controller is its sole owner.
		    /// </summary>
		    private AccessManagerCore.DepartmentDAO m_dept;
        // Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_dept.Dispose();
            }
        }
        
        public DepartmentController(AccessManagerCore.nHibernateSession nSession)
        {
            m_dept = new AccessManagerCore.DepartmentDAO(nSession.SessionFactory);
        }


        /// <summary>
        /// Reconciles a terminal's department list against the server's in three passes, each
        /// rescanning both lists, and queues one sync row per difference under pTerminalID.
        /// Example: server IDs {1,2,3} and terminal IDs {2,3,4} queue 1 as NEW, queue 4 as DELETE,
        /// and compare the names and descriptions of 2 and 3 for UPDATE.
        /// </summary>
        public void CheckDepartment(Department[] pDepartmentList, String pTerminalID)
        {

            try
            {
                bool recFound;
                int i;
                // Fetched once and reused by all three passes, so every pass works from the same
                // snapshot of server data.
                IList<AccessManagerCore.DepartmentMap> departmentList = m_dept.getDepartments();
                AccessManagerCore.DepartmentMap deptMap;
                foreach (AccessManagerCore.DepartmentMap rec in departmentList)
                {
                    deptMap = rec;
                    recFound = false;

                    for (i = 0; i < pDepartmentList.Length; i++)
                    {
                        if (deptMap.DepartmentID == pDepartmentList[i].departmentID)
                        {
                            recFound = true;
                            break;
                        }
                    }

                    if (!recFound)
                    {  
                        m_dept.AddDepartmentSync(deptMap.DepartmentID, "NEW", pTerminalID);
                    }

                }


                for (i = 0; i < pDepartmentList.Length; i++)
                {
                    recFound = false;
                    foreach (AccessManagerCore.DepartmentMap rec in departmentList)
                    {
                        deptMap = rec;
                        if (deptMap.DepartmentID == pDepartmentList[i].departmentID)
                        {
                            recFound = true;
                            break;
                        }

                    }

                    if (!recFound)
                    {

                        m_dept.AddDepartmentSync(pDepartmentList[i].departmentID, "DELETE", pTerminalID);
                    }
                }


                // For an ID on both sides, a changed name or description queues UPDATE; string !=
                // compares values, so null against empty counts as a change. The break stops at
                // the first matching terminal entry, so a duplicate ID in the terminal list is
                // compared only once.
                foreach (AccessManagerCore.DepartmentMap rec in departmentList)
                {
                    deptMap = rec;

                    for (i = 0; i < pDepartmentList.Length; i++)
                    {
                        if (deptMap.DepartmentID == pDepartmentList[i].departmentID)
                        {
                            if ((deptMap.DepartmentName != pDepartmentList[i].departmentName) ||
                                (deptMap.DepartmentDesc != pDepartmentList[i].departmentDescription))
                            {

                                m_dept.AddDepartmentSync(deptMap.DepartmentID, "UPDATE", pTerminalID);
                            }
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures, including a null pDepartmentList, are only logged at Info level. Rows
                // queued before the failure stay queued, and the caller gets no signal.
                Log.Info("CheckDepartment exception: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Saves the mapped department tagged with terminalID, without the ID and name checks that
        /// the one-argument overload makes; save errors reach the caller.
        /// </summary>
        public 	void AddDepartment(Department dept, string terminalID)
        {
            AccessManagerCore.DepartmentMap dnMap = AssignDepartmentMap(dept);
            try
            {
                m_dept.Save(dnMap, terminalID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Drains the terminal's NEW or UPDATE queue, as chosen by lastsync, into an array with one
		/// slot per queued row, removing each row as it is read. Any other lastsync value leaves
		/// the list empty, so the method cleans that kind's queue and returns null, just as it does
		/// when nothing is pending.
		/// </summary>
		public Department[] GetDepartment(string terminalID, syncType lastsync)
        {
            Department[] deptList = null;
            IList<AccessManagerCore.DepartmentSyncMap> dsync_list = new List<AccessManagerCore.DepartmentSyncMap>();
            AccessManagerCore.DepartmentMap deptMap;

            switch (lastsync)
            {
                case syncType.DEPARTMENTADD:
                    {
                        Log.Info("getDepartment - ADD");
                        dsync_list = m_dept.getDepartmentSync("NEW", terminalID);
                        break;
                    }

                case syncType.DEPARTMENTUPDATE:
                    {
                        Log.Info("getDepartment - UPDATE");
                        dsync_list = m_dept.getDepartmentSync("UPDATE", terminalID);
                        break;
                    }
            }

            Log.Debug(string.Format("getDepartment SyncListCount: {0} ", dsync_list.Count));

            if (dsync_list.Count > 0)
            {
                deptList = new Department[dsync_list.Count];

                int count = 0;
                for (count = 0; count < dsync_list.Count; count++)
                {

                    // A queued ID whose department no longer exists leaves its slot null, but its
                    // sync row is still removed. Three queued rows with the middle department gone
                    // give an array of three with index 1 null.
                    deptMap = m_dept.getDepartment(dsync_list[count].DepartmentID);
                    if (deptMap != null)
                    {
                        deptList[count] = AssignDepartment(deptMap);
                    }
                    else
                    {
                        Log.Error("No department found");

                    }

                    m_dept.RemoveDepartmentSync(dsync_list[count].ID);



                }

            }
            else
            {
                Log.Error("No department found");
                // The enum cast goes by underlying numeric value, so this cleans the
                // AccessManagerCore kind that shares lastsync's number.
                m_dept.CleanDeptSync((AccessManagerCore.SyncType)lastsync, terminalID);
            }

            
            return deptList;
        }


        /// <summary>
        /// Hands out one pending DELETE per call by removing only the first queued row and
        /// returning its department ID. Callers repeat until -1, which comes with a cleanup of the
        /// terminal's DELETE queue.
        /// </summary>
        public Int32 GetDeletedDeparmentSync(string terminalID)
        {
            Log.Info("getDeletedDepartmentSync");

            IList<AccessManagerCore.DepartmentSyncMap> dsync_list = m_dept.getDepartmentSync("DELETE", terminalID);



            if (dsync_list.Count > 0)
            {
                Log.Debug(string.Format("dsync_list : {0}", dsync_list.Count));
                m_dept.RemoveDepartmentSync(dsync_list[0].ID);
                return dsync_list[0].DepartmentID;
            }
            else
            {
                Log.Error("No department found");
                m_dept.CleanDeptSync(AccessManagerCore.SyncType.DEPARTMENT_DELETE, terminalID);
                return -1;
            }


        }
        
        /// <summary>
        /// Writes the server's departments as SQL text into the caller's writer, which is neither
        /// flushed nor closed here: one DELETE clearing the terminal table, then one INSERT per
        /// department with RoleID fixed at 0. With no server departments nothing is written and the
        /// terminal table stays as it is. Errors are logged and rethrown with their stack intact.
        /// </summary>
        public void DumpDepartment2SQLite(string terminalID, StreamWriter sw)
        {

            IList<AccessManagerCore.DepartmentMap> deptList = null;

            string qry;
            try
            {
                deptList = m_dept.RetrieveAll();
                 
                if (deptList.Count > 0)
                {

                    qry = string.Format("DELETE FROM DB_EMPLOYEEDEPT_T;\n");
                    sw.Write(qry);
                    

                    foreach (AccessManagerCore.DepartmentMap rec in deptList)
                    {
                        // Name and description pass through EscapeSql; a null value formats as
                        // empty text, giving ''.
                        qry = string.Format("INSERT INTO DB_EMPLOYEEDEPT_T (DepartmentID, DeptShortDesc, DeptLongDesc, RoleID) VALUES({0}, '{1}', '{2}',0);\n",
                            rec.DepartmentID, EscapeSql(rec.DepartmentName), EscapeSql(rec.DepartmentDesc));
                        sw.Write(qry);
                        
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("DumpDepartment2SQLite:" + ex.ToString());
                throw;
            }
            finally
            {
            }


        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside its SQL literal, e.g. O'Neil
            // becomes O''Neil; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
        
        /// <summary>
        /// Adds a department only when its ID is new, and an existing ID is skipped silently. A
        /// name already in use gets the ID appended, so "Sales" with ID 7 is saved as "Sales_7",
        /// and that suffixed name is not checked again.
        /// </summary>
        public void AddDepartment(Department  dept)
        {
            try
            {
                 
                if(!m_dept.IsDeptIDExist(dept.departmentID)){

                    AccessManagerCore.DepartmentMap dnMap = new AccessManagerCore.DepartmentMap();
                    dnMap.DepartmentID = dept.departmentID;
                    if(m_dept.IsDeptNameExist(dept.departmentName)) 
                    {
                        dnMap.DepartmentName = dept.departmentName + "_" + Convert.ToString(dept.departmentID);
                    }else{
                        dnMap.DepartmentName = dept.departmentName;
                    }
                    dnMap.DepartmentDesc = dept.departmentDescription;
                    m_dept.Save(dnMap);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void UpdateDepartmentUID()
        {
            try
            {
                m_dept.UpdateUID(m_dept.getDepartmentLastID());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// AssignDepartment and AssignDepartmentMap copy ID, name and description field by field in
        /// opposite directions, so a field added to one shape must be added to both.
        /// </summary>
        private Department AssignDepartment(AccessManagerCore.DepartmentMap deptMap)
        {
            Log.Info("AssignDepartment");
            Department dn = new Department();
            dn.departmentID = deptMap.DepartmentID;
            dn.departmentName = deptMap.DepartmentName;
            dn.departmentDescription = deptMap.DepartmentDesc;
            return dn;
        }

       

        private AccessManagerCore.DepartmentMap AssignDepartmentMap(Department dpt)
        {
            AccessManagerCore.DepartmentMap deptMap = new AccessManagerCore.DepartmentMap();
            deptMap.DepartmentID = dpt.departmentID;
            deptMap.DepartmentName = dpt.departmentName; 
            deptMap.DepartmentDesc = dpt.departmentDescription;
            return deptMap;
        }
	}
}
