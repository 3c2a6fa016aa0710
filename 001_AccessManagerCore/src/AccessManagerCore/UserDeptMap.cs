/*
 * Links one user to one department by ID; ID starts at 0, and UserMap.AddDept creates these rows
 * and sets their UserMap back-reference.
 */
namespace AccessManagerCore
{
    public class UserDeptMap
    {
        private int _DeptID;
        private int _ID;

        public UserDeptMap()
        {
            _ID = 0;
           _DeptID = 0;
        }

        public UserDeptMap(int deptid)
        {
            _DeptID = deptid;
            _ID = 0;
        }

        public virtual UserMap UserMap { get; set; }
        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public virtual int DeptID
        {
            get { return _DeptID; }
            set { _DeptID = value; }
        }
    }
}
