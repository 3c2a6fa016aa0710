/*
 * Holds search settings as two integer IDs, each paired with a boolean flag. A new instance starts
 * with both IDs at 0 and both flags false, and every property simply reads or writes its field.
 */
namespace AccessManagerCore
{
    public class GroupsCriteria
    {
        private int _groupID;
        private int _deptID;
        private bool _SearchByGroupID;
        private bool _SearchByDeptID;

        public GroupsCriteria()
        {
            _groupID = 0;
            _deptID = 0;
            _SearchByGroupID = false;
            _SearchByDeptID = false;
        }

        public int GroupID
        {
            get { return _groupID; }
            set { _groupID = value; }
        }
        public bool SearchByGroupID
        {
            get { return _SearchByGroupID; }
            set { _SearchByGroupID = value; }
        }
        public int DepartmentID
        {
            get { return _deptID; }
            set { _deptID = value; }
        }
        public bool SearchByDeptID
        {
            get { return _SearchByDeptID; }
            set { _SearchByDeptID = value; }
        }
    }
}
