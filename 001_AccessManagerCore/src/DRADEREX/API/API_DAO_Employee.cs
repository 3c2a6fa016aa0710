/*
 * Employee API operations that translate between Employee objects and UserMap records, reading and
 * changing them through UserDAO on the shared nHibernateSession.Instance factory. Each method
 * creates its own UserDAO and disposes it in finally. The add and update methods process a batch
 * one employee at a time. They append a line of text to a message for each skipped employee and
 * return it in a SvcRepsonse, while a DAO exception ends the loop and propagates to the caller.
 * DeleteEmployee instead catches errors and reports them in the response status.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.Security.Authentication;
using AccessManagerCore;
using System.ServiceModel.Description;
using System.Reflection;

namespace DRADEREX.API
{
    public class API_DAO_Employee
    {
        static protected readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Converts the request criteria with generateUsersCriteria, fetches UserMap rows through
        /// GetUsersWithPaging and wraps each in an Employee, keeping the DAO's order. Errors are
        /// rethrown.
        /// </summary>
        public List<Employee> getEmployees(getEmployeeCriteria pCriteria)
        {
            List<Employee> _resultList = new List<Employee>();
            IList<UserMap> list = new List<UserMap>();
            UserDAO _dao=null;
            try
            {
                // _dao is assigned inside try so that, if construction fails, the finally null
                // check skips Dispose.
                _dao = new UserDAO(nHibernateSession.Instance);
                
                UsersCriteria criteria = new UsersCriteria();
                
                criteria = pCriteria.generateUsersCriteria();

                list = _dao.GetUsersWithPaging(criteria);

                foreach (UserMap _userMap in list)
                {
                    _resultList.Add(new Employee(_userMap));
                }

             }
             catch (Exception exc)
             {
                 throw exc;
             }
            finally
            {
                if (_dao != null)
                    _dao.Dispose();
            }
            return _resultList;
        }

        public SvcRepsonse AddEmployee(List<Employee> pEmpList)
        {
            // An existing user with the same UserID is skipped with an "already exist" line
            // instead of failing the batch. New users get an ID from GenerateID before saving.
            SvcRepsonse _resp = new SvcRepsonse();
            UserDAO _dao = new UserDAO(nHibernateSession.Instance);
            
            String _message = "";
            
            try
            {
                UserMap _userMap;
                foreach (Employee _emp in pEmpList)
                {
                    _userMap = _dao.getUser(_emp.UserID);
                    if (_userMap != null)
                    {
                        _message += String.Format("Add fail , User {0} already exist", _emp.UserID) + Environment.NewLine;
                        continue;
                    }
                    else
                    {
                        _userMap = _emp.generateUserMap();
                        _userMap.ID = _dao.GenerateID();
                        String _cardNo = _emp.CardNo;
                        // When a card number was supplied and UserCardExists reports the card for
                        // this user ID and card, CardSN is blanked. The user is still saved, just
                        // without a card.
                        if (!String.IsNullOrEmpty(_cardNo) && _dao.UserCardExists(_userMap.UserID, _userMap.CardSN.Trim())) 
                        {
                            _userMap.CardSN = "";
                        }

                        // AppSettings is built per employee, and its IsAutoSync value is passed to
                        // Save.
                        AppSettings _AppSetting = new AppSettings(nHibernateSession.Instance);
                        _dao.Save(_userMap, _AppSetting.IsAutoSync);
                    }
                }
            }
            finally
            {
                _dao.Dispose();
            }
            // Only Message is set here; ResponseStatus keeps whatever value the new SvcRepsonse
            // started with.
            _resp.Message = _message;
            return _resp;
        }

        public SvcRepsonse AddOrUpdateEmployee(List<Employee> pEmpList)
        {
            SvcRepsonse _resp = new SvcRepsonse();
            UserDAO _dao = new UserDAO(nHibernateSession.Instance);
            String _message = "";
            UserMap _userMap;
            try
            {
                foreach (Employee _emp in pEmpList)
                {
                    _userMap = _dao.getUser(_emp.UserID);
                    bool _updateFlag = false;
                    bool _insertFlag = false;
                    // UpdateStatus picks the action. UPDATE and UPDATEPARTIAL require an existing
                    // user, ADD requires none, and ADDORUPDATE inserts or updates depending on
                    // whether getUser found one. A missing or duplicate user adds a message line
                    // and moves to the next employee. Any other status sets neither flag, so that
                    // employee is skipped without a message.
                    switch (_emp.UpdateStatus)
                    {
                        case UPDATE_TYPE.UPDATE:
                            if(_userMap==null)
                            {
                                _message += String.Format("Update fail , User {0} does not exist", _emp.UserID) + Environment.NewLine;
                                continue;
                            }
                            _updateFlag = true;
                            break;

                        case UPDATE_TYPE.ADDORUPDATE:
                            if (_userMap == null)
                            {
                                _insertFlag = true;
                            }
                            else
                            {
                                _updateFlag = true;
                            }
                            break;
                        case UPDATE_TYPE.ADD:
                            if (_userMap != null)
                            {
                                _message += String.Format("Add fail , User {0} already exist", _emp.UserID) + Environment.NewLine;
                                continue;
                            }
                            _insertFlag = true;
                            break;
                        case UPDATE_TYPE.UPDATEPARTIAL:
                            if (_userMap == null)
                            {
                                _message += String.Format("Update fail , User {0} does not exist", _emp.UserID) + Environment.NewLine;
                                continue;
                            }
                            _updateFlag = true;
                            break;
                        default:
                            break;
                    }

                    if (_updateFlag)
                    {
                        // The loaded record is changed in place by UpdateUserMapProps, and the
                        // card check runs only when UpdateCriteria.Card is set.
                        _emp.UpdateUserMapProps(ref _userMap);
                        if (_emp.UpdateCriteria.Card)
                        {
                            String _cardNo = _emp.CardNo;
                            // CardSN is trimmed with no null check (UserMap stores a null card as
                            // ""). The card is cleared when another registration already holds it.
                            if (_dao.UserCardExists(_userMap.UserID, _userMap.CardSN.Trim()))
                            {
                                _userMap.CardSN = "";
                            }
                        }
                        // Update passes a fixed true where the insert path passes
                        // AppSettings.IsAutoSync.
                        _dao.Update(_userMap, true);
                    }
                    else if (_insertFlag)
                    {
                        _userMap = _emp.generateUserMap();
                        _userMap.ID = _dao.GenerateID();

                        String _cardNo = _emp.CardNo;
                        if (!String.IsNullOrEmpty(_cardNo) && _dao.UserCardExists(_userMap.UserID, _userMap.CardSN.Trim()))
                        {
                            _userMap.CardSN = "";
                        }

                        AppSettings _AppSetting = new AppSettings(nHibernateSession.Instance);
                        _dao.Save(_userMap, _AppSetting.IsAutoSync);
                    }

                }
            }
            finally
            {
                _dao.Dispose();
            }
            _resp.Message = _message;
            return _resp;
        }

        public SvcRepsonse DeleteEmployee(List<String> pEmpIdList)
        {
            SvcRepsonse _resp = new SvcRepsonse();
            UserDAO _dao = new UserDAO(nHibernateSession.Instance);
            String _message = "";

            try 
            {
                foreach (String _empId in pEmpIdList)
                {
                    // The ID A999 is matched exactly and case-sensitively and is never deleted; it
                    // gets a refusal line while the rest of the list continues. Other IDs are
                    // passed to DeleteByUserID and reported as deleted.
                    if (_empId.Equals("A999")) //As per请保护A999用户（SAP），我们在部署时有可能需要用到他
                    {
                        _message += String.Format("User A999 delation not allowed") + Environment.NewLine;
                    }
                    else
                    { 
                        _dao.DeleteByUserID(_empId);
                        _message += String.Format("User {0} deleted", _empId.ToString()) + Environment.NewLine;
                    }
                }

                _resp.ResponseStatus = SVC_RESPONSE_STATUS.OK;
                _resp.Message = _message;
            }
            catch (Exception ex)
            {
                // On any exception the message built so far is replaced by the exception text and
                // the status becomes ERROR. IDs handled before the failure are not restored by
                // this method.
                _resp.ResponseStatus = SVC_RESPONSE_STATUS.ERROR;
                _resp.Message = ex.ToString();
                Log.Error(ex.ToString());
            }
            finally
            {
                _dao.Dispose();
            }

            return _resp;
        }
    }
}
