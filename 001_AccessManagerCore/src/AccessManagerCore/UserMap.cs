/*
 * Models one user and the records attached to it: sets of department links, group links,
 * fingerprint templates and shift links, plus one SMS/email record, one employee record and one
 * APB status record. The constructor creates all of these first, because the UserID setter writes
 * the normalized ID straight into the three one-to-one records. The getters and setters of those
 * records also recreate a missing record and point it back at this user. The update methods
 * reconcile the department and group sets with a caller's list, removing absent IDs and adding new
 * ones through AddDept and AddGroup, which copy only the ID. Members are virtual, which NHibernate
 * needs in order to proxy them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Server;
using Iesi.Collections.Generic;

namespace AccessManagerCore
{
    public class UserMap
    {
    private int _ID;
    private String _UserID;
    private String _FirstName;
    private String _LastName;
    private String _OtherName;
    private String _Password;
    private String _CardSN;
    private String _AdminLevel;
    private int _FPLevel;
    private String _Message;
    private Nullable<DateTime> _ExpiryDate;
    private int _FPGroupID;
    private bool _Active;
    private bool _AutoMatch;
    private bool _UseFP;
    private bool _UsePass;
    private bool _UseCard;
    private Byte[] _FPTemplate;
    private int _FPTemplateSize;
    private Byte[] _UserPhoto;
    private UserSMS_EmailMap _UserSMS_Email;
    private UserEmpMap _UserEmp;
    private EventAPBLogMap _User_APB_Status;

    public virtual System.Collections.Generic.ISet<UserGroupMap> UserGroupMap { get; set; }
    public virtual System.Collections.Generic.ISet<UserDeptMap> UserDeptMap { get; set; }
    public virtual System.Collections.Generic.ISet<UserFPMap> UserFPs { get; set; }
    /// <summary>
    /// The Association attribute joins this user's ID to each shift row's ParentID, and the Include
    /// attribute returns those rows together with the user.
    /// </summary>
    [Association("User_Shifts", "ID", "ParentID")]
    [Include]
    public virtual System.Collections.Generic.ISet<EmployeeShiftUsersMap> UserShiftMap { get; set; }
  
    /// <summary>
    /// Child records are created through the property setters, so each one-to-one record gets its
    /// back-reference to this user here. _UserID stays null, so UserID reads null until it is
    /// assigned.
    /// </summary>
    public UserMap()
    {
        _ID = 0;
        UserDeptMap = new HashSet<UserDeptMap>();
        UserGroupMap = new HashSet<UserGroupMap>();
        UserFPs = new HashSet<UserFPMap>();
        UserSMS_Email = new UserSMS_EmailMap();
        UserShiftMap = new HashSet<EmployeeShiftUsersMap>();
        UserEmp = new UserEmpMap();
        User_APB_Status = new EventAPBLogMap();

        _FirstName = "";
        _LastName = "";
        _OtherName = "";
        _Password = "";
        // Left null here, although the CardSN setter turns a later null into an empty string.
        _CardSN = null;
        // Default admin level for a new user; the setter stores any later string unchanged.
        _AdminLevel = "PERSONALUSER";
        _FPLevel = 0;
        _Message = "";
        _ExpiryDate = new Nullable<DateTime>();
        _FPGroupID = 0;
        _Active = true;
        _AutoMatch = false;
        _UseFP = false;
        _UsePass = false;
        _UseCard = false;
        _FPTemplate = null;
        _FPTemplateSize = 0;
        _UserPhoto = null;
    }

    /// <summary>
    /// / NHibernate UserSMS_Email Map
    /// </summary>
    public virtual UserSMS_EmailMap UserSMS_Email
    {
        get
        {
            // Lazily creates an empty record when the field is null, so the getter never returns
            // null and callers such as the UserID setter can use it directly.
            if (_UserSMS_Email == null)
            {
                _UserSMS_Email = new UserSMS_EmailMap();
                _UserSMS_Email.UserMap = this; // circular reference
            }
            return _UserSMS_Email;
        }
        set
        {
            // A null assignment is replaced by a fresh empty record, whose UserID stays an empty
            // string until UserID is next set on this user.
            if (value == null)
                _UserSMS_Email = new UserSMS_EmailMap();
            else
                _UserSMS_Email = value;
            _UserSMS_Email.UserMap = this; // circular reference

        }
    }
    ///////// Employee Map
    
    public virtual UserEmpMap UserEmp
    {
        get
        {
            if (_UserEmp == null)
            {
                _UserEmp = new UserEmpMap();
                _UserEmp.UserMap = this; // circular reference
            }
            return _UserEmp;
        }
        set
        {
            if (value == null)
                _UserEmp = new UserEmpMap();
            else
                _UserEmp = value;
            _UserEmp.UserMap = this; // circular reference

        }
    }
    /// <summary>
    /// Association joins this user's ID to the status record's ID one to one, and Include returns
    /// that record with the user.
    /// </summary>
    [Include]
    [Association("User_APB", "ID", "ID" )]
    public virtual EventAPBLogMap User_APB_Status
    {
        get
        {
            if (_User_APB_Status == null)
            {
                _User_APB_Status = new EventAPBLogMap();
                _User_APB_Status.UserMap  = this; // circular reference
            }
            return _User_APB_Status;
        }

        set
        {
            if (value == null)
                _User_APB_Status = new EventAPBLogMap();
            else
                _User_APB_Status = value;
            _User_APB_Status.UserMap = this; // circular reference

        }
    }
    [Key] 
    public virtual int ID
        {
        get
        {
            return _ID;
        }
        set
        {
            _ID = value;
            // Each check reads the property, and its getter creates and links any missing record,
            // so once ID is set all three one-to-one records exist.
            if (UserSMS_Email == null)
                UserSMS_Email = new UserSMS_EmailMap();
            if (UserEmp == null)
                UserEmp = new UserEmpMap();
            if (User_APB_Status == null)
                User_APB_Status = new EventAPBLogMap();
        }
    }
    public virtual String UserID { get 
        { return _UserID; }
    set 
    { 
        // A null value throws NullReferenceException. Otherwise the ID is uppercased, then
        // trimmed, so " ab12 " becomes "AB12", and that normalized value is copied into the three
        // one-to-one records so they match this user.
        _UserID = value.ToUpper().Trim();
        UserSMS_Email.UserID  = _UserID;
        UserEmp.UserID = _UserID;
        User_APB_Status.User_ID = _UserID;
    }}
    public virtual String FirstName
    {
        get
        { return _FirstName; }
        set
        {
            // Null becomes an empty string, which keeps getSQL_FirstName from calling Replace on
            // null; LastName, OtherName and Message follow the same rule.
            if (value == null)
                _FirstName = "";
            else
                _FirstName = value;

        }
    }
    
    public virtual String LastName
    {
        get
        { return _LastName; }
        set
        {
            if (value == null)
                _LastName = "";
            else
                _LastName = value;

        }
    }

    public virtual String OtherName
    {
        get
        { return _OtherName; }
        set
        {
            if (value == null)
                _OtherName = "";
            else
                _OtherName = value;
        }
    }

    public virtual String Password
    {
        get
        { return _Password; }
        set
        {
            // Stored uppercased and trimmed, so " pass1 " becomes "PASS1"; null becomes an empty
            // string.
            if (value == null)
                _Password = "";
            else
                _Password = value.ToUpper().Trim();

        }
    }

    public virtual String CardSN
    {
        get
        { return _CardSN; }
        set
        {
            if (value == null)
                _CardSN = "";
            else
                _CardSN = value;

        }
    }
    public virtual String AdminLevel
    {
        get
        { return _AdminLevel; }
        set
        { _AdminLevel = value; }
    }
    public virtual int FPLevel
    {
        get
        { return _FPLevel; }
        set
        { _FPLevel = value; }
    }
    public virtual String Message
    {
        get
        { return _Message; }
        set
        {
            if (value == null)
                _Message = "";
            else
                _Message = value;
        }
    }
    public virtual Nullable<DateTime> ExpiryDate
    {
        get
        { return _ExpiryDate; }
        set
        { _ExpiryDate = value; }
    }
    public virtual int FPGroupID
    {
        get
        { return _FPGroupID; }
        set
        { _FPGroupID = value; }
    }
    public virtual bool Active
    {
        get
        { return _Active; }
        set
        { _Active = value; }
    }
    public virtual bool AutoMatch
    {
        get
        { return _AutoMatch; }
        set
        { _AutoMatch = value; }
    }
    public virtual bool UseFP
    {
        get
        { return _UseFP; }
        set
        { _UseFP = value; }
    }
    public virtual bool UsePass
    {
        get
        { return _UsePass; }
        set
        { _UsePass = value; }
    }
    public virtual bool UseCard
    {
        get
        { return _UseCard; }
        set
        { _UseCard = value; }
    }

    public virtual Byte[] FPTemplate
    {
        get
        { return _FPTemplate; }
        set
        {
            _FPTemplate = value; 
            if (_FPTemplate != null)
                FPTemplateSize = _FPTemplate.Length;
            else
                FPTemplateSize = 0;
        }
    }
    public virtual int FPTemplateSize
    {
        // Derived from the stored array each time it is read, so a 498-byte template gives 498 and
        // no template gives 0.
        get
        {
            if (_FPTemplate != null)
                return _FPTemplate.Length;
            else
                return 0;
        }
        set
        { 
            _FPTemplateSize = value; 
        }
    }
    public virtual Byte[] UserPhoto
    {
        get
        { return _UserPhoto; }
        set
        { _UserPhoto = value; }
    }

    /// <summary>
    /// Doubles each single quote, the SQL string-literal escape, so O'Neil becomes O''Neil; the
    /// other getSQL_ methods do the same for their own fields.
    /// </summary>
    public virtual String getSQL_FirstName()
    {
        String ret = _FirstName;
        ret = ret.Replace("'", "''");
        return ret;
    }
    public virtual String getSQL_OtherName()
    {
        String ret = _OtherName;
        ret = ret.Replace("'", "''");
        return ret;
    }
    public virtual String getSQL_LastName()
    {
        String ret = _LastName;
        ret = ret.Replace("'", "''");
        return ret;
    }
  
    public virtual String getSQL_Message()
    {
        String ret = _Message;
        ret = ret.Replace("'", "''");
        return ret;
    }


    //User Department and User Group updates

    public virtual void UpdateUserDepartments(List<UserDeptMap> pUpdatedUsrDepts) 
    {
        // Reconciles departments in three steps: collect the held links whose DeptID is absent
        // from the list, remove them, then pass each list entry to AddDept. Removals are gathered
        // first because removing from the set while enumerating it would throw. For example, held
        // {1, 2} and list {2, 3} removes 1, skips 2 and adds 3. A null list throws.
        List<UserDeptMap> list = new List<UserDeptMap>();
        foreach (UserDeptMap item in UserDeptMap)
        {
            IEnumerable<UserDeptMap> tmp = from n in pUpdatedUsrDepts where (n.DeptID == item.DeptID) select n;
            if(tmp.Count() == 0)
                list.Add(item);
        }

        for(int i = 0; i < list.Count; i++)
            RemoveDept(list[i]);

        // AddDept copies only DeptID into a new link, so the objects in the list are never stored
        // themselves, and a DeptID repeated in the list is added once.
        foreach (UserDeptMap item in pUpdatedUsrDepts)
                AddDept(item);
          }

    /// <summary>
    /// Same reconciliation, but by plain department IDs; each ID becomes a temporary UserDeptMap
    /// that AddDept copies, so list {2, 3} against held {1, 2} leaves {2, 3}.
    /// </summary>
    public virtual void UpdateUserDepartments(List<int> pUpdatedUsrDeptsID)
    {
        List<UserDeptMap> list = new List<UserDeptMap>();
        foreach (UserDeptMap item in UserDeptMap)
        {
            IEnumerable<int> tmp = from n in pUpdatedUsrDeptsID where (n == item.DeptID) select n;
            if (tmp.Count() == 0)
                list.Add(item);
        }

        for (int i = 0; i < list.Count; i++)
            RemoveDept(list[i]);

        foreach (int item in pUpdatedUsrDeptsID)
        {
            UserDeptMap tmp = new UserDeptMap(item);
            AddDept(tmp);
        }
    
    }

    /// <summary>
    /// Adds nothing when a link with the same DeptID already exists; otherwise stores a new link
    /// with ID 0, the given DeptID and this user as its back-reference.
    /// </summary>
    public virtual void AddDept(UserDeptMap udept)
        {
            IEnumerable<UserDeptMap> tmp = from ud in UserDeptMap where (ud.DeptID == udept.DeptID) select ud;
            if (tmp.Count() == 0)
            {
                UserDeptMap newUsrDept = new UserDeptMap();
                newUsrDept.DeptID = udept.DeptID;
                newUsrDept.UserMap = this;
                UserDeptMap.Add(newUsrDept);
            }
        }

        /// <summary>
        /// UserDeptMap defines no equality of its own, so this removes only an instance taken from
        /// the set, not the object that was passed to AddDept.
        /// </summary>
        public virtual void RemoveDept(UserDeptMap udept)
        {
            UserDeptMap.Remove(udept);
        }
        public virtual void RemoveAllDept()
        {
            UserDeptMap.Clear();
        }

        public virtual void RemoveDept(int Dept_ID)
        {
            IEnumerable<UserDeptMap> tmp = from ud in UserDeptMap where (ud.DeptID == Dept_ID) select ud;
            List<UserDeptMap> tmplist = new List<UserDeptMap>();
            // The query is copied to a list before anything is removed because it reads the set
            // lazily; removing every match also clears repeated DeptIDs.
            tmplist = tmp.ToList();
            for (int i = 0; i < tmplist.Count; i++)
            {
                UserDeptMap.Remove(tmplist[i]);
            }
        }

        /// <summary>
        /// Same three-step reconciliation as UpdateUserDepartments, keyed on GroupID: links missing
        /// from the list are removed, and AddGroup skips IDs already held.
        /// </summary>
        public virtual void UpdateUserGroups(List<UserGroupMap> pUpdatedUsrGrps)
        {
            List<UserGroupMap> list = new List<UserGroupMap>();
            foreach (UserGroupMap item in UserGroupMap)
            {
                IEnumerable<UserGroupMap> tmp = from n in pUpdatedUsrGrps where (n.GroupID == item.GroupID) select n;
                if (tmp.Count() == 0)
                    list.Add(item);
            }

            for (int i = 0; i < list.Count; i++)
                RemoveGroup(list[i]);

            foreach (UserGroupMap item in pUpdatedUsrGrps)
                AddGroup(item);
        }

        /// <summary>
        /// Takes plain group IDs; each becomes a temporary UserGroupMap whose GroupID AddGroup
        /// copies.
        /// </summary>
        public virtual void UpdateUserGroups(List<int> pUpdatedUsrGrpsID)
        {
            List<UserGroupMap> list = new List<UserGroupMap>();
            foreach (UserGroupMap item in UserGroupMap)
            {
                IEnumerable<int> tmp = from n in pUpdatedUsrGrpsID where (n == item.GroupID) select n;
                if (tmp.Count() == 0)
                    list.Add(item);
            }

            for (int i = 0; i < list.Count; i++)
                RemoveGroup(list[i]);

            foreach (int item in pUpdatedUsrGrpsID)
            {
                UserGroupMap tmp = new UserGroupMap(item);
                AddGroup(tmp);
            }
        }

        /// <summary>
        /// Stores a new link with ID 0 and this user as its back-reference, but only when no held
        /// link has the same GroupID.
        /// </summary>
        public virtual void AddGroup(UserGroupMap ugrp)
        {
            IEnumerable<UserGroupMap> tmp = from ug in this.UserGroupMap  where (ug.GroupID == ugrp.GroupID) select ug;
            if (tmp.Count() == 0)
            {
                UserGroupMap newUsrGrp = new UserGroupMap();
                newUsrGrp.GroupID = ugrp.GroupID;
                newUsrGrp.UserMap = this;
                this.UserGroupMap.Add(newUsrGrp);
            }
        }
        public virtual void RemoveGroup(int Group_ID)
        {
            IEnumerable<UserGroupMap> tmp = from ug in UserGroupMap where (ug.GroupID == Group_ID) select ug;
            List<UserGroupMap> tmplist = new List<UserGroupMap>();
            // Copied to a list before removing, as in RemoveDept(int), so the set is not changed
            // while the query enumerates it.
            tmplist = tmp.ToList();
             for (int i = 0; i < tmplist.Count; i++)
             {
                 UserGroupMap.Remove(tmplist[i]);
             }    
        }

        public virtual void RemoveGroup(UserGroupMap ugrp)
        {
            UserGroupMap.Remove(ugrp);
        }

        public virtual void RemoveAllGroup()
        {
            UserGroupMap.Clear();
        }

        /// <summary>
        /// Keeps one template per FP_Type. With no match, it adds a new UserFPMap linked to this
        /// user; otherwise it overwrites the first match's template. Either way the array is cloned
        /// as a shallow byte copy, so later changes to the caller's array do not reach the stored
        /// one, and a null template is stored as null. The new entry's UserID is not set here.
        /// </summary>
        public virtual void AddorUpdateUserFP(UserFPMap uFP)
        {
            IEnumerable<UserFPMap> tmp = from fp in UserFPs where (fp.FP_Type  == uFP.FP_Type) select fp;
           if (tmp.Count() == 0)
            {
                UserFPMap newUsrFP = new UserFPMap();
                newUsrFP.FP_Type = uFP.FP_Type;
                if (uFP.FPTemplate != null)
                    newUsrFP.FPTemplate = (Byte[])uFP.FPTemplate.Clone();
                else
                    newUsrFP.FPTemplate = null;
                newUsrFP.UserMap = this;
                UserFPs.Add(newUsrFP);
           }
           else
           {
               UserFPMap updateUsrFP = tmp.First();
               if (uFP.FPTemplate != null)
                   updateUsrFP.FPTemplate = (Byte[])uFP.FPTemplate.Clone();
                else
                   updateUsrFP.FPTemplate = null;
            }
        }

        public virtual void RemoveAllUserFP()
        {
            UserFPs.Clear();
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, for the first entry of the given type;
        /// returns null when no entry has that type or the entry holds no template.
        /// </summary>
        public virtual Byte[] getFPTemplate(TERMINAL_FPTYPE pFP_Type)
        {
            IEnumerable<UserFPMap> tmp = from fp in UserFPs where (fp.FP_Type == pFP_Type) select fp;
            if (tmp.Count() == 0)
                return null;
            UserFPMap tmpfp = tmp.First();
            return tmpfp.FPTemplate;
        }

    }
}
