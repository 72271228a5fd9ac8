-- The __sys__ database (the SysConnection catalog): users, workspaces, sessions, event log, rights.
-- Plainest form of what the code in src/ reads and writes; it is loaded into the database named __sys__.

CREATE TABLE dbo.__Enroll__ (
    ugId int NOT NULL PRIMARY KEY,
    ugName varchar(50) NULL,
    Password1 varchar(50) NULL,
    Description varchar(255) NULL,
    ugFlag int NOT NULL
)
GO

CREATE TABLE dbo.__UserServiceLogin__ (
    ugId int NOT NULL PRIMARY KEY,
    LogonName varchar(50) NULL,
    RealName varchar(100) NULL,
    SvcPassword varchar(32) NOT NULL,
    EMail varchar(100) NULL,
    MCheckSum varchar(32) NULL,
    LastWokspaceType int NOT NULL,
    LastWokspace varchar(260) NULL,
    LastFPId int NOT NULL,
    ImageId int NOT NULL,
    ImageGuid uniqueidentifier NOT NULL,
    WebSkin varchar(50) NULL,
    ServiceAccess int NOT NULL
)
GO

CREATE TABLE dbo.__WorkSpace__ (
    Id int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL,
    MdbPath varchar(260) NULL,
    MdbPath1 varchar(260) NULL,
    MdbPath2 varchar(260) NULL,
    MdbPath3 varchar(260) NULL,
    MdbPath4 varchar(260) NULL,
    WSType int NOT NULL
)
GO

CREATE TABLE dbo.__WSUser__ (
    WSId int NOT NULL,
    UserId int NOT NULL,
    AccessType int NOT NULL
)
GO

CREATE TABLE dbo.__WebOption__ (
    Id int NOT NULL,
    ugId int NOT NULL,
    OptionValue varchar(max) NOT NULL
)
GO

CREATE TABLE dbo.__UserSession__ (
    Id uniqueidentifier NOT NULL DEFAULT NEWID() PRIMARY KEY,
    UserId int NOT NULL,
    IpAddress varchar(50) NULL,
    AppName varchar(100) NULL,
    LoginTime datetime NULL,
    LastRenewal datetime NULL,
    ValidUntil datetime NULL,
    UserLoginMCheckSum varchar(32) NULL,
    Token varchar(max) NULL,
    ServiceAccess int NULL,
    Language varchar(10) NULL,
    WSId int NULL,
    FPId int NULL
)
GO

-- Rows come through __EventLogView__ (8 values, no column list); the date, time and values get their defaults here.
CREATE TABLE dbo.__EventLog__ (
    UserId int NULL,
    WSId int NULL,
    SubSystem int NULL,
    FormId int NULL,
    ObjId int NULL,
    ObjNo varchar(50) NULL,
    EventId int NULL,
    EDesc varchar(max) NULL,
    EventDate datetime NOT NULL DEFAULT GETDATE(),
    EventTime datetime NOT NULL DEFAULT GETDATE(),
    LVal int NULL DEFAULT 0,
    DVal float NULL DEFAULT 0
)
GO

CREATE VIEW dbo.__EventLogView__
AS
SELECT UserId, WSId, SubSystem, FormId, ObjId, ObjNo, EventId, EDesc
FROM dbo.__EventLog__
GO

CREATE TABLE dbo.__UserGroup__ (
    UserId int NOT NULL,
    GroupId int NOT NULL
)
GO

CREATE TABLE dbo.__Rights__ (
    ugId int NOT NULL,
    SubSystem int NOT NULL,
    FormId int NOT NULL,
    AccessRight varchar(50) NULL
)
GO

CREATE TABLE dbo.__SettingSubForms__ (
    UserId int NOT NULL,
    SubSystem int NOT NULL,
    FormId int NOT NULL,
    SubFormId int NOT NULL,
    Columns varchar(1000) NULL
)
GO

CREATE TABLE dbo.__WSWebMessaging__ (
    WSId int NOT NULL,
    AutoMail int NOT NULL,
    AutoSMS int NOT NULL
)
GO

-- Every workspace: name, path of its database, id (read by ordinal).
CREATE PROCEDURE dbo.__WorkSpaces__
AS
SELECT Name, MdbPath, Id FROM dbo.__WorkSpace__ ORDER BY Id
GO

-- The workspaces that have a payroll database: name, payroll database path, id (read by ordinal).
CREATE PROCEDURE dbo.__WorkSpaces1__
AS
SELECT Name, MdbPath1, Id FROM dbo.__WorkSpace__ WHERE MdbPath1 <> '' ORDER BY Id
GO
