/*
 * Holds a user's employee details, such as address, contacts, visa data and date of birth, plus a
 * set of shift links, as one record tied to a UserMap. Both constructors start every string as an
 * empty string, both dates at null and the shift set empty. The second constructor also copies the
 * user's UserID and keeps the user as its back-reference. UserMap's UserEmp setter sets that
 * back-reference again, and UserMap's UserID setter later overwrites UserID here, so the two stay
 * in step only through UserMap. Members are virtual, which NHibernate needs in order to proxy
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AccessManagerCore
{
    public class UserEmpMap
    {
        private UserMap _UserMap;
        private int _ID;
        private String _UserID;
        private String _EmpNo;
        private String _EmpAddr1;
        private String _EmpAddr2;
        private String _EmpCity;
        private String _EmpPostcode;
        private String _EmpCountry;
        private String _Contact1;
        private String _Contact2;
        private String _Email;
        private String _VisaNo;
        /// <summary>
        /// Null when no date is held; both constructors start this and _Emp_DOB at null.
        /// </summary>
        private Nullable<DateTime> _VisaExpire;
        private Nullable<DateTime> _Emp_DOB;
        private String _Remarks;

        public UserEmpMap()
        {
            EmployeeShifts = new System.Collections.Generic.HashSet<EmployeeShiftUsersMap>();
            _UserID = "";
            _EmpNo = "";
            _EmpAddr1 = "";
            _EmpAddr2 = "";
            _EmpCity = "";
            _EmpPostcode = "";
            _EmpCountry = "";
            _Contact1 = "";
            _Contact2 = "";
            _Email = "";
            _VisaNo = "";
            _VisaExpire = default(Nullable<DateTime>);
            _Emp_DOB = default(Nullable<DateTime>);
            _Remarks = "";
        }

        /// <summary>
        /// Throws NullReferenceException when usr is null; if the user's UserID has not been set
        /// yet, the copy here is null rather than an empty string.
        /// </summary>
        public UserEmpMap( UserMap usr)
        {
            EmployeeShifts = new System.Collections.Generic.HashSet<EmployeeShiftUsersMap>();
            _UserID = usr.UserID;
            _EmpNo = "";
            _EmpAddr1 = "";
            _EmpAddr2 = "";
            _EmpCity = "";
            _EmpPostcode = "";
            _EmpCountry = "";
            _Contact1 = "";
            _Contact2 = "";
            _Email = "";
            _VisaNo = "";
            _VisaExpire = default(Nullable<DateTime>);
            _Emp_DOB = default(Nullable<DateTime>);
            _Remarks = "";
            // Stores only the back-reference; usr.UserEmp is not changed, so the user keeps
            // whatever employee record it already holds.
            _UserMap = usr;
        }

        public virtual UserMap UserMap
        {
            get { return _UserMap; }
            set { _UserMap = value; }
        }
        /// <summary>
        /// Starts as an empty HashSet in both constructors; the setter can replace it, including
        /// with null.
        /// </summary>
        public virtual System.Collections.Generic.ISet<EmployeeShiftUsersMap> EmployeeShifts { get; set; }

        /// <summary>
        /// The DataAnnotations Key attribute marks ID as the entity key; the constructors leave it
        /// at 0.
        /// </summary>
        [Key]
        public virtual int ID { 
            get
            { return _ID; }
            set
            { _ID = value; } 
        }
        /// <summary>
        /// Setters here store values as given, with no trimming or null replacement, unlike the
        /// UserMap setters; a null assigned later is returned as null.
        /// </summary>
        public virtual String UserID
        {
            get
            { return _UserID; }
            set
            {  _UserID = value; }
        }
        public virtual String EmpNo
        {
            get
            { return _EmpNo; }
            set
            {  _EmpNo = value; }
        }
        public virtual String EmpAddr1
        {
            get
            { return _EmpAddr1; }
            set
            {  _EmpAddr1 = value; }
        }
        public virtual String EmpAddr2
        {
            get
            { return _EmpAddr2; }
            set
            {  _EmpAddr2 = value; }
        }
        public virtual String EmpCity
        {
            get
            { return _EmpCity; }
            set
            {  _EmpCity = value; }
        }
        public virtual String EmpPostcode
        {
            get
            { return _EmpPostcode; }
            set
            {  _EmpPostcode = value; }
        }
        public virtual String EmpCountry
        {
            get
            { return _EmpCountry; }
            set
            {  _EmpCountry = value; }
        }
        public virtual String Contact1
        {
            get
            { return _Contact1; }
            set
            {  _Contact1 = value; }
        }
        public virtual String Contact2
        {
            get
            { return _Contact2; }
            set
            {  _Contact2 = value; }
        }
        public virtual String Email
        {
            get
            { return _Email; }
            set
            {  _Email = value; }
        }
        public virtual String VisaNo
        {
            get
            { return _VisaNo; }
            set
            {  _VisaNo = value; }
        }
        public virtual Nullable<DateTime> VisaExpire
        {
            get
            { return _VisaExpire; }
            set
            {  _VisaExpire = value; }
        }
        public virtual Nullable<DateTime> Emp_DOB 
        {
            get
            { return _Emp_DOB; }
            set
            {  _Emp_DOB = value; }
        }
        public virtual String Remarks
        {
            get
            { return _Remarks; }
            set
            {  _Remarks = value; }
        }
    }
}
