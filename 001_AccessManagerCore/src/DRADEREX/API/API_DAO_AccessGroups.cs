/*
 * Converts API AccessGroup and AccessRight objects to and from AccessManagerCore map entities and
 * drives GroupDAO to list, add, update and delete groups and their rights. Each method creates its
 * own GroupDAO over nHibernateSession.Instance. The write methods build a SvcRepsonse whose
 * Message gains one line per item. They catch nothing, so an exception from a DAO call reaches the
 * caller and the remaining items are not processed. getAccessGroups instead logs any error and
 * returns what it has built so far.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace DRADEREX.API
{
    public class API_DAO_AccessGroups
    {
        /// <summary>
        /// The logger is named after the declaring type.
        /// </summary>
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region AccessGroup
        /// <summary>
        /// Makes one rights lookup per group. If any call throws, the error is logged and the
        /// groups built so far are returned, which may be an empty list.
        /// </summary>
        public List<AccessGroup> getAccessGroups()
        {
            List<AccessGroup> grpList = new List<AccessGroup>();
            AccessManagerCore.GroupDAO grpdao = new AccessManagerCore.GroupDAO(AccessManagerCore.nHibernateSession.Instance);
            try
            {
                IList<AccessManagerCore.GroupMap> grpMapList = new List<AccessManagerCore.GroupMap>();
                // The empty list created above is replaced by the DAO result.
                grpMapList = grpdao.getAllGroups();
                foreach (AccessManagerCore.GroupMap grpMap in grpMapList)
                {

                    IList<AccessManagerCore.GroupRightsMap> grpRights = grpdao.getGroupRights(grpMap.GroupID);
                    grpList.Add(new AccessGroup(grpMap, grpRights.ToList()));
                }

            }
            catch(Exception err)
            {
                Log.Error(err.ToString());
            }

            return grpList;
        }

        /// <summary>
        /// Method to add an AccessGroup into the database
        /// </summary>
        /// <param name="pGrpList">Target Access Group Objects</param>
        /// <returns>the result of adding AccessGroup</returns>
        public SvcRepsonse AddAccessGroup(List<AccessGroup> pGrpList)
        {
            SvcRepsonse svcResponse = new SvcRepsonse();
            AccessManagerCore.GroupDAO grpdao = new AccessManagerCore.GroupDAO(AccessManagerCore.nHibernateSession.Instance);

            String resultMsg = "";
            foreach (AccessGroup grpObj in pGrpList)
            {
                AccessManagerCore.GroupMap newGroupMap = grpObj.GenerateGroupMap();
                
                // The group is saved first. Each right then saves the maps it generates under that
                // right's TerminalID.
                grpdao.Save(newGroupMap);


                foreach (AccessRight r in grpObj.GroupAccessRights)
                {
                    AccessManagerCore.GroupRightsMap[] rights = r.newGroupRightsMap();
                    grpdao.SaveAccessRights(rights, r.TerminalID);
                }
                
                // This message names the group by GroupName, while update and delete name it by
                // GroupID.
                resultMsg += String.Format("Group {0} Added",grpObj.GroupName) + Environment.NewLine;
           

            }
        
            svcResponse.Message = resultMsg;
            return svcResponse;
        }

        /// <summary>
        /// Method to update an Access Group Into the database
        /// </summary>
        /// <param name="pGrpList">Target Access Group objects</param>
        /// <returns>the result of updating access group</returns>
        public SvcRepsonse UpdateAccessGroup(List<AccessGroup> pGrpList)
        {
            SvcRepsonse svcResponse = new SvcRepsonse();
            AccessManagerCore.GroupDAO grpdao = new AccessManagerCore.GroupDAO(AccessManagerCore.nHibernateSession.Instance);

            String resultMsg = "";
            foreach (AccessGroup pGrp in pGrpList)
            {
                // A null result means the group is unknown. That group gets a "does not exist"
                // line and is skipped.
                AccessManagerCore.GroupMap targetGroupMap = grpdao.getGroups(pGrp.GroupID);
                if (targetGroupMap != null)
                {
                    // Copies the API values onto the loaded entity, so unchanged columns keep
                    // their stored values.
                    pGrp.UpdateGroupMapProps(ref targetGroupMap);
                    grpdao.Update(targetGroupMap, "");
 
                    // With ReplaceRights set, every existing right of the group is removed first,
                    // so AddUpdateAccessRights below always inserts new rows.
                    if (pGrp.ReplaceRights)
                    {
                        grpdao.DeleteAccessRightsByGroupID(pGrp.GroupID);
                    }

                    // The messages from AddUpdateAccessRights are discarded, and only this group's
                    // line is recorded.
                    AddUpdateAccessRights(pGrp.GroupAccessRights.ToList());
                    resultMsg += String.Format("Group {0} updated",pGrp.GroupID) + Environment.NewLine;
                


                }
                else
                {
                    resultMsg += String.Format("Group {0} does not exist",pGrp.GroupID) + Environment.NewLine;
                 
                }

            }

            svcResponse.Message = resultMsg;
            return svcResponse;
        
        }

        /// <summary>
        /// Method to delete a group based on the group ID
        /// </summary>
        /// <param name="pGrpIDList">the Target GroupID list</param>
        /// <returns>result of deleting a group</returns>
        public SvcRepsonse DeleteAccessGroup(List<int> pGrpIDList)
        {
            SvcRepsonse svcResponse = new SvcRepsonse();
            String resultMsg = "";
            AccessManagerCore.GroupDAO grpdao = new AccessManagerCore.GroupDAO(AccessManagerCore.nHibernateSession.Instance);

            foreach(int grpID in pGrpIDList)
            {
                AccessManagerCore.GroupMap targetGroupMap = grpdao.getGroups(grpID);

                if (targetGroupMap != null)
                {
                    // The group's rights are removed before the group itself, so no rights rows
                    // are left for a deleted group.
                    grpdao.DeleteAccessRightsByGroupID(targetGroupMap.GroupID);
                    grpdao.Delete(targetGroupMap, "");
                    resultMsg += String.Format("Group {0} deleted",grpID) + Environment.NewLine;
                }
                else
                {
                    resultMsg += String.Format("Group {0} Not Found",grpID) + Environment.NewLine;
                }
            }           
            
            svcResponse.Message = resultMsg;
            return svcResponse;
        }

        #endregion  
        #region Access Rights

        /// <summary>
        /// Adds each right that its group, access ID and terminal do not name yet, and updates the
        /// time patterns and quick access of one that exists.
        /// </summary>
        public SvcRepsonse AddUpdateAccessRights(List<AccessRight> pRightsList)
        {
            SvcRepsonse svcResponse = new SvcRepsonse();
            String resultMsg = "";
            AccessManagerCore.GroupDAO grpdao = new AccessManagerCore.GroupDAO(AccessManagerCore.nHibernateSession.Instance);
            foreach (AccessRight r in pRightsList)
            {
                // Looks up the stored rows that share this right's group, access ID and terminal.
                IList<AccessManagerCore.GroupRightsMap> existingRight = grpdao.getGroupRights(r.GroupID, r.AccessID, r.TerminalID);
                if (existingRight.Count == 0)
                {
                    // With no stored rows, every map that newGroupRightsMap produces is inserted.
                    grpdao.SaveAccessRights(r.newGroupRightsMap(), r.TerminalID);
                }
                else
                {
                    // Only days that already have rows are changed here, and no rows are added in
                    // this branch.
                    for (int i = 0; i < existingRight.Count; i++)
                    {
                        AccessManagerCore.GroupRightsMap newMap = new AccessManagerCore.GroupRightsMap();
                        // The stored WeekDay text is parsed case-insensitively, so "monday"
                        // matches a member spelled Monday. Enum.Parse throws if the text names no
                        // member.
                        DAY_OF_WEEK dow = (DAY_OF_WEEK)Enum.Parse(typeof(DAY_OF_WEEK), existingRight[i].WeekDay, true);
                        newMap = r.newGroupRightsMap(dow);
                        // Only TimePattern and QuickAccess are copied, so each row keeps its own
                        // ID, group, terminal and day.
                        existingRight[i].TimePattern = newMap.TimePattern;
                        existingRight[i].QuickAccess = newMap.QuickAccess;
                    }

                    // All changed rows for this right are sent in one update call.
                    grpdao.UpdateAccessRights(existingRight.ToArray(), r.TerminalID);
                }
                resultMsg += String.Format("Access right {0} of group {1} saved", r.AccessID, r.GroupID) + Environment.NewLine;
            }

            svcResponse.Message = resultMsg;
            return svcResponse;
        }

        /// <summary>
        /// Deletes the rows of each right, found by its group, access ID and terminal.
        /// </summary>
        public SvcRepsonse DeleteAccessRights(List<AccessRight> pRightsList)
        {
            SvcRepsonse svcResponse = new SvcRepsonse();
            String resultMsg = "";
            AccessManagerCore.GroupDAO grpdao = new AccessManagerCore.GroupDAO(AccessManagerCore.nHibernateSession.Instance);
            foreach (AccessRight r in pRightsList)
            {
                // The message line is added whether or not any row matched.
                grpdao.DeleteAccessRightsByID(r.GroupID, r.AccessID, r.TerminalID);
                resultMsg += String.Format("Access right {0} of group {1} deleted", r.AccessID, r.GroupID) + Environment.NewLine;
            }

            svcResponse.Message = resultMsg;
            return svcResponse;
        }
        #endregion
    }
}
