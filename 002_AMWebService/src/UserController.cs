/*
 * Moves user records between web-service User objects, the database behind UserDAO and the
 * per-terminal user assignments. Incoming users have their expiry date shifted from UTC to the
 * terminal's zone and are mapped to a UserMap before saving; when the terminal supports
 * fingerprints, the first template goes to its own table. Outgoing sync lists are rebuilt into
 * User objects with UTC expiry dates, and each queue entry is removed once its user is built.
 * DumpUser2SQLite writes a script of delete and insert statements, plus template files, that
 * rebuilds a terminal's user tables. Every method shares the session and the UserDAO created in
 * the constructor, and Dispose releases that DAO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using AccessManagerCore;

namespace AMWebService
{
    /// <summary>
    /// Holds one UserDAO for its whole lifetime. TerminalDAO and TerminalUserDAO objects are
    /// created per call from the shared session, so the terminal data they return is looked up
    /// fresh on each call.
    /// </summary>
    public class UserController : BaseController
    {
        // STATS1 properties. Proper assignment of these values to the 'StatusReversed'
        // property of terminal user records is related to proper setting of 
        // employee/user privileges. A proper value ensures that user privileges and group membership data
        // in the terminal's face is preserved and treated correctly by the terminal's embedded software
        #region STATS1 user status constants
        const int EMPLOYEE_STATUS1_ACTIVE = 0x00000001;
        /// <summary>
        /// Each flag has its own bit in the low byte. reverse_status ORs the flags together and
        /// then shifts that byte into the top eight bits of a 32-bit word.
        /// </summary>
        const int EMPLOYEE_STATUS1_AUTOMATCH = 0x00000002;
        const int EMPLOYEE_STATUS1_SMARTCARD = 0x00000004;
        const int EMPLOYEE_STATUS1_PASSWORD = 0x00000008;
        const int EMPLOYEE_STATUS1_FINGERPRINT = 0x00000010;
        const int EMPLOYEE_STATUS1_SMARTCARDACC = 0x00000020;
        const int EMPLOYEE_STATUS1_PASSWORDACC = 0x00000040;
        const int EMPLOYEE_STATUS1_FINGERPRINTACC = 0x00000080;
        #endregion

        /// <summary>
        /// One logger per declaring type, used for progress and error messages in every method
        /// below.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in the constructor and released in Dispose. Every user read and write goes
        /// through it.
        /// </summary>
        private UserDAO m_user = null;
        /// <summary>
        /// Replaced with a new TerminalUserDAO each time getTerminalUID or DumpUser2SQLite runs. No
        /// earlier instance is kept.
        /// </summary>
        private TerminalUserDAO m_term_user = null;
        /// <summary>
        /// Supplied by the caller. The constructor uses its SessionFactory; most methods pass the
        /// session itself to TerminalDAO and TerminalUserDAO, while DumpUser2SQLite passes the
        /// factory.
        /// </summary>
        private nHibernateSession m_nSession = null;

        protected override void Dispose(bool disposing)
        {
            // Only the constructor-created UserDAO is released here, and only on an explicit
            // dispose.
            if (disposing)
            {
                m_user.Dispose();
            }
        }

        public UserController(nHibernateSession nSession)
        {
            m_nSession = nSession;
            // The UserDAO is built from the session factory, so it must exist before any public
            // method runs.
            m_user = new UserDAO(m_nSession.SessionFactory);
        }

        //API for adding a user (only inserts basic user info)
        public void AddUser(User usr, string terminalID, bool isAutoSync, string tz)
        {
            //convert the expiry date that is in UTC to the terminal's time zone
            ConvertUTCExpiryDateToTerminalTime(ref usr, tz);

            // AssignUserMap copies the first fingerprint image into umap.FPTemplate. That copy is
            // cleared below only when the template is stored in its own table.
            UserMap umap = AssignUserMap(usr);
            TerminalMap terMap = null;
            TerminalDAO terDAO = null;

            try
            {
                // Get Terminal map to get biometric type.
                terDAO = new TerminalDAO(m_nSession);
                // The terminal record supplies both the FP flag and the FP type. The template row
                // is keyed by that type together with the UserID.
                terMap = terDAO.getTerminalByTerminalID(terminalID);

                // If client terminal uses fngerprint, load data
                if (terMap.TerminalProperties.FP)
                {
                    // A null array and an empty array both skip template storage. Only element 0
                    // is stored; any further fingerprints are ignored.
                    if (usr.fingerprints != null)
                    {
                        if (usr.fingerprints.Length > 0)
                        {
                            // Persist fingerprint to separate table
                            UserFPMap userFPMap = new UserFPMap(umap.UserID, terMap.TerminalProperties.FPType);
                            userFPMap.FPTemplate = usr.fingerprints[0].image;
                            // The template row is written before the user row, so it already
                            // exists when Save_WS runs.
                            m_user.SaveOrUpdateUserFP(userFPMap);

                            // Remove fingerprint bytes from usermap class prior
                            // to persisting to the users table.
                            umap.FPTemplate = null;
                        }
                    }
                }

                // On a terminal without FP support, umap still carries the template copied by
                // AssignUserMap when this save runs.
                m_user.Save_WS(umap, terminalID, isAutoSync);

            }
            catch (Exception ex)
            {
                // Any failure from the lookup or either save propagates to the caller as the same
                // exception object.
                throw ex;
            }
        }

        //API for adding a master user (inserts basic user info and assign main user sync)
        public void AddMasterUser(User usr, string terminalID, string tz)
        {
            //convert the expiry date that is in UTC to the terminal's time zone
            ConvertUTCExpiryDateToTerminalTime(ref usr, tz);

            // Follows the same path as AddUser, template handling included. The only difference is
            // that the final save goes through SaveMasterUser, which takes no auto-sync flag.
            UserMap umap = AssignUserMap(usr);
            TerminalMap terMap = null;
            TerminalDAO terDAO = null;

            try
            {
                // Get Terminal map to get biometric type.
                terDAO = new TerminalDAO(m_nSession);
                terMap = terDAO.getTerminalByTerminalID(terminalID);

                // If client terminal uses fngerprint, load data
                if (terMap.TerminalProperties.FP)
                {
                    if (usr.fingerprints != null)
                    {
                        if (usr.fingerprints.Length > 0)
                        {
                            // Persist fingerprint to separate table
                            UserFPMap userFPMap = new UserFPMap(umap.UserID, terMap.TerminalProperties.FPType);
                            userFPMap.FPTemplate = usr.fingerprints[0].image;
                            m_user.SaveOrUpdateUserFP(userFPMap);

                            // Remove fingerprint bytes from usermap class prior
                            // to persisting to the users table.
                            umap.FPTemplate = null;
                        }
                    }
                }

                // This is the one step that differs from AddUser.
                m_user.SaveMasterUser(umap, terminalID);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Uses String.CompareTo, a culture-sensitive comparison. A null param1 throws
        /// NullReferenceException, and a non-null param1 against a null param2 counts as not equal,
        /// because CompareTo(null) returns 1.
        /// </summary>
        private bool IsNotEqual(string param1, string param2)
        {
            if (param1.CompareTo(param2) != 0)
            {
                return true;
            }
            return false;
        }

        private bool IsNotEqual(int param1, int param2)
        {
            if (param1 != param2)
            {
                return true;
            }
            return false;
        }

        private bool IsNotEqual(bool param1, bool param2)
        {
            if (param1 != param2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two nulls count as equal and return false. A null against a value returns true, and two
        /// values return true only when they differ. For example, null vs null gives false, while
        /// null vs any date gives true.
        /// </summary>
        private bool IsNotEqual(DateTime? param1, DateTime? param2)
        {
            if ((param1.HasValue == true) || (param2.HasValue == true))
            {
                if ((param1.HasValue != param2.HasValue) || (param1 != param2))
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// mask the STAT1 to send to the terminal without sending the real password used.
        /// </summary>
        /// <param name="usr"></param>
        /// <returns></returns>
        private string reverse_status(UserMap usr)
        {
            // Builds the low-byte flags, shifts them into the top byte and ORs in 0x83. Example:
            // Active, UseCard and UsePass with no FP give 0x01|0x04|0x20|0x40|0x08 = 0x6D, then
            // 0x6D000000 | 0x83 = 0x6D000083, which formats as "6D000083".
            int mask = 0;
            string ret = "";

            //user status
            if (usr.Active)
            {
                mask |= EMPLOYEE_STATUS1_ACTIVE;
            }

            if (usr.UseCard)
            {
                // A card user always gets both the smartcard bit and the smartcard-access bit.
                mask |= EMPLOYEE_STATUS1_SMARTCARD;
                mask |= EMPLOYEE_STATUS1_SMARTCARDACC;
            }

            if (usr.UseFP)
            {
                mask |= EMPLOYEE_STATUS1_FINGERPRINT;
                mask |= EMPLOYEE_STATUS1_FINGERPRINTACC;

                // AutoMatch only counts when fingerprint use is enabled. If UseFP is false, the
                // AutoMatch flag is ignored.
                if (usr.AutoMatch)
                {
                    mask |= EMPLOYEE_STATUS1_AUTOMATCH;
                }
            }

            if (usr.UsePass)
            {
                // UsePass only adds the access bit. The plain password bit is set below for every
                // user.
                mask |= EMPLOYEE_STATUS1_PASSWORDACC;
            }

            // Because this bit is always set, the shifted value is never below 0x08000083. The
            // padding step below depends on that floor.
            mask |= EMPLOYEE_STATUS1_PASSWORD;

            // If the fingerprint-access bit 0x80 is set, the shift makes the int negative. X
            // formatting still prints its eight-digit two's-complement form, for example
            // 0x98000083 as "98000083".
            mask = mask << 24;
            mask |= 0x83;

            // The width 8 pads with leading spaces, not zeros. A value of 0x09000083 (Active plus
            // password only) formats as " 9000083".
            ret = String.Format("{0,8:X}", mask);

            if (ret.Trim().Length == 7)
            {
                // Turns a seven-digit result into eight digits, so " 9000083" becomes "09000083".
                // Given the floor set above, no result is ever shorter than seven digits.
                ret = "0" + ret.Trim();
            }

            return ret;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. Null is returned as null, which String.Format then writes as an
        /// empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Copies an incoming web-service User into a new, unsaved UserMap. Empty text fields are
        /// normalized to "", and the card serial falls back to the user's id. AddUser,
        /// AddMasterUser and UpdateUser all build their map here.
        /// </summary>
        private UserMap AssignUserMap(User usr)
        {
            Log.Info("AssignUserMap");
            UserMap umap = new UserMap();
            
            umap.ID = usr.id;
            umap.UserID = usr.userID;
            umap.FirstName = usr.firstName;
            umap.LastName = usr.lastName;
            umap.OtherName = usr.otherName;
            // This value is overwritten by the next step, which turns a null or empty password
            // into "".
            umap.Password = usr.password;

            if (!String.IsNullOrEmpty(usr.password))
            {
                umap.Password = usr.password;
            }
            else
            {
                umap.Password = "";
            }

            if (!String.IsNullOrEmpty(usr.cardsn))
            {
                umap.CardSN = usr.cardsn;
            }
            else
            {
                // An empty card serial becomes the id as text; for example, id 42 gives "42".
                // UpdateUser and GetUsers detect this placeholder by comparing CardSN with the ID
                // text.
                umap.CardSN = Convert.ToString(usr.id);
            }

            // The level is stored as its enum name. A level outside these four cases leaves
            // umap.AdminLevel at whatever UserMap holds by default.
            switch (usr.adminLevel)
            {
                case AdminLevel.PERSONALUSER:
                    umap.AdminLevel = AdminLevel.PERSONALUSER.ToString();
                    break;
                case AdminLevel.NETWORKADMIN:
                    umap.AdminLevel = AdminLevel.NETWORKADMIN.ToString();
                    break;
                case AdminLevel.USERADMIN:
                    umap.AdminLevel = AdminLevel.USERADMIN.ToString();
                    break;
                case AdminLevel.SUPERADMIN:
                    umap.AdminLevel = AdminLevel.SUPERADMIN.ToString();
                    break;
            }

            if (usr.fingerprintSecurityLevel == FingerprintSecurityLevel.LOWEST)
            {
                // LOWEST is stored as 0. Every other level is stored as its underlying enum
                // integer.
                umap.FPLevel = 0; // set to default FP security level
            }
            else
            {
                umap.FPLevel = (int)usr.fingerprintSecurityLevel;
            }

            if (!String.IsNullOrEmpty(usr.message))
            {
                umap.Message = usr.message;
            }
            else
            {
                umap.Message = "";
            }

            // Callers have already shifted this date from UTC into the terminal's zone. A value in
            // the 1970 sentinel year is passed through unchanged.
            umap.ExpiryDate = usr.expirydate;
            umap.FPGroupID = usr.fpgroupid;

            Log.Info("user status");
            umap.Active = usr.status.active;
            umap.AutoMatch = usr.status.autoMatch;
            umap.UseFP = usr.status.fingerprint;
            umap.UsePass = usr.status.password;
            umap.UseCard = usr.status.smartCard;

            Log.Info("template");
            if (usr.fingerprints != null)
            {
                if (usr.fingerprints.Length > 0)
                {
                    umap.FPTemplate = usr.fingerprints[0].image;
                    // The size is taken from the first image only, and a null image in element 0
                    // throws here.
                    umap.FPTemplateSize = usr.fingerprints[0].image.Length;
                }
            }

            Log.Info("user group");
            // Each group and department id becomes a new child map. Null arrays leave the
            // collections as UserMap creates them.
            if (usr.groupID != null)
            {
                if (usr.groupID.Length > 0)
                {
                    foreach (int g_id in usr.groupID)
                    {
                        umap.AddGroup(new UserGroupMap(g_id));
                    }
                }
            }

            Log.Info("user department");
            if (usr.departmentID != null)
            {
                foreach (int d_id in usr.departmentID)
                {
                    umap.AddDept(new UserDeptMap(d_id));
                }

            }

            return umap;
        }

        /// <summary>
        /// Builds an outgoing User from a stored UserMap. The id is the terminal-specific uid, not
        /// umap.ID, and the fingerprint fields are filled only when the terminal supports
        /// fingerprints. Called by GetUsers for each queued entry.
        /// </summary>
        private User AssignUser(UserMap umap, int uid, string terminalID)
        {
            Log.Info("AssignUser");
            User user = new User();

            // The terminal is looked up again for every user, because its FP flag and FP type
            // decide which fingerprint fields are filled.
            TerminalDAO terDAO = new TerminalDAO(m_nSession);
            TerminalMap terMap = terDAO.getTerminalByTerminalID(terminalID);

            Log.Info("user status");
            user.status = new Status();
            user.status.active = umap.Active;
            user.status.smartCard = umap.UseCard;


            user.id = uid;
            user.userID = umap.UserID;
            user.firstName = umap.FirstName;
            user.lastName = umap.LastName;
            user.otherName = umap.OtherName;

            try
            {
                // The parse ignores case. A null or unrecognized stored level makes Enum.Parse
                // throw, and the catch falls back to PERSONALUSER.
                AdminLevel adminLevel = (AdminLevel)Enum.Parse(typeof(AdminLevel), umap.AdminLevel, true);
                user.adminLevel = adminLevel;
            }
            catch
            {
                user.adminLevel = AdminLevel.PERSONALUSER;
            }

            if (!String.IsNullOrEmpty(umap.CardSN))
            {
                user.cardsn = umap.CardSN;
            }
            else
            {
                // The fallback uses user.id, which is already the terminal uid at this point, not
                // the database ID.
                user.cardsn = Convert.ToString(user.id);
            }

            user.status.password = umap.UsePass;

            if (!String.IsNullOrEmpty(umap.Password))
            {
                user.password = umap.Password;
            }
            else
            {
                user.password = "";
            }
            // The stored integer is cast directly, so a stored 0 comes back as whichever enum
            // member has the value 0.
            user.fingerprintSecurityLevel = (FingerprintSecurityLevel)umap.FPLevel;

            if (terMap.TerminalProperties.FP) // if terminal has fingerprint support
            {
                user.fpgroupid = umap.FPGroupID;
                user.status.autoMatch = umap.AutoMatch;
                user.status.fingerprint = umap.UseFP;

                // Get fingerprint template via UserFPMap class
                IList<UserFPMap> fpMap = null;
                UserFPMap userfpMap = null;
                // Templates are looked up by UserID and the terminal's FP type, so a template
                // stored for another type is not found.
                fpMap = m_user.getUserFP(user.userID, terMap.TerminalProperties.FPType);
                if (fpMap != null)
                {
                    // Only the first row is used. An empty list or a null result leaves userfpMap
                    // null.
                    if (fpMap.Count >= 1)
                    {
                        userfpMap = fpMap[0];
                    }
                    else
                    {
                        userfpMap = null;
                    }
                }

                user.fingerprints = new Fingerprint[1];
                //add fingerprint image, if available
                if (userfpMap != null && userfpMap.FPTemplate != null)
                {
                    if (userfpMap.FPTemplate.Length > 0)
                    {
                        Log.Info("copy fingerprint image");
                        Fingerprint fp = new Fingerprint();
                        fp.image = new byte[userfpMap.FPTemplate.Length];
                        // The template is copied into a fresh array, so the returned User does not
                        // share its bytes with the stored map.
                        Array.Copy(userfpMap.FPTemplate, fp.image, userfpMap.FPTemplate.Length);
                        user.fingerprints[0] = fp;
                    }
                }
                else
                {
                    // No stored template (no row, or a row without one) means fingerprints is null,
                    // not an empty array.
                    user.fingerprints = null;
                }
            }
            else
            {
                // On a terminal without FP support, every fingerprint field is cleared, whatever
                // the stored record holds.
                user.fpgroupid = 0;
                user.status.autoMatch = false;
                user.status.fingerprint = false;
                user.fingerprints = null;
            }

            if (!String.IsNullOrEmpty(umap.Message))
            {
                user.message = umap.Message;
            }
            else
            {
                // An empty stored message goes out as a single space, whereas AssignUserMap stores
                // an empty incoming message as "".
                user.message = " ";
            }
            if (umap.ExpiryDate.HasValue)
            {
                DateTime expDate = umap.ExpiryDate.Value;
                // Seconds and fractions are dropped; 10:15:42 becomes 10:15:00. The new DateTime
                // has Unspecified kind, which ConvertTimeToUtc treats as time in the given zone.
                user.expirydate = new DateTime(expDate.Year, expDate.Month, expDate.Day, expDate.Hour, expDate.Minute, 0);
            }
            else
            {
                // A missing expiry is sent as the 1970 sentinel, which the conversion methods
                // recognize by its year and skip.
                user.expirydate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            }


            Log.Info("user group");
            if (umap.UserGroupMap != null)
            {
                // The array is sized to the collection count, and the counter fills it in
                // enumeration order. A null collection leaves groupID unset.
                user.groupID = new int[umap.UserGroupMap.Count];
                int index = 0;

                foreach (UserGroupMap grp in umap.UserGroupMap)
                {
                    user.groupID[index] = grp.GroupID;
                    index++;
                }
            }

            Log.Info("user department");
            if (umap.UserDeptMap != null)
            {
                // Department ids are copied the same way as the group ids above.
                user.departmentID = new int[umap.UserDeptMap.Count];

                int index = 0;
                foreach (UserDeptMap dept in umap.UserDeptMap)
                {
                    user.departmentID[index] = dept.DeptID;
                    index++;
                }
            }
            return user;
        }

        /// <summary>
        /// Shifts an incoming UTC expiry into the terminal's zone; for example, 10:00 UTC becomes
        /// 12:00 in a zone at UTC+2. Any date in year 1970 is treated as "no expiry" and left
        /// alone. An unknown zone id or a rejected conversion is logged, and the date stays
        /// unchanged.
        /// </summary>
        private void ConvertUTCExpiryDateToTerminalTime(ref User usr, string tz)
        {
            try
            {
                if (!(usr.expirydate.Year == 1970))
                {
                    //User expiry date is in UTC. Convert it to terminal time
                    TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(tz);
                    // ConvertTimeFromUtc throws if the value's Kind is Local. The catch below then
                    // leaves the expiry as it was.
                    DateTime expirydate = TimeZoneInfo.ConvertTimeFromUtc(usr.expirydate, timeZone);

                    usr.expirydate = expirydate;
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Problem converting user expire date, user:{0} Error:{1}", usr.userID, ex.ToString()));
            }
        }

        /// <summary>
        /// Converts a terminal-local expiry back to UTC and returns it. The input comes back
        /// unchanged for the 1970 sentinel and when the zone lookup or conversion throws, so
        /// callers always get a usable value.
        /// </summary>
        private DateTime ConvertExpiryDateToUTCTerminal(DateTime expirydate, string tz)
        {
            try
            {
                if (!(expirydate.Year == 1970))
                {
                    //Convert expiry date to UTC prior to sending to terminal
                    TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(tz);
                    // ConvertTimeToUtc rejects values whose Kind conflicts with the zone, and
                    // values that fall in a skipped daylight-saving hour. Either case ends in the
                    // catch.
                    DateTime expDate = TimeZoneInfo.ConvertTimeToUtc(expirydate, timeZone);
                    expirydate = expDate;
                    return expDate;
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Problem converting user expire date, Error:{0}", ex.ToString()));
            }

            return expirydate;
        }
        /// <summary>
        /// Performs the same conversion in place on a User, logging the user id on failure.
        /// GetUsers calls it on each outgoing user.
        /// </summary>
        private void ConvertExpiryDateToUTCTerminal(ref User usr, string tz)
        {
            try
            {
                if (!(usr.expirydate.Year == 1970))
                {
                    //Convert expiry date to UTC prior to sending to terminal
                    TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(tz);
                    DateTime expDate = TimeZoneInfo.ConvertTimeToUtc(usr.expirydate, timeZone);
                    usr.expirydate = expDate;
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Problem converting user expire date to UTC, user:{0} Error:{1}", usr.userID, ex.ToString()));
            }
        }

        public void UpdateUser(User usr, string terminalID, bool IsAutoSync, string tz)
        {
            //convert the expiry date that is in UTC to the terminal's time zone
            ConvertUTCExpiryDateToTerminalTime(ref usr, tz);

            // The terminal's hardware version, SC flag and FP flag decide which groups of fields
            // may be updated below.
            TerminalMap terMap;
            TerminalDAO terDAO = new TerminalDAO(m_nSession);
            terMap = terDAO.getTerminalByTerminalID(terminalID);

            // The stored record must exist. Later steps read its fields and collections directly.
            UserMap umap = m_user.getUser(usr.userID);

            // The incoming user goes through the same normalization as a new user, so an empty
            // password or card serial compares as "" or as the id text.
            UserMap user = AssignUserMap(usr);

            // Each field is copied onto the stored record only when it differs, so the stored
            // entity keeps any values this method does not touch.
            if (IsNotEqual(user.FirstName, umap.FirstName))
            {
                umap.FirstName = user.FirstName;
            }

            if (IsNotEqual(user.LastName, umap.LastName))
            {
                umap.LastName = user.LastName;
            }

            if (IsNotEqual(user.OtherName, umap.OtherName))
            {
                umap.OtherName = user.OtherName;
            }

            if (IsNotEqual(user.AdminLevel, umap.AdminLevel))
            {
                umap.AdminLevel = user.AdminLevel;
            }

            if (IsNotEqual(user.Message, umap.Message))
            {
                umap.Message = user.Message;
            }

            // The nullable comparison treats two missing dates as equal. A date added or removed
            // counts as a change.
            if (IsNotEqual(user.ExpiryDate, umap.ExpiryDate))
            {
                umap.ExpiryDate = user.ExpiryDate;
            }

            if (IsNotEqual(user.Active, umap.Active))
            {
                umap.Active = user.Active;
            }
            // Password fields are only updated when the terminal's hardware is not AMPROX2. For
            // AMPROX2 terminals, the stored values are kept.
            if (terMap.TerminalProperties.HardwareVersion != TERMINAL_VERSION.AMPROX2) // fp terminal
            {
                if (IsNotEqual(user.Password, umap.Password))
                {
                    umap.Password = user.Password;
                }

                if (IsNotEqual(user.UsePass, umap.UsePass))
                {
                    umap.UsePass = user.UsePass;
                }
            }

            // Card fields change only on terminals with smartcard support.
            if (terMap.TerminalProperties.SC) // if terminal has smartcard support
            {
                if (IsNotEqual(user.UseCard, umap.UseCard))
                {
                    umap.UseCard = user.UseCard;
                }

                if (IsNotEqual(user.CardSN, umap.CardSN))
                {
                    // A card serial equal to the incoming id text is the placeholder from
                    // AssignUserMap, so the stored record gets its own ID text instead. Example:
                    // incoming id 7 with no card gives "7", and the stored record with ID 15 then
                    // gets "15".
                    if (user.CardSN != user.ID.ToString())
                    {
                        umap.CardSN = user.CardSN;
                    }
                    else
                    {
                        umap.CardSN = umap.ID.ToString();
                    }
                }
            }

            UserFPMap userFPMap = null;
            if (terMap.TerminalProperties.FP) // if terminal has fingerprint support
            {
                try
                {
                    // A null result would throw on Count. That exception, like any other in this
                    // block, is only logged, and the update continues.
                    IList<UserFPMap> fpMap = m_user.getUserFP(usr.userID, terMap.TerminalProperties.FPType);
                    
                    if (fpMap.Count >= 1)
                    {
                        userFPMap = fpMap[0];
                    }
                    else
                    {
                        // With no stored template, a new row is prepared for this user and FP
                        // type, but it is saved only if a non-empty template arrived.
                        userFPMap = new UserFPMap(usr.userID, terMap.TerminalProperties.FPType);
                    }

                    if (IsNotEqual(user.FPLevel, umap.FPLevel))
                    {
                        umap.FPLevel = user.FPLevel;
                    }

                    if (IsNotEqual(user.FPGroupID, umap.FPGroupID))
                    {
                        umap.FPGroupID = user.FPGroupID;
                    }

                    if (IsNotEqual(user.UseFP, umap.UseFP))
                    {
                        umap.UseFP = user.UseFP;
                    }

                    if (IsNotEqual(user.AutoMatch, umap.AutoMatch))
                    {
                        umap.AutoMatch = user.AutoMatch;
                    }

                    // A null or empty incoming template sets userFPMap to null, so nothing is
                    // written and the stored template stays as it was.
                    if (user.FPTemplate != null)
                    {
                        if (user.FPTemplate.Length > 0)
                        {
                            // Update fingerprint biometric template
                            userFPMap.FPTemplate = user.FPTemplate;
                        }
                        else
                        {
                            userFPMap = null;
                        }
                    }
                    else
                    {
                        userFPMap = null;
                    }
                }
                catch (Exception ex)
                {
                    // Fingerprint errors do not stop the update. Group, department and user
                    // changes still go through, and userFPMap may still be saved below if it was
                    // set before the failure.
                    Log.Error(ex.ToString());
                }
            }

            try
            {
                // The existing department rows are deleted one by one, and the collection is
                // cleared only after the loop, because removing during the foreach would change
                // what is being enumerated. The incoming list then replaces the set instead of
                // merging with it.
                foreach (UserDeptMap dept in umap.UserDeptMap)
                {
                    m_user.Delete<UserDeptMap>(dept);
                }
                umap.RemoveAllDept();

                // Departments are rebuilt from the raw incoming array. A null array leaves the
                // user with none.
                if (usr.departmentID != null)
                {
                    foreach (int d_id in usr.departmentID)
                    {
                        umap.AddDept(new UserDeptMap(d_id));
                    }
                }


                // Groups are replaced the same way as departments. A null groupID leaves the user
                // with no groups.
                foreach (UserGroupMap grp in umap.UserGroupMap)
                {
                    m_user.Delete<UserGroupMap>(grp);
                }
                umap.RemoveAllGroup();

                if (usr.groupID != null)
                {
                    foreach (int g_id in usr.groupID)
                    {
                        umap.AddGroup(new UserGroupMap(g_id));
                    }
                }

                if (terMap.TerminalProperties.FP) // if terminal has fingerprint support
                {
                    if (userFPMap != null)
                    {
                        // The template row is written before the user update.
                        m_user.SaveOrUpdateUserFP(userFPMap);
                    }
                }

                // The user row is saved last, after the group and department rows and the
                // template.
                m_user.Update(umap, terminalID, IsAutoSync);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void DeleteUser(User usr, string terminalID, bool IsAutoSync)
        {
            try
            {
                // Only usr.userID is used. The other fields of the User are ignored.
                m_user.Delete_WS(usr.userID, terminalID, IsAutoSync);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IList<UserSyncMap> GetUserSyncList(syncType sync_type, string terminalID)
        {
            // A sync type other than the three handled below returns this empty list.
            IList<UserSyncMap> list = new List<UserSyncMap>();

            switch (sync_type)
            {
                case syncType.USERADD:
                    {
                        Log.Info(String.Format("user Add terminal id: {0}", terminalID));
                        // The three types map to the queue keys "NEW", "UPDATE" and "DELETE" for
                        // the given terminal.
                        list = m_user.getUserSync("NEW", terminalID);
                        break;
                    }
                case syncType.USERUPDATE:
                    {
                        Log.Info(String.Format("user Update terminal id: {0}", terminalID));
                        list = m_user.getUserSync("UPDATE", terminalID);
                        break;
                    }
                case syncType.USERDELETE:
                    {
                        Log.Info(String.Format("user Delete terminal id: {0}", terminalID));
                        list = m_user.getUserSync("DELETE", terminalID);
                        break;
                    }
            }

            return list;
        }

        public User[] GetUsers(IList<UserSyncMap> UserSync_list, string tz, string terminalID)
        {
            User[] users = null;

            // An empty list returns null, not an empty array. A null list throws on Count.
            if (UserSync_list.Count > 0)
            {
                users = new User[UserSync_list.Count];

                int index = 0;
                int uid = 0;


                TerminalUserDAO terDAO = new TerminalUserDAO(m_nSession);

                // Each queue entry is removed right after its User is built and converted. An
                // exception partway through leaves the earlier entries removed and the later ones
                // still queued.
                for (index = 0; index < UserSync_list.Count; index++)
                {
                    UserMap umap = m_user.getUser(UserSync_list[index].UserID);

                    // The terminal-specific uid becomes the outgoing id, replacing the database
                    // ID.
                    uid = terDAO.getTerminalUserUID(UserSync_list[index].UserID, terminalID);
                    
                    users[index] = AssignUser(umap, uid, terminalID);

                    /* if User's cardsn is null in the database, we should get User's ID from the database
                     * which is fetched in the above statement 
                     * and  assign users[index].cardsn with it that user will get sent to the terminal.
                     */
                    if (umap.CardSN == umap.ID.ToString())
                    {
                        // When the stored card serial is just the record's own ID text, the
                        // placeholder is rewritten with the terminal uid. Example: stored ID 15
                        // with CardSN "15" and uid 3 gives cardsn "3".
                        users[index].cardsn = users[index].id.ToString();
                    }

                    //convert the expiry date to UTC
                    ConvertExpiryDateToUTCTerminal(ref users[index], tz);

                    // remove job from SQL queue after assignment
                    m_user.RemoveUserSync(UserSync_list[index].ID);
                }
            }

            return users;
        }


        public int getUID(string userid, string terminalID)
        {
            // Delegates to UserDAO.requestUID with the same two arguments.
            return m_user.requestUID(userid, terminalID);
        }

        public int getTerminalUID(string userid, string terminalID)
        {
            m_term_user = new TerminalUserDAO(m_nSession);
            // Generates a uid from the terminal's user table using a fresh TerminalUserDAO, which
            // is kept in m_term_user.
            int uid = m_term_user.generateTerminalUserUID(terminalID);

            return uid;
        }

        public int getExistingUID(string userID, string terminalID)
        {
            return m_user.GetExistingUID(userID, terminalID);
        }

        public int getNewUID()
        {
            // Generates a database ID that is independent of any terminal.
            return m_user.GenerateID();
        }

        public void deleteValidateUID(string userid, string terminalID)
        {
            Log.Info("delete validatedUI");
            // Delegates removal of the validated uid for this user and terminal to UserDAO.
            m_user.DeleteValidatedUID(userid, terminalID);
        }

        //Dump UserMap to an SQLite (SQLite3 or SQLite2) database as is required by the ADMS-2200 terminal.
        public void DumpUser2SQLite(string terminalID, bool IsAutoSync, string dumpDir, StreamWriter sw)
        {
            // Collects the users written to the script. Its final count is stored as the
            // terminal's RegisteredUser.
            IList<UserMap> alist = new List<UserMap>();
            TerminalDAO terDAO = null;
            TerminalMap terMap = null;
            TerminalUserDAO termUserDAO = null;

            try
            {
                // Clear all users from the terminals for the current SQL insertion batch
                // Emptying this table forces addition of our user list
                #region Clear SQL users
                string SQLcmd;

                // Here the DAOs are built from the session factory, not the session, and the
                // finally block disposes them whether or not the dump succeeds.
                terDAO = new TerminalDAO(m_nSession.SessionFactory);
                terMap = terDAO.getTerminalByTerminalID(terminalID);

                // delete all EMPLOYEE records from the db_employeeinto_t
                SQLcmd = String.Format("delete from db_employeeinfo_t where id >= 1;\n");
                // The delete statements come first in the script, so the inserts written later
                // rebuild the employee and fingerprint index tables from empty.
                sw.Write(SQLcmd);

                // delete all records from db_fingerprint_index_t
                SQLcmd = String.Format("delete from db_fingerprint_index_t;\n");
                sw.Write(SQLcmd);

                termUserDAO = new TerminalUserDAO(m_nSession.SessionFactory);

                int maxTerminalUser = terMap.MaxUser;

                // At most MaxUser assignments are fetched, starting from offset 0.
                IList<TerminalUserMap> listTermUser = termUserDAO.getListTerminalUserByTerminalMaxUserCount(terminalID, maxTerminalUser, 0);

                int uid = 1;

                if (listTermUser.Count > 0)
                {
                    if (IsAutoSync)
                    {
                        // With auto-sync on and equal counts, the existing assignments are reused.
                        // If the counts differ, they are rebuilt from the user table.
                        int lusercount = m_user.UserCount();
                        if (lusercount == listTermUser.Count)
                        {
                            foreach (TerminalUserMap terUser in listTermUser)
                            {
                                TerminalUserMap tmap = terUser;
                                UserMap umap = m_user.getUser(tmap.UserID);
                                // The terminal's uniqueID replaces the ID on the loaded map, so
                                // the script's id column carries the terminal's number.
                                umap.ID = tmap.uniqueID;
                                alist.Add(umap);
                            }
                        }
                        else // new user found
                        {
                            // Every assignment for the terminal is dropped, then the first MaxUser
                            // users are assigned again under their own IDs.
                            termUserDAO.RemoveAllTerminalUsers(terminalID);
                            alist = m_user.GetUserByTerminalMaxUserCount(maxTerminalUser, 0);

                            foreach (UserMap terUser in alist)
                            {
                                UserMap umap = terUser;
                                m_user.AddUserToTerminal(umap.UserID, terminalID, umap.ID);
                            }
                        }
                    }
                    else
                    {
                        // Without auto-sync, the current assignments are always reused as they
                        // stand, whether or not the user counts match.
                        foreach (TerminalUserMap terUser in listTermUser)
                        {
                            TerminalUserMap tmap = terUser;
                            UserMap umap = m_user.getUser(tmap.UserID);
                            umap.ID = tmap.uniqueID;
                            alist.Add(umap);
                        }
                    }

                    m_term_user = new TerminalUserDAO(m_nSession);

                    int uid_t = m_term_user.getLastTerminalUserUid(terminalID);

                    uid = m_user.GetLastAccessManagerUserUID();

                    // The larger of the two last uids wins; for example, 40 from the terminal
                    // against 35 overall gives 40. This value is then written back by
                    // updateTerminalUserUid.
                    if (uid_t > uid)
                    {
                        uid = uid_t;
                    }
                }
                else
                {
                    // delete all records from events table
                    SQLcmd = String.Format("delete from db_eventlog_t;\n");
                    // A terminal with no assignments also has its event log table cleared.
                    sw.Write(SQLcmd);

                    if (!IsAutoSync)
                    {
                        // Without auto-sync, only the user A999 is assigned. A missing A999 record
                        // throws at defUser.ID, and the outer catch logs and rethrows.
                        UserMap defUser = m_user.getUser("A999");
                        alist.Add(defUser);
                        m_user.AddUserToTerminal("A999", terminalID, defUser.ID);
                        uid = defUser.ID;
                    }
                    else
                    {
                        alist = m_user.GetUserByTerminalMaxUserCount(maxTerminalUser, 0);

                        foreach (UserMap terUser in alist)
                        {
                            UserMap umap = terUser;
                            m_user.AddUserToTerminal(umap.UserID, terminalID, umap.ID);
                        }
                    }

                    // This overwrites the uid set from A999 above, so the stored uid in this
                    // branch is always the last overall uid.
                    uid = m_user.GetLastAccessManagerUserUID();
                }

                // The uid and the registered count are saved before any insert is written. A
                // failure later in the dump leaves them updated.
                termUserDAO.updateTerminalUserUid(terminalID, uid);
                terMap.RegisteredUser = alist.Count;
                terDAO.UpdateTerminal(terMap);
                #endregion

                #region Insert SQL users
                // if terminal was previously setup for use with Access Manager
                if (alist.Count > 0)
                {
                    // extract time zone id
                    string tmz = terDAO.getTerminalTimeZone(terminalID);//server id

                    // refresh user list
                    foreach (UserMap terUser in alist)
                    {
                        // A reference to the loaded map. Changes to its FP fields below are made
                        // on the same object.
                        UserMap umap = terUser;

                        // usr1 is always ";0;". grp1 and dpt1 start as ";0;" but are always
                        // replaced below, either by a list or by "".
                        string usr1 = ";0;";
                        string grp1 = ";0;";
                        string dpt1 = ";0;";
                        string role1 = "P";
                        IList<UserFPMap> fpMap = null;

                        // On FP terminals, the first stored template for the terminal's type is
                        // attached. On other terminals, the FP flags and group are cleared, so
                        // neither the status mask nor the index row claims a fingerprint.
                        if (terMap.TerminalProperties.FP)
                        {
                            fpMap = m_user.getUserFP(umap.UserID, terMap.TerminalProperties.FPType);

                            if (fpMap != null)
                            {
                                if (fpMap.Count >= 1)
                                {
                                    // Only one template per user is sent to the terminal.
                                    umap.FPTemplate = fpMap[0].FPTemplate;
                                }
                            }
                        }
                        else
                        {
                            umap.AutoMatch = false;
                            umap.UseFP = false;
                            umap.FPGroupID = 0;
                        }

                        // This must run after the FP flags are adjusted above, because the mask
                        // reads UseFP and AutoMatch.
                        string stat_1 = reverse_status(umap); //mask users stat1 status from the server on the terminal
                        
                        if (umap.UserGroupMap.Count > 0)
                        {
                            // Ids are written between semicolons; groups 3 and 7 give ";3;7;". A
                            // user without groups gets "".
                            grp1 = ";";
                            foreach (UserGroupMap grp in umap.UserGroupMap)
                            {
                                grp1 += grp.GroupID.ToString() + ";";
                            }
                        }
                        else
                        {
                            grp1 = "";
                        }
                        if (umap.UserDeptMap.Count > 0)
                        {
                            dpt1 = ";";
                            foreach (UserDeptMap dept in umap.UserDeptMap)
                            {
                                dpt1 += dept.DeptID.ToString() + ";";
                            }
                        }
                        else
                        {
                            dpt1 = "";
                        }
                        // Maps the stored level name to a one-letter role, with "DEPTADMIN"
                        // matched as a literal string. Any other value keeps the default "P".
                        if (umap.AdminLevel == AdminLevel.SUPERADMIN.ToString())
                        {
                            role1 = "B";
                        }
                        else if (umap.AdminLevel == AdminLevel.NETWORKADMIN.ToString())
                        {
                            role1 = "S";
                        }
                        else if (umap.AdminLevel == AdminLevel.PERSONALUSER.ToString())
                        {
                            role1 = "P";
                        }
                        else if (umap.AdminLevel == AdminLevel.USERADMIN.ToString())
                        {
                            role1 = "U";
                        }
                        else if (umap.AdminLevel == "DEPTADMIN")
                        {
                            role1 = "D";
                        }

                        uint newDate;

                        // The stored local expiry is converted to UTC in the terminal's zone, then
                        // to a uint count of seconds. A conversion failure sends the unconverted
                        // date.
                        if (umap.ExpiryDate != null)
                        {
                            //Convert expiry date to UTC prior to sending to terminal
                            DateTime expDate = ConvertExpiryDateToUTCTerminal((DateTime)umap.ExpiryDate, tmz);

                            //Convert date to the form used in the terminal: Seconds since 1970
                            newDate = Utility.Convert2Time_t(expDate);
                        }
                        else
                        {
                            // A missing expiry is sent as the 1970 sentinel.
                            newDate = Utility.Convert2Time_t(new DateTime(1970, 1, 1, 0, 0, 0, 0));
                        }

                        // insert user into database
                        SQLcmd = String.Format("INSERT INTO DB_EMPLOYEEINFO_T (id, employeeID, firstname, lastname, othername, roleString, jobString, deptString, " +
                            "password, status, cardsn, fpTemplateid1, fpTemplateid2, fpTemplateid3, fpID, fpLevel, AdminLevel, message, expiryDate) " +
                            "VALUES({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', {11}, {12}, {13}, {14},\t{15},  '{16}', '{17}', {18});\n",
                           umap.ID, EscapeSqlText(umap.UserID), umap.getSQL_FirstName(), umap.getSQL_LastName(), umap.getSQL_OtherName(),
                           usr1, grp1, dpt1, EscapeSqlText(umap.Password), stat_1, EscapeSqlText(umap.CardSN), 0, 0, 0, 0, umap.FPLevel, role1, umap.getSQL_Message(), newDate);
                        // Numeric fields are unquoted. Text fields pass through EscapeSqlText or
                        // the map's getSQL_ methods, and the three template ids and fpID are
                        // always 0.
                        sw.Write(SQLcmd);

                        // insert fingerprint-to-template index into database
                        SQLcmd = String.Format("INSERT INTO DB_FINGERPRINT_INDEX_T(ID,EMPLOYEEID,FPID,GROUPID,AUTOMATCH) VALUES({0},'{1}',0,{2},{3});\n",
                            umap.ID, EscapeSqlText(umap.UserID), umap.FPGroupID, umap.AutoMatch ? 1 : 0);
                        // An index row is written for every user, even one without a template,
                        // with FPID 0 and AutoMatch written as 1 or 0.
                        sw.Write(SQLcmd);

                        // load fingerprint template into file
                        if (umap.FPTemplate != null)
                        {
                            if(terMap.TerminalProperties.FP)
                            {
                                try
                                {
                                    // Template files go into the "fam" folder under dumpDir.
                                    // FileStream does not create folders, so a missing folder
                                    // throws DirectoryNotFoundException.
                                    string fpPath = Path.Combine(dumpDir, "fam");                                    
                                    string fpFile = "";
                                    TERMINAL_FPTYPE fpType = 0;
                                    fpType = terMap.TerminalProperties.FPType;
                                    bool OutFile = false;
                                    // Only FLI, the IDKit template (.idk), and FAM, the TouchChip template (.tp), produce a file,
                                    // named by the user's ID, for example 42.idk. Other types
                                    // write nothing.
                                    switch (fpType)
                                    {
                                        case TERMINAL_FPTYPE.FLI:
                                            // For 20m-s, 40-s. The file extension is *.idk
                                            fpFile = String.Format("{0}.idk", umap.ID);
                                            OutFile = true;
                                            break;
                                        case TERMINAL_FPTYPE.FAM:
                                            // For 100ht. The file extension is *.tp
                                            fpFile = String.Format("{0}.tp", umap.ID);
                                            OutFile = true;
                                            break;
                                        case TERMINAL_FPTYPE.NONE:
                                            OutFile = false;
                                            break;
                                        default:
                                            OutFile = false;
                                            break;
                                    }
                                    if (OutFile)
                                    {
                                        fpFile = Path.Combine(fpPath, fpFile);
                                        // FileMode.Create overwrites any existing file with the
                                        // same name. BinaryWriter.Write(byte[]) writes the raw
                                        // bytes with no length prefix, and disposing the writer
                                        // also closes the stream.
                                        FileStream stream = new FileStream(fpFile, FileMode.Create);
                                        using (BinaryWriter writer = new BinaryWriter(stream))
                                        {
                                            writer.Write(umap.FPTemplate);
                                            writer.Close();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A file error ends the whole dump through the outer catch,
                                    // which logs and rethrows it.
                                    throw ex;
                                }
                            }
                        }

                    } // end of for alist.Count
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a partly written script is not sent as the package.
                Log.Error("DumpUser2SQLite:" + ex.ToString());
                throw;
            }
            finally
            {
                // The caller's StreamWriter is not closed here.
                if (terDAO != null) terDAO.Dispose();
                if (termUserDAO != null) termUserDAO.Dispose();
            }
        }

        public void RemoveUserSync(IList<UserSyncMap> sync_list)
        {
            // A null list is logged as an error and ignored. An empty list is logged separately
            // below.
            if (sync_list == null)
            {
                Log.Error("No user found in Access_User_sync queue");
                return;
            }

            if (sync_list.Count > 0)
            {
                // Only the first entry's user id is logged, however many entries are removed.
                Log.Debug(String.Format("Syncing User:{0}", sync_list[0].UserID));

                int i = 0;

                for (i = 0; i < sync_list.Count; i++)
                {
                    // Entries are removed one at a time by queue ID. An exception stops the loop,
                    // leaving the remaining entries queued.
                    m_user.RemoveUserSync(sync_list[i].ID);
                }
            }
            else
            {
                Log.Error("No user found in Access_User_sync");
            }
        }

        public void RemoveMainUserSync(syncType stype, string terminalID)
        {
            // The two enums are cast by their numeric values, so syncType and
            // AccessManagerCore.SyncType must keep matching values.
            m_user.CleanUserSync((AccessManagerCore.SyncType)stype, terminalID);
        }

        public bool IsUserExists(string userID)
        {
            Log.Info("IsUserExists");
            // True when a record with this UserID is found.
            return (m_user.getUser(userID) != null);
        }

        public void AddUserTerminal(string userid, string terminalID, int uniqueID)
        {
            // Records the user under the given unique ID on the terminal.
            m_user.AddUserToTerminal(userid, terminalID, uniqueID);
        }

        //API for merging a user (inserts basic user info and assign main user sync)
        public void MergeUser(User usr, string terminalID, string tz)
        {
            //convert the expiry date that is in UTC to the terminal's time zone
            ConvertUTCExpiryDateToTerminalTime(ref usr, tz);

            // Unlike AddUser, the ID is chosen by AssignMergeUserMap. It may be a stored ID or a
            // newly generated one instead of the incoming id.
            UserMap umap = AssignMergeUserMap(usr);
            TerminalMap terMap = null;
            TerminalDAO terDAO = null;

            try
            {
                // Get Terminal map to get biometric type.
                terDAO = new TerminalDAO(m_nSession);
                terMap = terDAO.getTerminalByTerminalID(terminalID);

                // If client terminal uses fngerprint, load data
                if (terMap.TerminalProperties.FP)
                {
                    if (usr.fingerprints != null)
                    {
                        if (usr.fingerprints.Length > 0)
                        {
                            // Persist fingerprint to separate table
                            UserFPMap userFPMap = new UserFPMap(umap.UserID, terMap.TerminalProperties.FPType);
                            userFPMap.FPTemplate = usr.fingerprints[0].image;
                            m_user.SaveOrUpdateUserFP(userFPMap);

                            // Remove fingerprint bytes from usermap class prior
                            // to persisting to the users table.
                            umap.FPTemplate = null;
                        }
                    }
                }

                // Only the final save differs from AddUser. The template handling above is the
                // same.
                m_user.SaveMergeUser(umap, terminalID);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Chooses the database ID for a merged user, then fills the other fields the same way
        /// AssignUserMap does. For any user other than A999, the ID is the stored ID when the
        /// UserID already exists, otherwise a newly generated one, whatever IsUIDExist returns.
        /// </summary>
        private UserMap AssignMergeUserMap(User usr)
        {
            Log.Info("AssignMergeUserMap");
            UserMap umap = new UserMap();

            // A999 is matched regardless of case. It gets a generated ID only while the user table
            // is empty; otherwise it keeps the incoming id unless a stored record overrides that
            // below.
            if (usr.userID.ToLower() == "a999")
            {
                if (m_user.UserCount() == 0)
                {
                    int uid = m_user.GenerateID();
                    umap.ID = uid;
                }
                else
                {
                    umap.ID = usr.id;
                }
            }

            // Fetched once here. A null result means the UserID is new, and decides both branches
            // below.
            UserMap user = m_user.getUser(usr.userID);

            if (m_user.IsUIDExist(usr.id))
            {
                // When the incoming id is already taken, A999 keeps the ID set above. Any other
                // user takes its stored ID, or a generated one if it is new.
                if (usr.userID.ToLower() != "a999")
                {
                    if (user == null) //check for USERID
                    {
                        int uid = m_user.GenerateID();
                        umap.ID = uid;
                    }
                    else
                    {
                        umap.ID = user.ID;
                    }
                }
            }
            else
            {
                // When the incoming id is free, a known UserID, including A999, takes its stored
                // ID. A new user other than A999 gets a generated ID.
                if (user == null) //check for USERID
                {
                    if (usr.userID.ToLower() != "a999")
                    {
                        int uid = m_user.GenerateID();
                        umap.ID = uid;
                    }
                }
                else
                {
                    umap.ID = user.ID;
                }

            }

            umap.UserID = usr.userID;
            umap.FirstName = usr.firstName;
            umap.LastName = usr.lastName;
            umap.OtherName = usr.otherName;
            umap.Password = usr.password;

            if (!String.IsNullOrEmpty(usr.password))
            {
                umap.Password = usr.password;
            }
            else
            {
                umap.Password = "";
            }

            if (!String.IsNullOrEmpty(usr.cardsn))
            {
                umap.CardSN = usr.cardsn;
            }
            else
            {
                // The card fallback uses the ID chosen above, not usr.id as AssignUserMap does. A
                // user that merges with a generated ID 51 and no card gets "51".
                umap.CardSN = Convert.ToString(umap.ID);
            }

            switch (usr.adminLevel)
            {
                case AdminLevel.PERSONALUSER:
                    umap.AdminLevel = AdminLevel.PERSONALUSER.ToString();
                    break;
                case AdminLevel.NETWORKADMIN:
                    umap.AdminLevel = AdminLevel.NETWORKADMIN.ToString();
                    break;
                case AdminLevel.USERADMIN:
                    umap.AdminLevel = AdminLevel.USERADMIN.ToString();
                    break;
                case AdminLevel.SUPERADMIN:
                    umap.AdminLevel = AdminLevel.SUPERADMIN.ToString();
                    break;
            }

            if (usr.fingerprintSecurityLevel == FingerprintSecurityLevel.LOWEST)
            {
                umap.FPLevel = 0; // set to default FP security level
            }
            else
            {
                // LOWEST is stored as 0 and other levels as their enum integer, matching
                // AssignUserMap.
                umap.FPLevel = (int)usr.fingerprintSecurityLevel;
            }

            if (!String.IsNullOrEmpty(usr.message))
            {
                umap.Message = usr.message;
            }
            else
            {
                umap.Message = "";
            }

            umap.ExpiryDate = usr.expirydate;
            umap.FPGroupID = usr.fpgroupid;

            Log.Info("user status");
            umap.Active = usr.status.active;
            umap.AutoMatch = usr.status.autoMatch;
            umap.UseFP = usr.status.fingerprint;
            umap.UsePass = usr.status.password;
            umap.UseCard = usr.status.smartCard;

            Log.Info("template");
            if (usr.fingerprints != null)
            {
                if (usr.fingerprints.Length > 0)
                {
                    // As in AssignUserMap, only the first fingerprint is kept on the map.
                    // MergeUser clears it once the template is stored separately.
                    umap.FPTemplate = usr.fingerprints[0].image;
                    umap.FPTemplateSize = usr.fingerprints[0].image.Length;
                }
            }

            Log.Info("user group");
            if (usr.groupID != null)
            {
                if (usr.groupID.Length > 0)
                {
                    // Group and department ids become new child maps, and a null array adds none.
                    foreach (int g_id in usr.groupID)
                    {
                        umap.AddGroup(new UserGroupMap(g_id));
                    }
                }
            }

            Log.Info("user department");
            if (usr.departmentID != null)
            {
                foreach (int d_id in usr.departmentID)
                {
                    umap.AddDept(new UserDeptMap(d_id));
                }

            }

            return umap;
        }

    }
}
