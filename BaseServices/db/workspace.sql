-- The payroll workspace database (its name is the setting Payroll:Workspace; __WorkSpace__.MdbPath1 ends in <name>.SPP).
-- Plainest form of what the code in src/ reads and writes; the script names no database and is loaded into the one given.

-- Personnel and lookups

CREATE TABLE dbo.__Personnel__ (
    Id int NOT NULL PRIMARY KEY,
    Code float NOT NULL,
    Name varchar(100) NULL,
    Family varchar(100) NULL,
    FatherName varchar(100) NULL,
    ShenasnamehNum varchar(50) NULL,
    BirthDate datetime NULL,
    BirthLocation int NULL,
    RegLocation int NULL,
    Nationality int NULL,
    Degree int NULL,
    Sex int NULL,
    Religion int NULL,
    Married int NULL,
    NationalCode varchar(50) NULL
)
GO

CREATE TABLE dbo.__PayGeo__ (
    Code int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL
)
GO

CREATE TABLE dbo.__General__ (
    Code int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL
)
GO

CREATE TABLE dbo.__PrsOtherInfo__ (
    PrsId int NOT NULL,
    Email varchar(100) NULL,
    ShenasnamehSerial varchar(50) NULL,
    PrsMobileNo varchar(50) NULL,
    PhoneNo varchar(50) NULL,
    FaxNo varchar(50) NULL,
    PassNum varchar(50) NULL,
    DrvLicNum varchar(50) NULL,
    HouseCondition int NULL,
    LRes int NULL,
    NezamVazifeh int NULL,
    NezamStart datetime NULL,
    NezamEnd datetime NULL,
    PostAddress varchar(255) NULL,
    PostCode varchar(50) NULL,
    PrsCountry varchar(50) NULL,
    CardNo varchar(50) NULL,
    HashedPassword varchar(32) NULL,
    IsChangedPassword int NOT NULL
)
GO

CREATE TABLE dbo.__PrsExperience__ (
    Id int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    StartDate datetime NULL,
    JobLocName varchar(255) NULL,
    LastPost varchar(255) NULL,
    ExpDesc varchar(255) NULL
)
GO

CREATE TABLE dbo.__PrsEducation__ (
    Id int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    Degree int NULL,
    Department int NULL,
    CollegeName int NULL,
    Location int NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    EduDesc varchar(255) NULL
)
GO

CREATE TABLE dbo.__PrsFamily__ (
    Id int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    Name varchar(100) NULL,
    Family varchar(100) NULL,
    Relation int NULL,
    Sex int NULL,
    Education int NULL,
    Takafol int NULL,
    Aoulad int NULL,
    BirthDate datetime NULL,
    FDesc varchar(255) NULL,
    Shenasnameh varchar(50) NULL,
    NationalCod varchar(50) NULL
)
GO

CREATE TABLE dbo.__PrsCourse__ (
    Id int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    Course int NULL,
    Degree varchar(100) NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    PDesc varchar(255) NULL,
    LRes int NULL,
    DRes float NULL,
    TRes varchar(255) NULL
)
GO

CREATE TABLE dbo.__PrsBody__ (
    Id int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    Height float NULL,
    Weight float NULL,
    SkinColor int NULL,
    EyeColor int NULL,
    HairColor int NULL,
    BloodGroup int NULL,
    ClothSize varchar(50) NULL,
    ShoeSize varchar(50) NULL,
    BodyType int NULL,
    PrsBodyDesc varchar(255) NULL
)
GO

-- Decrees

CREATE TABLE dbo.__PayHokm__ (
    Code int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    Name varchar(255) NULL,
    SodoorDate datetime NULL,
    EjraDate datetime NULL,
    HType int NOT NULL,
    GCode int NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    PDesc varchar(255) NULL,
    LRes1 int NULL,
    LRes2 int NULL,
    TRes1 varchar(255) NULL,
    TRes2 varchar(255) NULL,
    BackPayDate datetime NULL,
    TaeedKarfarma int NULL,
    TaeedPersonel int NULL
)
GO

CREATE TABLE dbo.__PayHokmDetails__ (
    HokmCode int NOT NULL,
    FactorId int NOT NULL,
    FactorValue float NULL
)
GO

-- Each employee's org assignment from a decree, in force from EjraDate.
CREATE TABLE dbo.__PayEmpHokm__ (
    PrsId int NOT NULL,
    EjraDate datetime NOT NULL,
    Vahed int NULL,
    Post int NULL,
    Job int NULL,
    EmpLoc int NULL,
    CCenter int NULL,
    EType int NULL,
    EShift int NULL,
    BankAcc varchar(50) NULL,
    PayLocation int NULL,
    PayGroup int NULL,
    PayBase int NULL,
    BimehShomareh varchar(50) NULL,
    ShenasKar varchar(50) NULL,
    LRes1 int NULL,
    LRes2 int NULL,
    LRes3 int NULL,
    LRes4 int NULL,
    LRes5 int NULL,
    LRes6 int NULL,
    LRes7 int NULL,
    LRes8 int NULL,
    LRes9 int NULL,
    LRes10 int NULL,
    EmpAccId int NULL,
    TRes1 varchar(255) NULL,
    TRes2 varchar(255) NULL,
    TRes3 varchar(255) NULL,
    TRes4 varchar(255) NULL,
    TRes5 varchar(255) NULL,
    TRes6 varchar(255) NULL,
    TaxLocId int NULL,
    DetCode int NULL,
    FAccId int NULL
)
GO

-- Org tables

CREATE TABLE dbo.__PayOrg__ (
    Code int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL
)
GO

CREATE TABLE dbo.__PayEmpLoc__ (
    Code int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL,
    EmpLocNo int NULL
)
GO

CREATE TABLE dbo.__PayLoc__ (
    Code int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL
)
GO

CREATE TABLE dbo.__PayTaxLoc__ (
    Id int NOT NULL PRIMARY KEY,
    NameOfHoze varchar(100) NULL
)
GO

CREATE TABLE dbo.__PayCostCenter__ (
    Id int NOT NULL,
    FPId int NOT NULL,
    CCCode int NULL,
    Name varchar(100) NULL
)
GO

-- Pay factors

CREATE TABLE dbo.__PayFactors__ (
    Id int NOT NULL PRIMARY KEY,
    Code int NULL,
    Name varchar(100) NULL,
    FactorType int NULL,
    FSubType int NULL
)
GO

CREATE TABLE dbo.__PayFactorsProp__ (
    FactorId int NOT NULL,
    Vazeeat int NULL,
    Prop1 int NULL
)
GO

-- Pay stubs and back pay

CREATE TABLE dbo.__PayEmpPay__ (
    Code int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    PayDate datetime NOT NULL,
    JameMazaya float NULL,
    JameKosoor float NULL,
    LRes3 int NULL
)
GO

CREATE TABLE dbo.__PayEmpPayDetails__ (
    Code int NOT NULL,
    EmpPayCode int NOT NULL,
    FactorId int NOT NULL,
    FactorValue float NULL,
    FType int NULL
)
GO

CREATE TABLE dbo.__PayEmpBackPay__ (
    Code int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    BackPayDate datetime NOT NULL,
    BackPayCalcDate datetime NOT NULL,
    JameMazaya float NULL,
    JameKosoor float NULL
)
GO

CREATE TABLE dbo.__PayEmpBackPayDetails__ (
    EmpPayCode int NOT NULL,
    FactorId int NOT NULL,
    FactorValue float NULL,
    FType int NULL
)
GO

-- Pay dates that are daily pays.
CREATE TABLE dbo.__PayDaily__ (
    DDate datetime NOT NULL
)
GO

-- "Last seen" markers per employee. INSERT ... VALUES (PrsId, Name, OpIndex, Value) with no column list: keep this order.
CREATE TABLE dbo.__PrsAppOption__ (
    PrsId int NOT NULL,
    Name varchar(50) NOT NULL,
    OpIndex int NOT NULL,
    Value varchar(50) NULL
)
GO

-- Work records (karkard) and cardex

CREATE TABLE dbo.__PayEmpKarkard__ (
    Code int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    KarkardDate datetime NOT NULL
)
GO

CREATE TABLE dbo.__PayEmpKarkardDetails__ (
    Code int NOT NULL,
    EmpKarkardCode int NOT NULL,
    FactorId int NOT NULL,
    FactorValue float NULL
)
GO

CREATE TABLE dbo.__PayEmpKarkardCardex__ (
    PrsId int NOT NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    KarkardId int NULL,
    TedadRooz float NULL,
    TedadSaat float NULL,
    SabtDate datetime NULL
)
GO

-- Leave

CREATE TABLE dbo.__MorMojavvez__ (
    PrsId int NOT NULL,
    MojavvezDate datetime NULL,
    MorSDate datetime NULL,
    MorEDate datetime NULL,
    MorType varchar(50) NULL,
    TedadRooz float NULL,
    TedadSaat float NULL
)
GO

-- Leave settings per employment type and Shamsi year. SELECT * is read by ordinal: 5 SalType, 6 Nesbat (hours per day),
-- 7-18 the monthly day ratios, 19-30 the monthly hour allowances, 31 MorMojazType, 33 CalcType (32 CalcMojavvez is read
-- by name as int, so no int column may sit at 5-30 or 33); keep this order.
CREATE TABLE dbo.__MorSetting__ (
    Id int NOT NULL PRIMARY KEY,
    EType int NOT NULL,
    MYear int NOT NULL,
    SaghfEnteghal float NULL,
    MaxSaat float NOT NULL,
    SalType float NOT NULL,
    Nesbat float NULL,
    Nesbat1 float NULL,
    Nesbat2 float NULL,
    Nesbat3 float NULL,
    Nesbat4 float NULL,
    Nesbat5 float NULL,
    Nesbat6 float NULL,
    Nesbat7 float NULL,
    Nesbat8 float NULL,
    Nesbat9 float NULL,
    Nesbat10 float NULL,
    Nesbat11 float NULL,
    Nesbat12 float NULL,
    Hadde1 float NULL,
    Hadde2 float NULL,
    Hadde3 float NULL,
    Hadde4 float NULL,
    Hadde5 float NULL,
    Hadde6 float NULL,
    Hadde7 float NULL,
    Hadde8 float NULL,
    Hadde9 float NULL,
    Hadde10 float NULL,
    Hadde11 float NULL,
    Hadde12 float NULL,
    MorMojazType int NULL,
    CalcMojavvez int NULL,
    CalcType float NOT NULL
)
GO

CREATE TABLE dbo.__MorMandeh__ (
    PrsId int NOT NULL,
    MandehYear int NOT NULL,
    MandehValue float NULL
)
GO

-- Payroll calendar per employment type and year (CYear = 1 Farvardin). SELECT * is read by ordinal: the days of
-- Shamsi month n are column 5 + (n-1)*3, so each month is the triple (Tatil, Saat, Rooz); keep this order.
CREATE TABLE dbo.__PayCalendar__ (
    Id int NOT NULL PRIMARY KEY,
    ETypeCode int NOT NULL,
    CYear datetime NOT NULL,
    Tatil1 int NULL, Saat1 float NULL, Rooz1 int NULL,
    Tatil2 int NULL, Saat2 float NULL, Rooz2 int NULL,
    Tatil3 int NULL, Saat3 float NULL, Rooz3 int NULL,
    Tatil4 int NULL, Saat4 float NULL, Rooz4 int NULL,
    Tatil5 int NULL, Saat5 float NULL, Rooz5 int NULL,
    Tatil6 int NULL, Saat6 float NULL, Rooz6 int NULL,
    Tatil7 int NULL, Saat7 float NULL, Rooz7 int NULL,
    Tatil8 int NULL, Saat8 float NULL, Rooz8 int NULL,
    Tatil9 int NULL, Saat9 float NULL, Rooz9 int NULL,
    Tatil10 int NULL, Saat10 float NULL, Rooz10 int NULL,
    Tatil11 int NULL, Saat11 float NULL, Rooz11 int NULL,
    Tatil12 int NULL, Saat12 float NULL, Rooz12 int NULL
)
GO

-- Loans

CREATE TABLE dbo.__PayEmpLoan__ (
    Code int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL,
    LoanType int NULL,
    LoanNumber varchar(50) NULL,
    LoanDate datetime NULL,
    LoanKasrDate datetime NULL,
    LoanValue float NULL,
    LoanShareValue float NULL,
    LoanBalance float NULL,
    InitLoanVal float NULL,
    InitLoanCount int NULL,
    LoanStatus int NULL
)
GO

-- Loan installments deducted in a pay record.
CREATE TABLE dbo.__PayEmpPayLoan__ (
    EmpPayCode int NOT NULL,
    PrsId int NOT NULL,
    LoanCode int NOT NULL,
    Mablagh float NULL
)
GO

-- Loan adjustments (amounts taken off a loan).
CREATE TABLE dbo.__PayVamTadil__ (
    PrsId int NOT NULL,
    LoanCode int NOT NULL,
    Mablagh float NULL
)
GO

-- Number of installments deducted so far, one row per loan.
CREATE VIEW dbo.__PayCountOfPaymentLoanView__
AS
SELECT PrsId, LoanCode, COUNT(*) AS CountOfLoan
FROM dbo.__PayEmpPayLoan__
GROUP BY PrsId, LoanCode
GO

-- Sum of the adjustments of one loan; NULL when it has none.
CREATE FUNCTION dbo.__GetSumMablaghFromPayVamTadil__(@PrsId int, @LoanCode int)
RETURNS float
AS
BEGIN
    RETURN (SELECT SUM(Mablagh) FROM dbo.__PayVamTadil__ WHERE PrsId = @PrsId AND LoanCode = @LoanCode)
END
GO

-- Missions and settings

CREATE TABLE dbo.__PayEmpMamooriat__ (
    PrsId int NOT NULL,
    MamooriatId int NULL,
    MamooriatReason varchar(255) NULL,
    MamooriatDesc varchar(255) NULL,
    EblaghDate datetime NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    StartTime datetime NOT NULL,
    EndTime datetime NOT NULL,
    TedadRooz float NULL,
    TedadSaat float NULL
)
GO

-- Type 3 holds the personnel web rights (DRes20-27, non-zero = allowed).
CREATE TABLE dbo.__Miscllaneous__ (
    Type int NOT NULL,
    DRes20 float NULL,
    DRes21 float NULL,
    DRes22 float NULL,
    DRes23 float NULL,
    DRes24 float NULL,
    DRes25 float NULL,
    DRes26 float NULL,
    DRes27 float NULL
)
GO

CREATE TABLE dbo.__PayrollSession__ (
    PersonnelId int NOT NULL,
    SessionId uniqueidentifier NOT NULL,
    IpAddress varchar(50) NULL,
    AppName varchar(100) NULL,
    LoginTime datetime NULL,
    LastRenewal datetime NULL,
    ValidUntil datetime NULL,
    Token varchar(max) NULL,
    Language varchar(10) NULL
)
GO

-- Desktop users' groups and rights, read on this connection by the timesheet rights query.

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

-- Timesheets

CREATE TABLE dbo.__TSSetting__ (
    TSRoozTik int NULL,
    TSRooz int NULL,
    PrjDateControl int NULL,
    PrjTimeControl int NULL,
    TSTaeedMArshad int NULL,
    TSTaeedMProject int NULL,
    TSTaeedSBakhsh int NULL,
    TSElzamProject int NULL,
    TSElzamCCenter int NULL,
    TSElzamVahed int NULL,
    TSElzamFactor int NULL,
    TSElzamEmpLoc int NULL,
    TSElzamEmTask int NULL,
    TSElzamEmActivity int NULL,
    TSTime int NULL,
    CardSaat int NULL,
    Nahar int NULL,
    NaharMin int NULL,
    FromTime datetime NULL,
    ToTime datetime NULL,
    IOLimitation int NULL,
    NONaharTik int NULL,
    NONaharRooz int NULL
)
GO

CREATE TABLE dbo.__TSProject__ (
    Id int NOT NULL,
    FPId int NOT NULL,
    PCode int NULL,
    Name varchar(100) NULL,
    EngName varchar(100) NULL,
    EngCode varchar(50) NULL,
    Status int NULL,
    Type int NULL,
    PrjId int NULL
)
GO

CREATE TABLE dbo.__TSTask__ (
    Id int NOT NULL,
    FPId int NOT NULL,
    TCode int NULL,
    TSPrjId int NULL,
    Name varchar(100) NULL
)
GO

CREATE TABLE dbo.__TSActivity__ (
    Id int NOT NULL,
    FPId int NOT NULL,
    ACode int NULL,
    TSTaskId int NULL,
    Name varchar(100) NULL
)
GO

CREATE TABLE dbo.__TSPrsInPrj__ (
    TSPrjId int NOT NULL,
    PrsId int NOT NULL,
    FPId int NOT NULL,
    RoleId int NULL
)
GO

CREATE TABLE dbo.__TSRole__ (
    Id int NOT NULL PRIMARY KEY,
    RoleType int NULL
)
GO

CREATE TABLE dbo.__TSOrgAdmin__ (
    Id int NOT NULL PRIMARY KEY,
    PrsId int NOT NULL
)
GO

CREATE TABLE dbo.__TSOrgSupervisor__ (
    PrsId int NOT NULL,
    VahedCode int NOT NULL
)
GO

-- Personnel linked to desktop users (one row per PrsId).
CREATE TABLE dbo.__TSPrsAndUser__ (
    PrsId int NOT NULL PRIMARY KEY,
    UgId int NOT NULL
)
GO

CREATE TABLE dbo.__TSTimeSheet__ (
    Id int NOT NULL,
    PrsId int NOT NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    TRooz float NULL,
    StartTime datetime NULL,
    EndTime datetime NULL,
    ModdatHour float NULL,
    ModdatMinute float NULL,
    TSPrjId int NULL,
    TSTaskId int NULL,
    TSActivityId int NULL,
    CostCenterId int NULL,
    VahedCode int NULL,
    FactorId int NULL,
    MDesc varchar(5000) NULL,
    Taeed1 int NULL,
    Taeed2 int NULL,
    Taeed3 int NULL,
    DescT1 varchar(255) NULL,
    DescT2 varchar(255) NULL,
    DescT3 varchar(255) NULL,
    FPId smallint NOT NULL,
    LocCode int NULL
)
GO

CREATE TABLE dbo.__TSIO__ (
    Id int NOT NULL PRIMARY KEY,
    Almosana varchar(50) NULL,
    PrsId int NOT NULL,
    CardNo varchar(50) NULL,
    Flags int NULL,
    IOTime datetime NULL,
    IODate datetime NULL,
    IOType int NULL,
    IODesc varchar(255) NULL
)
GO

-- Report rows of the unused-hours report, per desktop user (UgId).
CREATE TABLE dbo.__TempTSUnUsedPrjHoursRep__ (
    DDate datetime NULL,
    AllHours float NULL,
    UsedHours float NULL,
    UnUsedHours float NULL,
    LunchMin float NULL,
    TSHours float NULL,
    Comment varchar(255) NULL,
    UgId int NOT NULL,
    id int NOT NULL
)
GO

-- Functions

-- Per employee, the EjraDate of the org assignment in force on @Date (the latest one not after it).
CREATE FUNCTION dbo.__PrsEHokmMinQueryI__(@Date datetime)
RETURNS TABLE
AS
RETURN
SELECT PrsId AS MPrsId, MAX(EjraDate) AS MEjraDate
FROM dbo.__PayEmpHokm__
WHERE EjraDate <= @Date
GROUP BY PrsId
GO

-- Per employee, the org unit (Vahed) of the decree in force on @Date, with the unit's name (decrees carry no fiscal period, so @FPId is not used).
CREATE FUNCTION dbo.__BmhGetEndHokm__(@Date datetime, @FPId int)
RETURNS TABLE
AS
RETURN
SELECT H.PrsId, H.Vahed, (SELECT O.Name FROM dbo.__PayOrg__ O WHERE O.Code = H.Vahed) AS PayOrgName
FROM dbo.__PayEmpHokm__ H
INNER JOIN dbo.__PrsEHokmMinQueryI__(@Date) M ON M.MPrsId = H.PrsId AND M.MEjraDate = H.EjraDate
GO

-- Per employee and project, the timesheet totals in the date range of fiscal period @FPId:
-- days, the duration as hours and minutes, and the duration in minutes.
CREATE FUNCTION dbo.__GETProjectPrsTimeSheetQueryTime__(@StartDate datetime, @EndDate datetime, @FPId int)
RETURNS TABLE
AS
RETURN
SELECT PrsId, TSPrjId, SUM(TRooz) AS TRooz,
    FLOOR(SUM(ModdatHour * 60 + ModdatMinute) / 60) AS ModdatHour,
    SUM(ModdatHour * 60 + ModdatMinute) - FLOOR(SUM(ModdatHour * 60 + ModdatMinute) / 60) * 60 AS ModdatMinute,
    SUM(ModdatHour * 60 + ModdatMinute) AS SUMHourMin
FROM dbo.__TSTimeSheet__
WHERE Id > 0 AND TSPrjId > 0 AND FPId = @FPId AND StartDate >= @StartDate AND EndDate <= @EndDate
GROUP BY PrsId, TSPrjId
GO

-- Per employee, the timesheet minutes over all projects in the date range of fiscal period @FPId.
CREATE FUNCTION dbo.__GETProjectPrsTimeSheetQueryPRJTime__(@StartDate datetime, @EndDate datetime, @FPId int)
RETURNS TABLE
AS
RETURN
SELECT PrsId, SUM(ModdatHour * 60 + ModdatMinute) AS PrjSUMHourMin
FROM dbo.__TSTimeSheet__
WHERE Id > 0 AND TSPrjId > 0 AND FPId = @FPId AND StartDate >= @StartDate AND EndDate <= @EndDate
GROUP BY PrsId
GO

-- Workspace jobs (api/workspaces): database version and web cache time stamp (one row), fiscal periods,
-- menus and their items (ItemType is MenuItemType; a normal item needs right AccessType on SysId/FormId), user options.

CREATE TABLE dbo.__DBInfo__ (
    DBVersion varchar(20) NOT NULL,
    WebXmlDateTime datetime NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE dbo.__FiscalPeriod__ (
    Id int NOT NULL PRIMARY KEY,
    Name varchar(100) NULL,
    StartDate datetime NOT NULL,
    EndDate datetime NOT NULL
)
GO

CREATE TABLE dbo.__URMenu__ (
    Id int NOT NULL PRIMARY KEY,
    Title varchar(100) NULL
)
GO

CREATE TABLE dbo.__URMenuItem__ (
    Id int NOT NULL PRIMARY KEY,
    MenuId int NOT NULL,
    ParentId int NOT NULL DEFAULT 0,
    Title varchar(100) NULL,
    ItemType int NOT NULL DEFAULT 0,
    ReportId int NOT NULL DEFAULT 0,
    SysId int NOT NULL DEFAULT 0,
    FormId int NOT NULL DEFAULT 0,
    AccessType int NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.__Option__ (
    Id int NOT NULL,
    UserId int NOT NULL,
    OptionValue varchar(max) NULL
)
GO

-- Report prints (the pay stub, back-pay stub and decree PDFs): the reports with the procedure each runs and
-- their print layouts (columns follow MinoTo's URReport and URPrintReport; names in the database text form).
CREATE TABLE dbo.__URReport__ (
    Id int NOT NULL PRIMARY KEY,
    Name varchar(255) NULL,
    ProcName varchar(128) NOT NULL,
    GroupId int NOT NULL,
    SysId int NOT NULL
)
GO

CREATE TABLE dbo.__URPrintReport__ (
    Id int NOT NULL PRIMARY KEY,
    ReportId int NOT NULL,
    Name varchar(255) NOT NULL,
    DefaultRep int NOT NULL DEFAULT 0
)
GO

-- The date of the Persian calendar date @Date ('yyyy/MM/dd'), counted in days from 1 Farvardin 1300 (1921-03-21).
-- Leap years are years 1, 5, 9, 13, 17, 22, 26 and 30 of the 33-year cycle: (8 * y + 21) / 33 counts those before y.
CREATE FUNCTION dbo.__ShamsiToDate__(@Date varchar(10))
RETURNS datetime
AS
BEGIN
    DECLARE @y int, @m int, @d int
    SET @y = CAST(SUBSTRING(@Date, 1, 4) AS int)
    SET @m = CAST(SUBSTRING(@Date, 6, 2) AS int)
    SET @d = CAST(SUBSTRING(@Date, 9, 2) AS int)
    RETURN DATEADD(day, 365 * (@y - 1300) + (8 * @y + 21) / 33 - (8 * 1300 + 21) / 33
        + CASE WHEN @m <= 7 THEN (@m - 1) * 31 ELSE 186 + (@m - 7) * 30 END + @d - 1, CAST('1921-03-21' AS datetime))
END
GO

-- Report group 2: the lines of person @PrsId's pay stubs of the Persian date @PayDate: the person, the earnings
-- (FType 1, 7), the deductions (FType 2, 6, 8), then the totals. @BackPay and @BackPayDate are the report's
-- other positional parameters ('0' and @PayDate here).
CREATE PROCEDURE dbo.__PrintPayStub__ @PrsId varchar(20), @BackPay varchar(1), @PayDate varchar(10), @BackPayDate varchar(10)
AS
BEGIN
    DECLARE @Date datetime
    SET @Date = dbo.__ShamsiToDate__(@PayDate)
    SELECT T.Title, T.Value FROM (
        SELECT 0 AS Part, 0 AS Line, P.Name + ' ' + P.Family AS Title, P.Code AS Value FROM __Personnel__ P WHERE P.Id = @PrsId
        UNION ALL
        SELECT CASE WHEN D.FType IN (1, 7) THEN 1 ELSE 2 END, D.FactorId, (SELECT F.Name FROM __PayFactors__ F WHERE F.Id = D.FactorId), SUM(D.FactorValue)
        FROM __PayEmpPayDetails__ D
        WHERE D.FType IN (1, 2, 6, 7, 8) AND D.EmpPayCode IN (SELECT E.Code FROM __PayEmpPay__ E WHERE E.PrsId = @PrsId AND E.PayDate = @Date)
        GROUP BY D.FType, D.FactorId
        UNION ALL
        SELECT 3, 1, 'جمع مزايا', SUM(E.JameMazaya) FROM __PayEmpPay__ E WHERE E.PrsId = @PrsId AND E.PayDate = @Date
        UNION ALL
        SELECT 3, 2, 'جمع كسور', SUM(E.JameKosoor) FROM __PayEmpPay__ E WHERE E.PrsId = @PrsId AND E.PayDate = @Date
        UNION ALL
        SELECT 3, 3, 'خالص پرداختي', SUM(E.JameMazaya) - SUM(E.JameKosoor) FROM __PayEmpPay__ E WHERE E.PrsId = @PrsId AND E.PayDate = @Date
    ) T
    ORDER BY T.Part, T.Line
END
GO

-- Report group 28: the same lines for person @PrsId's back-pay stubs calculated on the Persian date @PayDate for the
-- back-pay date @BackPayDate (equal to @PayDate when the stub is picked by its calculation date alone).
CREATE PROCEDURE dbo.__PrintBackPayStub__ @PrsId varchar(20), @BackPay varchar(1), @PayDate varchar(10), @BackPayDate varchar(10)
AS
BEGIN
    DECLARE @Date datetime, @BPDate datetime
    SET @Date = dbo.__ShamsiToDate__(@PayDate)
    SET @BPDate = dbo.__ShamsiToDate__(@BackPayDate)
    SELECT T.Title, T.Value FROM (
        SELECT 0 AS Part, 0 AS Line, P.Name + ' ' + P.Family AS Title, P.Code AS Value FROM __Personnel__ P WHERE P.Id = @PrsId
        UNION ALL
        SELECT CASE WHEN D.FType IN (1, 7) THEN 1 ELSE 2 END, D.FactorId, (SELECT F.Name FROM __PayFactors__ F WHERE F.Id = D.FactorId), SUM(D.FactorValue)
        FROM __PayEmpBackPayDetails__ D
        WHERE D.FType IN (1, 2, 6, 7, 8) AND D.EmpPayCode IN (SELECT B.Code FROM __PayEmpBackPay__ B
            WHERE B.PrsId = @PrsId AND B.BackPayCalcDate = @Date AND (B.BackPayDate = @BPDate OR B.BackPayCalcDate = @BPDate))
        GROUP BY D.FType, D.FactorId
        UNION ALL
        SELECT 3, 1, 'جمع مزايا', SUM(B.JameMazaya) FROM __PayEmpBackPay__ B
        WHERE B.PrsId = @PrsId AND B.BackPayCalcDate = @Date AND (B.BackPayDate = @BPDate OR B.BackPayCalcDate = @BPDate)
        UNION ALL
        SELECT 3, 2, 'جمع كسور', SUM(B.JameKosoor) FROM __PayEmpBackPay__ B
        WHERE B.PrsId = @PrsId AND B.BackPayCalcDate = @Date AND (B.BackPayDate = @BPDate OR B.BackPayCalcDate = @BPDate)
        UNION ALL
        SELECT 3, 3, 'خالص پرداختي', SUM(B.JameMazaya) - SUM(B.JameKosoor) FROM __PayEmpBackPay__ B
        WHERE B.PrsId = @PrsId AND B.BackPayCalcDate = @Date AND (B.BackPayDate = @BPDate OR B.BackPayCalcDate = @BPDate)
    ) T
    ORDER BY T.Part, T.Line
END
GO

-- Report group 21: the lines of person @PrsId's decree @Code: the person, the decree's title, its factors, then their total.
CREATE PROCEDURE dbo.__PrintPayHokm__ @PrsId varchar(20), @Code varchar(20)
AS
BEGIN
    SELECT T.Title, T.Value FROM (
        SELECT 0 AS Part, 0 AS Line, P.Name + ' ' + P.Family AS Title, P.Code AS Value FROM __Personnel__ P WHERE P.Id = @PrsId
        UNION ALL
        SELECT 1, 0, H.Name, NULL FROM __PayHokm__ H WHERE H.PrsId = @PrsId AND H.Code = @Code
        UNION ALL
        SELECT 2, D.FactorId, (SELECT F.Name FROM __PayFactors__ F WHERE F.Id = D.FactorId), D.FactorValue
        FROM __PayHokmDetails__ D INNER JOIN __PayHokm__ H ON H.Code = D.HokmCode WHERE H.PrsId = @PrsId AND H.Code = @Code
        UNION ALL
        SELECT 3, 0, 'جمع', SUM(D.FactorValue)
        FROM __PayHokmDetails__ D INNER JOIN __PayHokm__ H ON H.Code = D.HokmCode WHERE H.PrsId = @PrsId AND H.Code = @Code
    ) T
    ORDER BY T.Part, T.Line
END
GO

-- The payroll reports these procedures print (SysId 100, payroll), each with its default print layout.
INSERT INTO dbo.__URReport__ (Id, Name, ProcName, GroupId, SysId) VALUES (1, 'فيش حقوق', '__PrintPayStub__', 2, 100),
    (2, 'فيش حقوق معوقه', '__PrintBackPayStub__', 28, 100), (3, 'حكم حقوق و مزايا', '__PrintPayHokm__', 21, 100)
INSERT INTO dbo.__URPrintReport__ (Id, ReportId, Name, DefaultRep) VALUES (1, 1, 'فيش حقوق', 1), (2, 2, 'فيش حقوق معوقه', 1), (3, 3, 'حكم حقوق و مزايا', 1)
GO
