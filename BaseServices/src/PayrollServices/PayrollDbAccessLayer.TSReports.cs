/*
 * Builds two paged timesheet reports from a workspace's payroll database: one row per project and
 * person with summed work time, and one row per in/out record. Each public method resolves the
 * workspace through _sysDataAccessLayer, opens a connection from its MdbPath1 and hands it to a
 * private worker. The worker first turns personnelId into a UgId and then into a LastFPId, and
 * that value scopes every later query. The worker then runs one parameterised Dapper query in
 * which -1 turns a filter off, and passes text fields through _codepageService. Failures come back
 * as a null array with the message in the out string.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Dapper;
using MinoTo;
using BaseServices;
using PayrollServices.Services;

namespace PayrollServices
{
    public partial class PayrollDbAccessLayer : WSDataAccessLayer, IPayrollDbAccessLayer
    {
        /// <summary>
        /// Get-only, so it can be set only at construction. Both public methods dereference it
        /// before any try block, so it must be non-null before they are called.
        /// </summary>
        private ISysDataAccessLayer _sysDataAccessLayer { get; }

        /// <summary>
        /// Public entry for the project/person report. Workspace lookup and connection creation
        /// happen outside the try block, so a WorkspacesId that Convert.ToInt32 rejects, or a
        /// failing lookup, throws to the caller instead of filling exception.
        /// </summary>
        public PayTSGroupReportPrjPrs[] GetTSGroupReportPrjPrs(int personnelId, TSGroupReportPrjPrsParams tsGroupReportPrjPrsParams, out string exception)
        {
            // Cleared up front so that a successful run returns an empty message, not null.
            exception = "";
            WorkSpace workSpace = _sysDataAccessLayer.GetWorkspace(Convert.ToInt32(tsGroupReportPrjPrsParams.WorkspacesId), true);
            // The using block disposes the connection on every exit path, including the return and
            // the catch inside it.
            using (SqlConnection payrollConn = CurrentPayrollConnection(workSpace.MdbPath1))
            {
                try
                {
                    payrollConn.Open();
                    // The worker catches its own errors and reports them through the same out
                    // parameter, so this catch mainly sees a failure to open the connection.
                    return _GetTSGroupReportPrjPrs(payrollConn, personnelId,
                                                    tsGroupReportPrjPrsParams,
                                                    out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Expects an already opened connection, and leaves opening and disposing it to the caller.
        /// </summary>
        private PayTSGroupReportPrjPrs[] _GetTSGroupReportPrjPrs(SqlConnection connection, int personnelId, TSGroupReportPrjPrsParams tsGroupReportPrjPrsParams, out string exception)
        {
            exception = "";
            try
            {
                // QueryFirstOrDefault<int> yields 0 when no row matches, so an unknown personnel
                // id gives ugId 0 and the next lookup runs with 0.
                int ugId = connection.QueryFirstOrDefault<int>("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId=@personnelId", new { personnelId });
                // Reads across into the __sys__ database. If no login row exists, lastFPId is 0,
                // and every FPId filter below then matches only FPId 0.
                int lastFPId = connection.QueryFirstOrDefault<int>("SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = @ugId", new { ugId });
                // Groups time sheet rows by project and person, so each person on each project
                // appears once per page. Values from the joined functions are wrapped in Max to
                // fit the grouping. prjPercentHourMin is the person's time on this project as a
                // share of their time on all projects: SUMHourMin 30 against PrjSUMHourMin 120
                // gives 25. Role filter: 1 returns every row only when personnelId is the PrsId in
                // __TSOrgAdmin__. 2 limits both persons and projects to projects where personnelId
                // holds a RoleType 2 role in this FPId. 3 limits persons to projects of a
                // supervisor whose VahedCode equals the row's FU.Vahed. -1 applies no role limit,
                // and any other value returns nothing.
                string sqlCommand = @"SELECT DISTINCT
                                    T.TSPrjId AS prjCode --[کد پروژه]
                                    , (SELECT
                                         NAME
                                       FROM [__TSProject__]
                                       WHERE PCode = T.TSPrjId
                                       AND FPId = @pFPId)
                                     AS prjName --[نام پروژه]
                                    ,(SELECT
                                         Code
                                       FROM [__Personnel__]
                                       WHERE [__Personnel__].Id = T.PrsId)
                                     AS prsCode --[کد پرسنل]
                                    ,(SELECT
                                         Name
                                       FROM [__Personnel__]
                                       WHERE Id = T.PrsId)
                                     AS prsName --[نام]
                                    ,(SELECT
                                         Family
                                       FROM [__Personnel__]
                                       WHERE Id = T.PrsId)
                                     AS prsFamilyName --[نام خانوادگي]
                                   ,Max(FU.PayOrgName ) AS payOrgName --AS  [واحد سازماني]
                                    , Max(GP.TRooz) AS tRooz --AS  [تعداد روز]
                                     , Max(GP.ModdatHour) AS moddatHour --AS [مدت به ساعت]
                                      , Max(GP.ModdatMinute) AS moddatMinute --AS[مدت به دقيقه]
                                       , Max(GP.SUMHourMin) AS sumHourMin --AS[جمع ساعت و دقيقه]
                                        , Max(GPT.PrjSUMHourMin) AS prjSUMHourMin --AS[کارکرد روي کل پروژه ها]
                                         ,Max((GP.SUMHourMin * 100 / GPT.PrjSUMHourMin))  AS prjPercentHourMin --[درصد کارکرد در پروژه]
                                    ,(SELECT
                                         EngCode
                                       FROM [__TSProject__]
                                       WHERE PCode = T.TSPrjId
                                       AND FPId = @pFPId)
                                     AS prjEngCode --[کد لاتين پروژه]
                                    ,(SELECT
                                         EngName
                                       FROM [__TSProject__]
                                       WHERE PCode = T.TSPrjId
                                       AND FPId = @pFPId)
                                     AS prjEngName --[نام لاتين پروژه]
                                    ,T.PrsId --AS[HPrsId]
                                    , T.TSPrjId --AS[HTSPrjId]
                                     ,Max(T.Taeed1)
                                         ,Max(T.Taeed2)
                                         ,Max(T.Taeed3)
                                     ,Max(T.DescT1)
                                     ,Max(T.DescT2)
                                     ,Max(T.DescT3)
                                      , Max(T.StartDate)
                                  FROM [__TSTimeSheet__] T
                                  INNER JOIN [__TSProject__] P
                                    ON T.TSPrjId = P.Id
                                  LEFT JOIN [__TSPrsInPrj__] PP
                                    ON PP.TSPrjId = T.TSPrjId
                                      AND PP.FPId = @pFPId
                                      AND PP.RoleId = (SELECT
                                          Id
                                        FROM [__TSRole__]
                                        WHERE RoleType = 2)
                                  INNER JOIN __BmhGetEndHokm__(@EndDate, @pFPId) FU
                                    ON (FU.PrsId = T.PrsId)

                                  INNER JOIN __GETProjectPrsTimeSheetQueryTime__(@StartDate, @EndDate, @pFPId) GP
                                    ON GP.PrsId = T.PrsId
                                      AND GP.TSPrjId = T.TSPrjId
                                  LEFT JOIN __GETProjectPrsTimeSheetQueryPRJTime__(@StartDate, @EndDate, @pFPId) GPT
                                    ON GPT.PrsId = T.PrsId
                                  WHERE T.TSPrjId > 0 
                                  AND (
	                                (@RoleType = 1 
	                                AND @personnelId = (SELECT
	                                      PrsId
	                                    FROM [__TSOrgAdmin__]
	                                    WHERE Id > 0)
	                                )
	                                OR(
	                                    @RoleType  = 2
	                                    AND T.PrsId IN(SELECT
	                                          PrsId
	                                        FROM [__TSPrsInPrj__]
	                                        WHERE TSPrjId IN(SELECT
	                                              p.TSPrjId
	                                            FROM [__TSPrsInPrj__] P
	                                            INNER JOIN [__TSRole__] T
	                                              ON p.RoleId = T.Id
	                                              AND T.RoleType = 2
	                                            WHERE P.PrsId = @personnelId
	                                            AND P.FPId = @pFPId))
	                                    AND T.TSPrjId IN(SELECT
	                                          TSPrjId
	                                        FROM [__TSPrsInPrj__]
	                                        WHERE TSPrjId IN(SELECT
	                                              p.TSPrjId
	                                            FROM [__TSPrsInPrj__] P
	                                            INNER JOIN [__TSRole__] T
	                                              ON p.RoleId = T.Id
	                                              AND T.RoleType = 2
	                                           WHERE P.PrsId = @personnelId
	                                           AND P.FPId = @pFPId))
	                                  )
	                                OR(
	                                 @RoleType  = 3
	                                 AND T.PrsId IN(SELECT
	                                       PrsId
	                                     FROM [__TSPrsInPrj__]
	                                     WHERE TSPrjId IN(SELECT
	                                           p.TSPrjId
	                                         FROM [__TSPrsInPrj__] P
	                                          INNER JOIN [__TSOrgSupervisor__] s
	                                            ON p.PrsId = s.PrsId
	                                         AND s.PrsId = @personnelId
	                                          AND P.FPId = @pFPId
	                                           AND FU.Vahed = s.VahedCode))
                                )
	                            OR(@RoleType  = -1)
	                            )
                                 AND (T.Id > 0)
                                  AND (T.FPId = @pFPId)
                                  AND P.Id > 0
                                  AND (T.StartDate >= @StartDate
                                  AND T.EndDate <= @EndDate)
                                AND (T.VahedCode = @VahedId
                                OR @VahedId  = -1)
                                AND (T.CostCenterId = @CostCenterId
                                OR @CostCenterId   = -1)
                                AND (T.TSPrjId = @TSPrjId
                                OR @TSPrjId   = -1)
                                AND (T.Taeed1 = @T1
                                OR @T1  = -1)
                                AND (T.Taeed2 = @T2
                                OR @T2  = -1)
                                AND (T.Taeed3 = @T3
                                OR @T3  = -1)
                                AND (P.Status = @PrjStatus
                                OR @PrjStatus = -1)
                                AND (P.Type = @PrjType
                                OR @PrjType  = -1)
                                AND (FactorId = @FactorId
                                OR @FactorId = -1)
                                AND (P.PrjId = @MaliPrjId
                                OR @MaliPrjId  = -1)
                                AND (T.FactorId <> @EstelajiId
                                AND T.FactorId <> @EstehghaghiId
                                AND T.FactorId <> @EstehghaghRooziId
                                AND T.FactorId <> @EstehghaghiSaatId)
                                AND (T.PrsId = @UserId
                                OR @UserId  = -1) 
                                group by T.TSPrjId ,T.PrsId 
								order BY T.TSPrjId ,T.PrsId OFFSET @RowOffset ROWS FETCH NEXT @PageSize ROWS ONLY;";
                // Dapper binds each property to the @parameter of the same name. That is why
                // lastFPId is renamed pFPId, and why the remaining names must match the SQL.
                var parameters = new
                {
                    pFPId = lastFPId,
                    personnelId,
                    tsGroupReportPrjPrsParams.StartDate,
                    tsGroupReportPrjPrsParams.EndDate,
                    tsGroupReportPrjPrsParams.RoleType,
                    tsGroupReportPrjPrsParams.UserId,
                    tsGroupReportPrjPrsParams.VahedId,
                    tsGroupReportPrjPrsParams.CostCenterId,
                    tsGroupReportPrjPrsParams.TSPrjId,
                    tsGroupReportPrjPrsParams.T1,
                    tsGroupReportPrjPrsParams.T2,
                    tsGroupReportPrjPrsParams.T3,
                    tsGroupReportPrjPrsParams.PrjStatus,
                    tsGroupReportPrjPrsParams.PrjType,
                    tsGroupReportPrjPrsParams.FactorId,
                    tsGroupReportPrjPrsParams.MaliPrjId,
                    tsGroupReportPrjPrsParams.EstelajiId,
                    tsGroupReportPrjPrsParams.EstehghaghiId,
                    tsGroupReportPrjPrsParams.EstehghaghRooziId,
                    tsGroupReportPrjPrsParams.EstehghaghiSaatId,
                    tsGroupReportPrjPrsParams.RowOffset,
                    PageSize = tsGroupReportPrjPrsParams.PageSize == 0 ? 1000 : tsGroupReportPrjPrsParams.PageSize
                };
                // Dapper maps each returned column onto the PayTSGroupReportPrjPrs property whose
                // name matches the column alias.
                PayTSGroupReportPrjPrs[] groupReports = connection.Query<PayTSGroupReportPrjPrs>(sqlCommand, parameters).ToArray();
                foreach (var report in groupReports)
                {
                    // The name is run through fromTadbir first, and the result is then passed to
                    // latinizeNumbers.
                    report.PrjName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(report.PrjName));
                    // The percentage comes back as a string. It is parsed with the current culture
                    // and rounded to two places with Math.Round's default to-even rule, so
                    // "33.33333" becomes "33.33" and 12.345 becomes 12.34. A value that will not
                    // parse throws, and the whole report is lost to the catch below.
                    if (!string.IsNullOrEmpty(report.PrjPercentHourMin))
                        report.PrjPercentHourMin = Math.Round(decimal.Parse(report.PrjPercentHourMin), 2).ToString();
                }

                // Returns an empty array, not null, when no row passes the filters.
                return groupReports;
            }
            catch (Exception ex)
            {
                // Any failure in the lookups, the query or the post-processing discards every row,
                // so callers must check for null and read exception.
                exception = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Public entry for the in/out report. It follows the same steps as GetTSGroupReportPrjPrs
        /// but takes its filters as separate arguments, and wsId is used as the workspace id
        /// directly.
        /// </summary>
        public TSIOReport[] GetTSIOReport(int personnelId, DateTime from, DateTime to, int userId, int roleType, int ioType, int rowOffset, int pageSize, int wsId, out string exception)
        {
            exception = "";
            WorkSpace workSpace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            // Created before the try block, so a missing workspace or path throws to the caller.
            // Inside the try block, failures become the out message.
            using (SqlConnection payrollConn = CurrentPayrollConnection(workSpace.MdbPath1))
            {
                try
                {
                    payrollConn.Open();
                    // Errors in the worker return through its own out parameter, and this catch
                    // covers mainly a failed Open.
                    return _GetTSIOReport(payrollConn, personnelId,
                                                    from, to, userId,
                                                    roleType, ioType, rowOffset,
                                                    pageSize,
                                                    out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Needs an open connection. It resolves the caller's LastFPId the same way as
        /// _GetTSGroupReportPrjPrs, so an unknown personnelId again leads to FPId 0.
        /// </summary>
        private TSIOReport[] _GetTSIOReport(SqlConnection connection, int personnelId, DateTime from, DateTime to, int userId, int roleType, int ioType, int rowOffset, int pageSize, out string exception)
        {
            exception = "";
            try
            {
                // Yields 0 when personnelId has no row in __TSPrsAndUser__.
                int ugId = connection.QueryFirstOrDefault<int>("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId=@personnelId", new { personnelId });
                // The FPId found here filters the role subqueries and the __BmhGetEndHokm__ join.
                int lastFPId = connection.QueryFirstOrDefault<int>("SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = @ugId", new { ugId });
                // Returns individual __TSIO__ records, not totals. Each record must have a
                // __BmhGetEndHokm__ row at toDate for its person, and the IODate range includes
                // both ends. The type filter works as follows: -1 keeps every type, 1 keeps only
                // type 1, and a value of 2 or more keeps that type and every higher one, so ioType
                // 3 keeps 3, 4 and above. 0 or values below -1 return nothing. The roles work as
                // in the project/person report, except that role 2 limits persons only, not
                // projects. Pages are ordered by family name, then name.
                string sqlCommand = @"SELECT DISTINCT
                                     (SELECT
                                          Code
                                        FROM [__Personnel__]
                                        WHERE [__Personnel__].Id = TS.PrsId)
                                      AS UserCode--[شماره پرسنلي]
                                     ,(SELECT
                                          Name
                                        FROM [__Personnel__]
                                        WHERE [__Personnel__].Id = TS.PrsId)
                                      AS UserName--[نام]
                                     ,(SELECT
                                          Family
                                        FROM [__Personnel__]
                                        WHERE [__Personnel__].Id = TS.PrsId)
                                      AS UserFamilyName --[نام خانوادگي]
                                    ,TS.CardNo --AS [شماره کارت]
                                    ,TS.IODate --AS [تاريخ]
                                    ,TS.IOTime --AS [ساعت]
                                    ,TS.IOType --AS [خروج/نوع ورود]
                                    ,TS.IODesc --AS [ توضيحات]
                                    ,TS.Id --AS [HId]
                                    ,TS.Almosana --AS [HAlmosana]
                                    ,TS.Flags --AS [HFlags]
                                   FROM [__TSIO__] TS
                                   INNER JOIN __BmhGetEndHokm__(@toDate, @pFPId) FU
                                     ON (FU.PrsId = TS.PrsId)
                                   WHERE TS.Id > 0
                                   AND (TS.IODate <= @toDate
                                   AND TS.IODate >= @fromDate)
                                  AND (TS.PrsId = @userId
                                  OR @userId = -1) 
                                AND(  @pIOType  = -1 OR ( @pIOType = 1 AND  TS.IOType = @pIOType )
                                       OR (@pIOType  >= 2  AND TS.IOType >= @pIOType))
                                  AND (
                                 (@roleType = 1
                                 AND @personnelId = (SELECT
                                     PrsId
                                    FROM [__TSOrgAdmin__]
                                    WHERE Id > 0)
                                  )
                                  OR (
                                 @roleType  = 2
                                 AND TS.PrsId IN (SELECT
                                      PrsId
                                    FROM [__TSPrsInPrj__]
                                    WHERE TSPrjId IN (SELECT
                                        p.TSPrjId
                                      FROM [__TSPrsInPrj__] P
                                      INNER JOIN [__TSRole__] T
                                        ON p.RoleId = T.Id
                                        AND T.RoleType = 2
                                     WHERE P.PrsId = @personnelId
                                     AND P.FPId = @pFPId))
                                  )
                                  OR (
                                 @roleType  = 3
                                 AND TS.PrsId IN (SELECT
                                      PrsId
                                    FROM [__TSPrsInPrj__]
                                    WHERE TSPrjId IN (SELECT
                                        p.TSPrjId
                                      FROM [__TSPrsInPrj__] P
                                      INNER JOIN [__TSOrgSupervisor__] s
                                        ON p.PrsId = s.PrsId
                                     AND s.PrsId = @personnelId
                                      AND P.FPId = @pFPId
                                       AND FU.Vahed = s.VahedCode))
                                  )
                                 OR (@roleType = -1)                            
                                )
                                 ORDER BY UserFamilyName, UserName
                                OFFSET @rowOffset ROWS FETCH NEXT @pageSize ROWS ONLY;";
                // The dates are sent as year-month-day strings, so any time of day in from or to
                // is dropped before the comparison.
                var parameters = new
                {
                    pFPId = lastFPId,
                    pIOType = ioType,
                    toDate = to.ToString("yyyy-MM-dd"),
                    fromDate = from.ToString("yyyy-MM-dd"),
                    userId,
                    roleType,
                    personnelId,
                    rowOffset,
                    pageSize = pageSize == 0 ? 1000 : pageSize
                };
                // Columns map to TSIOReport properties by alias or column name, such as UserCode,
                // IODate and IODesc.
                TSIOReport[] tsIOReports = connection.Query<TSIOReport>(sqlCommand, parameters).ToArray();
                foreach (var report in tsIOReports)
                {
                    // Uses the same fromTadbir-then-latinizeNumbers conversion as the project
                    // names in the project/person report.
                    report.IODesc = _codepageService.latinizeNumbers(_codepageService.fromTadbir(report.IODesc));
                    // IODate is held as a string. It is parsed and rewritten in the current
                    // culture's default date-time format, and a null or unparsable value throws,
                    // so the whole report comes back null.
                    report.IODate = DateTime.Parse(report.IODate).ToString();
                }

                // Returns an empty array, not null, when no record matches.
                return tsIOReports;
            }
            catch (Exception ex)
            {
                // One bad row or a failed query yields null for the whole report, with the message
                // passed back in exception.
                exception = ex.Message;
                return null;
            }

        }
    }
}
