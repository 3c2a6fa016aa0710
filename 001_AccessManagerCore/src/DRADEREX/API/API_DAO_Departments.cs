/*
 * Exposes department listing, add, update and delete to API callers. It turns Department objects
 * into DepartmentMap records and calls DepartmentDAO, with each call using a new DAO over the
 * shared nHibernateSession.Instance. The batch methods walk the input list in order and report
 * through SvcRepsonse: a problem with one item, such as a duplicate name or an unknown ID, becomes
 * a WARNING with text, and an exception becomes ERROR with the exception text and stops at that
 * item. Items handled before an exception are not undone here.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.ComponentModel.DataAnnotations;


using AccessManagerCore;
using log4net;


namespace DRADEREX.API
{
    /// <summary>
    /// API access to the departments
    /// </summary>
    public class API_DAO_Departments
    {
        /// <summary>
        /// GetCurrentMethod().DeclaringType resolves to API_DAO_Departments here, so the log lines
        /// carry this class's name.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// retrieve Departments list
        /// </summary>
        /// <returns></returns>
        public List<Department> getDepartments()
        {
            List<Department> tList = new List<Department>();
            DepartmentDAO tDAO = new DepartmentDAO(nHibernateSession.Instance);

            try
            {
                IList<DepartmentMap> deptLIST = new List<DepartmentMap>();
                deptLIST = tDAO.getDepartments();

                foreach (DepartmentMap deptmap in deptLIST)
                {
                    tList.Add(new Department(deptmap));
                }
            }
            catch (Exception ex)
            {
                // On an exception the list built so far, possibly empty, is still returned, and
                // the failure shows only in the log.
                Log.Error(ex.ToString());
            }
            return tList;

        }


        /// <summary>
        /// Add department
        /// </summary>
        /// <param name="pDeptlist"></param>
        /// <param name="pAddOrUpdate">
        /// true: add or update
        /// false :add only no update
        /// </param>
        /// <returns></returns>
        public SvcRepsonse AddOrUpdateDepartments(List<Department> pDeptlist,bool pAddOrUpdate)
        {
            SvcRepsonse apiResponse = new SvcRepsonse();
            DepartmentDAO tDAO = new DepartmentDAO(nHibernateSession.Instance);

            try
            {
                string msg = "";

                foreach (Department dept in pDeptlist)
                {
                    // The incoming DepartmentID decides between add and update: if no stored
                    // department has that ID, the item is added.
                    DepartmentMap tDeptMap = tDAO.getDepartment(dept.DepartmentID);
                    DepartmentMap tNewDeptMap = dept.generateNewDepartmentMap();
                    if (tDeptMap == null)
                    {
                        // Passing -1 excludes no real department from the name check, so any
                        // existing department with the same name blocks the add.
                        if (tDAO.IsDepartmentNameExist(-1, tNewDeptMap.DepartmentName))
                        {
                            msg += string.Format("Duplicate Department Name:{0} ,Unable to Update", tNewDeptMap.DepartmentName);
                            apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.WARNING;
                        }
                        else
                        {
                            // An ID of zero or below is replaced by one from GenerateID; a
                            // positive ID that is not yet stored is saved as given.
                            if (tNewDeptMap.DepartmentID <= 0)
                            {
                                tNewDeptMap.DepartmentID = tDAO.GenerateID();
                            }

                            tDAO.Save(tNewDeptMap, "");
                            
                        }                        
                    }
                    else 
                    {
                        // When pAddOrUpdate is false, an existing department is skipped with no
                        // message and no warning.
                        if (pAddOrUpdate)
                        {
                            // Passing the department's own ID lets it keep its current name, so
                            // only another department holding the name blocks the update. Only the
                            // name and description are copied onto the stored record.
                            if (tDAO.IsDepartmentNameExist(tDeptMap.DepartmentID, tNewDeptMap.DepartmentName))
                            {
                                msg += string.Format("Duplicate Department Name:{0} ,Unable to Update", tNewDeptMap.DepartmentName);
                                apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.WARNING;
                            }
                            else
                            {
                                tDeptMap.DepartmentDesc = tNewDeptMap.DepartmentDesc;
                                tDeptMap.DepartmentName = tNewDeptMap.DepartmentName;
                                tDAO.Update(tDeptMap, "");
                            }
                        }
                    }                    
                }

                // A WARNING from any item stays, and the per-item messages are returned.
                if (apiResponse.ResponseStatus != SVC_RESPONSE_STATUS.WARNING) apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                // Successful items add no text here, so msg stays empty unless a duplicate was
                // found. Duplicate messages are joined with no separator.
                apiResponse.Message = msg == "" ? "Add/Update department sucessful" : msg;
            }
            catch (Exception ex)
            {
                apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                apiResponse.Message = ex.ToString();
                Log.Error(ex.ToString());
            }

            return apiResponse;
        }

        /// <summary>
        /// Update (Exclude Location Group)
        /// </summary>
        /// <param name="pDeptlist"></param>
        /// <returns></returns>
        public SvcRepsonse UpdateDepartments(List<Department> pDeptlist)
        {
            SvcRepsonse apiResponse = new SvcRepsonse();
            DepartmentDAO tDAO = new DepartmentDAO(nHibernateSession.Instance);

            try
            {
                string msg = "";

                foreach (Department dept in pDeptlist)
                {
                    DepartmentMap tDeptMap = tDAO.getDepartment(dept.DepartmentID);
                    
                    if (tDeptMap != null)
                    {
                        
                            // tDeptMap is changed before the name check, so the check sees the new
                            // name rather than the stored one.
                            dept.UpdateDepartmentMapProps(ref tDeptMap);
                            if (tDAO.IsDepartmentNameExist(tDeptMap.DepartmentID, tDeptMap.DepartmentName))
                            {
                                msg += string.Format("Duplicate Department Name:{0} ,Unable to Update", tDeptMap.DepartmentName);
                                apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.WARNING;
                            }
                            else
                            {

                               
                                tDAO.Update(tDeptMap, "");
                                // Each update appends its own text, so the default success message
                                // appears only for an empty input list.
                                msg += string.Format(" Department: {0}-{1} ,Updated", tDeptMap.DepartmentID, tDeptMap.DepartmentName);
                            }
                        

                        
                    }                    
                    else
                    {
                        msg += string.Format("Does not Exits Department ID:{0} ,Unable to Update", dept.DepartmentID);
                        apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.WARNING;
                    }
                }

                // A WARNING from any item stays, and the per-item messages are returned.
                if (apiResponse.ResponseStatus != SVC_RESPONSE_STATUS.WARNING) apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                apiResponse.Message = msg == "" ? "Add/Update department sucessful" : msg;
            }
            catch (Exception ex)
            {
                apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                apiResponse.Message = ex.ToString();
                Log.Error(ex.ToString());
            }

            return apiResponse;
        }

        /// <summary>
        /// delete department id except 0 or -1
        /// </summary>
        /// <param name="pDeptIDlist"></param>
        /// <returns></returns>
        public SvcRepsonse DeleteDepartments(List<int> pDeptIDlist)
        {
            SvcRepsonse apiResponse = new SvcRepsonse();
            DepartmentDAO tDAO = new DepartmentDAO(nHibernateSession.Instance);

            string msg = "";
            try
            {

                foreach (int deptID in pDeptIDlist)
                {
                    // Only positive IDs are deleted. Zero and negative IDs get a refusal line, yet
                    // the status still ends OK.
                    if (deptID > 0)
                    {
                        tDAO.Delete(deptID, "");
                        // Each line ends with Environment.NewLine, so the message holds one line
                        // per requested ID; for example, two IDs give two lines.
                        msg += string.Format("Department {0} has been deleted", deptID.ToString()) + System.Environment.NewLine;
                    }
                    else
                    {
                        msg += string.Format("Department {0} delation not allowed", deptID.ToString()) + System.Environment.NewLine;
                    }

                }
                
                apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                apiResponse.Message = msg;
            }
            catch (Exception ex)
            {
                apiResponse.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                apiResponse.Message = ex.ToString();
                Log.Error(ex.ToString());
            }

            return apiResponse;
        }

    }
}
