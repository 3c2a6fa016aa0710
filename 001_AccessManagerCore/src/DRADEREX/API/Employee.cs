/*
 * Carries one user across the service boundary as a data contract and converts between that form
 * and the persistence UserMap. One constructor fills the employee from a UserMap. generateUserMap
 * builds a new UserMap from the employee, and UpdateUserMapProps writes it into an existing
 * UserMap, either in full for add requests or field by field as UpdateCriteria selects. On the way
 * back, the images in FLI_Images are turned into an FLI template, while the FAM template is passed
 * through as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using AccessManagerCore;

using IDKitFP;

namespace DRADEREX.API
{
    [DataContract(Namespace = "http://accessmanager.example")]
    public class Employee
    {
        /// <summary>
        /// This default falls below the cut-off used in assignUserProperties and
        /// UpdateUserMapProps, so an employee whose expiry is never set is saved with no expiry
        /// date.
        /// </summary>
        private DateTime _ExpiryDate = new DateTime(1970, 1, 1, 0, 0, 0);
        private int _ID;
        private string _UserID;
        private string _FName;
        private string _LName;
        private string _OName;
        private string _CardNo;
        private string _password;
        private int _FPGrpID;
        private string _Message;
        private byte[] _photo;
        private bool _Active = true;
        private UPDATE_TYPE _UpdateStatus;
        private bool _UseCard;
        private bool _UsePassword;
        private bool _UseFingerprint;
        private bool _AutoMatch;
        private APBTYPE _APB_Status;
        private ADMIN_LEVEL _adminLvl;
        private FP_SECURITY_LEVEL _FpLevel = FP_SECURITY_LEVEL.NORMAL;
        private byte[] _FAM_Template;
        private byte[] _FLI_Template;
        private bool _hasFLI;
        private bool _hasFAM;
        /// <summary>
        /// These initializers run on construction. DataContractSerializer runs neither constructors
        /// nor initializers, so after deserialization these members hold whatever the message
        /// carried.
        /// </summary>
        private List<int> _DepartmentIDList = new List<int>();
        private List<int> _GroupIDList = new List<int>();
        private List<FingerPrintImage> _FLI_Images = new List<FingerPrintImage>();
        /// <summary>
        /// Both constructors set this to a fresh criteria object with default flags.
        /// </summary>
        private EmployeeUpdateCriteria _UpdateCriteria = null;

        public Employee()
        {
            _UpdateCriteria = new EmployeeUpdateCriteria();
        }

        /// <summary>
        /// Builds the employee from a stored user; the update criteria start at their defaults.
        /// </summary>
        public Employee(AccessManagerCore.UserMap pUser)
        {
            _UpdateCriteria = new EmployeeUpdateCriteria();
            ConvertToEmployee(pUser);

        }
        [DataMember]
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        [DataMember]
        public string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        [DataMember]
        public string FirstName
        {
            get { return _FName; }
            set { _FName = value; }
        }

        [DataMember]
        public string LastName
        {
            get { return _LName; }
            set { _LName = value; }
        }

        [DataMember]
        public string OtherName
        {
            get { return _OName; }
            set { _OName = value; }
        }

        [DataMember]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        [DataMember]
        public string CardNo
        {
            get { return _CardNo; }
            set { _CardNo = value; }
        }

        [DataMember]
        public int FPGrpID
        {
            get { return _FPGrpID; }
            set { _FPGrpID = value; }
        }

        [DataMember]
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        [DataMember]
        public UPDATE_TYPE UpdateStatus
        {
            get { return _UpdateStatus; }
            set { _UpdateStatus = value; }
        }

        [DataMember]
        public bool UseCard
        {
            get { return _UseCard; }
            set { _UseCard = value; }
        }

        [DataMember]
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }

        [DataMember]
        public bool UsePassword
        {
            get { return _UsePassword; }
            set { _UsePassword = value; }
        }

        [DataMember]
        public bool UseFingerprint
        {
            get { return _UseFingerprint; }
            set { _UseFingerprint = value; }
        }

        [DataMember]
        public bool AutoMatch
        {
            get { return _AutoMatch; }
            set { _AutoMatch = value; }
        }

        [DataMember]
        public DateTime ExpiryDate
        {
            get { return _ExpiryDate; }
            set { _ExpiryDate = value; }
        }

        [DataMember]
        public APBTYPE APB_Status
        {
            get { return _APB_Status; }
            set { _APB_Status = value; }
        }

        [DataMember]
        public ADMIN_LEVEL AdminLvl
        {
            get { return _adminLvl; }
            set { _adminLvl = value; }
        }

        [DataMember]
        public FP_SECURITY_LEVEL FPSecurityLevel
        {
            get { return _FpLevel; }
            set { _FpLevel = value; }
        }

        [DataMember]
        public List<int> DepartmentIDList
        {
            get { return _DepartmentIDList; }
            set { _DepartmentIDList = value; }
        }

        [DataMember]
        public List<int> GroupIDList
        {
            get { return _GroupIDList; }
            set { _GroupIDList = value; }
        }

        [DataMember]
        public List<FingerPrintImage> FLI_Images
        {
            get { return _FLI_Images; }
            set { _FLI_Images = value; }
        }

        [DataMember]
        public Byte[] Photo
        {
            get { return _photo; }
            set { _photo = value; }
        }

        [DataMember]
        public Byte[] FAM_Template
        {
            get { return _FAM_Template; }
            set { _FAM_Template = value; }
        }
        [DataMember]
        public Byte[] FLI_Template
        {
            get { return _FLI_Template; }
            set { _FLI_Template = value; }
        }
        [DataMember]
        public bool hasFLI
        {
            get { return _hasFLI; }
            set { _hasFLI = value; }
        }
        [DataMember]
        public bool hasFAM
        {
            get { return _hasFAM; }
            set { _hasFAM = value; }
        }
        [DataMember]
        public EmployeeUpdateCriteria UpdateCriteria
        {
            get { return _UpdateCriteria; }
            set { _UpdateCriteria = value; }
        }


        /// <summary>
        /// Copies the identity, names, card, flags, anti-passback type and memberships from the
        /// user. Fields not assigned here, such as expiry, password, photo and the template bytes,
        /// keep their defaults.
        /// </summary>
        private void ConvertToEmployee(UserMap pUser)
        {
            _ID = pUser.ID;
            _UserID = pUser.UserID;
            _FName = pUser.FirstName;
            _LName = pUser.LastName;
            _OName = pUser.OtherName;

            // A blank card number, or one equal to the user's ID, counts as no card. For ID 42 and
            // CardSN " 42 ", both sides trim to "42", so CardNo becomes empty and UseCard false.
            if (string.IsNullOrEmpty(pUser.CardSN.Trim()))
            {
                _CardNo = "";
                _UseCard = false;

            }
            else if (pUser.CardSN.Trim() == pUser.ID.ToString().Trim())
            {
                _CardNo = "";
                _UseCard = false;
            }
            else
            {
                _CardNo = pUser.CardSN;
                _UseCard = pUser.UseCard;
            }

            // Only the presence of each template is recorded; the template bytes themselves stay
            // null here.
            if (pUser.getFPTemplate(TERMINAL_FPTYPE.FAM) != null)
                _hasFAM = true;

            if (pUser.getFPTemplate(TERMINAL_FPTYPE.FLI) != null)
                _hasFLI = true;

            _Active = pUser.Active;
            _UsePassword = pUser.UsePass;
            _UseFingerprint = pUser.UseFP;
            _APB_Status = pUser.User_APB_Status.APB_Type;
            // Appends to the lists created by the field initializers, which are still empty on
            // this path.
            foreach (UserDeptMap dm in pUser.UserDeptMap)
            {
                _DepartmentIDList.Add(dm.DeptID);
            }
            foreach (UserGroupMap gm in pUser.UserGroupMap)
            {
                _GroupIDList.Add(gm.GroupID);
            }


        }

        /// <summary>
        /// Builds the FLI template from at most the first three images. With fewer images the
        /// unused array slots stay null; for example, two images give [bmp0, bmp1, null]. With no
        /// images the template becomes null.
        /// </summary>
        private void GenerateFLITemplate()
        {
            Bitmap[] imgs = new Bitmap[3];
            int count = 0;
            if (_FLI_Images.Count <= 0)
            {
                _FLI_Template = null;
                return;
            }

            if (_FLI_Images.Count > 3)
            {
                count = 3;
            }
            else
            {
                count = _FLI_Images.Count;
            }


            for (int i = 0; i < count; i++)
            {
                // Each FP_Image byte array is decoded as an image stream into a Bitmap.
                MemoryStream ms = new MemoryStream(_FLI_Images[i].FP_Image);
                Bitmap bmp = (Bitmap)Bitmap.FromStream(ms);
                imgs[i] = bmp;
            }

            // IDKitTemplate receives the three-slot array, and its IDKitFPTemplate bytes become
            // the FLI template.
            IDKitTemplate template = new IDKitTemplate(imgs);
            _FLI_Template = template.IDKitFPTemplate;
        }

        /// <summary>
        /// Writes this employee into an existing UserMap. For an update status other than ADD or
        /// ADDORUPDATE, only fields whose UpdateCriteria flag is true are copied, and the rest of
        /// the stored user is left unchanged.
        /// </summary>
        public void UpdateUserMapProps(ref UserMap pUserMap)
        {
                        
            if(_UpdateStatus == UPDATE_TYPE.ADDORUPDATE || _UpdateStatus == UPDATE_TYPE.ADD)
            {
                //if item is to be added, update all because no "update critreria" has been checked
                assignUserProperties(ref pUserMap);
                return;
            }

            if (_UpdateCriteria.FirstName)
                pUserMap.FirstName = _FName;
            if (_UpdateCriteria.LastName)
                pUserMap.LastName = _LName;
            if (_UpdateCriteria.OtherName)
                pUserMap.OtherName = _OName;
            if (_UpdateCriteria.ExpiryDate)
            {
                // Only expiry dates after the cut-off are kept; earlier dates, including the field
                // default, clear the expiry to null.
                if (this.ExpiryDate > new DateTime(2010, 1, 1))
                {
                    pUserMap.ExpiryDate = _ExpiryDate;
                }
                else
                {
                    pUserMap.ExpiryDate = null;
                }

            }
            if (_UpdateCriteria.Card)
                pUserMap.CardSN = _CardNo;
            if (_UpdateCriteria.FPgrpID)
                pUserMap.FPGroupID = _FPGrpID;
            // Stored as the enum's numeric value.
            if (_UpdateCriteria.FPSecurtiyLvl)
                pUserMap.FPLevel = (int)_FpLevel;
            if (_UpdateCriteria.Message)
                pUserMap.Message = _Message;
            if (_UpdateCriteria.Password)
                pUserMap.Password = _password;
            // The FLI template is regenerated from FLI_Images, so an empty image list passes a
            // null FLI template.
            if (_UpdateCriteria.FLI)
            {
                GenerateFLITemplate();
                UserFPMap flmap = new UserFPMap(TERMINAL_FPTYPE.FLI);
                flmap.FPTemplate = _FLI_Template;
                pUserMap.AddorUpdateUserFP(flmap);
            }
            // The FAM template bytes are passed through unchanged, with no generation step.
            if (_UpdateCriteria.FAM)
            {
                UserFPMap fm = new UserFPMap(TERMINAL_FPTYPE.FAM);
                fm.FPTemplate = _FAM_Template;
                pUserMap.AddorUpdateUserFP(fm);
            }

            // One flag covers all credential switches. AutoMatch is forced to false whenever
            // fingerprint use is off; for example, UseFingerprint false with AutoMatch true stores
            // false.
            if (_UpdateCriteria.Status)
            {
                pUserMap.UseFP = _UseFingerprint;
                if (_UseFingerprint)
                    pUserMap.AutoMatch = _AutoMatch;
                else
                    pUserMap.AutoMatch = false;
                
                pUserMap.UseCard = _UseCard;
                pUserMap.UsePass = _UsePassword;
            }
        }

        /// <summary>
        /// Creates a new UserMap carrying this employee's ID, then copies every other property onto
        /// it.
        /// </summary>
        public UserMap generateUserMap()
        {
            UserMap User = new UserMap();
            User.ID = _ID;
            assignUserProperties(ref User);
            return User;
        }

        /// <summary>
        /// Private function, because no null check is done
        /// </summary>
        /// <param name="pUser">Reference to UserMap object that needs to be updated</param>
        private void assignUserProperties(ref UserMap pUser)
        {
            pUser.Active = this._Active;
            // Stores the admin level as the name text of the enum member.
            pUser.AdminLevel = this._adminLvl.ToString();
            pUser.AutoMatch = this._AutoMatch;
            pUser.CardSN = this._CardNo;
            // Applies the same expiry cut-off rule as UpdateUserMapProps.
            if (this.ExpiryDate > new DateTime(2010, 1, 1))
            {
                pUser.ExpiryDate = this._ExpiryDate;
            }
            else
            {
                pUser.ExpiryDate = null;
            }
            pUser.FirstName = this._FName;
            pUser.FPGroupID = this._FPGrpID;
            pUser.FPLevel = (int)this._FpLevel;
            pUser.LastName = this._LName;
            pUser.Message = this._Message;
            pUser.OtherName = this._OName;
            pUser.Password = this._password;
            pUser.UseCard = this._UseCard;
            pUser.UseFP = this._UseFingerprint;
            pUser.UsePass = this._UsePassword;
            // Writes through User_APB_Status, so that object must already exist on the UserMap.
            pUser.User_APB_Status.APB_Type = this._APB_Status;
            // The department and group ID lists are handed to the UserMap, which updates its
            // memberships from them.
            pUser.UpdateUserDepartments(this._DepartmentIDList);
            pUser.UpdateUserGroups(this._GroupIDList);
            pUser.UserID = this._UserID;

            // Both fingerprint entries are always written. The FLI entry comes from regenerating
            // the template from FLI_Images, so an employee with no images passes a null FLI
            // template.
            UserFPMap flmap = new UserFPMap(TERMINAL_FPTYPE.FLI);
            GenerateFLITemplate();
            flmap.FPTemplate = this._FLI_Template;
            pUser.AddorUpdateUserFP(flmap);

            UserFPMap fm = new UserFPMap(TERMINAL_FPTYPE.FAM);
            fm.FPTemplate = this._FAM_Template;
            pUser.AddorUpdateUserFP(fm);
            pUser.UserPhoto = this._photo;
            
            
        }
    }
}
