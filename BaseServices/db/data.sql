-- The __Data__ database: stored images and files (ImgDataAccessLayer). Backup saves it with the sys and workspace databases.

CREATE TABLE dbo.__Image__ (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ImageGuid uniqueidentifier NOT NULL DEFAULT NEWID(),
    ImageData varbinary(max) NULL,
    Thumbnail varbinary(max) NULL,
    FileName varchar(260) NULL,
    Ext varchar(20) NULL,
    WsId int NOT NULL DEFAULT 0,
    SysId int NOT NULL DEFAULT 0,
    FormId int NOT NULL DEFAULT 0,
    SubFormId int NOT NULL DEFAULT 0,
    ObjectId int NOT NULL DEFAULT 0,
    ObjectFPId int NOT NULL DEFAULT 0,
    UserId int NOT NULL DEFAULT 0,
    UserName varchar(100) NULL,
    IDate datetime NULL,
    ITime datetime NULL,
    Title varchar(255) NULL,
    IDesc varchar(max) NULL
)
GO
