/*
 * Fetches event log records for the API layer. The API criteria is converted to the core
 * getEventLogsCriteria, EventLogsDAO runs the query, and each EventLogsMap it returns is wrapped
 * in an Event_Log.
 */
using System;
using System.Collections.Generic;
using AccessManagerCore;

namespace DRADEREX.API
{
    public class API_DAO_Event_Logs
    {
        /// <summary>
        /// A static log4net logger named after this class.
        /// </summary>
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public IList<Event_Log> getEvent_Logs(getEvent_LogCritera pCriteria)
        {
            IList<Event_Log> retVal = new List<Event_Log>();

            
            EventLogsDAO eD = new EventLogsDAO(nHibernateSession.Instance);
            IList<EventLogsMap> lEvents = new List<EventLogsMap>();

            try
            {
                getEventLogsCriteria mCritera = pCriteria.EventLogMapCriteria();
                lEvents = eD.getEventLogs(mCritera);

                foreach (AccessManagerCore.EventLogsMap eM in lEvents)
                {
                    retVal.Add(new Event_Log(eM));
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets an empty or partly
                // filled list instead of an error.
                Log.Error(ex.ToString());
            }
            finally
            {
                // The DAO is disposed whether or not the query succeeded.
                eD.Dispose();
            }

            return retVal;
        }
    }
}
