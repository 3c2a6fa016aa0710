/*
 * Decides whether a clocking event from a terminal is accepted under the configured anti-passback
 * mode, and stores and queries the per-user APB status rows through NHibernate. processAPBLog
 * loads the user and the APB configuration, picks the mode from the user's stored status, and
 * hands that status and a response to one of three mode methods, which change both in place. It
 * then copies the status back onto the user and saves it. The mode methods compare the incoming
 * event with the last recorded one by direction and elapsed time, converting the UTC timestamps to
 * the terminal's time zone where clock times matter. The remaining public methods save, list,
 * update and bulk-change the stored status rows in sessions they open and close themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADEREX.API;

namespace AccessManagerCore
{
    public class APBEvengLogDAO : BaseDAO
    {
        /// <summary>
        /// Fixed remark texts put into EventAPBResponse.Remark; the APB and AUTO modes also store
        /// the chosen remark in the status row's Remarks, while the lunch mode only returns it in
        /// the response.
        /// </summary>
        string rmkTermNotReg = "Terminal not registered";
        string rmkAlreadyLunchOUT = "Already OUT for Lunch";
        string rmkHadLunch = "Already had lunch today";
        string rmkLunchOUT = "Lunch OUT";
        string rmkLunchIN = "Lunch IN";
        string rmkNotLunchOutYet = "Not reach Lunch OUT time";
        string rmlNotClockedOut = "Has not clocked OUT for lunch today";
        string rmkNotCompleteLunch = "Lunch period has not been completed";
        string rmkAutoReset = "Auto reset triggered Auto Logged out";
        string rmkAutoOUT = "Logged OUT";
        string rmkAutoIN = "Logged IN";
        string rmkAPBIN = "Already IN";
        string rmkAPBOUT = "Already OUT";
        string rmkAPBInvalid = "Invalid Time";
        string rmkAPB = "Accepted Log";

        /// <summary>
        /// Each of the three constructors only sets the inherited m_SessionFactory, which the
        /// session-opening methods below use; this one takes the factory as given.
        /// </summary>
        public APBEvengLogDAO(NHibernate.ISessionFactory SessionFactory)
        {
            m_SessionFactory = SessionFactory;
        }

        /// <summary>
        /// Takes the factory from an existing nHibernateSession wrapper.
        /// </summary>
        public APBEvengLogDAO(nHibernateSession nSession)
        {
            m_SessionFactory = nSession.SessionFactory;
        }

        /// <summary>
        /// Builds a new nHibernateSession with the default database timeout from Common and keeps
        /// only its factory.
        /// </summary>
        public APBEvengLogDAO()
        {
            nHibernateSession nSession = nHibernateSession.getNewInstance(Common.DB_DEFAULT_TIMEOUT);
            m_SessionFactory = nSession.SessionFactory;
        }
        /// <summary>
        /// The response starts as an echo of the incoming log with Authorise true and an empty
        /// remark, so DISABLE mode, and any mode value the switch does not list, returns the event
        /// as it came. The mode methods may refuse it, add a remark or, in AUTO mode, replace the
        /// event.
        /// </summary>
        public EventAPBResponse processAPBLog(EventAPBLogMap pNewAPBLog)
        {
            EventAPBResponse _Response = new EventAPBResponse();
            EventAPBLogMap _SysAPBUserStatus;

            // The user and the APB configuration are read through the shared
            // nHibernateSession.Instance, not through this DAO's m_SessionFactory.
            UserDAO _UserDAO = new UserDAO(nHibernateSession.Instance);
            UserMap _User = _UserDAO.getUser(pNewAPBLog.User_ID);
            APBConfigMap _APBConfig = null;
            APBTYPE _APBType = APBTYPE.DISABLE;
            ConfigDAO _CfgDAO = new ConfigDAO(nHibernateSession.Instance);


            _Response.Authorise = true;
            _Response.Event = pNewAPBLog.APB_EventID;
            _Response.Remark = "";
            _Response.Timestamp = pNewAPBLog.APB_Timestamp;
            _Response.UserID = pNewAPBLog.User_ID;
            _Response.TerminalSN = pNewAPBLog.APB_TerminalSN;

            // A user with no record has no APB state to check or keep, so the event is answered
            // as it came, as with DISABLE.
            if (_User == null) return _Response;

                _APBConfig = _CfgDAO.getAPBConfig();

                if (_APBConfig != null)
                {
                    try
                    {
                        // If reading the configured type throws, the error is only logged and
                        // _APBType stays DISABLE, which matters only when a status has to be
                        // created below.
                        _APBType = _APBConfig.APB_Type;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                }
                else
                {
                    // With no stored configuration a default APBConfigMap is used, so the AUTO and
                    // lunch methods still receive a non-null settings object.
                    _APBConfig = new APBConfigMap();
                }

                // A user without a status gets one stamped with the configured mode and saved at
                // once. The mode methods then work on a separate object carrying the same user ID,
                // ID and mode, and its changes reach the new status only through the copy after
                // the switch.
                if (_User.User_APB_Status == null)
                {
                    _User.User_APB_Status = new EventAPBLogMap();
                    _User.User_APB_Status.User_ID = _User.UserID;
                    _User.User_APB_Status.ID = _User.ID;
                    _User.User_APB_Status.APB_Type = _APBType;
                    _UserDAO.Update(_User, false);

                    _SysAPBUserStatus = new EventAPBLogMap();
                    _SysAPBUserStatus.User_ID = _User.UserID;
                    _SysAPBUserStatus.ID = _User.ID;
                    _SysAPBUserStatus.APB_Type = _APBType;
                }
                else
                {
                    // An existing user keeps the mode stored on their own status, so a change of
                    // configuration reaches them through updateAPBStaus and not through this
                    // lookup.
                    _SysAPBUserStatus = _User.User_APB_Status;
                }

                // Dispatch goes by the mode stored on the status, not by _APBType; for existing
                // users the two can differ.
                switch (_SysAPBUserStatus.APB_Type)
                {
                    case APBTYPE.APB:
                        processAPBLog_APB(ref _SysAPBUserStatus, ref _Response, pNewAPBLog);
                        break;
                    case APBTYPE.AUTOINOUT:
                        processAPBLog_AUTO_INOUT(ref _SysAPBUserStatus, ref _Response, pNewAPBLog, _APBConfig);
                        break;
                    case APBTYPE.LUNCHINOUT:
                        processAPBLog_LUNCH_INOUT(ref _SysAPBUserStatus, ref _Response, pNewAPBLog, _APBConfig);
                        break;
                    case APBTYPE.DISABLE:
                        break;
                }
                // Copies the four fields the mode methods may change. When _SysAPBUserStatus is
                // the user's own status object this assigns each field to itself; for a newly
                // created status it carries the outcome across. APB_Type is not copied.
                _User.User_APB_Status.APB_EventID = _SysAPBUserStatus.APB_EventID;
                _User.User_APB_Status.APB_TerminalSN = _SysAPBUserStatus.APB_TerminalSN;
                _User.User_APB_Status.APB_Timestamp = _SysAPBUserStatus.APB_Timestamp;
                _User.User_APB_Status.Remarks = _SysAPBUserStatus.Remarks;

                // Refused events leave the status fields untouched, so this second save writes
                // them back unchanged.
                _UserDAO.Update(_User, false);
            return _Response;
        }

        /// <summary>
        /// An event later than the last recorded one is accepted only if its direction differs, and
        /// then becomes the new recorded state. A repeat of the same direction is refused with an
        /// "Already" remark, and an earlier event is refused as invalid time.
        /// </summary>
        private void processAPBLog_APB(ref EventAPBLogMap pSysAPB, ref EventAPBResponse pResponse, EventAPBLogMap pInAPBLog)
        {
            double _TimeDiff = pInAPBLog.APB_Timestamp.Subtract(pSysAPB.APB_Timestamp).TotalSeconds;
            string _Remark = "";

            if (_TimeDiff > 0)
            {
                // Example: recorded OUT at 17:00 and an incoming OUT at 17:05 give +300 s with the
                // same event, so it is refused as Already OUT and the stored OUT keeps its 17:00
                // time.
                if (pSysAPB.APB_EventID == pInAPBLog.APB_EventID)
                {
                    pResponse.Authorise = false;
                    switch (pInAPBLog.APB_EventID)
                    {
                        case TRIGGERTYPE.IN:
                            _Remark = rmkAPBIN;
                            break;
                        case TRIGGERTYPE.OUT:
                            _Remark = rmkAPBOUT;
                            break;
                        // A repeat of an event other than IN or OUT is still refused, only without
                        // a remark.
                        default:
                            _Remark = "";
                            break;
                    }
                }
                else
                {
                    pResponse.Authorise = true;
                    _Remark = rmkAPB;
                    // The accepted event replaces the recorded event, time and terminal, which the
                    // next call compares against.
                    pSysAPB.APB_EventID = pInAPBLog.APB_EventID;
                    pSysAPB.APB_Timestamp = pInAPBLog.APB_Timestamp;
                    pSysAPB.APB_TerminalSN = pInAPBLog.APB_TerminalSN;
                    pSysAPB.Remarks = rmkAPB;
                }
            }
            else if (((_TimeDiff >= 0 && _TimeDiff < 1.0)) && (pInAPBLog.APB_TerminalSN.Trim() == pSysAPB.APB_TerminalSN.Trim()))
            {
                // Reached only when the difference is exactly zero, since positive values took the
                // first branch. The same timestamp from the same terminal (compared after
                // trimming) counts as a resend of the recorded event: authorised, empty remark, no
                // state change. Example: recorded IN at 08:00:00 on terminal A; a new 08:00:00
                // from A is authorised, while 07:59:59 gives -1 s and is refused as Invalid Time.
                pResponse.Authorise = true;
            }
            else
            {
                pResponse.Authorise = false;
                _Remark = rmkAPBInvalid;
            }
            pResponse.Remark = _Remark;
        }

        /// <summary>
        /// Never refuses: it picks the direction itself by toggling from the stored one and writes
        /// the choice into the response's Event.
        /// </summary>
        private void processAPBLog_AUTO_INOUT(ref EventAPBLogMap pSysAPB, ref EventAPBResponse pResponse, EventAPBLogMap pInAPBLog, APBConfigMap pAPBSettings)
        {
            double _TmeDif = pInAPBLog.APB_Timestamp.Subtract(pSysAPB.APB_Timestamp).TotalSeconds;

            pResponse.Authorise = true;

            if (_TmeDif > 0)
            {
                System.DateTime _AutoReset, _InTime, _OutTime;
                TimeZoneInfo _TimeZone;
                
                if (pSysAPB.APB_EventID == TRIGGERTYPE.IN)
                {
                    // Without auto reset enabled, a stored IN always toggles to OUT, however long
                    // ago it was.
                    if (pAPBSettings.APB_AutoResetEnable)
                    {
                        _TimeZone = getTimeZone(pInAPBLog.APB_TerminalSN);

                        // Both timestamps are treated as UTC and moved into the terminal's zone,
                        // so the reset moment is compared in the terminal's local clock.
                        _InTime = TimeZoneInfo.ConvertTimeFromUtc(pInAPBLog.APB_Timestamp, _TimeZone);
                        _OutTime = TimeZoneInfo.ConvertTimeFromUtc(pSysAPB.APB_Timestamp, _TimeZone);

                        // getAutoResetDateTime is given the last event's local time; a reset
                        // moment earlier than that event is pushed one day on.
                        _AutoReset = pAPBSettings.getAutoResetDateTime(_OutTime);

                        if (_OutTime > _AutoReset)
                        {
                            _AutoReset = _AutoReset.AddDays(1);
                        }

                        // A reset moment between the last IN and this event means the user counts
                        // as reset, so this event becomes a new IN instead of an OUT. Example: if
                        // the reset falls at 03:00, a last IN at 22:00 on day 1 moves the reset to
                        // 03:00 on day 2. An event at 08:00 on day 2 is then IN with the
                        // auto-reset remark; one at 23:30 on day 1 is OUT.
                        if (_InTime > _AutoReset && _OutTime < _AutoReset)
                        {
                            pResponse.Event = TRIGGERTYPE.IN;
                            pResponse.Remark = rmkAutoReset;
                        }
                        else
                        {
                            pResponse.Event = TRIGGERTYPE.OUT;
                            pResponse.Remark = rmkAutoOUT;
                        }
                    }
                    else
                    {
                        pResponse.Event = TRIGGERTYPE.OUT;
                        pResponse.Remark = rmkAutoOUT;
                    }
                }
                else
                {
                    // Any stored event other than IN toggles to IN.
                    pResponse.Event = TRIGGERTYPE.IN;
                    pResponse.Remark = rmkAutoIN;
                }

                // The chosen direction, not the incoming event, is recorded together with its
                // time, terminal and remark.
                pSysAPB.APB_Timestamp = pInAPBLog.APB_Timestamp;
                pSysAPB.APB_TerminalSN = pInAPBLog.APB_TerminalSN;
                pSysAPB.APB_EventID = pResponse.Event;
                pSysAPB.Remarks = pResponse.Remark;
            }
            else if (((_TmeDif >= 0 && _TmeDif < 1.0)) && (pInAPBLog.APB_TerminalSN.Trim() == pSysAPB.APB_TerminalSN.Trim()))
            {
                // A zero or negative difference records nothing and answers with the stored
                // direction whether or not the terminal matches; Authorise stays true.
                pResponse.Event = pSysAPB.APB_EventID;
            }
            else
            {
                pResponse.Event = pSysAPB.APB_EventID;
            }
        }

        /// <summary>
        /// F1 and F3 ask for a lunch OUT and F2 and F4 for a lunch IN; any other event is
        /// authorised without a state change. A lunch OUT needs the lunch-out time reached and no
        /// lunch OUT still open. A lunch IN needs an open lunch OUT under 12 hours old and the
        /// lunch-in time reached.
        /// </summary>
        private void processAPBLog_LUNCH_INOUT(ref EventAPBLogMap pSysAPB, ref EventAPBResponse pResponse, EventAPBLogMap pInAPBLog, APBConfigMap pAPBSettings)
        {
            bool _In = true;

            switch (pInAPBLog.APB_EventID)
            {
                case TRIGGERTYPE.F1:
                    _In = true;
                    break;
                case TRIGGERTYPE.F2:
                    _In = false;
                    break;

                case TRIGGERTYPE.F3:
                    _In = true;
                    break;
                case TRIGGERTYPE.F4:
                    _In = false;
                    break;

                default:
                    pResponse.Authorise = true;
                    return;
            }

            System.DateTime _Time, _LastUpdate;
            TimeZoneInfo _TimeZone = getTimeZone(pInAPBLog.APB_TerminalSN);

            // Event times are converted to the terminal's zone for the window comparisons and the
            // hour counts below.
            _Time = TimeZoneInfo.ConvertTimeFromUtc(pInAPBLog.APB_Timestamp, _TimeZone);
            _LastUpdate = TimeZoneInfo.ConvertTimeFromUtc(pSysAPB.APB_Timestamp, _TimeZone);


            // The lunch window is built from the server's DateTime.Now, while event times are in
            // the terminal's zone. When lunch OUT is later in the day than lunch IN, the IN moment
            // moves to the next day. Example: settings giving OUT 23:30 and IN 00:30 today put IN
            // at 00:30 tomorrow; OUT 12:00 and IN 13:00 stay on today.
            System.DateTime _InTime = pAPBSettings.getLunchINDateTime(System.DateTime.Now);
            System.DateTime _OutTime = pAPBSettings.getLunchOUTDateTime(System.DateTime.Now);
            if (_OutTime > _InTime)
            {
                _InTime = _InTime.AddDays(1);
            }

           
            double _Hours, _ClockIOHours;

            if (_In)
            {

                // A lunch OUT still open blocks another one.
                if (pSysAPB.APB_EventID == TRIGGERTYPE.F1 || pSysAPB.APB_EventID == TRIGGERTYPE.F3)
                {
                    pResponse.Authorise = false;
                    pResponse.Remark = rmkAlreadyLunchOUT;
                    return;
                }

                if (_Time >= _OutTime)
                {
                    // A lunch IN under 12 hours ago means lunch was already taken. Example: IN at
                    // 13:00 and a new OUT request at 18:00 give 5 hours, so it is refused.
                    if (pSysAPB.APB_EventID == TRIGGERTYPE.F2 || pSysAPB.APB_EventID == TRIGGERTYPE.F4)
                    {
                        TimeSpan _Tspan = _Time.Subtract(_LastUpdate);
                        _ClockIOHours = _Tspan.TotalHours;

                        if (_ClockIOHours < 12)
                        {
                            pResponse.Authorise = false;
                            pResponse.Remark = rmkHadLunch;
                            return;
                        }
                    }
                    

                    // A lunch OUT changes only the status object; it is saved through
                    // processAPBLog's user update, and Remarks is left as it was.
                    pResponse.Authorise = true;
                    pResponse.Remark = rmkLunchOUT;

                    pSysAPB.APB_Timestamp = pInAPBLog.APB_Timestamp;
                    pSysAPB.APB_TerminalSN = pInAPBLog.APB_TerminalSN;
                    pSysAPB.APB_EventID = pInAPBLog.APB_EventID;
                    return;
                }
                else
                {
                    // An OUT request before the lunch-out time is refused without touching the
                    // status.
                    pResponse.Authorise = false;
                    pResponse.Remark = rmkNotLunchOutYet;
                    return;
                }
            }
            else
            {
                if (pSysAPB.APB_EventID == TRIGGERTYPE.F1 || pSysAPB.APB_EventID == TRIGGERTYPE.F3)
                {
                    TimeSpan _Tspan = _Time.Subtract(_LastUpdate);
                    _Hours = _Tspan.TotalHours;

                    // A lunch OUT 12 or more hours old is taken as stale, so this IN is refused as
                    // if no lunch OUT existed.
                    if (_Hours >= 12)
                    {
                        pResponse.Authorise = false;
                        pResponse.Remark = rmlNotClockedOut;
                        return;
                    }
                    else
                    {
                        // Example: lunch OUT at 12:05 with lunch IN set to 13:00; an IN at 12:40
                        // is refused as incomplete, one at 13:02 is accepted.
                        if (_Time >= _InTime)
                        {
                            pResponse.Authorise = true;
                            pResponse.Remark = rmkLunchIN;

                            pSysAPB.APB_Timestamp = pInAPBLog.APB_Timestamp;
                            pSysAPB.APB_TerminalSN = pInAPBLog.APB_TerminalSN;
                            pSysAPB.APB_EventID = pInAPBLog.APB_EventID;

                            // Unlike a lunch OUT, a lunch IN also writes the status row directly,
                            // before processAPBLog saves the user.
                            updateAPBLog(pSysAPB);
                            return;
                        }
                        else
                        {
                            pResponse.Authorise = false;
                            pResponse.Remark = rmkNotCompleteLunch;
                            return;
                        }
                    }
                }
                else
                {
                    // If the last event is not an open lunch OUT, for example the user is already
                    // back in, the lunch IN is refused.
                    pResponse.Authorise = false;
                    pResponse.Remark = rmlNotClockedOut;
                    return;
                }
            }
        }

        /// <summary>
        /// Looks up the terminal's time zone through TerminalSettingsDAO and disposes the DAO
        /// either way; a failed lookup propagates through the mode method and out of processAPBLog.
        /// </summary>
        private TimeZoneInfo getTimeZone(string pTerminalSN)
        {
            TimeZoneInfo _TimeZone;
            TerminalSettingsDAO _TDAO = new TerminalSettingsDAO(nHibernateSession.Instance);
            try
            {
                _TimeZone = _TDAO.getTerminalTimeZone(pTerminalSN);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _TDAO.Dispose();
            }
            return _TimeZone;
        }

        public void saveABPLog(EventAPBLogMap pApbLog)
        {
            // A null log is ignored without error.
            if (pApbLog == null)
            {
                return;
            }
            _saveAPBLog(pApbLog);
        }

        public void saveABPLog(string pUserID, APBTYPE pType)
        {
            // The new row holds only the user ID and mode; every other field keeps what
            // EventAPBLogMap starts with.
            EventAPBLogMap t = new EventAPBLogMap();
            t.User_ID = pUserID;
            t.APB_Type = pType;
            _saveAPBLog(t);
        }

        /// <summary>
        /// The row's ID is taken from the matching user's ID, so a status row shares its key with
        /// its user. With no such user, a new ID from UserDAO.GenerateID is used and the row is
        /// marked as an orphan.
        /// </summary>
        private void _saveAPBLog(EventAPBLogMap pApbLog)
        {
            UserDAO nDao = new UserDAO(nHibernateSession.Instance);
            UserMap _User;

            try
            {
                _User = null;
                _User = nDao.getUser(pApbLog.User_ID);
                if (_User == null)
                {
                    Log.Error("User does not exists create  apb log with orphan ID");
                    int OrphanID = nDao.GenerateID();
                    pApbLog.ID = OrphanID;
                    pApbLog.Remarks = "Orphan ID";
                }
                else
                {
                    pApbLog.ID = _User.ID;
                }
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO _saveAPBLog() ERROR:" + e.ToString());
                throw e;
            }

            // The save runs in its own session and transaction. A failed save is rolled back,
            // logged and rethrown, and the session is closed in every case.
            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction tx = sess.BeginTransaction())
                {
                    try
                    {
                        sess.Save(pApbLog);
                        sess.Transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        sess.Transaction.Rollback();
                        throw e;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO _saveAPBLog() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                sess.Close();
            }
        }

        /// <summary>
        /// Counts the status rows for one user with a bound parameter and converts the query's
        /// count result to Int32.
        /// </summary>
        private int APBUserLogEntryCount(string pUserID)
        {
            Int32 count = 0;

            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                string Query_CountEvents = "select count(*) from EventAPBLogMap WHERE User_ID=:userID";
                count = Convert.ToInt32(sess.CreateQuery(Query_CountEvents).SetString("userID", pUserID).UniqueResult());
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getAutoLogCount() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                sess.Close();
            }

            return count;
        }

        /// <summary>
        /// The user ID is bound as a parameter; NHibernate's result list replaces the empty
        /// default, and query errors are logged and rethrown.
        /// </summary>
        public IList<EventAPBLogMap> getAPBLogEntry(string pUserID)
        {
            System.Collections.Generic.IList<EventAPBLogMap> _Logs = new System.Collections.Generic.List<EventAPBLogMap>();

            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                string Queryable = "";

                Queryable = "FROM EventAPBLogMap WHERE User_ID =:userID";

                NHibernate.IQuery query = sess.CreateQuery(Queryable).SetString("userID", pUserID);

                _Logs = query.List<EventAPBLogMap>();
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getABPLog() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                sess.Close();
            }

            return _Logs;
        }

        /// <summary>
        /// Returns every status row without a filter.
        /// </summary>
        public IList<EventAPBLogMap> getAPBLogEntry()
        {
            System.Collections.Generic.IList<EventAPBLogMap> _Logs = new System.Collections.Generic.List<EventAPBLogMap>();

            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                string Queryable = "";

                Queryable = "FROM EventAPBLogMap";

                NHibernate.IQuery query = sess.CreateQuery(Queryable);

                _Logs = query.List<EventAPBLogMap>();
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO getABPLog() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                sess.Close();
            }

            return _Logs;
        }

        /// <summary>
        /// Updates an existing status row in its own session and transaction, rolling back, logging
        /// and rethrowing on failure; the lunch mode calls it for each accepted lunch IN.
        /// </summary>
        public void updateAPBLog(EventAPBLogMap pApbLog)
        {
            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                using (NHibernate.ITransaction tx = sess.BeginTransaction())
                {
                    try
                    {
                        sess.Update(pApbLog);
                        sess.Transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        sess.Transaction.Rollback();
                        throw e;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("EventLogsDAO updateABPLog() ERROR:" + e.ToString());
                throw e;
            }
            finally
            {
                sess.Close();
            }
        }

        /// <summary>
        /// Switches every status row to a new mode, then sets every terminal's apb_method to the
        /// mode's integer value. Since processAPBLog dispatches on each user's stored mode, this
        /// bulk update is what moves existing users to the new mode. Rows change first; if that
        /// fails the error is rethrown and the terminals stay unchanged.
        /// </summary>
        public void updateAPBStaus(APBTYPE pType)
        {
            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                // The enum name is written into the HQL text, and there is no WHERE clause, so all
                // rows change.
                string Queryable = string.Format("UPDATE EventAPBLogMap SET APB_Type='{0}'", pType.ToString());
                NHibernate.IQuery query = sess.CreateQuery(Queryable);
                query.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                Log.Error("EventLogsDAO updateAPBStaus() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                sess.Close();
            }

            TerminalSettingsDAO _TermDAO = new TerminalSettingsDAO(nHibernateSession.Instance);
            IList<TerminalSettingsMap> _Terminals = _TermDAO.GetAllTerminalSetting();
            if (_Terminals.Count >= 1)
            {
                foreach (var _Term in _Terminals)
                {
                    _Term.apb_method = (Int32)pType;
                    _TermDAO.Update(_Term);
                }
            }
        }

        /// <summary>
        /// Sets the recorded event of every status row in one APB group to the given trigger name,
        /// so the next APB or lunch check for those users compares against it.
        /// </summary>
        public void updateUserStatus(TRIGGERTYPE pType, Int32 pAPBGrpID)
        {
            NHibernate.ISession sess = m_SessionFactory.OpenSession();
            try
            {
                string Queryable;
                Queryable = string.Format("UPDATE EventAPBLogMap SET APB_EventID='{0}' WHERE APB_GroupID={1}", pType.ToString(), pAPBGrpID);

                NHibernate.IQuery query = sess.CreateQuery(Queryable);
                query.ExecuteUpdate();
            }
            catch (Exception ex)
            {
                Log.Error("EventLogsDAO updateUserStatus() ERROR:" + ex.ToString());
                throw ex;
            }
            finally
            {
                sess.Close();
            }
        }
    }
}
