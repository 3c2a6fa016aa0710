/*
 * Carries one employee-to-shift assignment to RIA domain-service clients, copying its ID, parent
 * ID, shift ID and user ID from an EmployeeShiftUsersMap row and marking ID as the entity key.
 */
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using AccessManagerCore;
using System;
using System.Runtime.Serialization;

namespace DRADEREX.API
{
    [EnableClientAccess()]
    public class EmployeeShift
    {
        public EmployeeShift(){}
        /// <summary>
        /// User_ID is trimmed, so padded stored values compare equal to the plain user ID on the
        /// client.
        /// </summary>
        public EmployeeShift(EmployeeShiftUsersMap pShUser)
        {
            _UserID = pShUser.User_ID.Trim();
            _ShiftID = pShUser.ShiftID;
            _ID = pShUser.ID;
            _uId = pShUser.ParentID;
        }
        /// <summary>
        /// ID is the key domain services use to tell entities apart.
        /// </summary>
        [Key()]
        public int ID { get { return _ID; } set { _ID = value; } }

        [DataMember]
        public int ParentID { get { return _uId; } set { _uId = value; } }

        [DataMember]
        public int ShiftID { get { return _ShiftID; } set { _ShiftID = value; } }

        [DataMember]
        public string UserID { get { return _UserID; } set { _UserID = value; } }

        private string _UserID;
        private int _ShiftID;
        private int _ID;
        private int _uId;
    }
}
