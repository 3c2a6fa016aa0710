/*
 * Keeps terminals in step with bell schedule changes by turning service BellSchedule objects into
 * persisted BellScheduleMap rows and back, all through one BellScheduleDAO. A terminal fetches
 * pending changes of one kind (new, update or delete) from a sync table; each fetched entry is
 * removed as it is handed out. BellScheduleCleanSync marks a schedule as synced and clears the
 * terminal's older sync entries. BellSchedule2SQLite writes a terminal's full schedule as an SQL
 * script, a table delete followed by inserts, for loading into a local database.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using System.Collections.Generic;

using AccessManagerCore;

namespace AMWebService
{
    public class BellScheduleController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in the constructor from the session's factory and disposed only on the
        /// Dispose(true) path; the finalizer's Dispose(false) call leaves it alone.
        /// </summary>
        private BellScheduleDAO m_bellsched;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_bellsched.Dispose();
            }
        }

        public BellScheduleController(nHibernateSession nSession)
        {
            m_bellsched = new BellScheduleDAO(nSession.SessionFactory);
        }

        /// <summary>
        /// The schedule is converted to a map before the try, so only the save itself is inside the
        /// catch that rethrows.
        /// </summary>
        public void AddBellSchedule(BellSchedule bsched, string terminalID)
        {
            BellScheduleMap bellsched = AssignBellScheduleMap(bsched);
            try
            {
                m_bellsched.Save(bellsched, terminalID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public BellSchedule[] GetBellSchedule(string terminalID, syncType lastsync)
        {
            Log.Info("getBellSchedule");

            // Starts empty so that a syncType other than the three bell schedule kinds leaves
            // Count at 0 and the method returns null.
            IList<BellScheduleSyncMap> sync_list = new List<BellScheduleSyncMap>();
            BellSchedule[] bschedArray = null;
            switch (lastsync)
            {
                case syncType.BELLSCHEDULEADD:
                    sync_list = m_bellsched.getBellScheduleSync("NEW", terminalID);
                    break;
                case syncType.BELLSCHEDULEUPDATE:
                    sync_list = m_bellsched.getBellScheduleSync("UPDATE", terminalID);
                    break;
                case syncType.BELLSCHEDULEDELETE:
                    sync_list = m_bellsched.getBellScheduleSync("DELETE", terminalID);           
                    break;
            }

            // With no pending entries the result is null rather than an empty array, so callers
            // must check for null.
            if (sync_list.Count > 0)
            {
                //remvoe database sync
                foreach (var s in sync_list)
                {
                    var syncmap = s;
                    // Every entry is removed from the sync table before any schedule is loaded, so
                    // the next call for the same kind returns only entries added since.
                    m_bellsched.RemoveBellScheduleSync(syncmap.ID);
                }
                // One slot per sync entry, in list order; for example, two UPDATE entries give a
                // two-element array, each loaded fresh from the schedule table, and a schedule row
                // that no longer exists gives a null slot.
                bschedArray = new BellSchedule[sync_list.Count];
                int i = 0;

                foreach (var s in sync_list)
                {
                    var syncmap = s;
                    switch (lastsync)
                    {
                        case syncType.BELLSCHEDULEADD:
                            bschedArray[i] = AssignBellSchedule(m_bellsched.getBellSchedule(syncmap.BellSchedID));
                            break;
                        case syncType.BELLSCHEDULEUPDATE:
                            bschedArray[i] = AssignBellSchedule(m_bellsched.getBellSchedule(syncmap.BellSchedID));
                            break;
                        case syncType.BELLSCHEDULEDELETE:
                            // A deleted schedule can no longer be loaded, so only its ID is sent,
                            // with every other field zero or false.
                            bschedArray[i] = AssignDeletedBellSchedule(syncmap.BellSchedID);
                            break;
                    }
                    i++;
                }
            }

            return bschedArray;
        }

        /// <summary>
        /// Hands out one pending delete at a time: it removes just the first DELETE entry and
        /// returns its schedule ID, or -1 when none remain, so a caller repeats the call until it
        /// gets -1.
        /// </summary>
        public int GetDeletedBellScheduleSync(string terminalID)
        {
            Log.Info("getDeletedBellScheduleSync");
            IList<BellScheduleSyncMap> dsync_list = m_bellsched.getBellScheduleSync("DELETE", terminalID);
            Log.Info(String.Format("dsync_list : {0}", dsync_list.Count));
            if (dsync_list.Count > 0)
            {
                //remvoe database sync 
                m_bellsched.RemoveBellScheduleSync(dsync_list[0].ID);
                return dsync_list[0].BellSchedID;
            }
            return -1;
        }

        //Internal Assigns route
        private BellSchedule AssignBellSchedule(BellScheduleMap bsMap)
        {
            // Returns null for a missing map; this is the inverse of AssignBellScheduleMap, field
            // for field.
            Log.Info("AssignBellSchedule");
            if (bsMap == null)
            {
                Log.Error("No Bellschedule found!");
                return null;
            }

            BellSchedule bellsched = new BellSchedule()
            {
                scheduleID = bsMap.BellSchedID,
                iday = bsMap.Day,
                itime = bsMap.Time,
                iduration = bsMap.Duration,
                onbell = bsMap.Bell,
                onbuzzer = bsMap.Buzzer
            };

            return bellsched;

        }

        private BellSchedule AssignDeletedBellSchedule(int BellID)
        {
            Log.Info("AssignDeletedBellSchedule");
            BellSchedule bellSched = new BellSchedule()
            {
                scheduleID = BellID,
                iday = 0,
                itime = 0,
                iduration= 0,
                onbell=false,
                onbuzzer=false
               
            };
            return bellSched;
        }

        private BellScheduleMap AssignBellScheduleMap(BellSchedule bs)
        {
            Log.Info("AssignBellScheduleMap");
            BellScheduleMap bsMap = new BellScheduleMap()
            {
                BellSchedID = bs.scheduleID,
                Day = bs.iday,
                Time=bs.itime,
                Duration= bs.iduration,
                Buzzer = bs.onbuzzer,
                Bell = bs.onbell
            };
           return bsMap;
        }

        public void BellScheduleCleanSync(int bsID, string terminalID, syncType stype)
        {
            // A single UTC timestamp is taken so that the unsync and clean calls both use the same
            // cut-off.
            DateTime lastsync = DateTime.Now.ToUniversalTime();
            Log.Info(String.Format("userid :{0} terminalid: {1} ", bsID, terminalID));
            // The service syncType is cast straight to the core SyncType, which works only while
            // both enums keep the same numeric values.
            m_bellsched.BellScheduleUnsync((AccessManagerCore.SyncType)stype, terminalID, bsID, lastsync);
            m_bellsched.CleanBellScheduleSync((AccessManagerCore.SyncType)stype, terminalID, lastsync);
        }

        /// <summary>
        /// Writes into a writer owned by the caller and neither flushes nor closes it; when the
        /// terminal has no schedules nothing is written, not even the delete statement.
        /// </summary>
        public void BellSchedule2SQLite(string terminalID, StreamWriter sw)
        {
            IList<BellScheduleMap> blist = null;
            try
            {
                blist = m_bellsched.RetrieveAllbyTerminal(terminalID);
                if (blist.Count > 0)
                {
                    //build sql here
                    string cmd = String.Format("delete from db_bellschedule_t; \n");
                    sw.Write(cmd);
                    foreach (BellScheduleMap bs in blist)
                    {
                        // The terminalID column is always written as '-1', whatever the argument
                        // is, and bool fields format as True or False.
                        cmd = String.Format("INSERT INTO DB_BELLSCHEDULE_T (ScheduleID, terminalID, Day, Time, Duration, OnBell, OnBuzzer) " +
                            "VALUES({0}, '{1}', {2}, {3}, {4}, {5}, {6});\n", bs.BellSchedID, "-1", bs.Day, bs.Time, bs.Duration, bs.Bell, bs.Buzzer);
                        sw.Write(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("BellSchedule2SQLite:" + ex.ToString());
                // Rethrows after logging, so the caller still gets the failure with its original
                // stack.
                throw;
            }
            finally
            {
                    
            }
        }
    }
}
