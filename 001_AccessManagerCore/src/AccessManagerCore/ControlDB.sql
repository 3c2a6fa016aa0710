-- Control database (AccessManager_Config): the tables that SysControlDAO, Common,
-- nHibernateSession and the web services read and write. Served by the SqlCe stand-in on SQLite.
CREATE TABLE IF NOT EXISTS access_database_setup (
    ApplicationID INTEGER PRIMARY KEY,
    DatabaseType INTEGER NOT NULL,
    DatabaseServer NVARCHAR(200),
    DatabaseInstance NVARCHAR(200),
    DatabasePort NVARCHAR(10),
    DatabaseName NVARCHAR(200),
    DatabaseUser NVARCHAR(200),
    DatabasePassword NVARCHAR(200)
);

CREATE TABLE IF NOT EXISTS access_account (
    AccountID INTEGER PRIMARY KEY,
    AccountLogin NVARCHAR(150) NOT NULL UNIQUE,
    AccountPassword NVARCHAR(150) NOT NULL,
    AccountName NVARCHAR(200),
    Admin INTEGER NOT NULL DEFAULT 0,
    Activate INTEGER NOT NULL DEFAULT 1,
    DepartmentID INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS access_session (
    Session_ID INTEGER PRIMARY KEY,
    User_ID NVARCHAR(150),
    Client_IP NVARCHAR(50),
    Session_Login DATETIME,
    Session_TimeOut INTEGER
);

CREATE TABLE IF NOT EXISTS access_timezone (
    StandardName NVARCHAR(200) PRIMARY KEY,
    ZoneName NVARCHAR(200) NOT NULL
);
