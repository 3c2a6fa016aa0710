/*
 * Builds one access right for a group from its per-day GroupRightsMap rows and turns it back into
 * rows, holding the timing as eight TimeSchedule objects, one per weekday and one for holiday. The
 * constructor takes the shared values from the first row and loads each row's TimePattern into the
 * schedule named by its WeekDay. UpdateGroupRightsMapProps writes the current schedules, terminal
 * and quick-access flag onto rows that already exist, while newGroupRightsMap creates fresh rows
 * for one day or for all eight. WeekDay text is the DAY_OF_WEEK member name in both directions, so
 * generated rows can be read in again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessManagerCore;

namespace DRADEREX.API
{
    public class AccessRight
    {
        /// <summary>
        /// Values shared by every day of the right. New rows receive all five; the update methods
        /// rewrite only terminal and quick-access on existing rows and leave the IDs and name as
        /// they were.
        /// </summary>
        private int _GroupID;
        private string _TerminalID;
        private bool _QuickAccess;
        private string _AccessRightName;

        private int _AccessID;

        //time-schedule wise rights
        //let each day's schedule for each door group is handled seperately
        private TimeSchedule _Mon_Schedule = new TimeSchedule();
        /// <summary>
        /// Each schedule is created up front, so a day with no row still has an object, with every
        /// slot at the enum's default value, and still yields a full pattern when rows are
        /// generated.
        /// </summary>
        private TimeSchedule _Tue_Schedule = new TimeSchedule();
        private TimeSchedule _Wed_Schedule = new TimeSchedule();
        private TimeSchedule _Thu_Schedule = new TimeSchedule();
        private TimeSchedule _Fri_Schedule = new TimeSchedule();
        private TimeSchedule _Sat_Schedule = new TimeSchedule();
        private TimeSchedule _Sun_Schedule = new TimeSchedule();
        //for holiday
        private TimeSchedule _Hol_Schedule = new TimeSchedule();

        /// <summary>
        /// An empty list leaves the shared fields at 0, null and false and every schedule at its
        /// defaults, with no exception; a null list throws when Count is read.
        /// </summary>
        public AccessRight(List<GroupRightsMap> pRights)
        {
            //access right is defined by quick-access, terminal-id, timepattern, weekday
            //for given group name
            //set the permanent elements
            if (pRights.Count >= 1)
            {
                // Only the first row supplies the shared values; later rows with a different
                // GroupID, terminal or name contribute only their time patterns.
                _AccessID = pRights[0].AccessID;
                _GroupID = pRights[0].GroupID;
                _TerminalID = pRights[0].TerminalSN;
                _QuickAccess = pRights[0].QuickAccess;
                _AccessRightName = pRights[0].AccessRightName;
            }

            //now set the indvidual group rights
            foreach (GroupRightsMap rmap in pRights)
            {
                // Enum.IsDefined with a string matches member names exactly and case-sensitively,
                // so "MONDAY" reaches the parse while "Monday" or any other text is skipped
                // without error; a null WeekDay makes IsDefined throw.
                if (!Enum.IsDefined(typeof(DAY_OF_WEEK), rmap.WeekDay))
                {
                    continue;
                }

                // Case is ignored here, but the check above has already limited the input to exact
                // names.
                DAY_OF_WEEK day = (DAY_OF_WEEK)Enum.Parse(typeof(DAY_OF_WEEK), rmap.WeekDay, true);
                // Two rows for the same day both apply in list order: the later one overwrites
                // only the slots its pattern covers, e.g. a 4-character second pattern resets
                // slots 0 to 3 and leaves 4 to 47 from the first.
                switch (day)
                {
                    case DAY_OF_WEEK.SUNDAY:
                        {
                            _Sun_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.MONDAY:
                        {
                            _Mon_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.TUESDAY:
                        {
                            _Tue_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.WEDNESDAY:
                        {
                            _Wed_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.THURSDAY:
                        {
                            _Thu_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.FRIDAY:
                        {
                            _Fri_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.SATURDAY:
                        {
                            _Sat_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    case DAY_OF_WEEK.HOLIDAY:
                        {
                            _Hol_Schedule.convertToTimeSchedule(rmap.TimePattern);
                            break;
                        }
                    // Reached only for a DAY_OF_WEEK value without a case above; continue simply
                    // moves on to the next row.
                    default:
                        {
                            continue;
                        }
                }
            }
        }

        public int AccessID 
        {
            get { return _AccessID; }
            set { _AccessID = value; }
        }

        public int GroupID
        {
            get { return _GroupID; }
            set { _GroupID = value; }
        }

        public string TerminalID
        {
            get { return _TerminalID; }
            set { _TerminalID = value; }
        }

        public bool QuickAccess
        {
            get { return _QuickAccess; }
            set { _QuickAccess = value; }
        }

        public string AccessRightName
        {
            get { return _AccessRightName; }
            set { _AccessRightName = value; }
        }

        /// <summary>
        /// Setters replace the whole schedule object; assigning null here makes the conversion and
        /// pattern calls below throw when that day is processed.
        /// </summary>
        public TimeSchedule Mon_Schedule
        {
            get { return _Mon_Schedule; }
            set { _Mon_Schedule = value; }
        }

        public TimeSchedule Tue_Schedule
        {
            get { return _Tue_Schedule; }
            set { _Tue_Schedule = value; }
        }
        public TimeSchedule Wed_Schedule
        {
            get { return _Wed_Schedule; }
            set { _Wed_Schedule = value; }
        }

        public TimeSchedule Thu_Schedule
        {
            get { return _Thu_Schedule; }
            set { _Thu_Schedule = value; }
        }

        public TimeSchedule Fri_Schedule
        {
            get { return _Fri_Schedule; }
            set { _Fri_Schedule = value; }
        }

        public TimeSchedule Sat_Schedule
        {
            get { return _Sat_Schedule; }
            set { _Sat_Schedule = value; }
        }

        public TimeSchedule Sun_Schedule
        {
            get { return _Sun_Schedule; }
            set { _Sun_Schedule = value; }
        }

        public TimeSchedule Hol_Schedule
        {
            get { return _Hol_Schedule; }
            set { _Hol_Schedule = value; }
        }

        //Sync accesright-properties to the poco-object
        //this makes it easy to save any update in the rights
        public void UpdateGroupRightsMapProps(ref GroupAccessRights pGrpRight)
        {
            // Rows bundled with another group are left untouched; the comparison reads
            // pGrpRight.group, so it and access_rights must be non-null.
            if (pGrpRight.group.GroupID != GroupID)
            {
                return;
            }

            // Count() is the LINQ extension over the array and equals its length; every row is
            // changed in place, so the caller's array sees the new values.
            for (int i = 0; i < pGrpRight.access_rights.Count(); i++)
            {
                string day = pGrpRight.access_rights[i].WeekDay;
                // Parse ignores case, so "monday" and "MONDAY" both work, but a WeekDay that is
                // not a member name throws ArgumentException and ends the loop with earlier rows
                // already changed.
                DAY_OF_WEEK wk = (DAY_OF_WEEK)Enum.Parse(typeof(DAY_OF_WEEK), day, true);
                // Terminal and quick-access are written before the switch, so they are set even
                // for a day that falls to the default case.
                pGrpRight.access_rights[i].QuickAccess = _QuickAccess;
                pGrpRight.access_rights[i].TerminalSN = _TerminalID;
                // The row's TimePattern is regenerated from the matching schedule, e.g. a row
                // whose WeekDay is "FRIDAY" gets _Fri_Schedule's string of 48 slot values.
                switch (wk)
                {
                    case DAY_OF_WEEK.MONDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Mon_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.TUESDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Tue_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.WEDNESDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Wed_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.THURSDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Thu_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.FRIDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Fri_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.SATURDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Sat_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.SUNDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Sun_Schedule.TimepatternString();
                            break;
                        }
                    case DAY_OF_WEEK.HOLIDAY:
                        {
                            pGrpRight.access_rights[i].TimePattern = _Hol_Schedule.TimepatternString();
                            break;
                        }
                    default:
                        {
                            continue;
                        }
                }
            }
        }

        /// <summary>
        /// Single-row form of the method above, without the GroupID check; the row's AccessID,
        /// GroupID, name and WeekDay stay as they are.
        /// </summary>
        public void UpdateGroupRightsMapProps(ref GroupRightsMap pRightsMap)
        {
            // The parse runs before any assignment, so an unknown WeekDay throws with the row
            // still unchanged.
            DAY_OF_WEEK wk = (DAY_OF_WEEK)Enum.Parse(typeof(DAY_OF_WEEK), pRightsMap.WeekDay, true);
            pRightsMap.QuickAccess = _QuickAccess;
            pRightsMap.TerminalSN = _TerminalID;
            switch (wk)
            {
                case DAY_OF_WEEK.MONDAY:
                    {
                        pRightsMap.TimePattern = _Mon_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.TUESDAY:
                    {
                        pRightsMap.TimePattern = _Tue_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.WEDNESDAY:
                    {
                        pRightsMap.TimePattern = _Wed_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.THURSDAY:
                    {
                        pRightsMap.TimePattern = _Thu_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.FRIDAY:
                    {
                        pRightsMap.TimePattern = _Fri_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.SATURDAY:
                    {
                        pRightsMap.TimePattern = _Sat_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.SUNDAY:
                    {
                        pRightsMap.TimePattern = _Sun_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.HOLIDAY:
                    {
                        pRightsMap.TimePattern = _Hol_Schedule.TimepatternString();
                        break;
                    }
                // A day without a case returns after terminal and quick-access are already set,
                // leaving TimePattern as it was.
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// One new row for the given day, filled from the current shared values and that day's
        /// schedule.
        /// </summary>
        public GroupRightsMap newGroupRightsMap(DAY_OF_WEEK pWeekDay)
        {
            return _generateGroupRightsMap(pWeekDay);
        }

        /// <summary>
        /// Eight rows in a fixed order, Sunday to Saturday and then holiday; each is a separate
        /// object, so editing one affects neither the others nor this right.
        /// </summary>
        public GroupRightsMap[] newGroupRightsMap()
        {
            List<GroupRightsMap> grs = new List<GroupRightsMap>()
                                                     {
                                                         _generateGroupRightsMap(DAY_OF_WEEK.SUNDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.MONDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.TUESDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.WEDNESDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.THURSDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.FRIDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.SATURDAY),
                                                         _generateGroupRightsMap(DAY_OF_WEEK.HOLIDAY)
                                                     };
            return grs.ToArray();
        }

        /// <summary>
        /// One row of this right for the given day. ID is not set here: the database assigns it.
        /// </summary>
        private GroupRightsMap _generateGroupRightsMap(DAY_OF_WEEK pWeekDay)
        {
            GroupRightsMap grMap = new GroupRightsMap();
            grMap.GroupID = _GroupID; ;
            grMap.AccessID = _AccessID;
            // ToString gives the enum member name, e.g. "HOLIDAY", the exact spelling the
            // constructor's IsDefined check accepts, so these rows can be loaded into an
            // AccessRight again.
            grMap.WeekDay = pWeekDay.ToString();
            grMap.AccessRightName = _AccessRightName;
            grMap.QuickAccess = _QuickAccess;
            grMap.TerminalSN = _TerminalID;
            // Picks the pattern of the requested day; a value without a case leaves TimePattern
            // null.
            switch (pWeekDay)
            {
                case DAY_OF_WEEK.MONDAY:
                    {
                        grMap.TimePattern = _Mon_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.TUESDAY:
                    {
                        grMap.TimePattern = _Tue_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.WEDNESDAY:
                    {
                        grMap.TimePattern = _Wed_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.THURSDAY:
                    {
                        grMap.TimePattern = _Thu_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.FRIDAY:
                    {
                        grMap.TimePattern = _Fri_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.SATURDAY:
                    {
                        grMap.TimePattern = _Sat_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.SUNDAY:
                    {
                        grMap.TimePattern = _Sun_Schedule.TimepatternString();
                        break;
                    }
                case DAY_OF_WEEK.HOLIDAY:
                    {
                        grMap.TimePattern = _Hol_Schedule.TimepatternString();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return grMap;
        }
    }
}
