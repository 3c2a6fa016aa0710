/*
 * Defines transfer types for the API layer. getEmployeeCriteria carries employee search filters
 * from clients, with a has* flag beside each optional filter, and generateUsersCriteria turns it
 * into the core UsersCriteria. EmployeeUpdateCriteria carries switches naming which employee
 * properties an update applies. FingerPrintImage pairs raw image bytes with a remark, and
 * Bell_Schedule has no members.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NHibernate;
using NHibernate.Hql;
using System.Resources;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using AccessManagerCore;

namespace DRADEREX.API
{
    /// <summary>
    /// Every property is a DataMember, so all values and flags travel to and from clients. An int
    /// filter of 0 is a real value, so whether an optional filter is present is carried by its has*
    /// flag, not by a sentinel.
    /// </summary>
    [DataContract(Namespace = "http://belsanix.com")]    
    public class getEmployeeCriteria
    {

        #region Member Variable

        private string _UserID;
        private string _partialUserID;
        private string _LastName;
        private string _FirstName;
        private string _OtherName;
        private Int32 _DeptID;
        /// <summary>
        /// generateUsersCriteria passes the department on only when this is true; _hasGroupID,
        /// _hasShiftID, _hasAdminLevel and _hasFPtype gate their values the same way.
        /// </summary>
        private Boolean _hasDeptID;
        private Int32 _GroupID;
        private Boolean _hasGroupID;
        private Int32 _ShiftID;
        private Boolean _hasShiftID;
        private ADMIN_LEVEL _AdminLevel;
        private Boolean _hasAdminLevel;
        private TERMINAL_FPTYPE _FPtype;
        private Boolean _hasFPtype;
        private Int32 _pageSize;
        private Int32 _pageIndex;

        #endregion

        /// <summary>
        /// userIDField and partialUserIDField go to UsersCriteria unchanged; neither is checked or
        /// trimmed here.
        /// </summary>
        [DataMember]
        public string userIDField
        {
            get
            {
                return _UserID;
            }
            set
            {
                _UserID = value;
            }
        }


        [DataMember]
        public string partialUserIDField
        {
            get
            {
                return _partialUserID;
            }
            set
            {
                _partialUserID = value;
            }
        }

        [DataMember]
        public string lastNameField
        {
            get
            {
                return _LastName;
            }
            set
            {
                _LastName = value;
            }
        }

        [DataMember]
        public string firstNameField
        {
            get
            {
                return _FirstName;
            }
            set
            {
                _FirstName = value;
            }
        }

        [DataMember]
        public string otherNameField
        {
            get
            {
                return _OtherName;
            }
            set
            {
                _OtherName = value;
            }
        }

        [DataMember]
        public Int32 departmentIDField
        {
            get
            {
                return _DeptID;
            }
            set
            {
                _DeptID = value;
            }
        }

        [DataMember]
        public Boolean hasDepartmentIDField
        {
            get
            {
                return _hasDeptID;
            }
            set
            {
                _hasDeptID = value;
            }
        }

        [DataMember]
        public Int32 groupIDField
        {
            get
            {
                return _GroupID;
            }
            set
            {
                _GroupID = value;
            }
        }

        [DataMember]
        public Boolean hasGroupIDField
        {
            get
            {
                return _hasGroupID;
            }
            set
            {
                _hasGroupID = value;
            }
        }

        [DataMember]
        public ADMIN_LEVEL adminLvlField
        {
            get
            {
                return _AdminLevel;
            }
            set
            {
                _AdminLevel = value;
            }
        }

        [DataMember]
        public Boolean hasAdminLvlField
        {
            get
            {
                return _hasAdminLevel;
            }
            set
            {
                _hasAdminLevel = value;
            }
        }
        [DataMember]
        public Int32 shiftIDField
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

        [DataMember]
        public Boolean hasShiftID
        {
            get
            {
                return _hasShiftID;
            }
            set
            {
                _hasShiftID = value;
            }
        }

        [DataMember]
        public TERMINAL_FPTYPE FPTypeField
        {
            get
            {
                return _FPtype;
            }
            set
            {
                _FPtype = value;
            }
        }

        [DataMember]
        public Boolean hasFPTypeField
        {
            get
            {
                return _hasFPtype;
            }
            set
            {
                _hasFPtype = value;
            }
        }

        /// <summary>
        /// Negative values are ignored and the previous value kept: after pageSize = 20, setting -5
        /// leaves 20. A fresh object holds 0. The serializer also sets data members through this
        /// setter on an object whose fields start at their defaults, so a negative value from a
        /// client becomes 0.
        /// </summary>
        [DataMember]
        public Int32 pageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                if(value >=0)
                {
                    _pageSize = value;
                }
            }
        }

        /// <summary>
        /// Same rule as pageSize: a negative index is dropped and the last accepted value stays.
        /// </summary>
        [DataMember]
        public Int32 pageIndex
        {
            get
            {
                return _pageIndex;
            }
            set
            {
                if(value >= 0)
                {
                    _pageIndex = value;
                }
            }
        }

        /// <summary>
        /// Builds a new UsersCriteria on each call. Department, admin level, group, FP type and
        /// shift are set only when their flag is true, so unflagged ones keep UsersCriteria's own
        /// defaults. Names, user IDs and paging are always copied, even when null or 0.
        /// </summary>
        public UsersCriteria generateUsersCriteria()
        {
            UsersCriteria theUserCriteria = new UsersCriteria();

            if (_hasDeptID)
            {
                theUserCriteria.departmentIDField = departmentIDField;
            }

            if (_hasAdminLevel)
            {
                // Passes the enum name as text, not its number; a value not defined in ADMIN_LEVEL
                // becomes its number as text.
                theUserCriteria.adminField = adminLvlField.ToString();
            }

            theUserCriteria.firstNameField = firstNameField;
            
            if (_hasGroupID)
            {
                theUserCriteria.groupIDField = groupIDField;
            }

            if (_hasFPtype)
            {
                theUserCriteria.FPTypeField = FPTypeField;
            }

            if (_hasShiftID)
            {
                theUserCriteria.shiftIDField = shiftIDField;
            }

            theUserCriteria.lastNameField = lastNameField;
            theUserCriteria.otherNameField = otherNameField;
            // The setters have already kept both paging values at 0 or above, so UsersCriteria
            // receives non-negative numbers.
            theUserCriteria.pageIndex = pageIndex;
            theUserCriteria.pageSize = pageSize;
            theUserCriteria.partialUserIDField = partialUserIDField;
            theUserCriteria.userIDField = userIDField;

            return theUserCriteria;
        }
    }

    /// <summary>
    /// Each bool tells whether the matching employee property is applied in an update. All start
    /// false, so a new object selects nothing. photo, Depts and Groups use PROPERTY_UPDATE values
    /// instead of a yes or no flag.
    /// </summary>
    [DataContract(Namespace = "http://belsanix.com")]
    public class EmployeeUpdateCriteria
    {

        #region Member Variable

        private Boolean _FAM;
        private Boolean _FLI;
        private Boolean _FirstName;
        private Boolean _LastName;
        private Boolean _Card;
        private Boolean _OtherName;
        private Boolean _Password;
        private Boolean _Status;
        private Boolean _APB;
        private Boolean _expiryDate;
        private Boolean _fpgrpID;
        private Boolean _fplvl;
        private Boolean _msg;
        private PROPERTY_UPDATE _photo;
        private PROPERTY_UPDATE _Depts;
        private PROPERTY_UPDATE _Groups;
        

        [DataMember] 
        public Boolean FAM
        {
            get { return _FAM; }
            set { _FAM = value; }
        }

        [DataMember]
        public Boolean FLI
        {
            get { return _FLI; }
            set { _FLI = value; }
        }

        [DataMember]
        public Boolean FirstName
        {
            get { return _FirstName; }
            set { _FirstName = value;}
        }

        [DataMember]
        public Boolean LastName
        {
            get { return _LastName; }
            set { _LastName = value;}
        }

        [DataMember]
        public Boolean Card
        {
            get { return _Card; }
            set { _Card = value; }
        }

        [DataMember]
        public Boolean OtherName
        {
            get { return _OtherName; }
            set { _OtherName = value; }
        }

        [DataMember]
        public Boolean Status
        {
            get { return _Status; }
            set { _Status = value;}
        }

        [DataMember]
        public Boolean APB
        {
            get { return _APB; }
            set { _APB = value; }
        }

        [DataMember] 
        public Boolean ExpiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }       
        }

        [DataMember]
        public Boolean FPgrpID
        {
            get { return _fpgrpID; }
            set { _fpgrpID = value; }
        }

        [DataMember]
        public Boolean FPSecurtiyLvl
        {
            get { return _fplvl; }
            set { _fplvl = value; }
        }

        [DataMember]
        public Boolean Message
        {
            get { return _msg; }
            set { _msg = value; }
        }

        [DataMember]
        public Boolean Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        [DataMember]
        public PROPERTY_UPDATE photo
        {
            get { return _photo; }
            set { _photo = value;}
        }

        [DataMember]
        public PROPERTY_UPDATE Depts
        {
            get { return _Depts; }
            set { _Depts = value; }
        }

        [DataMember]
        public PROPERTY_UPDATE Groups
        {
            get { return _Groups; }
            set { _Groups = value; }
        }

        #endregion
    }

    /// <summary>
    /// Unlike the two classes above, this is not a data contract.
    /// </summary>
    public class FingerPrintImage
    {
        #region Member Variable

        byte[] _FP_Image;
        string _remark;

        #endregion

        /// <summary>
        /// Stores and returns the array reference itself, so changes to the array made through
        /// either side are shared.
        /// </summary>
        public byte[] FP_Image
        {
            get { return _FP_Image; }
            set { _FP_Image = value; }
        }

        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        
    }

    public class Bell_Schedule
    {
    }
}
