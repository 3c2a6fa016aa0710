using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AccessManagerCore;

namespace DRADEREX.API
{
    /// <summary>
    /// WCF contract for an access group. The properties marked DataMember are what is sent to and
    /// from clients.
    /// </summary>
    [DataContract(Namespace="http://belsanix.com")]
    public class AccessGroup
    {
        #region private variables---------------------------------------------
        int _GroupID = 0;
        string _GroupName = "";
        string _Description = "";
        int _deptID = 0;
        bool _ReplaceRights = false;
        AccessRight[] _GroupAccessRights = null;
        #endregion
        #region properties----------------------------------------------------
        [DataMember]
        public int GroupID
        {
            get { return _GroupID; }
            set { _GroupID = value; }
        }
        [DataMember]
        public string GroupName
        {
            get { return _GroupName; }
            set { _GroupName = value; }
        }
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        [DataMember]
        public int DeptID
        {
            get { return _deptID; }
            set { _deptID = value; }
        }
        [DataMember]
        public bool ReplaceRights
        {
            get { return _ReplaceRights; }
            set { _ReplaceRights = value; }
        }
        [DataMember]
        public AccessRight[] GroupAccessRights
        {
            get { return _GroupAccessRights; }
            set { _GroupAccessRights = value; }
        }
        #endregion properties-------------------------------------------------

        #region constructors----------------------------------------------------
        public AccessGroup()
        {
            
        }
        /// <summary>
        /// pGmap.DepartmentMap must not be null. Rights rows are grouped by AccessID, giving one
        /// AccessRight per distinct ID, built from every row that shares that ID. Example: rows
        /// with AccessIDs 3, 3, 5 give two rights.
        /// </summary>
        public AccessGroup(GroupMap pGmap, List<GroupRightsMap> pRmapList)
        {
            this._GroupID = pGmap.GroupID;
            this._GroupName = pGmap.GroupName;
            this._deptID = pGmap.DepartmentMap.DepartmentID;
            var distinctRmaps = (from x in pRmapList select x.AccessID).Distinct();
            IList<AccessRight> rightsList = new List<AccessRight>();
            foreach (int id in distinctRmaps)
            {
                var result = from r in pRmapList where r.AccessID == id select r;
                List<GroupRightsMap> tmpList = result.ToList();
                rightsList.Add(new AccessRight(tmpList));
            }
            this._GroupAccessRights = rightsList.ToArray();
        }
        /// <summary>
        /// Update a GroupMap with the contents of this AccessGroup object.
        /// </summary>
        /// <param name="pGroupMap">The GroupMap starting object.</param>
        public void UpdateGroupMapProps(ref GroupMap pGroupMap)
        {
            // Only the name is copied. Department, description and rights are left unchanged on
            // pGroupMap.
            pGroupMap.GroupName = _GroupName;
        }
        /// <summary>
        /// This method will create a new GroupMap for use to build a new
        /// DRADEREX Person. It will take the information from this AccessGroup
        /// to produce the GroupMap including GroupName and 
        /// DepartmentMap fields.
        /// </summary>
        /// <returns>A newly instantiated GroupMap with the information
        /// derived from this AccessGroup.</returns>
        public GroupMap GenerateGroupMap()
        {
            // The department looked up is attached to the returned map.
            GroupMap gmap = new GroupMap();
            DepartmentDAO ddao = new DepartmentDAO(nHibernateSession.Instance);
            gmap.GroupID = _GroupID;
            gmap.GroupName = _GroupName;
            // department rights - use default dept if not found
            gmap.DepartmentMap = ddao.getDepartment(_deptID);
            if (gmap.DepartmentMap == null)
                gmap.DepartmentMap = ddao.getDepartment(0);
            ddao.Dispose();
            return gmap;
        }
        #endregion constructors-------------------------------------------------
    }

    /// <summary>
    /// This object contains the criteria by which to remove Access
    /// Rights from the system.
    /// <para>All properties are set to a default value indicating that the
    /// entire property is filled with a wildcard. </para>
    /// </summary>
    public class DeleteAccessRightsCritera
    {
        private int _GroupID = 0;
        private int _AccessID = 0;
        private string _TerminalID = "";
    }
}
