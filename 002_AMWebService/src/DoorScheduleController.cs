/*
 * Serves a terminal's door schedule, a set of time sessions each with a door status, through one
 * DoorScheduleDAO built from the shared session factory and disposed with the controller.
 * UpdateDoorSchedule maps incoming entries with the terminal ID and passes them to the DAO's
 * Update. getDoorSchedule hands back the whole stored schedule once an UPDATE sync row is queued
 * for the terminal, then clears those rows. DoorSchedule2SQLite renders the same schedule as SQL
 * text for the terminal, and default schedule generation is left entirely to the DAO.
 */
using System;
using System.Collections.Generic;
using System.IO; 
using log4net;
using System.Reflection;

namespace AMWebService
{
	  /// <summary>
	  /// DoorScheduleController 
	  /// </summary>
	  /// <remarks>
	  /// </remarks>
	  public class DoorScheduleController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private AccessManagerCore.DoorScheduleDAO m_doorsched;
        
         // Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_doorsched.Dispose();
            }
        }

        public DoorScheduleController(AccessManagerCore.nHibernateSession nSession)
        {
            m_doorsched = new AccessManagerCore.DoorScheduleDAO(nSession.SessionFactory);
        }

        public void UpdateDoorSchedule(DoorSchedule ds, string terminalID)
        {
            AccessManagerCore.DoorScheduleMap dsMap = AssignDoorScheduleMap(ds, terminalID);
              
            try
            {
                m_doorsched.Update(dsMap, terminalID, false); 
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private DoorSchedule AssignDoorSchedule(AccessManagerCore.DoorScheduleMap dsMap)
        {
            Log.Info("AssignDoorSchedule");
            DoorSchedule ds = new  DoorSchedule();
            ds.timesession = dsMap.TimeSession;
            ds.doorstatus = dsMap.DoorStatus;
            return ds;
        }

        private AccessManagerCore.DoorScheduleMap AssignDoorScheduleMap(DoorSchedule ds,string terminalID)
        {
            Log.Info("AssignDoorScheduleMap");
            AccessManagerCore.DoorScheduleMap dsMap = new AccessManagerCore.DoorScheduleMap();
            dsMap.TimeSession = ds.timesession;
            dsMap.DoorStatus = ds.doorstatus;
            dsMap.TerminalID = terminalID;
            return dsMap;
        }

        /// <summary>
        /// Returns the terminal's entire schedule when its UPDATE queue holds any row, then removes
        /// every queued row. The rows only trigger the read, so two queued rows and 48 schedule
        /// entries yield 48 entries. An empty queue, or any lastsync other than DOORSCHEDULEUPDATE,
        /// returns null and removes nothing.
        /// </summary>
        public DoorSchedule[] getDoorSchedule(string terminalID, syncType lastsync)
        {
             IList<AccessManagerCore.DoorScheduleSyncMap> dsync_list = new List<AccessManagerCore.DoorScheduleSyncMap>();   
             DoorSchedule[] doorScheduleList=null;
            switch (lastsync)
            {
                case syncType.DOORSCHEDULEUPDATE:
                    {
                        dsync_list = m_doorsched.getDoorScheduleSync("UPDATE", terminalID);
                        break;
                    } 
            }

            try
            {
                if (dsync_list.Count > 0)
                {
                    IList<AccessManagerCore.DoorScheduleMap> doorScheduleList2 = m_doorsched.getTerminalDoorSchedule(terminalID);
                     doorScheduleList= new DoorSchedule[doorScheduleList2.Count];
                    
                    int count = 0;
                    for (count = 0; count < doorScheduleList2.Count; count++)
                    {
                        doorScheduleList[count] = AssignDoorSchedule(doorScheduleList2[count]);
                    }

                    // Rows are removed only after the array is complete, so a failure while
                    // reading or mapping keeps them queued for the next call.
                    foreach (AccessManagerCore.DoorScheduleSyncMap dss in dsync_list)
                    {
                        m_doorsched.RemoveDoorScheduleSync(dss.ID);
                    }
                }
           } catch (Exception ex) {
               throw (ex);
           }
           return doorScheduleList;
        }

        public void GenerateDefaultDoorSchedule(string terminalID)
        {
            m_doorsched.generateDefaultDoorSchedule(terminalID); 
        }
        /// <summary>
        /// Writes SQL that first resets DoorStatus to '0' on every row of the terminal table, then
        /// sets each server entry's status by TimeSession; sessions the server lacks stay '0'. Only
        /// updates are written, so the rows must already exist on the terminal, and an empty server
        /// schedule writes nothing. Errors are logged and rethrown.
        /// </summary>
        public void DoorSchedule2SQLite(string terminalID, StreamWriter sw)
        {
             
            string qry;
           
            try {
                IList<AccessManagerCore.DoorScheduleMap> doorSchedList = m_doorsched.getTerminalDoorSchedule(terminalID);
                if (doorSchedList.Count > 0)
                {
                    qry = string.Format("update db_dooropen_t set DoorStatus ='0';\n");
                    sw.Write(qry);

                    foreach (AccessManagerCore.DoorScheduleMap rec in doorSchedList)
                    {
                        qry = string.Format("update db_dooropen_t set Doorstatus = '{0}' where TimeSession = {1};\n",
                            rec.DoorStatus, rec.TimeSession);
                        sw.Write(qry);

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("DoorSchedule2SQLite" + ex.ToString());
                throw;
            }
            finally
            {
            }
        }
    }
}
