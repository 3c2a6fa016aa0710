/*
 * Plain data holder that pairs a terminal id with a DepartmentMap under its own numeric id. A new
 * instance starts with id -1, an empty terminal id and no department.
 */
namespace AccessManagerCore
{
    public class TerminalDept
    {
        int _TerminalDeptID;
        string _TerminalID;
        DepartmentMap _DepartmentMap;

        public TerminalDept()
        {
            this._TerminalDeptID = -1;
            this._TerminalID = "";
            this._DepartmentMap = null;
        }



        public int TerminalDeptID
        {
            get { return this._TerminalDeptID; }
            set { this._TerminalDeptID = value; }
        }



        public string TerminalID
        {
            get { return this._TerminalID; }
            set { this._TerminalID = value; }
        }


        public DepartmentMap DepartmentMap
        {
            get { return this._DepartmentMap; }
            set { this._DepartmentMap = value; }
        }
    }
}
