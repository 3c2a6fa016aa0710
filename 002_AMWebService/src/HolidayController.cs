/*
 * Turns holiday records and their per-terminal sync rows into the shapes the web service sends and
 * receives, with all storage going through the one HolidayDAO built from the session's factory.
 * Added holidays are mapped and saved for a terminal, and pending changes are handed out per sync
 * type. Each pending sync row is removed as soon as it has been read, so a change reaches a
 * terminal only once. A separate path writes every stored holiday as an SQL script for a
 * terminal's SQLite database.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.IO;
using log4net;

using AccessManagerCore;
using NHibernate;
using NHibernate.Linq;

namespace AMWebService
{
    public class HolidayController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in the constructor and released in Dispose; every public method depends on it.
        /// </summary>
        HolidayDAO m_hday;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_hday.Dispose();
            }
        }

        public HolidayController(nHibernateSession nSession)
        {
            m_hday = new HolidayDAO(nSession.SessionFactory);
        }

        public void AddHoliday(Holiday hday, string terminalID)
        {
            Log.Info("Add Holiday");

            // The holiday ID is settled here, before the save, so a new ID is generated even if
            // the save then fails.
            HolidayMap hdayMap = AssignHolidayMap(hday);

            try
            {
                Log.Info("save...");
                m_hday.Save(hdayMap, terminalID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
        }

        /// <summary>
        /// Returns null when there are no pending rows, or when lastsync is none of the three
        /// holiday sync types, because the list then stays empty.
        /// </summary>
        public Holiday[] GetHoliday(string terminalID, syncType lastsync)
        {
            IList<HolidaySyncMap> hday_list = new List<HolidaySyncMap>();
            Holiday[] hdayArray = null;

            switch (lastsync)
            {
                case syncType.HOLIDAYSADD:
                    Log.Info("GetHoliday - ADD");
                    hday_list = m_hday.getHolidaySync("NEW", terminalID);
                    break;
                case syncType.HOLIDAYSUPDATE:
                    Log.Info("GetHoliday - UPDATE");
                    hday_list = m_hday.getHolidaySync("UPDATE", terminalID);
                    break;
                case syncType.HOLIDAYSDELETE:
                    Log.Info("GetHoliday - DELETE");
                    hday_list = m_hday.getHolidaySync("DELETE", terminalID);
                    break;
            }

            Log.Info(string.Format("Holiday SyncListCount: {0} ", hday_list.Count));

            // Each sync row is deleted right after it is copied, so calling this again for the
            // same terminal and type returns only rows added since.
            if (hday_list.Count > 0)
            {
                int i = 0;

                //send only the IDs of deleted holidays
                if (lastsync == syncType.HOLIDAYSDELETE)
                {
                    // Deleted holidays go out as an ID with zero day, month and year and an empty
                    // description, because the holiday record no longer needs to be read.
                    hdayArray = new Holiday[hday_list.Count];
                    foreach (HolidaySyncMap item in hday_list)
                    {
                        HolidaySyncMap hday_sync = (HolidaySyncMap)item;

                        hdayArray[i] = new Holiday();
                        hdayArray[i].id = hday_sync.holidayID;

                        hdayArray[i].day = 0;
                        hdayArray[i].month = 0;
                        hdayArray[i].year = 0;
                        hdayArray[i].description = "";
                        //remove sync
                        m_hday.RemoveHolidaySync(hday_sync.ID);
                        i++;
                    }

                }
                else
                {
                    //send the holidays that were added or updated
                    hdayArray = new Holiday[hday_list.Count];
                    foreach (HolidaySyncMap item in hday_list)
                    {
                        HolidaySyncMap hday_sync = (HolidaySyncMap)item;
                        Log.Info(string.Format("hid : {0}", hday_sync.holidayID));
                        HolidayMap tmpholiday = m_hday.getHoliday(hday_sync.holidayID);

                        if (tmpholiday != null)
                            hdayArray[i] = AssignHoliday(m_hday.getHoliday(hday_sync.holidayID));
                        else
                            Log.Error("No Holidays found for syncing");

                        //remove sync
                        m_hday.RemoveHolidaySync(hday_sync.ID);
                        i++;
                    }
                }
            }
            return hdayArray;
        }

        private Holiday AssignHoliday(HolidayMap hdayMap)
        {
            Log.Info("AssignHoliday");
            Holiday hday = new Holiday();
            hday.id = hdayMap.holidayID;
            hday.day = hdayMap.day;
            hday.month = hdayMap.mon;
            hday.year = hdayMap.year;
            hday.description = hdayMap.descriptions;

            return hday;
        }

        /// <summary>
        /// A negative incoming ID marks a new holiday: for example id -1 gets a fresh ID from
        /// GenerateID, while id 0 or 12 is kept as given.
        /// </summary>
        private HolidayMap AssignHolidayMap(Holiday hday)
        {
            Log.Info("AssignHolidayMap");
            HolidayMap hdayMap = new HolidayMap();
            if (hday.id < 0)
            {
                hdayMap.holidayID = m_hday.GenerateID();
            }
            else
            {
                hdayMap.holidayID = hday.id;
            }


            hdayMap.day = hday.day;
            hdayMap.mon = hday.month;
            hdayMap.year = hday.year;
            hdayMap.descriptions = hday.description;


            return hdayMap;
        }

        /// <summary>
        /// Hands out one pending delete per call: the first row's sync entry is removed and its
        /// holiday ID returned, and -1 means nothing is pending.
        /// </summary>
        public int GetDeletedHolidaySync(string terminalID)
        {
            Log.Info("getDeletedHolidaySync");
            IList<HolidaySyncMap> hday_sync_list = m_hday.getHolidaySync("DELETE", terminalID);

            Log.Info(string.Format("hday_sync_list : {0}", hday_sync_list.Count));

            if (hday_sync_list.Count > 0)
            {
                m_hday.RemoveHolidaySync(hday_sync_list[0].ID);
                return hday_sync_list[0].holidayID;
            }


            return -1;
        }

        /// <summary>
        /// The enum is cast by its numeric value, so syncType and AccessManagerCore.SyncType must
        /// keep matching numbers.
        /// </summary>
        public void HolidayCleanSync(int hdayID, string terminalID, syncType stype )
        {
            // The time is taken once so that both DAO calls use the same UTC timestamp.
            DateTime time = System.DateTime.Now.ToUniversalTime();
            Log.Info(string.Format("holiday id :{0} terminalid: {1} ", hdayID, terminalID ));
             m_hday.HolidayUnsync((AccessManagerCore.SyncType)stype, terminalID, hdayID, time);
            m_hday.CleanHolidaySync((AccessManagerCore.SyncType)stype, terminalID, time);
        }

        public void DumpHoliday2SQLite(string terminalID, StreamWriter sw)
        {
                // This call is outside the try, so a failure while reading holidays reaches the
                // caller, while write failures below are only logged.
                IList<HolidayMap> hday_list = m_hday.RetrieveAll();

                try
                {
                    // delete existing holidays in sqlite for this terminal
                    string data = string.Format("delete from db_holiday_t; \n");
                    sw.Write(data);

                    // delete existing holidays in sqlite for this terminal
                    data = string.Format("delete from db_holiday_t2; \n");
                    sw.Write(data);

                    if (hday_list.Count > 0)
                    {
                        foreach (HolidayMap hdayitem in hday_list)
                        {
             // Single quotes in the description are doubled for SQL, so "New Year's" is written as
             // 'New Year''s', and a null description becomes ''.
             data = string.Format("insert into db_holiday_t2(id, day, month, year, description) values({0}, {1}, {2}, {3}, '{4}');\n"
                                , hdayitem.holidayID, hdayitem.day, hdayitem.mon, hdayitem.year, (hdayitem.descriptions ?? "").Replace("'", "''"));
                            sw.Write(data);

                            // The second table gets only the date, with no ID or description.
                            data = string.Format("insert into db_holiday_t(day, month, year) values({0}, {1}, {2});\n"
                                , hdayitem.day, hdayitem.mon, hdayitem.year);
                            sw.Write(data);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Because the error is logged and not rethrown, the caller may be left with a
                    // partly written script.
                    Log.Error("DumpHoliday2SQLite:" + ex.ToString());
                }
        }

    }
}
