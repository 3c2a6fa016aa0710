/*
 * Defines the persisted records for access terminals, their users, sync queues, group settings,
 * door schedules and locale logins, plus a parser that turns a dash-separated terminal model code
 * into capability flags. The record classes make their properties virtual, which NHibernate needs
 * in order to proxy them. TerminalMap links the pieces: its MaxUser and FAMVersion setters write
 * into a private TerminalModelProperties default, and TerminalProperties returns either that
 * default or a fresh parse of TerminalModel. Several setters change input on the way in (date
 * floors, empty-string defaults, a stripped leading slash, a collapsed door status), so a stored
 * value can differ from what the caller assigned.
 */
namespace AccessManagerCore
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using NHibernate.Type;

    /// <summary>
    /// Persisted terminal record. Beyond plain columns, it keeps a fallback capability object that
    /// some setters update, and it clamps its two timestamps to a fixed floor date.
    /// </summary>
    public class TerminalMap
    {
        /// <summary>
        /// Fallback capabilities, built in the constructor and updated by the MaxUser and
        /// FAMVersion setters. TerminalProperties returns it only when TerminalModel is empty or
        /// cannot be parsed.
        /// </summary>
        private TerminalModelProperties _TerminalProperties_default;
        private int _MaxUser;
        private string _timezone;
        private DateTime _last_update;
        private DateTime _last_log;

        private string _FirmwareVersion = "";
        private string _FAMVersion = "";

        /// <summary>
        /// Floor date for last_update and last_log. Any earlier value, including default(DateTime),
        /// is replaced by 2000-01-01 00:00.
        /// </summary>
        private DateTime minDatetime = new DateTime(2000, 1, 1);

        /// <summary>
        /// Every string column starts as "" rather than null, and both timestamps start at the
        /// floor date. TerminalGroupID and timezone are not set here, so they start as 0 and null.
        /// </summary>
        public TerminalMap()
        {
            this.TerminalID = "";
            this.TerminalGroup = "";
            this.TerminalSN = "";
            this.TerminalType = "";
            this.TerminalName = "";
            this.TerminalIP = "";
            this.TerminalModel = "";
            this._FirmwareVersion = "";
            this._FAMVersion = "";
            this.Description = "";
            this.RegisteredUser = 0;
            this._MaxUser = 0;
            this.AutomatchUser = 0;
            this.MaxAutomatchUser = 0;
            this.CurrentStatus = "";
            this.RegStatus = "";
            this.dmode = "";
            this._last_update = this.minDatetime;
            this._last_log = this.minDatetime;
            // Must exist before any MaxUser or FAMVersion assignment, because those setters write
            // into it without a null check.
            this._TerminalProperties_default = new TerminalModelProperties();
        }
        [Key]
        public virtual string TerminalID { get; set; }
        public virtual string TerminalGroup { get; set; }
        public virtual int TerminalGroupID { get; set; }
        public virtual string TerminalSN { get; set; }
        public virtual string TerminalType { get; set; }
        public virtual string TerminalName { get; set; }
        public virtual string TerminalIP { get; set; }
        public virtual string TerminalModel { get; set; }
        public virtual string Description { get; set; }
        public virtual int RegisteredUser { get; set; }
        public virtual int AutomatchUser { get; set; }
        public virtual int MaxAutomatchUser { get; set; }
        public virtual string CurrentStatus { get; set; }
        public virtual string RegStatus { get; set; }
        public virtual string dmode { get; set; }

        /// <summary>
        /// Clamped on both get and set. Assigning DateTime.MinValue stores 2000-01-01, and
        /// assigning 2000-01-01 exactly also stores the floor, because the test uses &lt;=.
        /// </summary>
        public virtual DateTime last_update
        {
            get
            {
                // The getter clamps too, so a backing field that bypassed the setter still reads
                // back no earlier than the floor, and the field itself is overwritten with the
                // floor.
                if (_last_update <= minDatetime) _last_update = minDatetime;
                return _last_update;
            }
            set
            {
                if (value <= minDatetime) _last_update = minDatetime;
                else _last_update = value;
            }
        }

        /// <summary>
        /// Same floor rule as last_update: values at or before 2000-01-01 become 2000-01-01.
        /// </summary>
        public virtual DateTime last_log
        {
            get
            {
                if (_last_log <= minDatetime) _last_log = minDatetime;
                return _last_log;
            }
            set
            {
                if (value <= minDatetime) _last_log = minDatetime;
                else _last_log = value;
            }
        }

        /// <summary>
        /// Unlike the other string columns, this one is not initialised in the constructor, so it
        /// reads null until assigned.
        /// </summary>
        public virtual string timezone
        {
            get { return this._timezone; }
            set { this._timezone = value; }
        }
        /// <summary>
        /// Setting this also copies the value into the fallback's NoUsers. It does not change the
        /// fallback's UserModel, so MaxUser = 3000 leaves UserModel at USERS_1k.
        /// </summary>
        public virtual int MaxUser
        {
            get { return _MaxUser; }

            set
            {
                _MaxUser = value;
                _TerminalProperties_default.NoUsers = value;
            }
        }
        /// <summary>
        /// Null becomes "", so the getter never returns null once the setter has run.
        /// </summary>
        public virtual string FirmwareVersion
        {
            get { return this._FirmwareVersion; }
            set
            {
                if (value == null)
                {
                    this._FirmwareVersion = "";
                }
                else
                {
                    this._FirmwareVersion = value;
                }
            }
        }
        /// <summary>
        /// Besides storing the string, this setter derives fingerprint capability on the fallback
        /// properties. Null is stored as "" and leaves the fallback untouched.
        /// </summary>
        public virtual string FAMVersion
        {
            get { return this._FAMVersion; }
            set
            {
                if (value == null)
                {
                    this._FAMVersion = "";
                }
                else
                {
                    this._FAMVersion = value;

                    //Initialize fingerprint
                    if (this._FAMVersion.ToUpper() != "NO FAM")
                    {
                        _TerminalProperties_default.FP = true;

                        // Only the first character picks the type: "6.2" gives FAM and "1.0" gives
                        // FLI. Any other prefix leaves FPType as it was, which is FAM for a
                        // fallback made by the parameterless constructor.
                        if (this._FAMVersion.StartsWith("6"))
                        {
                            _TerminalProperties_default.FPType = TERMINAL_FPTYPE.FAM;
                        }
                        else if (this._FAMVersion.StartsWith("1"))
                        {
                            _TerminalProperties_default.FPType = TERMINAL_FPTYPE.FLI;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With a model string, each read builds a new TerminalModelProperties from it. Changes
        /// made to the returned object are therefore not kept, and MaxUser or FAMVersion settings
        /// are not reflected. Only an empty model returns the shared fallback.
        /// </summary>
        public virtual TerminalModelProperties TerminalProperties
        {
            get
            {
                if (string.IsNullOrEmpty(this.TerminalModel))
                {
                    return _TerminalProperties_default;
                }
                else
                {
                    TerminalModelProperties t = null;
                    try
                    {
                        t = new TerminalModelProperties(this.TerminalModel);
                    }
                    catch (Exception)
                    {
                        t = null;
                        // If parsing throws, callers get the fallback (with MaxUser and FAM data)
                        // instead of an exception.
                        return _TerminalProperties_default;
                    }
                    return t;
                }

            }
        }
    }

    /// <summary>
    /// Link between a terminal and a user, carrying a per-terminal unique ID. Both constructors
    /// start isSync as true, so a new row counts as synchronised until something clears the flag.
    /// </summary>
    public class TerminalUserMap
    {
        public TerminalUserMap()
        {
            this.isSync = true;
        }
        public TerminalUserMap(string terminalID, string userID, int uniqueID)
        {
            TerminalID = terminalID;
            UserID = userID;
            this.uniqueID = uniqueID;
            this.isSync = true;
        }
        [Key]
        public virtual int ID { get; set; }
        public virtual string TerminalID { get; set; }
        public virtual string UserID { get; set; }
        public virtual int uniqueID { get; set; }
        public virtual bool isSync { get; set; }
    }

    /// <summary>
    /// Queue entry recording that a terminal needs a given kind of sync, and when.
    /// </summary>
    public class TerminalSyncMap
    {
        private int _ID;
        private string _TerminalID;
        private int _syncType = 0;
        private DateTime _tm;

        public TerminalSyncMap()
        {
            // The parameterless constructor stamps the current time in UTC. The other constructor
            // stores its tm argument as given, without converting it.
            _tm = DateTime.Now.ToUniversalTime();
        }
        public TerminalSyncMap(string t_id, SyncType stype, DateTime tm)
        {
            _TerminalID = t_id;
            // The SyncType enum is stored as its integer value, so the column holds a number and
            // reading it back needs a cast to the enum.
            _syncType = (int)stype;
            _tm = tm;
        }
        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public virtual string TerminalID
        {
            get { return _TerminalID; }
            set { _TerminalID = value; }
        }
        public virtual int syncType
        {
            get { return _syncType; }
            set { _syncType = value; }
        }
        public virtual DateTime tm
        {
            get { return _tm; }
            set { _tm = value; }
        }
    }

    /// <summary>
    /// Per-group settings row. Only magic_str and agent_end_point apply any rules; all other
    /// properties store and return values unchanged, and start as 0 or null.
    /// </summary>
    public class TerminalSettingsMap
    {
        private int _Terminal_GroupID;
        private string _Terminal_Group;
        private int _apb_method;
        private string _apb_level;

        private string _timezone;
        private int _sntp_enable;
        private string _sntp_server;
        private string _magic_str;

        private int _agent_server_type;
        private string _agent_server_ip;
        private int _agent_port;
        private string _agent_end_point;
        private string _access_server_ip;

        public TerminalSettingsMap()
        {

        }

        public virtual int Terminal_GroupID
        {
            get { return _Terminal_GroupID; }
            set { _Terminal_GroupID = value; }
        }
        public virtual string Terminal_Group
        {
            get { return _Terminal_Group; }
            set { _Terminal_Group = value; }
        }
        public virtual int apb_method
        {
            get { return _apb_method; }
            set { _apb_method = value; }
        }
        public virtual string apb_level
        {
            get { return _apb_level; }
            set { _apb_level = value; }
        }

        public virtual string timezone
        {
            get { return _timezone; }
            set { _timezone = value; }
        }
        public virtual int sntp_enable
        {
            get { return _sntp_enable; }
            set { _sntp_enable = value; }
        }
        public virtual string sntp_server
        {
            get { return _sntp_server; }
            set { _sntp_server = value; }
        }
        /// <summary>
        /// Never returns null or empty: a blank value is replaced by "1234" both when it is
        /// assigned and when it is read, so a row loaded with an empty column still yields "1234".
        /// </summary>
        public virtual string magic_str
        {
            get
            {
                if (string.IsNullOrEmpty(this._magic_str)) return "1234";
                return _magic_str;
            }
            set
            {
                if (string.IsNullOrEmpty(value)) _magic_str = "1234";
                else _magic_str = value;
            }
        }

        public virtual int agent_server_type
        {
            get { return _agent_server_type; }
            set { _agent_server_type = value; }
        }
        public virtual string agent_server_ip
        {
            get { return _agent_server_ip; }
            set { _agent_server_ip = value; }
        }
        public virtual int agent_port
        {
            get { return _agent_port; }
            set { _agent_port = value; }
        }
        /// <summary>
        /// Strips one leading slash, so "/api/sync" is stored as "api/sync" and "//x" as "/x". Null
        /// and "" pass through unchanged because the check short-circuits before indexing.
        /// </summary>
        public virtual string agent_end_point
        {
            get { return _agent_end_point; }
            set 
            {
                if (!string.IsNullOrEmpty(value) && value[0] == '/')
                {
                    _agent_end_point = value.Substring(1, value.Length - 1);
                }
                else
                {
                    _agent_end_point = value;
                }
            }
        }
        public virtual string access_server_ip
        {
            get { return _access_server_ip; }
            set { _access_server_ip = value; }
        }

    }

    /// <summary>
    /// Plain row pairing a table type string with an integer RID; no validation or defaults.
    /// </summary>
    public class RIDMap
    {
        private int _ID;
        private string _TableType;
        private int _RID;

        public virtual int ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }
        public virtual string TableType
        {
            get { return this._TableType; }
            set { this._TableType = value; }
        }
        public virtual int RID
        {
            get { return this._RID; }
            set { this._RID = value; }
        }
    }

    /// <summary>
    /// Row holding a unique ID counter per terminal or group. Each constructor starts Unique_ID at
    /// 0 and replaces a missing group with "", though a null terminalID argument is stored as null.
    /// </summary>
    public class TerminalUserUIDMap
    {
        private string _TerminalID;
        private string _TerminalGroup;
        private int _Unique_ID;

        public TerminalUserUIDMap()
        {
            this._TerminalID = "";
            this._TerminalGroup = "";
            this._Unique_ID = 0;
        }
        public TerminalUserUIDMap(string terminalID)
        {
            this._TerminalID = terminalID;
            this._TerminalGroup = "";
            this._Unique_ID = 0;
        }
        public TerminalUserUIDMap(string terminalID, string termGroup)
        {
            this._TerminalID = terminalID;
            this._TerminalGroup = termGroup;
            this._Unique_ID = 0;
        }

        public virtual string TerminalID
        {
            get { return this._TerminalID; }
            set { this._TerminalID = value; }
        }
        public virtual string TerminalGroup
        {
            get { return this._TerminalGroup; }
            set { this._TerminalGroup = value; }
        }
        public virtual int Unique_ID
        {
            get { return this._Unique_ID; }
            set { this._Unique_ID = value; }
        }
    }

    /// <summary>
    /// NHibernate type that persists TERMINAL_FPTYPE by enum name as a string column of length 255
    /// instead of as its number.
    /// </summary>
    public class TERMINAL_FPTYPE_EnumType : EnumStringType
    {
        public TERMINAL_FPTYPE_EnumType()
            : base(typeof(TERMINAL_FPTYPE), 255)
        {
        }
    }

    /// <summary>
    /// Capability flags decoded from a model code. It is not a persisted record, so its properties
    /// are not virtual. Defaults before parsing are PIN on, 1000 users and the USERS_1k model;
    /// every other flag is off.
    /// </summary>
    public class TerminalModelProperties
    {
        private bool _FP;
        private bool _SC;
        private bool _PIN = true;
        private bool _CAM;
        private bool _DEMO;
        private bool _ALLKEY;
        private bool _MAD;
        private TERMINAL_CARDTYPE _CardType;
        private TERMINAL_USER_MODEL _UserModel = TERMINAL_USER_MODEL.USERS_1k;
        private TERMINAL_VERSION _version;
        private TERMINAL_FPTYPE _FPType;
        private int _NoUsers = 1000;

        /// <summary>
        /// Tokens are applied left to right, so a later token overwrites CardType, UserModel,
        /// FPType or version set by an earlier one. Flags are only ever turned on, except PIN,
        /// which ACTA3er turns off. Example: "ACTA3-FAM-3K-SM" gives version ACTA3, FP with FAM,
        /// 3000 users, and SC with MIFARE.
        /// </summary>
        public TerminalModelProperties(string ModelNumber)
        {
            if (string.IsNullOrEmpty(ModelNumber))
            {
                // A null or empty model keeps the field defaults. FPType then stays at the enum's
                // zero value, whereas the parameterless constructor sets FAM.
                return;
            }

            // Empty segments from "A--B" or a trailing dash become "" tokens and fall to the
            // default case.
            string[] ModelStr = ModelNumber.Split('-');


            string mStr;
            foreach (string m in ModelStr)
            {
                // Spaces around a segment are ignored, but matching is case-sensitive: "3k" does
                // not match "3K", and "m" and "M" are different tokens.
                mStr = m.Trim();

                switch (mStr)
                {
                    case "ACTA2":
                        _version = TERMINAL_VERSION.ACTA2;
                        _PIN = true;
                        break;
                    case "ACTA3":
                        _version = TERMINAL_VERSION.ACTA3;
                        _PIN = true;
                        break;
                    // The only token that turns PIN off. Order matters: "ACTA3er-P" ends with PIN
                    // on, while "P-ACTA3er" ends with it off.
                    case "ACTA3er":
                        _version = TERMINAL_VERSION.EUROPA2;
                        _PIN = false;
                        break;
                    case "SAM":
                        _DEMO = true;
                        break;
                    case "P":
                        _PIN = true;
                        break;
                    // Lowercase "m" sets only MAD; uppercase "M" further down sets SC with MIFARE.
                    case "m":
                        _MAD = true;
                        break;
                    case "C":
                        _CAM = true;
                        break;
                    case "FAM":
                        _FP = true;
                        _FPType = TERMINAL_FPTYPE.FAM;
                        break;
                    case "FLI":
                        _FP = true;
                        _FPType = TERMINAL_FPTYPE.FLI;
                        break;
                    // Each user-count token sets UserModel and NoUsers together, keeping the two
                    // consistent within a single parse.
                    case "1K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_1k;
                        _NoUsers = 1000;
                        break;
                    case "3K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_3k;
                        _NoUsers = 3000;
                        break;
                    case "5K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_5k;
                        _NoUsers = 5000;
                        break;
                    case "7K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_7k;
                        _NoUsers = 7000;
                        break;
                    case "10K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_10k;
                        _NoUsers = 10000;
                        break;
                    case "15K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_15k;
                        _NoUsers = 15000;
                        break;
                    case "20K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_20k;
                        _NoUsers = 20000;
                        break;
                    case "30K":
                        _UserModel = TERMINAL_USER_MODEL.USERS_30k;
                        _NoUsers = 30000;
                        break;
                    case "SMa":
                        _ALLKEY = true; _SC = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "EXBC":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.BARCODE; break;
                    case "L":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.LEGIC; break;
                    case "SM":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "SHp":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_PROX; break;
                    case "SHpa":
                        _ALLKEY = true; _SC = true; _CardType = TERMINAL_CARDTYPE.HID_PROX; break;
                    case "SHi":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_ICLASS; break;
                    case "SHia":
                        _ALLKEY = true; _SC = true; _CardType = TERMINAL_CARDTYPE.HID_ICLASS; break;
                    case "SE":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.EM; break;
                    case "SEa":
                        _ALLKEY = true; _SC = true; _CardType = TERMINAL_CARDTYPE.EM; break;
                    case "SA":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.ACS; break;
                    case "SFe":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.FELICA; break;
                    case "SiR":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.INVENGO_X500; break;
                    case "SHb":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID14443AB; break;
                    case "SHba":
                        _ALLKEY = true; _SC = true; _CardType = TERMINAL_CARDTYPE.CEPAS; break;
                    case "PC":
                        _PIN = true; _CAM = true; break;
                    case "FP":
                        _FP = true; _FPType = TERMINAL_FPTYPE.FAM; break;
                    case "FS":
                        _SC = true; _FP = true; _FPType = TERMINAL_FPTYPE.FAM; break;
                    case "FPC":
                        _FP = true; _FPType = TERMINAL_FPTYPE.FAM; _CAM = true; break;
                    // Turns on SC without choosing a card type, so CardType stays at whatever an
                    // earlier token set, or at the enum's zero value.
                    case "S":
                        _SC = true; break;
                    case "BAR":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.BARCODE; break;
                    case "M":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "MC":
                        _SC = true; _CAM = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "Ma":
                        _SC = true; _ALLKEY = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "MaC":
                        _SC = true; _ALLKEY = true; _CAM = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "Hp":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_PROX; break;
                    case "HpC":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_PROX; _CAM = true; break;
                    case "Hi":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_ICLASS; break;
                    case "HiC":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_ICLASS; _CAM = true; break;
                    case "EM":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.EM; break;
                    case "EMC":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.EM; _CAM = true; break;
                    case "Hba":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.CEPAS; break;
                    case "HbaC":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.CEPAS; _CAM = true; break;
                    case "SH2M":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "SH2Ma":
                        _ALLKEY = true; _SC = true; _CardType = TERMINAL_CARDTYPE.MIFARE; break;
                    case "SH2i":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.HID_ICLASS; break;
                    case "SH2ia":
                        _SC = true; _ALLKEY = true; _CardType = TERMINAL_CARDTYPE.HID_ICLASS; break;
                    case "SH2F":
                        _SC = true; _CardType = TERMINAL_CARDTYPE.FELICA; break;
                    // Unrecognised tokens are ignored silently, so a misspelt code yields defaults
                    // rather than an error.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Used as TerminalMap's fallback. It presets FPType to FAM so that an "FAM version"
        /// without a recognised prefix still reports FAM.
        /// </summary>
        public TerminalModelProperties()
        {
            _FPType = TERMINAL_FPTYPE.FAM;
        }

        public bool FP
        {
            get { return _FP; }
            set { _FP = value; }
        }

        public bool SC
        {
            get { return _SC; }
            set { _SC = value; }
        }

        public bool PIN
        {
            get { return _PIN; }
            set { _PIN = value; }
        }

        public bool Camera
        {
            get { return _CAM; }
            set { _CAM = value; }
        }

        public bool Sample_Unit
        {
            get { return _DEMO; }
            set { _DEMO = value; }
        }

        public bool AllKey
        {
            get { return _ALLKEY; }
            set { _ALLKEY = value; }
        }

        public bool MAD
        {
            get { return _MAD; }
            set { _MAD = value; }
        }

        public TERMINAL_CARDTYPE CardType
        {
            get { return _CardType; }
            set { _CardType = (TERMINAL_CARDTYPE)value; }
        }

        public TERMINAL_USER_MODEL UserModel
        {
            get { return _UserModel; }
            set { _UserModel = (TERMINAL_USER_MODEL)value; }
        }

        public TERMINAL_VERSION HardwareVersion
        {
            get { return _version; }
            set { _version = (TERMINAL_VERSION)value; }
        }

        public TERMINAL_FPTYPE FPType
        {
            get { return _FPType; }
            set { _FPType = (TERMINAL_FPTYPE)value; }
        }

        /// <summary>
        /// Assigned directly by TerminalMap.MaxUser. Setting it does not update UserModel.
        /// </summary>
        public int NoUsers
        {
            get { return _NoUsers; }
            set { _NoUsers = value; }
        }
    }

    /// <summary>
    /// Login and server settings row with a culture string; every property stores and returns its
    /// value unchanged.
    /// </summary>
    public class LocaleMap
    {
        private int _ID;
        private string _LoginUser;
        private string _Password;
        private string _Culture;
        private string _Server;

        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public virtual string LoginUser
        {
            get { return _LoginUser; }
            set { _LoginUser = value; }
        }
        public virtual string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        public virtual string Culture
        {
            get { return _Culture; }
            set { _Culture = value; }
        }
        public virtual string Server
        {
            get { return _Server; }
            set { _Server = value; }
        }
    }

    /// <summary>
    /// Door schedule entry for one time session on one terminal. Only DoorStatus changes its input.
    /// </summary>
    public class DoorScheduleMap
    {
        private string _DoorStatus;

        public virtual int ID
        {
            get;
            set;
        }

        public virtual string TerminalID
        {
            get;
            set;
        }

        public virtual int TimeSession
        {
            get;
            set;
        }

        public virtual string DoorStatus
        {
            get
            {
                return _DoorStatus;
            }
            set
            {
                // Only "0" is kept. Any other value, including null, "1" or "", is stored as "66".
                if (value == "0")
                    _DoorStatus = value;
                else
                    _DoorStatus = "66";
            }
        }

        // A terminal's door schedule row is identified by the terminal and the time session.
        public override bool Equals(object obj)
        {
            DoorScheduleMap other = obj as DoorScheduleMap;
            return other != null && other.TerminalID == TerminalID && other.TimeSession == TimeSession;
        }

        /// <summary>
        /// Matches Equals: uses only TerminalID and TimeSession and ignores ID and DoorStatus. A
        /// null TerminalID hashes like "", and Equals still treats two null TerminalIDs as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (TerminalID ?? "").GetHashCode() ^ TimeSession;
        }
    }

    /// <summary>
    /// Queued change for a terminal's door schedule session, with its status and timestamp. No
    /// rules are applied to status or time.
    /// </summary>
    public class DoorScheduleSyncMap
    {
        private int _ID;
        private int _Timesession;
        private string _TerminalID;
        private string _Status;
        private DateTime _tm;

        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public virtual int TimeSession
        {
            get { return _Timesession; }
            set { _Timesession = value; }
        }

        public virtual string TerminalID
        {
            get { return _TerminalID; }
            set { _TerminalID = value; }
        }

        public virtual string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public virtual DateTime tm
        {
            get { return _tm; }
            set { _tm = value; }
        }

        public DoorScheduleSyncMap()
        {

        }

        /// <summary>
        /// ID starts at 0, and tm is stored exactly as passed, with no UTC conversion, unlike
        /// TerminalSyncMap's parameterless constructor.
        /// </summary>
        public DoorScheduleSyncMap(int ts, string t_id, string stat, DateTime tm)
        {
            _ID = 0;
            _Timesession = ts;
            _TerminalID = t_id;
            _Status = stat;
            _tm = tm;
        }
    }
}
