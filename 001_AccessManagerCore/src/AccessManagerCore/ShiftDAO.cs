/*
 * Reads and writes shift definitions, user-to-shift assignments and shift report rows through
 * NHibernate. Each database call opens a fresh session from m_SessionFactory and closes it in a
 * finally block, so returned entities are detached and no session state survives between calls.
 * Queries start from a "WHERE 1=1" HQL stem and append optional filters chosen by the criteria
 * object's has* flags, binding user ids as named parameters. Most writes run inside a transaction
 * that is rolled back on failure, and errors are logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;


using NHibernate;
using NHibernate.Linq;
using System.Collections;


namespace AccessManagerCore
{
    /// <summary>
    /// Data access for shifts, shift assignments and shift reports. Each method opens its own
    /// session and closes it when it finishes.
    /// </summary>
    public class ShiftDAO : BaseDAO
    {
        /// <summary>
        /// The session factory can be supplied directly, taken from an nHibernateSession wrapper,
        /// or taken from the shared nHibernateSession.Instance.
        /// </summary>
        public ShiftDAO(ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }


        public ShiftDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
        }

        public ShiftDAO()
        {
            m_SessionFactory = nHibernateSession.Instance.SessionFactory;
        }


        #region Shift Report DAO

        /// <summary>
        /// Updates all given IN-log rows in one session and one transaction, so either every row is
        /// written or, on any failure, the rollback leaves none of them written. A null or empty
        /// list returns before any session is opened.
        /// </summary>
        public void UpdateShiftLogsIN(IList<EmpShiftReportLogsIN> pLogs)
        {
            if (pLogs == null)
            { return; }
            if (pLogs.Count <= 0)
            { return; }

            ISession s = m_SessionFactory.OpenSession();

            try
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    try
                    {
                        for (int j = 0; j < pLogs.Count; j++)
                        {
                            s.Update(pLogs[j]);
                        }
                        // Commit comes only after the loop, which is what makes the batch
                        // all-or-nothing.
                        s.Transaction.Commit();                        
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes the updates already applied in this batch before the
                        // exception reaches the outer handler, which logs it and closes the
                        // session.
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateShiftLogsIN Update() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }
        }



        /// <summary>
        /// Same single-transaction batch update as UpdateShiftLogsIN, applied to OUT-log rows.
        /// </summary>
        public void UpdateShiftLogsOUT(IList<EmpShiftReportLogsOUT> pLogs)
        {
            if (pLogs == null)
            { return; }
            if (pLogs.Count <= 0)
            { return; }

            ISession s = m_SessionFactory.OpenSession();

            try
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    try
                    {
                        for (int j = 0; j < pLogs.Count; j++)
                        {
                            s.Update(pLogs[j]);
                        }
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateShiftLogsOUT Update() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

        }


        /// <summary>
        /// Same all-or-nothing batch update, applied to main shift report rows.
        /// </summary>
        public void UpdateMainShiftReport(IList<EmpShiftReportMain> pReport)
        {
            if (pReport == null)
            { return; }
            if (pReport.Count <= 0)
            { return; }

            ISession s = m_SessionFactory.OpenSession();

            try
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    try
                    {
                        for (int j = 0; j < pReport.Count; j++)
                        {
                            s.Update(pReport[j]);
                        }
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMainShiftReport Update() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }
        }


        /// <summary>
        /// Builds an HQL query over IN-log rows, adding an EventLogTime range when hasDate is set
        /// and a User_ID match when hasUserID is set; with neither flag every row is returned.
        /// pCritera is used without a null check, so it must not be null.
        /// </summary>
        public IList<EmpShiftReportLogsIN> getShiftLogsIN(ShiftRepCriteria pCritera)
        {
            IList<EmpShiftReportLogsIN> iL = new List<EmpShiftReportLogsIN>();

            string sqlStr = "";
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                sqlStr = "FROM EmpShiftReportLogsIN log WHERE 1=1";

                if (pCritera.hasDate)
                {
                    string f, t;
                    // The bounds are widened to whole days: FromDate is cut to 00:00:00 and ToDate
                    // pushed to 23:59:59, so a FromDate at 14:30 still includes that morning's
                    // events and a ToDate at 09:00 includes that evening's.
                    f = pCritera.FromDate.ToString("yyyy'-'MM'-'dd 00:00:00");
                    t = pCritera.ToDate.ToString("yyyy'-'MM'-'dd 23:59:59");
                    sqlStr += string.Format("AND log.EventLogTime>='{0}' AND log.EventLogTime <='{1}' "
                        , f
                        , t);
                }

                if (pCritera.hasUserID)
                {
                    sqlStr += "AND log.User_ID =:userID";
                }

                NHibernate.IQuery q = s.CreateQuery(sqlStr);
                // The parameter is bound only when its clause was appended, because NHibernate
                // throws when asked to set a named parameter the query does not contain.
                if (pCritera.hasUserID)
                {
                    q.SetString("userID", pCritera.UserID);
                }
                // List runs the query, and the results become detached once the finally block
                // closes the session.
                iL = q.List<EmpShiftReportLogsIN>();
            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO getShiftLogsIN() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return iL;
        }



        /// <summary>
        /// Mirror of getShiftLogsIN for OUT-log rows, with the same day-widened EventLogTime range
        /// and User_ID filter.
        /// </summary>
        public IList<EmpShiftReportLogsOUT> getShiftLogsOUT(ShiftRepCriteria pCritera)
        {
            IList<EmpShiftReportLogsOUT> iL = new List<EmpShiftReportLogsOUT>();

            string sqlStr = "";
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                sqlStr = "FROM EmpShiftReportLogsOUT log WHERE 1=1";

                if (pCritera.hasDate)
                {
                    string f, t;
                    f = pCritera.FromDate.ToString("yyyy'-'MM'-'dd 00:00:00");
                    t = pCritera.ToDate.ToString("yyyy'-'MM'-'dd 23:59:59");
                    sqlStr += string.Format("AND log.EventLogTime>='{0}' AND log.EventLogTime <='{1}' "
                        , f
                        , t);
                }

                if (pCritera.hasUserID)
                {
                    sqlStr += "AND log.User_ID =:userID";
                }

                NHibernate.IQuery q = s.CreateQuery(sqlStr);
                if (pCritera.hasUserID)
                {
                    q.SetString("userID", pCritera.UserID);
                }
                iL = q.List<EmpShiftReportLogsOUT>();
            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO getShiftLogsOUT() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return iL;
        }


        /// <summary>
        /// Returns main report rows filtered on ReportDate and on the UserID property, which is
        /// spelled User_ID on the log entities. A null criteria is replaced by a default one with
        /// every flag off, so it returns all rows.
        /// </summary>
        public IList<EmpShiftReportMain> getMainShiftReport(ShiftRepCriteria pCritera)
        {
            IList<EmpShiftReportMain> iL = new List<EmpShiftReportMain>();
            if (pCritera == null) { pCritera = new ShiftRepCriteria(); }

            ISession s = m_SessionFactory.OpenSession();

            try
            {
                string sqlStr = "FROM EmpShiftReportMain log WHERE 1=1";

                if (pCritera.hasDate)
                {
                    string f, t;
                    f = pCritera.FromDate.ToString("yyyy'-'MM'-'dd 00:00:00");
                    t = pCritera.ToDate.ToString("yyyy'-'MM'-'dd 23:59:59");
                    sqlStr += string.Format("AND log.ReportDate>='{0}' AND log.ReportDate <='{1}' "
                        , f
                        , t);
                }

                if (pCritera.hasUserID)
                {
                    sqlStr += "AND log.UserID =:userID";
                }


                NHibernate.IQuery q = s.CreateQuery(sqlStr);
                if (pCritera.hasUserID)
                {
                    q.SetString("userID", pCritera.UserID);
                }
                iL = q.List<EmpShiftReportMain>();
            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO getMainShiftReport() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return iL;
        }


        /// <summary>
        /// Counts the rows getMainShiftReport would return for the same criteria, using HQL
        /// count(*). The scalar from UniqueResult is converted to int.
        /// </summary>
        public int getMainShiftReportCount(ShiftRepCriteria pCritera)
        {
            int retVal = 0;

            ISession s = m_SessionFactory.OpenSession();

            try
            {
                string sqlStr = "select count(*) from EmpShiftReportMain log WHERE 1=1";
                string sqlStrTmp = "";
                if (pCritera.hasDate)
                {
                    string f, t;
                    f = pCritera.FromDate.ToString("yyyy'-'MM'-'dd 00:00:00");
                    t = pCritera.ToDate.ToString("yyyy'-'MM'-'dd 23:59:59");
                    sqlStr += string.Format("AND log.ReportDate>='{0}' AND log.ReportDate <='{1}' "
                        , f
                        , t);
                }

                if (pCritera.hasUserID)
                {
                    sqlStr += "AND log.UserID =:userID";
                }

                NHibernate.IQuery q = s.CreateQuery(sqlStr+sqlStrTmp);
                if (pCritera.hasUserID)
                {
                    q.SetString("userID", pCritera.UserID);
                }
                retVal = Convert.ToInt32(q.UniqueResult());

            }
            catch (Exception ex)
            {
                Log.Error("UserCount() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return retVal;
        }


        #endregion


        #region Employee Shifts

        /// <summary>
        /// Lists user-shift assignments, optionally limited to one ShiftID and one User_ID. A null
        /// criteria becomes a default one with no flags set, which returns every assignment.
        /// </summary>
        public IList<EmployeeShiftUsersMap> getEmployeeShiftUser(ShiftUserCriteria pCriteria)
        {
            if (pCriteria == null)
            { pCriteria = new ShiftUserCriteria(); }

            IList<EmployeeShiftUsersMap> lESM = new List<EmployeeShiftUsersMap>();
            string HQLStr, whereSQL;

            HQLStr = "";
            whereSQL = "";

            ISession s = m_SessionFactory.OpenSession();

            try
            {
                HQLStr = "FROM EmployeeShiftUsersMap shiftUsr WHERE 1=1";

                if (pCriteria.hasShiftID)
                {
                    // The shift id is formatted into the HQL as an integer, while the user id is
                    // bound as a named parameter further down.
                    whereSQL += string.Format(" AND shiftUsr.ShiftID={0}", pCriteria.ShiftID);
                }

                if (pCriteria.hasUserID)
                {
                    whereSQL += " AND shiftUsr.User_ID=:userID";
                }


                NHibernate.IQuery q = s.CreateQuery(HQLStr+whereSQL);
                if (pCriteria.hasUserID)
                {
                    q.SetString("userID", pCriteria.UserID);
                }
                lESM = q.List<EmployeeShiftUsersMap>();
            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO getEmployeeShiftUser() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return lESM;
        }


        /// <summary>
        /// Saves each assignment through _SaveUserShift, which uses its own session and transaction
        /// per item. A failure partway leaves the earlier items committed and skips the rest.
        /// </summary>
        public void SaveUserShifts(IList<EmployeeShiftUsersMap> pUserShiftList)
        {
            if (pUserShiftList == null)
            { return; }
            if (pUserShiftList.Count <= 0)
            { return; }

            try
            {
                for (int j = 0; j < pUserShiftList.Count; j++)
                {
                    _SaveUserShift(pUserShiftList[j]);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMainShiftReport Update() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Single-item overload; a null item is ignored.
        /// </summary>
        public void SaveUserShifts(EmployeeShiftUsersMap pUserShift)
        {
            if (pUserShift == null)
            { return; }

            try
            {
                                _SaveUserShift(pUserShift);                
            }
            catch (Exception ex)
            {
                Log.Error(" SaveUserShifts() ERROR:" + ex.ToString());
                throw ex;
            } 
        }



        /// <summary>
        /// Deletes assignments one at a time through _DeleteUserShift. As with saving, items
        /// handled before a failure stay deleted.
        /// </summary>
        public void DeleteUserShifts(IList<EmployeeShiftUsersMap> pUserShiftList)
        {
            if (pUserShiftList == null)
            { return; }
            if (pUserShiftList.Count <= 0)
            { return; }

            try
            {
                for (int j = 0; j < pUserShiftList.Count; j++)
                {
                    _DeleteUserShift(pUserShiftList[j]);
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteUserShifts() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Single-item overload; a null item is ignored.
        /// </summary>
        public void DeleteUserShifts(EmployeeShiftUsersMap pUserShift)
        {
            if (pUserShift == null)
            { return; }
            try
            {
                _DeleteUserShift(pUserShift);   
            }
            catch (Exception ex)
            {
                Log.Error("DeleteUserShifts(pUserShift) ERROR:" + ex.ToString());
                throw ex;
            } 
        }



        /// <summary>
        /// Attaches the owning UserMap before saving. When none is set and ParentID is at most 1,
        /// the user is looked up by trimmed User_ID through a separate UserDAO, so User_ID must be
        /// non-null on that path.
        /// </summary>
        private void _SaveUserShift(EmployeeShiftUsersMap pUserShift)
        {
            if (pUserShift.UserMap == null && pUserShift.ParentID <=1)
            {
                UserDAO uD = new UserDAO(nHibernateSession.Instance);
                UserMap uM = uD.getUser(pUserShift.User_ID.Trim());
                pUserShift.UserMap = uM;
                uD.Dispose();
            }
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                // If UserMap is still null and ParentID is 1 or more, the user is attached by that
                // id instead.
                if (pUserShift.UserMap == null && pUserShift.ParentID >= 1)
                {
                    // Load returns a proxy for the id without querying, so a missing user surfaces
                    // only when the proxy is used or the save is flushed.
                    pUserShift.UserMap = s.Load<UserMap>(pUserShift.ParentID);
                }
                using (ITransaction tx = s.BeginTransaction())
                {
                    try
                    {
                        s.Save(pUserShift);
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(" _SaveUserShift(pUserShift) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

        }



        /// <summary>
        /// Removes every assignment row that matches both the ShiftID and the User_ID of
        /// pUserShift. It uses an HQL bulk DELETE run by ExecuteUpdate instead of loading the
        /// entity, and no other field of the object is read.
        /// </summary>
        private void _DeleteUserShift(EmployeeShiftUsersMap pUserShift)
        {
            ISession s = m_SessionFactory.OpenSession();

            string strSQL = "";

            try
            {
                strSQL = string.Format("DELETE FROM EmployeeShiftUsersMap " +
                                        "WHERE ShiftID={0} " +
                                        "AND User_ID=:userID", pUserShift.ShiftID);

                NHibernate.IQuery q = s.CreateQuery(strSQL);
                q.SetString("userID", pUserShift.User_ID);
                q.ExecuteUpdate();

            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO _DeleteUserShift(pUserShift) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }
        }
        #endregion

        #region Shifts

        /// <summary>
        /// Saves or updates each shift in its own session and transaction through
        /// _UpdateOrSaveShifts. A failure stops the loop and leaves the earlier shifts committed.
        /// </summary>
        public void UpdateOrSaveShifts(IList<EmployeeShiftMap> pShifts)
        {
            if (pShifts == null) { return; }
            if (pShifts.Count <= 0) { return; }

            try
            {
                for (int j = 0; j < pShifts.Count; j++)
                {
                    _UpdateOrSaveShifts(pShifts[j]);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMainShiftReport Update() ERROR:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// A null shift is ignored. Errors are logged inside _UpdateOrSaveShifts and rethrown from
        /// there.
        /// </summary>
        public void UpdateOrSaveShifts(EmployeeShiftMap pShift)
        {
            if (pShift == null) { return; }
            _UpdateOrSaveShifts(pShift);
        }


        private void _UpdateOrSaveShifts(EmployeeShiftMap pShift)
        {
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    try
                    {
                        // A ShiftID of 0 or more goes to SaveOrUpdate, which lets NHibernate
                        // choose insert or update from the identifier mapping. A negative id, such
                        // as -1, goes to Save, which inserts a new row.
                        if (pShift.ShiftID >= 0)
                        {
                            s.SaveOrUpdate(pShift);
                        }
                        else {
                            s.Save(pShift);
                        }
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("_UpdateOrSaveShifts Update() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }
        }


        /// <summary>
        /// Deletes each shift in its own transaction, so shifts handled before a failing one stay
        /// deleted.
        /// </summary>
        public void DeleteShifts(IList<EmployeeShiftMap> pShifts)
        {
            if (pShifts == null)
            { return; }
            if (pShifts.Count <= 0)
            { return; }

            try
            {
                for (int j = 0; j < pShifts.Count; j++)
                {
                    _DeleteShifts(pShifts[j]);
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteShifts(IList<EmployeeShiftMap> pShifts) ERROR:" + ex.ToString());
                throw ex;
            }            
        }


        public void DeleteShifts(EmployeeShiftMap pShift)
        {
            if (pShift == null)
            { return; }
            try
            {
                _DeleteShifts(pShift);   
            }
            catch (Exception ex)
            {
                Log.Error("DeleteShifts(EmployeeShiftMap pShift) ERROR:" + ex.ToString());
                throw ex;
            } 
        }


        /// <summary>
        /// Looks the shift up by id in one session and deletes it in another through _DeleteShifts,
        /// so Delete receives a detached instance. When no shift has that id, getShifts returns
        /// null and that null is what is passed on.
        /// </summary>
        public void DeleteShifts(int pShiftID)
        {
            try
            {
                EmployeeShiftMap pShift = getShifts(pShiftID);
                _DeleteShifts(pShift);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteShifts(int pShiftID) ERROR:" + ex.ToString());
                throw ex;
            } 
        }


        /// <summary>
        /// Deletes a single shift entity in its own transaction and rolls back on failure.
        /// </summary>
        private void _DeleteShifts(EmployeeShiftMap pShift)
        {
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    try
                    {
                        s.Delete(pShift);
                        s.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        s.Transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("_DeleteShifts Update() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }
        }



        /// <summary>
        /// Returns every shift definition without any filter.
        /// </summary>
        public IList<EmployeeShiftMap> getShifts()
        {
            IList<EmployeeShiftMap> iL = new List<EmployeeShiftMap>();

            string sqlStr = "";
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                sqlStr = "FROM EmployeeShiftMap";

                NHibernate.IQuery q = s.CreateQuery(sqlStr);
                iL = q.List<EmployeeShiftMap>();
            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO getShifts() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return iL;
        }

        /// <summary>
        /// Fetches the shift with the given id and returns the first match, or null when the query
        /// finds nothing.
        /// </summary>
        public EmployeeShiftMap getShifts(int pShiftID)
        {
            IList<EmployeeShiftMap> iL = new List<EmployeeShiftMap>();
            EmployeeShiftMap tESM = null;
            string sqlStr = "";
            ISession s = m_SessionFactory.OpenSession();

            try
            {
                sqlStr = string.Format("FROM EmployeeShiftMap WHERE ShiftID = {0}", pShiftID);

                NHibernate.IQuery q = s.CreateQuery(sqlStr);
                iL = q.List<EmployeeShiftMap>();

                if (iL.Count >= 1)
                {
                    tESM = iL[0];
                }
            }
            catch (Exception ex)
            {
                Log.Error("ShiftDAO EmployeeShiftMap getShifts(int pShiftID) ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                s.Close();
            }

            return tESM;
        }
                #endregion




    }
}
