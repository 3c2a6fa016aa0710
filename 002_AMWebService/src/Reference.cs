#pragma warning disable 1591

using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.ComponentModel;

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Web.Services.WebServiceBindingAttribute(Name="BelsaNixAgent", Namespace="http://www.dalravik.com/BelsaNixAgent.service")]
public interface IBelsaNixAgent {
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", ResponseNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [System.Web.Services.WebMethodAttribute()]
    [return: System.Xml.Serialization.XmlElementAttribute("status", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
    string log([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)] string magic, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)] Log unencryptedLog);
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", ResponseNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [System.Web.Services.WebMethodAttribute()]
    [return: System.Xml.Serialization.XmlElementAttribute("status", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
    string encryptLog([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="base64Binary")] byte[] encryptedLog, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)] PhotoPart photo);
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", ResponseNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [System.Web.Services.WebMethodAttribute()]
    [return: System.Xml.Serialization.XmlElementAttribute("status", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
    string encryptLogMultiple([System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute("elogs", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] eLog[] encryptedLogs);
    
    [System.Web.Services.WebMethodAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", ResponseNamespace="http://www.dalravik.com/BelsaNixAgent.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("status", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
    string sync([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)] string magic, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)] string registrationID);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public enum SyncMode {
    
    NONE,
    
    SINGLE,
    
    MULTI,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAgent.xsd")]
public enum eventType {
    
    UNKNOWN,
    
    IN,
    
    OUT,
    
    F1,
    
    F2,
    
    F3,
    
    F4,
    
    F5,
    
    F6,
    
    F7,
    
    F8,
    
    F9,
    
    F10,
    
    [System.Xml.Serialization.XmlEnumAttribute("ID-UNKNOWN")]
    IDUNKNOWN,
    
    REJECTED,
    
    [System.Xml.Serialization.XmlEnumAttribute("ID-RESERVED")]
    IDRESERVED,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-ALL")]
    RESETALL,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-ACC")]
    RESETACC,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-DEVICE")]
    RESETDEVICE,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-PASSWORD")]
    RESETPASSWORD,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-DEFAULT")]
    RESETDEFAULT,
    
    [System.Xml.Serialization.XmlEnumAttribute("SYSTEM-LOGIN")]
    SYSTEMLOGIN,
    
    [System.Xml.Serialization.XmlEnumAttribute("ADMIN-LOGIN")]
    ADMINLOGIN,
    
    [System.Xml.Serialization.XmlEnumAttribute("USER-LOGIN")]
    USERLOGIN,
    
    [System.Xml.Serialization.XmlEnumAttribute("NETWORK-CHANGE")]
    NETWORKCHANGE,
    
    PATCHED,
    
    [System.Xml.Serialization.XmlEnumAttribute("BACKUP-DB")]
    BACKUPDB,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESTORE-DB")]
    RESTOREDB,
    
    [System.Xml.Serialization.XmlEnumAttribute("SYSTEM-RSVD")]
    SYSTEMRSVD,
    
    [System.Xml.Serialization.XmlEnumAttribute("ENROLL-USER")]
    ENROLLUSER,
    
    [System.Xml.Serialization.XmlEnumAttribute("REMOTE-DOOR-OPEN")]
    REMOTEDOOROPEN,
    
    [System.Xml.Serialization.XmlEnumAttribute("REMOVE-USER")]
    REMOVEUSER,
    
    [System.Xml.Serialization.XmlEnumAttribute("SUSPEND-USER")]
    SUSPENDUSER,
    
    [System.Xml.Serialization.XmlEnumAttribute("EDIT-EVENT")]
    EDITEVENT,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-ADMIN-PW")]
    RESETADMINPW,
    
    [System.Xml.Serialization.XmlEnumAttribute("ADMIN-RSVDIT")]
    ADMINRSVDIT,
    
    F11,
    
    F12,
    
    F13,
    
    F14,
    
    F15,
    
    F16,
    
    F17,
    
    F18,
    
    F19,
    
    F20,
    
    F21,
    
    F22,
    
    F23,
    
    F24,
    
    F25,
    
    F26,
    
    F27,
    
    F28,
    
    F29,
    
    F30,
    
    F31,
    
    F32,
    
    F33,
    
    F34,
    
    F35,
    
    F36,
    
    F37,
    
    F38,
    
    F39,
    
    F40,
    
    [System.Xml.Serialization.XmlEnumAttribute("SCHEDULE-DOOR-OPEN")]
    SCHEDULEDOOROPEN,
    
    [System.Xml.Serialization.XmlEnumAttribute("SCHEDULE-DOOR-CLOSE")]
    SCHEDULEDOORCLOSE,
    
    [System.Xml.Serialization.XmlEnumAttribute("SCHEDULE-BELL-ON")]
    SCHEDULEBELLON,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOOR-IS-OPENED")]
    DOORISOPENED,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOOR-IS-CLOSED")]
    DOORISCLOSED,
    
    [System.Xml.Serialization.XmlEnumAttribute("CASE-IS-OPENED")]
    CASEISOPENED,
    
    [System.Xml.Serialization.XmlEnumAttribute("CASE-IS-CLOSED")]
    CASEISCLOSED,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public enum syncType {
    
    NONE,
    
    [System.Xml.Serialization.XmlEnumAttribute("USER-ADD")]
    USERADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("USER-UPDATE")]
    USERUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("USER-DELETE")]
    USERDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("USER-SYNC")]
    USERSYNC,
    
    [System.Xml.Serialization.XmlEnumAttribute("DEPARTMENT-ADD")]
    DEPARTMENTADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("DEPARTMENT-UPDATE")]
    DEPARTMENTUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("DEPARTMENT-DELETE")]
    DEPARTMENTDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("DEPARTMENT-SYNC")]
    DEPARTMENTSYNC,
    
    [System.Xml.Serialization.XmlEnumAttribute("GROUPS-ADD")]
    GROUPSADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("GROUPS-UPDATE")]
    GROUPSUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("GROUPS-DELETE")]
    GROUPSDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("GROUPS-SYNC")]
    GROUPSSYNC,
    
    [System.Xml.Serialization.XmlEnumAttribute("GROUPS-RIGHT-DELETE")]
    GROUPSRIGHTDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("TRIGGERS-ADD")]
    TRIGGERSADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("TRIGGERS-UPDATE")]
    TRIGGERSUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("TRIGGERS-DELETE")]
    TRIGGERSDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("TRIGGERS-SYNC")]
    TRIGGERSSYNC,
    
    [System.Xml.Serialization.XmlEnumAttribute("BELLSCHEDULE-ADD")]
    BELLSCHEDULEADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("BELLSCHEDULE-UPDATE")]
    BELLSCHEDULEUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("BELLSCHEDULE-DELETE")]
    BELLSCHEDULEDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("BELLSCHEDULE-SYNC")]
    BELLSCHEDULESYNC,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOORSCHEDULE-ADD")]
    DOORSCHEDULEADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOORSCHEDULE-UPDATE")]
    DOORSCHEDULEUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOORSCHEDULE-DELETE")]
    DOORSCHEDULEDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOORSCHEDULE-SYNC")]
    DOORSCHEDULESYNC,
    
    [System.Xml.Serialization.XmlEnumAttribute("HOLIDAYS-ADD")]
    HOLIDAYSADD,
    
    [System.Xml.Serialization.XmlEnumAttribute("HOLIDAYS-UPDATE")]
    HOLIDAYSUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("HOLIDAYS-DELETE")]
    HOLIDAYSDELETE,
    
    [System.Xml.Serialization.XmlEnumAttribute("HOLIDAYS-SYNC")]
    HOLIDAYSSYNC,
    
    DELETEFP,
    
    FIRMWARE,
    
    REGISTRATION,
    
    BACKUPDB,
    
    RESTOREDB,
    
    [System.Xml.Serialization.XmlEnumAttribute("GENERAL-SETTING")]
    GENERALSETTING,
    
    [System.Xml.Serialization.XmlEnumAttribute("TERMINALGROUP-UPDATE")]
    TERMINALGROUPUPDATE,
    
    [System.Xml.Serialization.XmlEnumAttribute("GET-SYNCDB")]
    GETSYNCDB,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-USERS")]
    SENDUSERS,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-LAST-RID")]
    SENDLASTRID,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-DEPARTMENTS")]
    SENDDEPARTMENTS,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-GROUPS")]
    SENDGROUPS,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-TRIGGERS")]
    SENDTRIGGERS,
    
    [System.Xml.Serialization.XmlEnumAttribute("INIT-TRIGGERS")]
    INITTRIGGERS,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-HOLIDAYS")]
    SENDHOLIDAYS,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-ACCESSRIGHTS")]
    SENDACCESSRIGHTS,
    
    [System.Xml.Serialization.XmlEnumAttribute("CONFIRM-REGISTRATION")]
    CONFIRMREGISTRATION,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-USERID")]
    SENDUSERID,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-BELLSCHEDULE")]
    SENDBELLSCHEDULE,
    
    [System.Xml.Serialization.XmlEnumAttribute("SEND-DOORSCHEDULE")]
    SENDDOORSCHEDULE,
    
    [System.Xml.Serialization.XmlEnumAttribute("USERMSG-UPDATE")]
    USERMSGUPDATE,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public enum Weekday {
    
    SUNDAY,
    
    MONDAY,
    
    TUESDAY,
    
    WEDNESDAY,
    
    THURSDAY,
    
    FRIDAY,
    
    SATURDAY,
    
    HOLIDAY,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dalravik.com/BelsaNixAccess.xsd")]
public enum triggerType {
    
    UNKNOWN,
    
    IN,
    
    OUT,
    
    F1,
    
    F2,
    
    F3,
    
    F4,
    
    F5,
    
    F6,
    
    F7,
    
    F8,
    
    F9,
    
    F10,
    
    [System.Xml.Serialization.XmlEnumAttribute("ID-UNKNOWN")]
    IDUNKNOWN,
    
    REJECTED,
    
    [System.Xml.Serialization.XmlEnumAttribute("ID-RESERVED")]
    IDRESERVED,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-ALL")]
    RESETALL,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-ACC")]
    RESETACC,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-DEVICE")]
    RESETDEVICE,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-PASSWORD")]
    RESETPASSWORD,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-DEFAULT")]
    RESETDEFAULT,
    
    [System.Xml.Serialization.XmlEnumAttribute("SYSTEM-LOGIN")]
    SYSTEMLOGIN,
    
    [System.Xml.Serialization.XmlEnumAttribute("ADMIN-LOGIN")]
    ADMINLOGIN,
    
    [System.Xml.Serialization.XmlEnumAttribute("USER-LOGIN")]
    USERLOGIN,
    
    [System.Xml.Serialization.XmlEnumAttribute("NETWORK-CHANGE")]
    NETWORKCHANGE,
    
    PATCHED,
    
    [System.Xml.Serialization.XmlEnumAttribute("BACKUP-DB")]
    BACKUPDB,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESTORE-DB")]
    RESTOREDB,
    
    [System.Xml.Serialization.XmlEnumAttribute("SYSTEM-RSVD")]
    SYSTEMRSVD,
    
    [System.Xml.Serialization.XmlEnumAttribute("ENROLL-USER")]
    ENROLLUSER,
    
    [System.Xml.Serialization.XmlEnumAttribute("REMOTE-DOOR-OPEN")]
    REMOTEDOOROPEN,
    
    [System.Xml.Serialization.XmlEnumAttribute("REMOVE-USER")]
    REMOVEUSER,
    
    [System.Xml.Serialization.XmlEnumAttribute("SUSPEND-USER")]
    SUSPENDUSER,
    
    [System.Xml.Serialization.XmlEnumAttribute("EDIT-EVENT")]
    EDITEVENT,
    
    [System.Xml.Serialization.XmlEnumAttribute("RESET-ADMIN-PW")]
    RESETADMINPW,
    
    [System.Xml.Serialization.XmlEnumAttribute("ADMIN-RSVDIT")]
    ADMINRSVDIT,
    
    F11,
    
    F12,
    
    F13,
    
    F14,
    
    F15,
    
    F16,
    
    F17,
    
    F18,
    
    F19,
    
    F20,
    
    F21,
    
    F22,
    
    F23,
    
    F24,
    
    F25,
    
    F26,
    
    F27,
    
    F28,
    
    F29,
    
    F30,
    
    F31,
    
    F32,
    
    F33,
    
    F34,
    
    F35,
    
    F36,
    
    F37,
    
    F38,
    
    F39,
    
    F40,
    
    [System.Xml.Serialization.XmlEnumAttribute("SCHEDULE-DOOR-OPEN")]
    SCHEDULEDOOROPEN,
    
    [System.Xml.Serialization.XmlEnumAttribute("SCHEDULE-DOOR-CLOSE")]
    SCHEDULEDOORCLOSE,
    
    [System.Xml.Serialization.XmlEnumAttribute("SCHEDULE-BELL-ON")]
    SCHEDULEBELLON,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOOR-IS-OPENED")]
    DOORISOPENED,
    
    [System.Xml.Serialization.XmlEnumAttribute("DOOR-IS-CLOSED")]
    DOORISCLOSED,
    
    [System.Xml.Serialization.XmlEnumAttribute("CASE-IS-OPENED")]
    CASEISOPENED,
    
    [System.Xml.Serialization.XmlEnumAttribute("CASE-IS-CLOSED")]
    CASEISCLOSED,
    
    TRIGGEREND,
}

namespace AMWebService {
    public enum ApplicationType {
        
        IDVIDEO,
        
        REMOTEENROLEMENT,
    }
    
    public enum DatabaseType {
        
        SQLSERVER,
        
        MYSQL,
        
        ORACLE,
        
        SQLEXPRESS,
    }
    
    public enum FPTypeEnum {
        
        FAMFINGERPRINT,
        
        IDKITFINGERPRINT,
        
        NoFP,
        
        FAM,
        
        FLI,
    }
}

#pragma warning restore 1591
