/*
 * Links one user to one group by ID; ID starts at 0, and UserMap.AddGroup creates these rows with
 * their UserMap back-reference set.
 */
namespace AccessManagerCore
{
    public class UserGroupMap
    {
        private int _GroupID;
        private int _ID;

        public UserGroupMap()
        {
            _ID = 0;
            _GroupID = 0;
        }

        public UserGroupMap(int groupid)
        {
            _GroupID = groupid;
            _ID = 0;
        }

        public virtual UserMap UserMap { get; set; }
        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public virtual int GroupID
        {
            get { return _GroupID; }
            set { _GroupID = value; }
        }
    }
}
