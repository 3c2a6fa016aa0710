/*
 * Translates groups and their per-weekday access rights between the terminal-facing
 * Group/AccessRight shapes and the GroupMap/GroupRightsMap records stored through GroupDAO, and
 * serves a terminal's pending group sync queues. Inbound, AssignGroupsMap flattens each access
 * right into rows, one per time spec, at slot x*8+i. Outbound, AssignGroups regroups stored rows
 * eight at a time back into access rights. GetGroups, GetDeletedGroupSync and
 * GetDeletedGroupRights read sync entries of one type for a terminal, remove or unsync handled
 * entries, and reset sync state when nothing is pending. DumpGroups2SQLite writes SQL that
 * rebuilds a terminal's group and role tables, first creating default-group rights if group 0 has
 * none for that terminal.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using AccessManagerCore;
using System.Net.NetworkInformation;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace AMWebService
{
    public class GroupsController : BaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sole data access object for this controller; it is created in the constructor from the
        /// session's factory and disposed in Dispose(true), so no method should run after disposal.
        /// </summary>
        private GroupDAO m_grp;

        /// <summary>
        /// The position in this array is the mapping: 0..6 are SUNDAY..SATURDAY and 7 is HOLIDAY.
        /// AssignGroups casts a found index to Weekday, and AssignGroupsMap indexes this array with
        /// a Weekday value, so the code relies on the Weekday values lining up with these
        /// positions.
        /// </summary>
        public String[] wkday = new String[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" , "HOLIDAY"};

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_grp.Dispose();
			}
		}
        public GroupsController(nHibernateSession nSession)
		{
			m_grp = new GroupDAO(nSession.SessionFactory);
		}

        /// <summary>
        /// Saves the group for the given terminal first, then its flattened access-right rows. A
        /// null or empty rights array saves the group alone, and any exception from the DAO reaches
        /// the caller.
        /// </summary>
        public void AddGroups(Group grp, String terminalID)
        {
            GroupAccessRights grpacr = AssignGroupsMap(grp);
            GroupMap grpMap = grpacr.group;
            

            try
            {
                m_grp.Save(grpMap, terminalID);

                if (grpacr.access_rights != null)
                {
                    Log.Info(String.Format("access right count: {0} ", grpacr.access_rights.Length));
                    if (grpacr.access_rights.Length > 0) //possible no rights
                    {
                        m_grp.SaveAccessRights(grpacr.access_rights);
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when nothing is queued. Any lastsync other than
        /// GROUPSADD or GROUPSUPDATE leaves the list empty and takes that branch too.
        /// </summary>
        public Group[] GetGroups(String terminalID, syncType lastsync)
        {
            IList<GroupSyncMap> grp_sync_list = new List<GroupSyncMap>(); // assign empty list of terminal sync to the list
            Group[] allgrp = null;

            switch (lastsync) // determine what type of sync the terminal is
            {
                case syncType.GROUPSADD: // assign all newly added Groups to the list
                    grp_sync_list = m_grp.getGroupSync("NEW", terminalID);
                    break;
                case syncType.GROUPSUPDATE: // assign all updated Groups to the list
                    grp_sync_list = m_grp.getGroupSync("UPDATE", terminalID);
                    break;
            }

            Log.Info(String.Format("grp_sync_list count: {0} ", grp_sync_list.Count));
            if (grp_sync_list.Count > 0) // check if sync list is not empty
            {
                // The array is sized to the queue, so an entry whose group is missing leaves a
                // null slot at its index, and that entry stays in the queue.
                allgrp = new Group[grp_sync_list.Count];
                GroupMap grpmap;
                int IndexCount = 0;

                for (IndexCount = 0; IndexCount < grp_sync_list.Count; IndexCount++)
                {
                    grpmap = m_grp.getGroups(grp_sync_list[IndexCount].GroupID); // check if the Group in the sync list was added to the AM database already
                    if (grpmap != null) // condition if the Group inside the sync list was already added to the AM database
                    {
                        allgrp[IndexCount] = AssignGroups(m_grp.getGroups(grp_sync_list[IndexCount].GroupID), terminalID); // add the Group info from the sync list to the list sent to the terminal
                        m_grp.RemoveGroupSync(grp_sync_list[IndexCount].ID); // single sync complete, remove the Group from the sync_group list
                    }
                    else
                    {
                        Log.Error("No groups found for syncing"); // error or the case that the Group wasn't added to the database yet
                    }
                }
            }
            else
            {
                Log.Error("No groups found for syncing");
                // syncType is cast straight to AccessManagerCore.SyncType, so the two enums are
                // expected to share numeric values.
                m_grp.CleanGroupSync((AccessManagerCore.SyncType)lastsync, terminalID); // move back all the Groups tagged 'SYNCED' and set them back to 'NOT SYNCED' in order for the terminal to sync again 
            }

            return allgrp; // return the information to the terminal
        }

        /// <summary>
        /// Hands out one deleted group per call: it takes the first DELETE entry, removes it and
        /// returns its GroupID. Draining the queue therefore takes one call per entry. The call
        /// that finds none returns -1 and resets the GROUPS_DELETE sync state for the terminal.
        /// </summary>
        public int GetDeletedGroupSync(String terminalID)
        {
                Log.Debug(String.Format("getDeletedGroupSync"));
                IList<GroupSyncMap> dsync_list = m_grp.getGroupSync("DELETE", terminalID);

                if (dsync_list.Count > 0) // check terminal if there is a deleted groups to sync
                {
                    Log.Debug(String.Format("dsync_list : {0}", dsync_list.Count));
                    m_grp.RemoveGroupSync(dsync_list[0].ID); //remove the deleted Group from the sync list
                    return dsync_list[0].GroupID; // return the deleted Group ID back to the terminal
                }
                else
                {
                    Log.Error("No groups found for syncing"); // error or possible case that there was no deleted groups to retrieve
                    m_grp.CleanGroupSync(AccessManagerCore.SyncType.GROUPS_DELETE, terminalID); // move back all the Groups tagged 'SYNCED' and set them back to 'NOT SYNCED' in order for the terminal to sync again 
                    return -1;
                }
        }

        /// <summary>
        /// Handles one DELETE_RIGHTS entry per call in the same way, returning -1 in both outputs
        /// when none remain. The entry is not removed by ID here; GroupsRightsCleanSync unsyncs it
        /// by access ID, group and type, and then cleans the sync table.
        /// </summary>
        public void GetDeletedGroupRights(String terminalID, out int groupID, out int accessID) 
        {
            Log.Info(String.Format("getDeletedGroupSync"));
            IList<GroupSyncMap> dsync_list = m_grp.getGroupSync("DELETE_RIGHTS", terminalID);

            Log.Info(String.Format("dsync_list : {0}", dsync_list.Count));
            if(dsync_list.Count > 0) // check terminal if there is a deleted group rights to sync
            {
                groupID = dsync_list[0].GroupID;
                accessID = dsync_list[0].AccessID;

                // clean sync table
                GroupsRightsCleanSync(accessID, groupID, terminalID, syncType.GROUPSRIGHTDELETE);
            }
            else
            {
                groupID = -1;
                accessID = -1;
            }
        }

        /// <summary>
        /// Rebuilds the terminal shape from stored rows taken as blocks of eight per access right.
        /// For example, 16 rows give two access rights, with rows 0-7 filling the first and rows
        /// 8-15 the second. Every row in a block writes the same accessID, quickAccess and
        /// terminalSN, so the block's last row sets them. Each row's TimePattern and weekday go
        /// into timeSpec[x].
        /// </summary>
        private Group AssignGroups(GroupMap grpMap, String terminalID)
        {
            Log.Info(String.Format("AssignGroups"));
            Group grp = new Group();

            grp.groupID = grpMap.GroupID;
            grp.departmentID = grpMap.DepartmentMap.DepartmentID;
            grp.groupName = grpMap.GroupName;
            Log.Info(String.Format("group id: {0}", grp.groupID));


            IList<GroupRightsMap> accessRights = m_grp.getGroupRights(grp.groupID, terminalID);
            int count = accessRights.Count;
            Log.Info(String.Format("count: {0}", count));

            if (count > 0)
            {
                int i = 0;
                // Integer division: with 19 rows, count_x is 2 and the last 3 rows are not
                // converted.
                int count_x = count / 8;
                grp.accessRight = new AccessRight[count_x];
                Log.Info(String.Format("count x: {0}", count_x));
                for (int z = 0; z < count_x; z++)
                {
                    grp.accessRight[z] = new AccessRight();
                    grp.accessRight[z].timeSpec = new Timespec[8];

                    i = z * 8;
                    for (int x = 0; x < 8; x++)
                    {
                        Log.Info(String.Format("aid: {0} qkacess: {1} tsn: {2}", accessRights[i + x].AccessID, accessRights[i + x].QuickAccess, accessRights[i + x].TerminalSN));
                        grp.accessRight[z].accessID = accessRights[i + x].AccessID;
                        grp.accessRight[z].quickAccess = accessRights[i + x].QuickAccess;
                        grp.accessRight[z].terminalSN = accessRights[i + x].TerminalSN;
                        grp.accessRight[z].timeSpec[x] = new Timespec();
                        Log.Info(String.Format("timespec"));
                        Log.Info(String.Format("tm :{0} wkday {1}", accessRights[i + x].TimePattern, accessRights[i + x].WeekDay));
                        grp.accessRight[z].timeSpec[x].timePattern = accessRights[i + x].TimePattern;
                        grp.accessRight[z].timeSpec[x].weekday = new Weekday[1];
                        grp.accessRight[z].timeSpec[x].weekday[0] = Weekday.SUNDAY;

                        // This replaces the SUNDAY placeholder with the row's day. The stored
                        // name's index in wkday becomes the Weekday value, e.g. 'TUESDAY' gives 2.
                        // The match is case-sensitive, and a name not in wkday gives -1.
                        grp.accessRight[z].timeSpec[x].weekday[0] = (Weekday)Array.IndexOf(wkday, accessRights[i + x].WeekDay);

                    }

                }
            }
            else
            {
                // The terminal receives null rather than an empty array when the group has no
                // rights on this terminal.
                grp.accessRight = null;
            }

            return grp;
        }

        /// <summary>
        /// Each time spec becomes one GroupRightsMap carrying its right's access ID, quick access
        /// flag and terminal serial number. The array has count*8 slots; e.g. right 1's third spec
        /// lands at index 10, and slots past a right's last time spec stay null. access_rights is
        /// left unset when accessRight is null or empty.
        /// </summary>
        private GroupAccessRights AssignGroupsMap(Group grp) // Transfer the Group information sent by the terminal to the list
		{
			Log.Info(String.Format("AssignGroupsMap"));
			GroupAccessRights grpacr = new GroupAccessRights();
			GroupMap grpMap = new GroupMap();

			grpMap.GroupID = grp.groupID;
			DepartmentMap dpm = new DepartmentMap();
			dpm.DepartmentID = grp.departmentID;
			grpMap.DepartmentMap = dpm;
			grpMap.GroupName = grp.groupName;

            


			if(grp.accessRight != null)
			{
                Log.Info(String.Format("AssignGroups AccessRights Count: {0} ", grp.accessRight.Length));
				int count = grp.accessRight.Length;
								
                if (count > 0)
                {
                    Log.Info(String.Format("AssignGroups: {0} ", count));
                    GroupRightsMap[] accessRights = new GroupRightsMap[count * 8];

					for(int x = 0;x < count;x++ )
					{
						for(int i = 0;i < grp.accessRight[x].timeSpec.Length ; i++)
						{
							accessRights[x * 8 + i] = new GroupRightsMap();
                            accessRights[x * 8 + i].AccessID = grp.accessRight[x].accessID;
                            accessRights[x * 8 + i].GroupID = grp.groupID;
                            accessRights[x * 8 + i].QuickAccess = grp.accessRight[x].quickAccess;
                            accessRights[x * 8 + i].TerminalSN = grp.accessRight[x].terminalSN;
                            accessRights[x * 8 + i].TimePattern = grp.accessRight[x].timeSpec[i].timePattern;
                            // Only the first weekday of each time spec is kept, stored as its
                            // wkday name, e.g. Weekday value 7 gives 'HOLIDAY'.
                            accessRights[x * 8 + i].WeekDay = wkday[(int)grp.accessRight[x].timeSpec[i].weekday[0]];

						}
					}

					grpacr.access_rights = accessRights;
				}
			} 

			grpacr.group = grpMap;

			return grpacr;
		}
        public void AddDefaultAccessGroupRights(String terminalID) // automatically transfer all the access rights of the DEFAULT group from the AM server to the terminal
        {
            GroupAccessRights grpdf = new GroupAccessRights();
            // Group ID 0 is the default group, here and in DumpGroups2SQLite.
            GroupMap defgrp = m_grp.getGroups(0);

            // One row per wkday entry, HOLIDAY included, all under access ID 0 with quick access
            // on. The pattern is 48 '1' characters, the length GetDayRole reads, and
            // AccessRightName is the terminal ID followed by '-0'.
            GroupRightsMap[] new_groupRights = new GroupRightsMap[8];

            for (int y = 0; y < 8; y++)
            {
                new_groupRights[y] = new GroupRightsMap();
                new_groupRights[y].AccessID = 0;
                new_groupRights[y].GroupID = defgrp.GroupID;
                new_groupRights[y].QuickAccess = true;
                new_groupRights[y].TerminalSN = terminalID;
                new_groupRights[y].TimePattern = "111111111111111111111111111111111111111111111111";
                new_groupRights[y].WeekDay = wkday[y];
                new_groupRights[y].GroupMap = defgrp;
                new_groupRights[y].AccessRightName = terminalID + "-0";
            }

            grpdf.access_rights = new_groupRights;
            grpdf.group = defgrp;

            m_grp.AddDefaultGroupAccessRights(grpdf);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal. Null passes
        /// through, and string.Format then writes it as empty text.
        /// </summary>
        private static String SqlEscape(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes a SQL script to sw rather than running it. The script fills DB_JOB_FUNC_T with
        /// every group, then DB_ROLE_T with this terminal's rights, and then sets each group's
        /// RoleString with an UPDATE. Each table's DELETE is written before its inserts. Errors are
        /// logged and rethrown.
        /// </summary>
        public void DumpGroups2SQLite(String terminalID, StreamWriter sw)
        {
            try // try catch for checking what errors may occur
            {
                //Lets dump the groups first
                IList<GroupMap> grp_list = m_grp.RetrieveAll();

                String sqlstmt = String.Format("DELETE FROM DB_JOB_FUNC_T;\n");

                sw.Write(sqlstmt);

                // Rows get ';0;' as RoleString until the first group with a non-zero ID is met.
                // The UPDATE statements written later replace RoleString for groups that have
                // rights on this terminal.
                String tmpFace = ";0;";

                foreach (GroupMap grp in grp_list)
                {
                    if (grp.GroupID != 0)
                    {
                       tmpFace = "";
                    }
                    
                    sqlstmt = string.Format("INSERT INTO DB_JOB_FUNC_T (ID, Name, RoleString, DepartmentID) VALUES({0}, '{1}', '{2}', {3});\n", grp.GroupID, SqlEscape(grp.GroupName), tmpFace, grp.DepartmentMap.DepartmentID);
                    sw.Write(sqlstmt);
                }

                // If group 0 has no rights for this terminal, default rights are created in the
                // database. A single fixed role row with ID 0 is then written instead of reading
                // stored rights.
                IList<GroupRightsMap> new_grp_rights_list_check = m_grp.getGroupRights(0, terminalID);

                // check if the 'Default' group doesn't have any access rights assigned; to rule out possible errors where the default group was deleted by mistake
                if (new_grp_rights_list_check.Count == 0)
                {
                    AddDefaultAccessGroupRights(terminalID);

                    sqlstmt = String.Format("DELETE FROM DB_ROLE_T;\n");
                    sw.Write(sqlstmt);
                    sqlstmt = String.Format("INSERT INTO DB_ROLE_T(id, role, quickaccess, terminalID, roleName, roleDesc ) VALUES({0}, '{1}', '{2}', '{3}','Default','Default');\n",
                                0, "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF", "TRUE", SqlEscape(terminalID));
                    
                    sw.Write(sqlstmt);
                }
                else
                {
                    sqlstmt = String.Format("DELETE FROM DB_ROLE_T;\n");
                    sw.Write(sqlstmt);

                    // All of the terminal's rights are read here only to collect distinct group
                    // IDs. List.IndexOf keeps the order in which each ID is first seen.
                    IList<GroupRightsMap> grp_rights_list = m_grp.getGroupRights(terminalID);

                    List<int> grp_id_no_dup = new List<int>();

                    foreach (GroupRightsMap grp_rights in grp_rights_list)
                    {
                        if (grp_id_no_dup.IndexOf(grp_rights.GroupID) < 0)
                        {
                            grp_id_no_dup.Add(grp_rights.GroupID);
                        }
                    }

                    foreach (var grp_id in grp_id_no_dup)
                    {
                        GroupMap grp = m_grp.getGroups(grp_id);

                        // Rights are read again per group, and then per access ID below, so each
                        // role row covers one group and access ID pair.
                        IList<GroupRightsMap> new_grp_rights_list = m_grp.getGroupRights(grp.GroupID, terminalID);

                        List<int> a_id_no_dup = new List<int>();

                        foreach (GroupRightsMap grp_rights in new_grp_rights_list)
                        {
                            if (a_id_no_dup.IndexOf(grp_rights.AccessID) < 0)
                            {
                                a_id_no_dup.Add(grp_rights.AccessID);
                            }
                        }

                        String roleString = "";
                        // Each access ID gets one DB_ROLE_T row, and the group's RoleString
                        // collects the IDs as ';a;b;'. For example, access IDs 3 and 5 give
                        // ';3;5;', and a group with no IDs gets an empty string.
                        foreach (var a_id in a_id_no_dup)
                        {

                            // Keys are the row objects and values are day ranks 1-8, SUNDAY first.
                            // The LINQ query orders rows by rank, so the role's day blocks follow
                            // wkday order. Rows whose WeekDay is not one of the eight names,
                            // ignoring case, are left out.
                            var sorted_access_group_right = new Dictionary<GroupRightsMap, int>();

                            IList<GroupRightsMap> tmp_grp_rights_list = m_grp.getGroupRights(grp.GroupID, a_id, terminalID);
                            String dayRole = "";
                            String final_dayRole = "";

                            foreach (GroupRightsMap tmp_grp_rights in tmp_grp_rights_list)
                            {
                                if (tmp_grp_rights.WeekDay.ToUpper() == "SUNDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 1);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "MONDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 2);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "TUESDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 3);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "WEDNESDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 4);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "THURSDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 5);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "FRIDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 6);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "SATURDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 7);
                                else if (tmp_grp_rights.WeekDay.ToUpper() == "HOLIDAY")
                                    sorted_access_group_right.Add(tmp_grp_rights, 8);
                            }

                            var sortedGroupRightDict = from key in sorted_access_group_right.Keys
                                                       orderby sorted_access_group_right[key]
                                                       select key;

                            foreach (GroupRightsMap tmp_grp_rights in sortedGroupRightDict)
                            {
                                // Each day adds 12 hex characters, so a right with all eight days
                                // gives a 96-character role.
                                dayRole = GetDayRole(tmp_grp_rights.TimePattern);
                                final_dayRole += dayRole;
                            }

                            sqlstmt = String.Format("INSERT INTO DB_ROLE_T(id, role, quickaccess, terminalID, roleName, roleDesc ) VALUES({0}, '{1}', '{2}', '{3}',\'Default\',\'Default\');\n",
                                a_id, final_dayRole, tmp_grp_rights_list[0].QuickAccess ? "TRUE" : "FALSE", SqlEscape(terminalID));

                            sw.Write(sqlstmt);
                            roleString += String.Format(";{0}", a_id);
                        }

                        if (roleString != "") roleString += ";";
                        sqlstmt = String.Format("UPDATE DB_JOB_FUNC_T set RoleString='{0}' where ID = {1};\n", roleString, grp.GroupID);
                        sw.Write(sqlstmt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a partly written script is not sent as the package.
                Log.Error("DumpGroups2SQLite:" + ex.ToString());
                throw;
            }
        }

        public void GroupsCleanSync(int groupID, String terminalID, syncType stype) // clean groups sync table and check
        {                
            // The unsync and the cleanup share one UTC timestamp, taken once.
            DateTime tm = DateTime.Now.ToUniversalTime();

            m_grp.GroupUnsync((AccessManagerCore.SyncType)stype, terminalID, groupID, tm); // set the sync status back to 'NOT SYNCED' for the sync group <type> 

            m_grp.CleanGroupSync((AccessManagerCore.SyncType)stype, terminalID, tm); // clean stuck or unsynced entries in the TerminalSync table
        }

        public void GroupsRightsCleanSync(int accessid, int groupID, String terminalID, syncType stype) // clean group rights sync table and check
        {
            // As in GroupsCleanSync, one UTC timestamp is used for both DAO calls.
            DateTime tm = DateTime.Now.ToUniversalTime();

            m_grp.GroupRightsUnsync((AccessManagerCore.SyncType)stype, terminalID, accessid, groupID, tm); // set the sync status back to 'NOT SYNCED' for the sync group rights <type>

            m_grp.CleanGroupSync((AccessManagerCore.SyncType)stype, terminalID, tm); // clean stuck or unsynced entries in the TerminalSync table
        }
        /// <summary>
        /// Packs the first 48 characters of a time pattern into six bytes and returns them as 12
        /// uppercase hex digits. In each group of eight, the loop reads from the last character to
        /// the first while shifting left, so the group's first character becomes the lowest bit.
        /// For example, '10000000' gives 01, '00000001' gives 80, and all '1' gives FF. Any
        /// character other than '1' counts as 0, and a pattern shorter than 48 characters throws.
        /// </summary>
        private String GetDayRole(String tm_pattern)
        {
            int[] arr = new int[6];

            for (int x = 0; x < 6; x++)
            {
                arr[x] = 0;

                for (int i = 0; i < 8; i++)
                {
                    var index = (x + 1) * 8 - i - 1;
                    arr[x] = arr[x] << 1;
                    arr[x] |= tm_pattern[index] == '1' ? 1 : 0;
                }
            }

            String hex = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
            arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]);
            return hex;
        }

        public void CleanGroupSync(syncType stype, String terminalID, DateTime tm) // remove sync entries left
        {
            m_grp.CleanGroupSync((AccessManagerCore.SyncType)stype, terminalID, tm);
        }

        /// <summary>
        /// Marks every stored group with Sync_Status.NEW for this terminal, one DAO call per group.
        /// </summary>
        public void AddGroupSyncSlaveReg(String terminalID)
        {
            IList<GroupMap> grps = m_grp.RetrieveAll(); // get all information regarding the Group
            foreach (var g in grps)
            {
                m_grp.ManualGroupSyncToTerminal(g.GroupID, terminalID, Common.Sync_Status.NEW); // manually sync all Groups to the terminal after registration
            }
        }
        /// <summary>
        /// This overload takes no terminal ID. It saves the group only if its ID is not stored yet.
        /// The rights are saved only if no access right with the first row's AccessID and
        /// TerminalSN exists, so the whole batch is either saved or skipped together.
        /// </summary>
        public void AddGroups(Group grp)
        {
            GroupAccessRights grpacr = AssignGroupsMap(grp);
            GroupMap grpMap = grpacr.group;


            try
            {
                if (!m_grp.IsGroupIDExist(grp.groupID))
                {
                    m_grp.Save(grpMap);
                }

                if (grpacr.access_rights != null)
                {
                    // don't add duplicate group rights
                    bool isRightExist = m_grp.IsAccessRightExist(grpacr.access_rights[0].AccessID, grpacr.access_rights[0].TerminalSN);
                    if (!isRightExist)
                    {
                        Log.Info(String.Format("access right count: {0} ", grpacr.access_rights.Length));
                        if (grpacr.access_rights.Length > 0) //possible no rights
                        {
                            m_grp.SaveAccessRights(grpacr.access_rights);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the last group ID and the last group-rights ID, then passes both to the DAO's
        /// UpdateUID.
        /// </summary>
        public void UpdateUID()
        {
            try
            {
                m_grp.UpdateUID(m_grp.getGroupsLastID(), m_grp.GetGroupRightsLastID());
            }
            catch (Exception e)
            {
                throw e;
            }
        }
	}
}
