/*
 * Reads and changes time-sheet data in a payroll SQL Server database through Dapper. It covers a
 * person's access-right flags, a filtered and paged list of time-sheet rows, deletion of one row,
 * and a per-day report comparing clocked hours with booked hours. Each public method resolves a
 * workspace, builds and opens a connection for its MdbPath1, and passes it to a private worker
 * with the same name plus a leading underscore. The workers map the person to a UgId through
 * __TSPrsAndUser__, then to that user's LastFPId, which scopes most queries. The unused-hours
 * report clears the user's rows in __TempTSUnUsedPrjHoursRep__, refills them day by day from
 * __TSIO__ clock records and time-sheet minutes, then reads them back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Dapper;
using PayrollServices.Services;
using MinoTo;

namespace PayrollServices
{
    public partial class PayrollDbAccessLayer : IPayrollDbAccessLayer
    {
        /// <summary>
        /// Starts from the first row of __TSSetting__ mapped onto the rights object, then sets the
        /// boolean flags from the accessRight strings of the group found for the person. If any
        /// lookup returns no row, the following Trim or property assignment throws. The catch then
        /// turns the whole result into null with the exception text.
        /// </summary>
        private PayTSPersonnelAccessRights _GetTSPersonnelRights(int prsId, SqlConnection connection, out string exception)
        {
            // Cleared first so callers see an empty string whenever the method succeeds.
            exception = "";
            try
            {
                IDbConnection db = connection;
                string sql = @"SELECT
                            TSRoozTik ,TSRooz ,PrjDateControl ,PrjTimeControl ,TSTaeedMArshad ,TSTaeedMProject ,TSTaeedSBakhsh,TSElzamProject
                            ,TSElzamCCenter ,TSElzamVahed ,TSElzamFactor ,TSElzamEmpLoc ,TSElzamEmTask ,TSElzamEmActivity ,TSTime ,CardSaat
                            ,Nahar ,NaharMin ,FromTime ,ToTime ,IOLimitation ,NONaharTik ,NONaharRooz
                            FROM dbo.__TSSetting__";
                // QueryFirstOrDefault yields null if __TSSetting__ is empty, and the later flag
                // assignments then throw into the catch.
                PayTSPersonnelAccessRights tSPersonnelAccessRights = db.QueryFirstOrDefault<PayTSPersonnelAccessRights>(sql);
                int tsRoleType = 0;
                // A person with no __TSPrsAndUser__ row gets ugid 0, because
                // QueryFirstOrDefault<int> returns the default when there are no rows.
                int ugid = db.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", prsId));
                // tsRoleType is used as the ugId key into __Rights__. The MASTER_DBA_ID user is
                // fixed to 2, and every other user uses the GroupId of its __UserGroup__ row.
                if (ugid == MASTER_DBA_ID)
                {
                    tsRoleType = 2;
                }
                else
                {
                    tsRoleType = db.QueryFirstOrDefault<int>(string.Format(@"SELECT ug.GroupId FROM __UserGroup__ ug WHERE ug.UserId={0}", ugid));
                }
                // The LastFPId comes from the __sys__ database and is 0 if the user has no login
                // row. It limits the project membership checks in the management query below.
                int fpId = db.QueryFirstOrDefault<int>(string.Format(@"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}", ugid));
                // Each accessRight string holds one character per permission, and '1' grants it;
                // Trim drops padding first. Example: "10" for form 3 gives view true and apply
                // false.
                tSPersonnelAccessRights.canViewTimeSheet = db.QueryFirstOrDefault<string>(string.Format("SELECT r.accessRight FROM __Rights__ r WHERE r.ugId={0} AND r.SubSystem=104 AND r.FormId=3", tsRoleType)).Trim().ElementAt(0) == '1';
                // ElementAt(1) throws when the trimmed string has fewer than two characters, which
                // makes the whole method return null.
                tSPersonnelAccessRights.canApplyTimeSheet = db.QueryFirstOrDefault<string>(string.Format("SELECT r.accessRight FROM __Rights__ r WHERE r.ugId={0} AND r.SubSystem=104 AND r.FormId=3", tsRoleType)).Trim().ElementAt(1) == '1';
                tSPersonnelAccessRights.canViewUnUsedHours = db.QueryFirstOrDefault<string>(string.Format("SELECT r.accessRight FROM __Rights__ r WHERE r.ugId={0} AND r.SubSystem=104 AND r.FormId=16", tsRoleType)).Trim().ElementAt(0) == '1';
                tSPersonnelAccessRights.canViewTaeedReport = db.QueryFirstOrDefault<string>(string.Format("SELECT r.accessRight FROM __Rights__ r WHERE r.ugId={0} AND r.SubSystem=104 AND r.FormId=8", tsRoleType)).Trim().ElementAt(0) == '1';
                tSPersonnelAccessRights.canViewTSDetailsAndPrsProjectReport = db.QueryFirstOrDefault<string>(string.Format("SELECT r.accessRight FROM __Rights__ r WHERE r.ugId={0} AND r.SubSystem=104 AND r.FormId=12", tsRoleType)).Trim().ElementAt(0) == '1';
                tSPersonnelAccessRights.canViewPrsIO = db.QueryFirstOrDefault<string>(string.Format("SELECT r.accessRight FROM __Rights__ r WHERE r.ugId={0} AND r.SubSystem=104 AND r.FormId=8", tsRoleType)).Trim().ElementAt(0) == '1';
                // Returns 1 when any one of three conditions holds. The person is listed in
                // __TSOrgAdmin__ with an Id above 0. Or the person holds a role with RoleType 2 in
                // a project under this FPId. Or the person is in __TSOrgSupervisor__ and is a
                // member of a project under this FPId.
                sql = string.Format(@"DECLARE @pPrsId INT = {0} ;
                                     DECLARE @pFPId AS INT = {1}
                                     SELECT CASE WHEN
                                                     @pPrsId IN(SELECT PrsId FROM __TSOrgAdmin__ WHERE Id > 0)
                                                  OR @pPrsId IN(SELECT  PrsId FROM __TSPrsInPrj__ WHERE TSPrjId IN(SELECT   p.TSPrjId  FROM __TSPrsInPrj__ P
                                                                                                      INNER JOIN __TSRole__ T  ON p.RoleId = T.Id AND T.RoleType = 2
                                                                                                        WHERE P.PrsId = @pPrsId AND P.FPId = @pFPId))
                                                  OR @pPrsId IN(SELECT  PrsId FROM __TSPrsInPrj__
                                                    WHERE TSPrjId IN(SELECT p.TSPrjId  FROM __TSPrsInPrj__ P
                                                                      INNER JOIN __TSOrgSupervisor__ s ON p.PrsId = s.PrsId AND s.PrsId = @pPrsId  AND P.FPId = @pFPId))
                                                  THEN  1 ELSE 0
                                            END", prsId, fpId);
                // The CASE expression always yields exactly one row, so the first character is '1'
                // or '0'.
                tSPersonnelAccessRights.canViewManagemantItems = db.QueryFirstOrDefault<string>(sql).Trim().ElementAt(0) == '1';
                return tSPersonnelAccessRights;
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// The workspace lookup and connection creation sit outside the try, so their failures
        /// reach the caller as exceptions rather than through the out parameter. The using
        /// declaration disposes the connection when the method returns.
        /// </summary>
        public PayTSTimeSheetQuery[] GetPayTimeSheet(int PersonnelId, PayTSTimeSheetParams timeSheetParams, out string exception)
        {
            exception = "";
            WorkSpace workSpace = _sysDataAccessLayer.GetWorkspace(Convert.ToInt32(timeSheetParams.WorkspacesId), true);
            using SqlConnection connection = CurrentPayrollConnection(workSpace.MdbPath1);
            try
            {
                connection.Open();
                // The worker's own exception text flows straight through the shared out parameter.
                return _GetPayTimeSheet(connection, PersonnelId, timeSheetParams, out exception);
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }
        /// <summary>
        /// Returns time-sheet rows for one person, or for all persons when personnelId is -1,
        /// limited to the user's LastFPId. The person id and FPId are formatted into the SQL text,
        /// while the date, filter and paging values go in as Dapper parameters.
        /// </summary>
        private PayTSTimeSheetQuery[] _GetPayTimeSheet(SqlConnection connection, int personnelId, PayTSTimeSheetParams timeSheetParams, out string exception)
        {
            exception = "";
            try
            {
                IDbConnection db = connection;
                int ugid = db.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", personnelId));
                int fpId = db.QueryFirstOrDefault<int>(string.Format(@"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}", ugid));
                // A filter value of -1 for project, task, activity or any Taeed column disables
                // that filter. A row must lie fully inside the range, with StartDate at or after
                // @from and EndDate at or before @to. Dates at or before 1900-10-10 and times at
                // or before 1899-12-30 come back as NULL. Other times are formatted as hh:mm:ss
                // with style 108. Project, task, activity and cost-center names are looked up only
                // within the same FPId, so a mismatch yields a NULL name.
                string sql = string.Format(@"
                                     DECLARE @pFPId AS INT = {1}
                                     SELECT
                                        (SELECT  Code   FROM [__Personnel__]
                                        WHERE [__Personnel__].Id = [__TSTimeSheet__].PrsId)  AS [PrsCode] --[کد پرسنل]
                                    ,(SELECT   Name + ' ' + Family FROM [__Personnel__]
                                        WHERE [__Personnel__].Id = [__TSTimeSheet__].PrsId)  AS [PrsName] --[نام پرسنل]
                                    ,(SELECT
                                            CASE
                                            WHEN StartDate <= '1900-10-10 00:00:00.000' THEN NULL
                                            ELSE StartDate
                                            END)
                                        AS [FromDate] --[از تاريخ]
                                    ,(SELECT
                                            CASE
                                            WHEN EndDate <= '1900-10-10 00:00:00.000' THEN NULL
                                            ELSE EndDate
                                            END)
                                        AS [ToDate] -- [تا تاريخ]
                                    ,TRooz AS [DayCount] -- [تعداد روز]
                                    ,(SELECT
                                            CASE
                                            WHEN StartTime <= '1899-12-30 00:00:00.000' THEN NULL
                                            ELSE convert(varchar(8), StartTime, 108)
                                            END)
                                        AS [FromTime] --[از ساعت]
                                    ,(SELECT
                                            CASE
                                            WHEN EndTime <= '1899-12-30 00:00:00.000' THEN NULL
                                            ELSE convert(varchar(8), EndTime, 108)
                                            END)
                                        AS [ToTime] -- [تا ساعت]
                                    ,ModdatHour AS [ModdatHour] -- [مدت به ساعت]
                                    ,ModdatMinute AS [ModdatMinute] -- [مدت به دقيقه]
                                    ,(SELECT
                                            PCode
                                        FROM [__TSProject__]
                                        WHERE [__TSProject__].Id = [__TSTimeSheet__].TSPrjId
                                        AND [__TSProject__].FPId = @pFPId)
                                        AS [PrjCode] --[کد پروژه]
                                    ,(SELECT
                                            Name
                                        FROM [__TSProject__]
                                        WHERE [__TSProject__].Id = [__TSTimeSheet__].TSPrjId
                                        AND [__TSProject__].FPId = @pFPId)
                                        AS [PrjName] --[نام پروژه]
                                    ,(SELECT
                                            EngCode
                                        FROM [__TSProject__]
                                        WHERE [__TSProject__].Id = [__TSTimeSheet__].TSPrjId
                                        AND [__TSProject__].FPId = @pFPId)
                                        AS [PrjEngCode] --[کد لاتين پروژه]
                                    ,(SELECT
                                            EngName
                                        FROM [__TSProject__]
                                        WHERE [__TSProject__].Id = [__TSTimeSheet__].TSPrjId
                                        AND [__TSProject__].FPId = @pFPId)
                                        AS [PrgEngName] --[نام لاتين پروژه]
                                    ,(SELECT
                                            Name
                                        FROM [__TSTask__]
                                        WHERE [__TSTask__].Id = [__TSTimeSheet__].TSTaskId
                                        AND [__TSTask__].FPId = @pFPId)
                                        AS [TaskName] --[وظيفه]
                                    ,(SELECT
                                            Name
                                        FROM [__TSActivity__]
                                        WHERE [__TSActivity__].Id = [__TSTimeSheet__].TSActivityId
                                        AND [__TSActivity__].FPId = @pFPId)
                                        AS [ActivityName] --[فعاليت]
                                    ,(SELECT
                                            Name
                                        FROM [__PayCostCenter__]
                                        WHERE [__PayCostCenter__].Id = [__TSTimeSheet__].CostCenterId
                                        AND [__PayCostCenter__].FPId = @pFPId)
                                        AS [CostCenterName] --[مرکز هزينه]
                                    ,(SELECT
                                            Name
                                        FROM [__PayOrg__]
                                        WHERE [__PayOrg__].Code = [__TSTimeSheet__].VahedCode)
                                        AS [OrgName] --[واحد سازماني]
                                    ,(SELECT
                                            Name
                                        FROM [__PayEmpLoc__]
                                        WHERE [__PayEmpLoc__].Code = [__TSTimeSheet__].LocCode
                                        AND [__PayEmpLoc__].Code > 0)
                                        AS [EmpLocName] --[محل خدمت]
                                    ,(SELECT
                                            Name
                                        FROM [__PayFactors__]
                                        WHERE [__PayFactors__].Id = [__TSTimeSheet__].FactorId)
                                        AS [FactorName] --[عامل مرتبط]
                                    ,MDesc --AS [گزارش کار]
                                   ,TSPrjId
                                   ,TSTaskId
                                   ,TSActivityId
                                   ,Taeed1
                                   ,Taeed2
                                   ,Taeed3
                                    ,DescT1
                                       ,DescT2
                                       ,DescT3
                                      ,Id
                                    ,CostCenterId
                                    ,  VahedCode
                                    ,FactorId
                                    FROM __TSTimeSheet__
                                    WHERE Id > 0
                                    AND FPId = {1}
                                    AND (PrsId = {0}
                                    OR {0} = -1)
                                    AND (StartDate >= @from
                                    AND EndDate <= @to)
                                      AND ( TSPrjId =@TSPrjId OR @TSPrjId = -1)
                                      AND (TSTaskId = @TSTaskId OR @TSTaskId = -1)
                                      AND (TSActivityId =@TSActivityId OR @TSActivityId = -1)
                                      AND (Taeed1 = @Taeed1 OR @Taeed1 = -1)
                                      AND (Taeed2 = @Taeed2 OR @Taeed2 = -1)
                                      AND (Taeed3 = @Taeed3 OR @Taeed3 = -1)
                                    ORDER BY StartDate OFFSET @RowOffset ROWS FETCH NEXT @PageSize ROWS ONLY;", personnelId, fpId);
                // Rows are paged in StartDate order with OFFSET/FETCH, and a PageSize of 0 becomes
                // 1000. Example: RowOffset 2000 with PageSize 0 returns rows 2001 to 3000.
                PayTSTimeSheetQuery[] timesheet = db.Query<PayTSTimeSheetQuery>(sql, new
                {
                    @from = timeSheetParams.from,
                    to = timeSheetParams.to,
                    TSPrjId = timeSheetParams.TSPrjId,
                    TSTaskId = timeSheetParams.TSTaskId,
                    TSActivityId = timeSheetParams.TSActivityId,
                    Taeed1 = timeSheetParams.Taeed1,
                    Taeed2 = timeSheetParams.Taeed2,
                    Taeed3 = timeSheetParams.Taeed3,
                    RowOffset = timeSheetParams.RowOffset,
                    PageSize = timeSheetParams.PageSize == 0 ? 1000 : timeSheetParams.PageSize
                }).ToArray();
                foreach (PayTSTimeSheetQuery row in timesheet)
                {
                    // Nulls are replaced by an empty string before the codepage conversion. Only
                    // these four name fields are converted; OrgName, EmpLocName and FactorName
                    // keep their stored text.
                    row.ActivityName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(row.ActivityName ?? ""));
                    row.CostCenterName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(row.CostCenterName ?? ""));
                    row.PrjName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(row.PrjName ?? ""));
                    row.TaskName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(row.TaskName ?? ""));
                    // The date is parsed and written back with DateTime.ToString(), so the
                    // returned text follows the server's current culture.
                    row.FromDate = row.FromDate == null ? null : DateTime.Parse(row.FromDate).ToString();
                    row.ToDate = row.ToDate == null ? null : DateTime.Parse(row.ToDate).ToString();
                }
                return timesheet;
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }


        /// <summary>
        /// As with the time-sheet read, the workspace and connection setup run outside the try.
        /// </summary>
        public bool DeleteTimesheet(int personnelId, int selectedTimesheet, int wsId, out string exception)
        {
            exception = "";
            WorkSpace workSpace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            using SqlConnection connection = CurrentPayrollConnection(workSpace.MdbPath1);
            try
            {
                connection.Open();
                return _DeleteTimesheet(connection, personnelId, selectedTimesheet, out exception);
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return false;
            }
        }
        /// <summary>
        /// personnelId is used only to find the FPId. The DELETE itself matches the row by Id and
        /// that FPId.
        /// </summary>
        private bool _DeleteTimesheet(SqlConnection connection, int personnelId, int selectedTimesheet, out string exception)
        {
            exception = "";
            try
            {
                IDbConnection db = connection;


                int ugid = db.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", personnelId));
                int fpId = db.QueryFirstOrDefault<int>(string.Format(@"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}", ugid));

                string sql = string.Format(@"DECLARE @pFPId AS INT ={1}
                                            DELETE FROM dbo.__TSTimeSheet__
                                            WHERE
                                                    Id = {0} -- Id - int NOT NULL
                                              AND FPId = @pFPId -- FPId - smallint NOT NULL
                                            ; ", selectedTimesheet, fpId);

                int result = db.Execute(sql);
                // Returns false when no row matched, for example when the Id belongs to a
                // different FPId.
                return result > 0;
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Wraps _GetUnusedHours in the same workspace, connection and error pattern as the other
        /// public methods.
        /// </summary>
        public TSUnusedHour[] GetUnusedHours(int personnelId, DateTime from, DateTime to, int wsId, out string exception)
        {
            exception = "";
            WorkSpace workSpace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            using SqlConnection connection = CurrentPayrollConnection(workSpace.MdbPath1);
            try
            {
                connection.Open();
                return _GetUnusedHours(connection, personnelId, from, to, out exception);
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }
        /// <summary>
        /// Rebuilds the current user's report rows for the date range and then returns them. Calls
        /// must stay in this order: clear, insert, select. Otherwise the result would mix in rows
        /// from earlier runs.
        /// </summary>
        private TSUnusedHour[] _GetUnusedHours(SqlConnection connection, int personnelId, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            try
            {
                IDbConnection db = connection;
                List<TSUnusedHour> result = new List<TSUnusedHour>();

                int ugid = db.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", personnelId));
                int fpId = db.QueryFirstOrDefault<int>(string.Format(@"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}", ugid));

                // QuerySingle throws when the person has zero or several __TSPrsAndUser__ rows,
                // which ends in a null result.
                int myUgId = db.QuerySingle<int>(string.Format("SELECT tau.UgId FROM __TSPrsAndUser__ tau WHERE tau.PrsId = {0} ", personnelId));
                string myQuery;
                // Only this user's earlier rows are removed; rows of other users in the shared
                // temp table stay.
                myQuery = " DELETE  __TempTSUnUsedPrjHoursRep__   \n "
                        + string.Format("WHERE([UgId]) = {0} ", myUgId);
                db.Execute(myQuery);
                // Dates the worker skipped are absent from the table, so the SELECT below has no
                // row for them.
                InsertDataToTempTable(connection, personnelId, from, to);
                // The date bounds are written as yyyy-MM-dd text and compared inclusively on
                // DDate.
                myQuery = @"SELECT [t0].[DDate], [t0].[AllHours], [t0].[UsedHours], [t0].[UnUsedHours], [t0].[LunchMin], [t0].[TSHours], [t0].[Comment], [t0].[UgId], [t0].[id]  
 FROM __TempTSUnUsedPrjHoursRep__ AS[t0]   
 " + string.Format("WHERE([t0].[UgId]) = {0}  AND t0.DDate >= '{1}' AND t0.DDate <= '{2}'", myUgId, from.ToString("yyyy-MM-dd"), to.ToString("yyyy-MM-dd"));
                TSUnusedHour[] resultTbl = db.Query<TSUnusedHour>(myQuery).ToArray();

                return resultTbl;
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Walks each day from inStartDate to inEndDate inclusive. For each day it computes clocked
        /// minutes, lunch minutes and time-sheet minutes, then classifies the day and stores the
        /// numbers in hours.minutes form. All collected rows go in with one INSERT statement.
        /// </summary>
        private void InsertDataToTempTable(SqlConnection connection, int myPrsId, DateTime inStartDate, DateTime inEndDate)
        {
            List<TSUnusedHour> myData = new List<TSUnusedHour>();
            IDbConnection db = connection;
            // New ids continue from the table's current maximum, so rows from several users do not
            // collide.
            int maxId = GetMaxId(connection);
            // Fractional days are truncated. Example: 1 Jan 00:00 to 3 Jan 00:00 gives 2 days plus
            // 1, so 3 loop passes. An end date before the start yields a count of 0 or less, and
            // nothing is inserted.
            int myDayCount = (((int)(inEndDate - inStartDate).TotalDays) == 0) ? 1 : ((int)(inEndDate - inStartDate).TotalDays) + 1;
            DateTime myInDate = inStartDate;

            string myQuery;


            for (int i = 1; i <= myDayCount; i++)
            {
                //برای جلوگیری وادد کردن تکراری در جدول موقت
                maxId++;

                //' مقدار تاریخ که دنبال آن دیتا استیج می شود
                DateTime myDate = myInDate;

                //' مقدار ساعت ورود و خروج تبدیل به عدد به دقیقه
                int myAllHours = IOTotalMinute(connection, myPrsId, myInDate);

                //' مقدار ساعت استراحت
                int mylunchMin = LunchTotalMinute(connection, GetTSIoList(connection, myPrsId, myInDate));

                //'  ساعت های ثبت شده در تایم شیت
                int myTSHours = TSGetTotalMinute(connection, myPrsId, myInDate);

                //'در این قسمت برای ورود دستی به جدول موقت که خطای تبدیل رشته زمانی به تبدیل کننده ایجاد وقفه در پروسه می نماید،

                //'اعداد به قالب زمان تبدیل می شود
                double myAllhoursF = 0;
                // The values stay 0 unless a branch below sets them. A day with IOTotalMinute of
                // -1 matches no branch, keeps the default comment and all zeros, and is still
                // added below because -1 is not 0.
                double mylunchMinF = 0;
                double myUsedHoursF = 0;
                double myUnUsedHoursF = 0;
                double myTSHoursF = 0;

                string myComment = "اطلاعات بدست آمده از کارت ساعت معتبر نیست";

                //'افزودن شماره کاربری به میز کار برای دسترسی بعدی به گزارش
                int myUgId = db.QuerySingle<int>(string.Format("SELECT tau.UgId FROM __TSPrsAndUser__ tau WHERE tau.PrsId = {0} ", myPrsId));


                //' ورودی و خروج ثبت شده باشند
                if (myAllHours > 0 && myAllHours >= (myTSHours + mylunchMin))
                {
                    // Minutes become hours.minutes digits, not decimal hours. Example: all 540,
                    // lunch 60, time sheet 420 gives AllHours 9.00, UsedHours 8.00, TSHours 7.00
                    // and UnUsedHours 1.00.
                    myAllhoursF = double.Parse(ConvertToTimeFormat(myAllHours), CultureInfo.InvariantCulture);
                    mylunchMinF = double.Parse(ConvertToTimeFormat(mylunchMin), CultureInfo.InvariantCulture);
                    myUsedHoursF = double.Parse(ConvertToTimeFormat(myAllHours - mylunchMin), CultureInfo.InvariantCulture);
                    myTSHoursF = double.Parse(ConvertToTimeFormat(myTSHours), CultureInfo.InvariantCulture);
                    myUnUsedHoursF = double.Parse(ConvertToTimeFormat(myAllHours - mylunchMin - myTSHours), CultureInfo.InvariantCulture);
                    myComment = "";
                }
                //' ورودی و خروج ثبت شده باشند و مقدار واقعی مدت استراحت و ساعت وظیفه بزرگتر از مقدار ورود خروج
                else if (myAllHours > 0 && myAllHours < (myTSHours + mylunchMin))
                {
                    // When booked time plus lunch exceeds the clocked time, UsedHours and
                    // UnUsedHours stay 0 and only the raw totals are stored with a note.
                    myAllhoursF = double.Parse(ConvertToTimeFormat(myAllHours), CultureInfo.InvariantCulture);
                    myTSHoursF = double.Parse(ConvertToTimeFormat(myTSHours), CultureInfo.InvariantCulture);

                    mylunchMinF = double.Parse(ConvertToTimeFormat(mylunchMin), CultureInfo.InvariantCulture);
                    myComment = "ساعت اوقات کاری خارج از ساعات ورود و خروج تعریف شده است.";
                }
                else if (myAllHours == 0)
                {
                    //در این حالت فقط ساعت استراحت را صفر بده
                    myTSHoursF = double.Parse(ConvertToTimeFormat(myTSHours), CultureInfo.InvariantCulture);
                    // With no clock records the unused value remains 0, so the check below drops
                    // this day unless another branch produced a value.
                    myComment = "ورود و خروج پرسنل ثبت نشده است.";
                }

                //'اگر هیچ ساعت ورود و خروجی در طول روز ثبت نشده باشد آن روز را نمایش و اضافه به گزارش نده
                if (myAllHours != 0 || myUnUsedHoursF != 0)
                {
                    // Rows take the current maxId. maxId grows on every pass, including skipped
                    // days, so the stored ids can have gaps.
                    TSUnusedHour myTransferRow = new TSUnusedHour
                    {
                        DDate = myDate.ToString("yyyy-MM-dd"),
                        AllHours = myAllhoursF,
                        UsedHours = myUsedHoursF,
                        UnUsedHours = myUnUsedHoursF,
                        LunchMin = mylunchMinF,
                        TSHours = myTSHoursF,
                        Comment = myComment,
                        UgId = myUgId,
                        id = maxId
                    };
                    //'افزودن به لیست اصلی جهت بزرگتر نمایش دادن جدول تایم شیت
                    myData.Add(myTransferRow);
                }
                // The next day keeps the time of day of inStartDate, because only AddDays is
                // applied.
                myInDate = myInDate.AddDays(1);
            }

            // Values are embedded as text. Doubles use the invariant culture so the decimal
            // separator is always '.', and DDate and Comment sit inside single quotes. SQL Server
            // accepts at most 1000 row value expressions in one INSERT ... VALUES.
            myQuery = @"INSERT INTO dbo.__TempTSUnUsedPrjHoursRep__  
  (                     
    DDate               
   , AllHours           
   , UsedHours           
   , UnUsedHours         
   , LunchMin            
   , TSHours             
   , Comment             
   , UgId                
   , id                  
  )                      
  VALUES";
            // Nothing runs when no day qualified, since a bare VALUES clause is not valid SQL.
            if (myData.Count != 0)
            {
                int index = 0;
                foreach (TSUnusedHour row in myData)
                {
                    myQuery += "('";
                    myQuery += row.DDate;
                    myQuery += "',";
                    myQuery += row.AllHours.ToString(CultureInfo.InvariantCulture);
                    myQuery += ",";
                    myQuery += row.UsedHours.ToString(CultureInfo.InvariantCulture);
                    myQuery += ",";
                    myQuery += row.UnUsedHours.ToString(CultureInfo.InvariantCulture);
                    myQuery += ",";
                    myQuery += row.LunchMin.ToString(CultureInfo.InvariantCulture);
                    myQuery += ", ";
                    myQuery += row.TSHours.ToString(CultureInfo.InvariantCulture);
                    myQuery += ", '";
                    myQuery += row.Comment;
                    myQuery += "' ,";
                    myQuery += row.UgId.ToString();
                    myQuery += ",";
                    myQuery += row.id.ToString();
                    myQuery += ") ";
                    // Places a comma between row tuples but not after the last one.
                    if (myData.Count - 1 != index)
                    {
                        myQuery += " ,";
                    }
                    index++;
                }
                myQuery += ";";
                db.Execute(myQuery);
            }
        }

        /// <summary>
        /// Formats non-negative minutes as hours, a dot and two-digit minutes. Example: 125 becomes
        /// "2.05" and 9 becomes "0.09". Callers parse this text as a double.
        /// </summary>
        protected static string ConvertToTimeFormat(int inTime)
        {
            int hour = inTime / 60;
            int minute = inTime % 60;
            string myMinute = (minute < 10) ? "0" + minute.ToString() : minute.ToString();
            return string.Format("{0}.{1}", hour, myMinute);
        }

        /// <summary>
        /// Any query failure gives 0, so numbering in the temp table then starts at 1.
        /// </summary>
        protected int GetMaxId(SqlConnection connection)
        {
            IDbConnection db = connection;
            int result = 0;
            try
            {

                string query;
                query = " SELECT MAX(Id) FROM __TEMPTSUnUsedPrjHoursRep__";
                return db.QueryFirstOrDefault<int>(query);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Pairs the ordered punches as in and out (0 with 1, 2 with 3 and so on) and swaps a
        /// reversed pair. It sums Hours*60+Minutes of each span, so seconds and whole days are
        /// ignored. Example: 08:00–12:30 and 13:00–17:00 give 270 + 240 = 510. GetTSIoList returns
        /// an even count or an empty list, so an empty day gives 0 and -1 remains only when
        /// something throws.
        /// </summary>
        public static int IOTotalMinute(SqlConnection connection, int inPrsId, DateTime inDate)
        {
            int retValue = -1;

            int inMinute = 0;

            try
            {
                List<TSIO> myTblIO = GetTSIoList(connection, inPrsId, inDate);
                if (myTblIO != null)
                {
                    for (int i = 0; i < myTblIO.Count; i += 2)
                    {
                        DateTime inDateTime = myTblIO[i].IOTime;
                        DateTime outDateTime = myTblIO[i + 1].IOTime;
                        int minutes = 0;
                        if (outDateTime < inDateTime)
                        {
                            DateTime tm = outDateTime;
                            outDateTime = inDateTime;
                            inDateTime = tm;
                        }
                        minutes = (outDateTime - inDateTime).Hours * 60 + (outDateTime - inDateTime).Minutes;

                        inMinute += minutes;
                    }

                    retValue = inMinute;
                }
                return retValue;
            }
            catch { }

            return retValue;
        }


        /// <summary>
        /// Keeps only records with IOType 1. An odd count on today's date gets a closing punch at
        /// the current time, so an open session counts up to now. Example: a single 08:00 punch
        /// read at 11:15 gives one 195-minute span. An odd count on any other day returns an empty
        /// list, so that day counts as 0 clocked minutes.
        /// </summary>
        public static List<TSIO> GetTSIoList(SqlConnection connection, int inPrsId, DateTime inDate)
        {
            List<TSIO> myList = new List<TSIO>();

            try
            {
                // فقط در تاریخ مورد نظر ترکیب شود
                List<TSIO> myListIO = GetIOInfo(connection, inPrsId, inDate);

                List<TSIO> myResult = new List<TSIO>();
                //'بدست آوردن ساعت های ورود و خروج کاملا صحیح
                foreach (TSIO row in myListIO)
                {
                    if (row.IOType == 1)
                    {
                        myResult.Add(row);
                    }
                }
                DateTime newDate = DateTime.Now;
                if (myResult != null)
                {
                    if ((myResult.Count) % 2 != 0)
                    {
                        if (newDate.Date != inDate.Date)
                        {
                            return myList;
                        }
                        DateTime now = DateTime.Now;
                        myResult.Add(new TSIO
                        {
                            Almosana = "0",
                            CardNo = "0",
                            Flags = 1,
                            Id = -1,
                            IODate = DateTime.Now.Date,
                            IOTime = now,
                            IOType = 1,
                            PrsId = inPrsId
                        });
                    }
                    myList = myResult;
                }
            }
            catch
            {
            }
            // Any failure also yields the empty list, never null.
            return myList;
        }

        /// <summary>
        /// Fetches the person's records for one IODate, passed as MM/dd/yyyy text and ordered by
        /// IOTime. The in/out pairing depends on that order. A query failure gives an empty list.
        /// </summary>
        private static List<TSIO> GetIOInfo(SqlConnection connection, int inPrsId, DateTime inDate)
        {
            IDbConnection db = connection;
            List<TSIO> myList = new List<TSIO>();
            try
            {
                string myQuery;
                myQuery = string.Format(" SELECT * FROM __TSIO__ WHERE PrsId = {0} AND IODate = '{1}' ORDER BY IOTime", inPrsId, inDate.ToString("MM/dd/yyyy"));
                myList = db.Query<TSIO>(myQuery).ToList();
            }
            catch
            {
                myList = new List<TSIO>();
            }
            return myList;
        }
    }
}
