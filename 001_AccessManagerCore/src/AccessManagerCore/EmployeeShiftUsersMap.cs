/*
 * Assigns a user, identified by User_ID and by an owning UserMap, to the shift given in ShiftID.
 * Both ID and ShiftID start at -1 unless a shift is passed to the constructor. ParentID follows
 * the attached UserMap when there is one.
 */
namespace AccessManagerCore
{
    using System.ComponentModel.DataAnnotations;
    using System.ServiceModel.DomainServices.Server;
    using System.ServiceModel.DomainServices.Hosting;

    [EnableClientAccess()]
    public class EmployeeShiftUsersMap
    {
        /// <summary>
        /// Association links ParentID to the UserMap's ID, while Include and Composition send and
        /// track this record with its owning user.
        /// </summary>
        [IncludeAttribute]
        [AssociationAttribute("UserShiftOwner", "ParentID", "ID")]
        [CompositionAttribute()]
        #region Properties
        public virtual UserMap UserMap
        {
            get;
            set;
        }
        #endregion

        public EmployeeShiftUsersMap()
        {
            this._ID = -1;
            this._ShiftID = -1;
        }

        public EmployeeShiftUsersMap(int pShiftid)
        {
            this._ShiftID = pShiftid;
            this._ID = -1;
        }


        private int _ID;

        [KeyAttribute()]
        public virtual int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                
                _ID = value;
            }
        }


        private int _parentID;
        public virtual int ParentID
        {
            get
            {
                

                // Without a UserMap, the last assigned ParentID is returned. Once a UserMap is
                // attached its ID takes precedence, and values set here are ignored.
                if ( this.UserMap == null )
                    return _parentID;

                return this.UserMap.ID;
            }
            set
            {
                _parentID = value;
            }
        }

        private int _ShiftID;

        public virtual int ShiftID
        {
            get
            {
                return _ShiftID;
            }
            set
            {
                
                _ShiftID = value;
            }
        }


        private string _User_ID;


        public virtual string User_ID
        {
            get
            {
                
                return _User_ID;
            }
            set
            {
                
                _User_ID = value;
            }
        }
    }
}
