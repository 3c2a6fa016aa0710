-- Main database schema for MariaDB, matching the NHibernate mappings beside it (*.hbm.xml).
-- Loaded by setup/setup.sh; drops and creates the tables.

drop table if exists access_bell_schedule;

drop table if exists access_bell_schedule_sync;

drop table if exists access_config;

drop table if exists access_department;

drop table if exists access_department_sync;

drop table if exists access_door_schedule;

drop table if exists access_door_schedule_sync;

drop table if exists access_event_logs;

drop table if exists access_group;

drop table if exists access_group_rights;

drop table if exists access_group_sync;

drop table if exists access_holiday;

drop table if exists access_holiday_sync;

drop table if exists access_rid;

drop table if exists access_syncdb;

drop table if exists access_terminal;

drop table if exists access_terminal_settings;

drop table if exists access_terminal_sync;

drop table if exists access_terminal_user;

drop table if exists access_terminal_user_uid;

drop table if exists access_trigger_sync;

drop table if exists access_trigger_term;

drop table if exists access_trigger_term_schedule;

drop table if exists access_user_dept;

drop table if exists access_user_fp;

drop table if exists access_user_group;

drop table if exists access_user;

drop table if exists access_user_sms_email;

drop table if exists access_user_sync;

drop table if exists access_user_uid;

create table access_bell_schedule (
        BellSchedID INTEGER not null,
       TerminalID VARCHAR(255),
       Bell TINYINT(1),
       Buzzer TINYINT(1),
       Duration INTEGER,
       Day INTEGER,
       Time INTEGER,
       primary key (BellSchedID)
    );

create table access_bell_schedule_sync (
        ID INTEGER not null,
       BellSchedID INTEGER,
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       primary key (ID)
    );

create table access_config (
        ConfigID INTEGER not null,
       Value INTEGER,
       Descriptions VARCHAR(255),
       primary key (ConfigID)
    );

create table access_department (
        DepartmentID INTEGER not null,
       DepartmentName VARCHAR(255),
       DepartmentDesc VARCHAR(255),
       primary key (DepartmentID)
    );

create table access_department_sync (
        ID INTEGER not null,
       DepartmentID INTEGER,
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       primary key (ID)
    );

create table access_door_schedule (
        TerminalID VARCHAR(255) not null,
       TimeSession INTEGER not null,
       DoorStatus VARCHAR(255),
       primary key (TerminalID, TimeSession)
    );

create table access_door_schedule_sync (
        ID INTEGER not null,
       TimeSession INTEGER,
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       primary key (ID)
    );

create table access_event_logs (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       UserID VARCHAR(255),
       TimeStamps DATETIME,
       EventID VARCHAR(255),
       TerminalSN VARCHAR(255),
       TerminalIP VARCHAR(255),
       Photo LONGBLOB,
       PhotoSize INTEGER,
       RecLogDatetime DATETIME,
       RecLogFromIP VARCHAR(255),
       LocalTimeStamps DATETIME,
       PhotoPath VARCHAR(255),
       CustomField1 VARCHAR(255),
       AccessMethod VARCHAR(255),
       Remarks VARCHAR(255),
       Department VARCHAR(255),
       primary key (ID)
    );

create table access_group (
        GroupID INTEGER not null,
       GroupName VARCHAR(255),
       DepartmentID INTEGER,
       primary key (GroupID)
    );

create table access_group_rights (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       AccessID INTEGER,
       GroupID INTEGER,
       TerminalSN VARCHAR(255),
       QuickAccess TINYINT(1),
       WeekDay VARCHAR(255),
       TimePattern VARCHAR(255),
       bdefault TINYINT(1),
       AccessRightName VARCHAR(255),
       primary key (ID)
    );

create table access_group_sync (
        ID INTEGER not null,
       GroupID INTEGER,
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       AccessID INTEGER,
       primary key (ID)
    );

create table access_holiday (
        holidayID INTEGER not null,
       iday INTEGER,
       imonth INTEGER,
       iyear INTEGER,
       descriptions VARCHAR(255),
       primary key (holidayID)
    );

create table access_holiday_sync (
        ID INTEGER not null,
       holidayID INTEGER,
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       primary key (ID)
    );

create table access_rid (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       table_type VARCHAR(255),
       RID INTEGER,
       primary key (ID)
    );

create table access_syncdb (
        ID INTEGER not null,
       TerminalID VARCHAR(255),
       SyncDBType INTEGER,
       SyncPackage LONGBLOB,
       tm DATETIME,
       primary key (ID)
    );

create table access_terminal (
        TerminalID VARCHAR(255) not null,
       TerminalGroup VARCHAR(255),
       TerminalGroupID INTEGER,
       TerminalSN VARCHAR(255),
       TerminalType VARCHAR(255),
       TerminalName VARCHAR(255),
       TerminalIP VARCHAR(255),
       TerminalModel VARCHAR(255),
       Description VARCHAR(255),
       RegisteredUser INTEGER,
       AutomatchUser INTEGER,
       MaxAutomatchUser INTEGER,
       CurrentStatus VARCHAR(255),
       RegStatus VARCHAR(255),
       dmode VARCHAR(255),
       last_update DATETIME,
       last_log DATETIME,
       timezone VARCHAR(255),
       MaxUser INTEGER,
       FirmwareVersion VARCHAR(255),
       FAMVersion VARCHAR(255),
       primary key (TerminalID)
    );

create table access_terminal_settings (
        Terminal_GroupID INTEGER NOT NULL AUTO_INCREMENT,
       Terminal_Group VARCHAR(255),
       apb_method INTEGER,
       apb_level VARCHAR(255),
       timezone VARCHAR(255),
       sntp_enable INTEGER,
       sntp_server VARCHAR(255),
       magic_str VARCHAR(255),
       agent_server_type INTEGER,
       agent_server_ip VARCHAR(255),
       agent_port INTEGER,
       agent_end_point VARCHAR(255),
       access_server_ip VARCHAR(255),
       primary key (Terminal_GroupID)
    );

create table access_terminal_sync (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       TerminalID VARCHAR(255),
       synctype INTEGER,
       tm DATETIME,
       primary key (ID)
    );

create table access_terminal_user (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       TerminalID VARCHAR(255),
       User_ID VARCHAR(255),
       uniqueID INTEGER,
       isSync TINYINT(1),
       primary key (ID)
    );

create table access_terminal_user_uid (
        TerminalID VARCHAR(255) not null,
       TerminalGroup VARCHAR(255),
       Unique_ID INTEGER,
       primary key (TerminalID)
    );

create table access_trigger_sync (
        ID INTEGER not null,
       Trigger_ID INTEGER,
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       primary key (ID)
    );

create table access_trigger_term (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       TerminalID VARCHAR(255),
       TriggerID INTEGER,
       TriggerName VARCHAR(255),
       TriggerStatus INTEGER,
       Event INTEGER,
       primary key (ID)
    );

create table access_trigger_term_schedule (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       TriggerTerminalID INTEGER,
       WeekDay VARCHAR(255),
       TimePattern VARCHAR(255),
       primary key (ID)
    );

create table access_user_dept (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       Dept_ID INTEGER,
       User_ID VARCHAR(255),
       primary key (ID)
    );

create table access_user_fp (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       User_ID VARCHAR(255),
       FP_Type VARCHAR(255),
       FPTemplate LONGBLOB,
       primary key (ID)
    );

create table access_user_group (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       Group_ID INTEGER,
       User_ID VARCHAR(255),
       primary key (ID)
    );

create table access_user (
        ID INTEGER not null,
       User_ID VARCHAR(255) unique,
       FirstName VARCHAR(255),
       LastName VARCHAR(255),
       OtherName VARCHAR(255),
       Password VARCHAR(255),
       CardSN VARCHAR(255),
       AdminLevel VARCHAR(255),
       FPLevel INTEGER,
       Message VARCHAR(255),
       ExpiryDate DATETIME,
       FPGroupID INTEGER,
       Active TINYINT(1),
       AutoMatch TINYINT(1),
       UseFP TINYINT(1),
       UsePass TINYINT(1),
       UseCard TINYINT(1),
       FPTemplate LONGBLOB,
       FPTemplateSize INTEGER,
       UserPhoto LONGBLOB,
       primary key (ID)
    );

create table access_user_sms_email (
        ID INTEGER NOT NULL AUTO_INCREMENT,
       UserID VARCHAR(255),
       UserMessage VARCHAR(255),
       UserHp VARCHAR(255),
       UserEmail VARCHAR(255),
       useSMS TINYINT(1),
       useEmail TINYINT(1),
       useLCD TINYINT(1),
       primary key (ID)
    );

create table access_user_sync (
        ID INTEGER not null,
       UserID VARCHAR(255),
       TerminalID VARCHAR(255),
       Status VARCHAR(255),
       tm DATETIME,
       HasSync INTEGER,
       primary key (ID)
    );

create table access_user_uid (
        ID INTEGER not null,
       UserID VARCHAR(255),
       TerminalID VARCHAR(255),
       primary key (ID)
    );
