/*
 * Carries department data across the service boundary as a data contract and converts to and from
 * AccessManagerCore.DepartmentMap.
 */
using System.Runtime.Serialization;

namespace DRADEREX.API
{
    [DataContract(Namespace = "http://accessvendor.example")]
    public class Department
    {
        private int _DepartmentID;
        private string _DepartmentName = "";
        private string _Description = "";

        /// <summary>
        /// Copies ID, name and description from the map, which must not be null.
        /// </summary>
        public Department(AccessManagerCore.DepartmentMap pDeptMap)
        {
            _Description = pDeptMap.DepartmentDesc;
            _DepartmentID = pDeptMap.DepartmentID;
            _DepartmentName = pDeptMap.DepartmentName;
        }

        /// <summary>
        /// When built here, the name and description start as empty strings.
        /// </summary>
        public Department()
        {
        }

        [DataMember]
        public int DepartmentID
        {
            set { _DepartmentID = value; }
            get { return _DepartmentID; }
        }
        [DataMember]
        public string DepartmentName
        {
            set { _DepartmentName = value; }
            get { return _DepartmentName; }
        }
        [DataMember]
        public string Description
        {
            set { _Description = value; }
            get { return _Description; }
        }


        /// <summary>
        /// Copies only the name and description, so the map keeps its DepartmentID. A null map is
        /// ignored.
        /// </summary>
        public void UpdateDepartmentMapProps(ref AccessManagerCore.DepartmentMap pDepartmentMap)
        {
            if (pDepartmentMap != null)
            {
                pDepartmentMap.DepartmentDesc = _Description;
                pDepartmentMap.DepartmentName = _DepartmentName;
            }
        }

        /// <summary>
        /// Builds a new map that also carries this object's DepartmentID.
        /// </summary>
        public AccessManagerCore.DepartmentMap generateNewDepartmentMap()
        {
            return new AccessManagerCore.DepartmentMap{
                   DepartmentID = this._DepartmentID,
                   DepartmentName = this._DepartmentName,
                   DepartmentDesc = this._Description
            };
        }
    }
}
