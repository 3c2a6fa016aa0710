// The terminal protocol's contract (XML namespace http://www.dalravik.com/BelsaNixAccess.xsd):
// the interface that AccessService and AccessServiceMerge implement and the types it carries,
// beside the generated types of Reference.cs and ServerStatus.cs.
using System;
using System.Xml.Serialization;

namespace findMeFAMII.BelsanixAccess
{
    /// <summary>
    /// The terminal's anti-passback method; the numbers are those that TerminalSettingsMap.apb_method
    /// stores (AccessManagerCore.APBTYPE).
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
    public enum ApbMethod
    {
        /// <summary>
        /// The values are explicit because TerminalSettingsMap.apb_method keeps the number.
        /// XmlSerializer writes the member name instead, so value 5 travels as APB. Renaming a
        /// member therefore changes the protocol, and renumbering one changes what stored settings
        /// mean.
        /// </summary>
        DISABLE = 0,
        AUTOINOUT = 1,
        RES1 = 2,
        REJECT = 3,
        RES2 = 4,
        APB = 5,
        LUNCHINOUT = 6,
    }

    /// <summary>
    /// Names the SOAP binding and its namespace. The interface adds no behaviour of its own, so
    /// every class that implements it has to match each signature exactly.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name="BelsaNixAccess", Namespace="http://www.dalravik.com/BelsaNixAccess.service")]
    public interface IBelsaNixAccess
    {
        /// <summary>
        /// Eight getters take the terminal ID together with the syncType of its last sync. Eight
        /// send methods use the same pairing for data that goes from the terminal to the server.
        /// </summary>
        BellSchedule[] getBellSchedule(string terminalID, syncType lastsync);
        Department[] getDepartments(string terminalID, syncType lastsync);
        DoorSchedule[] getDoorOpenSchedule(string terminalID, syncType lastsync);
        Group[] getGroups(string terminalID, syncType lastsync);
        Holiday[] getHolidaySchedule(string terminalID, syncType lastsync);
        TerminalSetting getServerSettings(string terminalID);
        Trigger[] getTriggers(string terminalID, syncType lastsync);
        /// <summary>
        /// This is the one signature with paging arguments, nOffset and nLimit, in place of a
        /// lastsync.
        /// </summary>
        User[] getUserSync(string terminalID, int nOffset, int nLimit);
        User[] getUsers(string terminalID, syncType lastsync);
        /// <summary>
        /// Byte arrays cross SOAP as base64 text, so a payload of 3000 bytes takes 4000 characters
        /// in the message; the same holds for getSyncDB, getUpdateSyncDB and sendBackup.
        /// </summary>
        byte[] getBackup(string terminalID);
        byte[] getSyncDB(string terminalID);
        byte[] getUpdateSyncDB(string terminalID, syncType lastsync);
        /// <summary>
        /// In SOAP the ten out parameters travel as further elements of the response beside the int
        /// return value. Here the APB level is a string, while getServerSettings gives it as the
        /// ApbMethod enum.
        /// </summary>
        int getGeneralSettings(string terminalID, out string apblevel, out string timezone, out bool sntpenable, out string sntpserver, out string magicstring, out int agentservertype, out string agentserverip, out int agentport, out int usercount, out string remarks);
        int getLastEntryOfUser(string terminalID, string userid, out DateTime timestamps);
        int getSyncCount(string terminalID, syncType synctype);
        /// <summary>
        /// The four getDelete calls for bell schedules, departments, groups and holidays return a
        /// long. By contrast, getDeleteUser returns a string and deleteFP returns a string array.
        /// </summary>
        long getDeleteBellSchedule(string terminalID);
        long getDeleteDepartment(string terminalID);
        long getDeleteGroup(string terminalID);
        long getDeleteHoliday(string terminalID);
        long getID(string terminalID, string userid);
        string confirmRegistration(string terminalID);
        string getDeleteUser(string terminalID);
        string getTerminalGroup(string terminalID);
        /// <summary>
        /// isRegistered and unregisterDevice take the terminal's serial number, where every other
        /// call keyed by a string takes its terminal ID. registerDevice and updateTerminalSettings
        /// take a whole Terminal instead.
        /// </summary>
        string isRegistered(string terminalSN);
        string nop(string terminalID);
        string registerDevice(Terminal terminal);
        string sendBackup(string terminalID, byte[] dbData);
        string sendBellSchedule(string terminalID, syncType lastsync, BellSchedule[] bellschedule);
        string sendDepartments(string terminalID, syncType lastsync, Department[] departments);
        string sendDoorOpenSchedule(string terminalID, syncType lastsync, DoorSchedule[] dooropenschedule);
        string sendGroups(string terminalID, syncType lastsync, Group[] groups);
        string sendHolidaySchedule(string terminalID, syncType lastsync, Holiday[] holidays);
        string sendLastRID(string terminalID, long lastid);
        string sendTriggers(string terminalID, syncType lastsync, Trigger[] triggers);
        string sendUsers(string terminalID, syncType lastsync, User[] users);
        string sendUsersID(string terminalID, syncType lastsync, UserIDInfo[] users);
        string unregisterDevice(string terminalSN);
        string updateLastEvent(LogEvent eventlog);
        string updateTerminalSettings(Terminal terminal);
        string[] deleteFP(string terminalID);
        /// <summary>
        /// XmlSerializer writes a syncType under a member's XmlEnum name where one is set, so the
        /// text on the wire can differ from the C# member name.
        /// </summary>
        syncType synchronize(string terminalID);
    }
}


/// <summary>
/// These types are declared after the namespace block closes, so they sit in the global namespace
/// and are used unqualified. Their XML namespace comes from XmlType, not from any C# namespace.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class User {
    /// <summary>
    /// Form Unqualified writes each property as a child element named exactly after the property,
    /// with no namespace prefix. Renaming a property renames the element on the wire.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int id { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string userID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string firstName { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string lastName { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string otherName { get; set; }
    /// <summary>
    /// A null string here is left out of the XML rather than sent as an empty element.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string password { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string cardsn { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public Status status { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public AdminLevel adminLevel { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public FingerprintSecurityLevel fingerprintSecurityLevel { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int fpgroupid { get; set; }
    /// <summary>
    /// XmlElement on an array writes one groupID element per entry with no wrapper, so {1, 2}
    /// becomes two sibling groupID elements, and an empty or null array sends none.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int[] groupID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int[] departmentID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string message { get; set; }
    /// <summary>
    /// DateTime is not nullable, so a date always travels. PackageUtils.getUserSQLLine treats a
    /// UserMap expiry in 1970 as none and sends 0 to the terminal.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public System.DateTime expirydate { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public Fingerprint[] fingerprints { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Status {
    /// <summary>
    /// PackageUtils.reverse_status packs the UserMap flags Active, UseCard, UseFP, AutoMatch and
    /// UsePass into STAT1; nothing in these classes does that packing.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool active { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool smartCard { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool fingerprint { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool password { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool autoMatch { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Fingerprint {
    /// <summary>
    /// Sent as base64. PackageUtils.writeFPTemplateToFile separately writes a UserMap's template
    /// bytes to an .idk or .tp file, depending on fingerprint type.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public byte[] image { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Department {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int departmentID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string departmentName { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string departmentDescription { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Group {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int groupID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string groupName { get; set; }
    /// <summary>
    /// A group holds a single department ID, while a User lists any number of them.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int departmentID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public AccessRight[] accessRight { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class AccessRight {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int accessID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool quickAccess { get; set; }
    /// <summary>
    /// Names the terminal by serial number, the same kind of key isRegistered takes, not by
    /// terminal ID.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string terminalSN { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public Timespec[] timeSpec { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Timespec {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public Weekday[] weekday { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string timePattern { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Trigger {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string triggerName { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public triggerType triggerType { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public Timespec[] timeSpec { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class Holiday {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int id { get; set; }
    /// <summary>
    /// Day, month and year are three separate ints; nothing here checks that they form a real date.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int day { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int month { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int year { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string description { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class BellSchedule {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int scheduleID { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int iday { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int itime { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int iduration { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool onbell { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool onbuzzer { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class DoorSchedule {
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int timesession { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string doorstatus { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class TerminalSetting {
    /// <summary>
    /// Most of these fields have a counterpart among getGeneralSettings' out parameters.
    /// agentEndpoint has none there, and agentservertype has none here.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string timezone { get; set; }
    /// <summary>
    /// Fully qualified because this class is global and ApbMethod is not. It goes out as the member
    /// name, so 6 is sent as LUNCHINOUT.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public findMeFAMII.BelsanixAccess.ApbMethod apbMethod { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool sntpEnable { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string sntpServer { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string agentMagic { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string agentIP { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int agentPort { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string agentEndpoint { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int userCount { get; set; }
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string remarks { get; set; }
}

/// <summary>
/// LogEvent has no members, so XmlSerializer writes an empty element and skips any child elements
/// it receives under this type.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class LogEvent {
}

/// <summary>
/// UserIDInfo likewise has no members and round-trips as an empty element.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public class UserIDInfo {
}

/// <summary>
/// There are no explicit values, so PERSONALUSER is 0 and SUPERADMIN is 3. getUserSQLLine maps the
/// strings SUPERADMIN, NETWORKADMIN and USERADMIN to roles B, S and U, and PERSONALUSER falls to
/// its default P.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public enum AdminLevel {
    PERSONALUSER,
    NETWORKADMIN,
    USERADMIN,
    SUPERADMIN,
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public enum FingerprintSecurityLevel {
    LOWEST,
    LOW,
    NORMAL,
    HIGH,
    HIGHEST,
}
