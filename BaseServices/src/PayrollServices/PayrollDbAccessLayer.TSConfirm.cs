/*
 * Reads timesheet rows from a payroll database for review, and writes approval flags and remarks
 * back to them. TSConfirm and GetTSDetails look up a workspace, open a connection on its MdbPath1
 * and hand it to _TSConfirm or _GetTSDetails; _GetTSConfirm takes its connection from its caller
 * instead. Each private helper first turns the personnel id into a user-group id, then into that
 * group's LastFPId, and every timesheet query or update is limited to rows with that FPId. Role
 * types 1, 2 and 3 pick which Taeed and DescT column pair a read filters on or an update writes,
 * and -1 lifts the role limit in both reads. Failures come back as null or false with text in the
 * out parameter, except that TSConfirm rethrows what its own catch sees.
 */
using System;
using BaseServices;
using Dapper;
using PayrollServices.Services;
using System.Data.SqlClient;
using System.Linq;
using MinoTo;

namespace PayrollServices
{
    /// <summary>
    /// Implements various database operations for the service
    /// </summary>
    public partial class PayrollDbAccessLayer : WSDataAccessLayer, IPayrollDbAccessLayer
    {
        /// <summary>
        /// تابع تائید فرم های زمان کارکرد
        /// </summary>
        /// <param name="connection">کانکشن دیتابیس</param>
        /// <param name="personnelId">شماره پرسنلی</param>
        /// <param name="from">از تاریخ</param>
        /// <param name="to">تا تاریخ</param>
        /// <param name="reportStatus">وضعیت</param>
        /// <param name="roleType">نقش</param>
        /// <param name="rowOffset">آفست از نتیجه</param>
        /// <param name="pageSize">سایر قسمت</param>
        /// <param name="exception">استثنا</param>
        private TSDetails[] _GetTSConfirm(SqlConnection connection, int personnelId, DateTime from, DateTime to,
            int reportStatus, int roleType,int rowOffset, int pageSize, out string exception)
        {
            // The out parameter must be set on every path, so it starts empty; callers can treat
            // an empty string together with a non-null result as success.
            exception = "";
            try
            {
                // QueryFirstOrDefault<int> returns 0 when no row matches, so a personnel id with
                // no user mapping does not fail here; it yields ugId 0, and the next lookup runs
                // with that value.
                var ugId = connection.QueryFirstOrDefault<int>($"SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={personnelId}");
                // LastFPId is read from the __sys__ database through a three-part name on the same
                // connection. If the group has no login row, the result is 0, @pFPId becomes 0,
                // and every FPId comparison in the query below is made against 0.
                var lastFPId = connection.QueryFirstOrDefault<int>($"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {ugId}");
                // DISTINCT collapses the copies produced when the __TSPrsInPrj__ join matches one
                // person on one project more than once. Dates at or before 1900-10-10, and times
                // at or before 1899-12-30, are returned as NULL. Only projects with the same FPId
                // and Status 1 pass the joins, and only people returned by __BmhGetEndHokm__ for
                // the `to` date. Role 1 passes every row when personnelId equals the single PrsId
                // in __TSOrgAdmin__; role 2 passes rows on projects where personnelId holds a
                // RoleType 2 role; role 3 passes rows on projects of a supervisor of the row's
                // FU.Vahed unit. Inside these subqueries, the alias T means __TSRole__.
                string commandText = $@"DECLARE @pFPId AS INT ={lastFPId}  
                                                 SELECT DISTINCT
                                                /*sVelvaza 970714 : !استفاده شده است distinct به دليل وجود امکان تخصيص چند باره ي يک پروژه به يک پرسنل از  --> __TSPrsInPrj__.Id */
                                                (SELECT
                                                    Code
                                                FROM [__Personnel__]
                                                WHERE [__Personnel__].Id = T.PrsId)
                                                AS PrsCode--[کد پرسنل]
                                            ,(SELECT
                                                    Name + ' ' + Family
                                                FROM [__Personnel__]
                                                WHERE [__Personnel__].Id = T.PrsId)
                                                AS PrsName--[نام پرسنل]
                                            ,(SELECT
                                                    CASE
                                                    WHEN T.StartDate <= '1900-10-10 00:00:00.000' THEN NULL
                                                    ELSE T.StartDate
                                                    END)
                                                AS FromDate--[از تاريخ]
                                            ,(SELECT
                                                    CASE
                                                    WHEN T.EndDate <= '1900-10-10 00:00:00.000' THEN NULL
                                                    ELSE T.EndDate
                                                    END)
                                                AS ToDate--[تا تاريخ]
                                            ,T.TRooz AS DayCount--[تعداد روز]
                                            ,(SELECT
                                                    CASE
                                                    WHEN T.StartTime <= '1899-12-30 00:00:00.000' THEN NULL
                                                    ELSE T.StartTime
                                                    END)
                                                AS FromTime--[از ساعت]
                                            ,(SELECT
                                                    CASE
                                                    WHEN T.EndTime <= '1899-12-30 00:00:00.000' THEN NULL
                                                    ELSE T.EndTime
                                                    END)
                                                AS ToTime--[تا ساعت]
                                            ,T.ModdatHour AS ModdatHour--[مدت به ساعت]
                                            ,T.ModdatMinute AS ModdatMinute--[مدت به دقيقه]
                                            ,(SELECT
                                                    PCode
                                                FROM [__TSProject__]
                                                WHERE [__TSProject__].Id = T.TSPrjId
                                                AND [__TSProject__].FPId = @pFPId)
                                                AS PrjCode--[کد پروژه]
                                            ,(SELECT
                                                    Name
                                                FROM [__TSProject__]
                                                WHERE [__TSProject__].Id = T.TSPrjId
                                                AND [__TSProject__].FPId = @pFPId)
                                                AS PrjName--[نام پروژه]
                                            ,(SELECT
                                                    EngCode
                                                FROM [__TSProject__]
                                                WHERE [__TSProject__].Id = T.TSPrjId
                                                AND [__TSProject__].FPId = @pFPId)
                                                AS PrjEngCode--[کد لاتين پروژه]
                                            ,(SELECT
                                                    EngName
                                                FROM [__TSProject__]
                                                WHERE [__TSProject__].Id = T.TSPrjId
                                                AND [__TSProject__].FPId = @pFPId)
                                                AS PrgEngName--[نام لاتين پروژه]
                                            ,(SELECT
                                                    Name
                                                FROM [__TSTask__]
                                                WHERE [__TSTask__].Id = T.TSTaskId
                                                AND [__TSTask__].FPId = @pFPId)
                                                AS TaskName--[وظيفه]
                                            ,(SELECT
                                                    Name
                                                FROM [__TSActivity__]
                                                WHERE [__TSActivity__].Id = T.TSActivityId
                                                AND [__TSActivity__].FPId = @pFPId)
                                                AS ActivityName--[فعاليت]
                                            ,(SELECT
                                                    Name
                                                FROM [__PayCostCenter__]
                                                WHERE [__PayCostCenter__].Id = T.CostCenterId
                                                AND [__PayCostCenter__].FPId = @pFPId)
                                                AS CostCenterName--[مرکز هزينه]
                                            ,(SELECT
                                                    Name
                                                FROM [__PayOrg__]
                                                WHERE [__PayOrg__].Code = T.VahedCode)
                                                AS OrgName--[واحد سازماني]
                                            ,(SELECT
                                                    Name
                                                FROM [__PayEmpLoc__]
                                                WHERE [__PayEmpLoc__].Code = T.LocCode)
                                                AS EmpLocName--[محل خدمت]
                                            ,(SELECT
                                                    Name
                                                FROM [__PayFactors__]
                                                WHERE [__PayFactors__].Id = T.FactorId)
                                                AS FactorName--[عامل مرتبط]
                                            ,T.MDesc AS MDesc--[گزارش کار]
                                            ,T.Taeed1 --AS [تاييد مديريت ارشد]
                                            ,T.Taeed2 --AS [تاييد مدير پروژه]
                                            ,T.Taeed3 --AS [تاييد سرپرست بخش]
                                            ,T.DescT1 --AS [توضيحات مديريت ارشد]
                                            ,T.DescT2 --AS [توضيحات مدير پروژه]
                                            ,T.DescT3 --AS [توضيحات سرپرست بخش]
                                            ,T.Id AS Id-- [HId]
                                            --,T.FPId AS [HFPId]
                                            --,T.PrsId AS [HPrsId]
                                            ,T.TSPrjId --AS [HTSPrjId]
                                            ,T.TSTaskId --AS [HTSTaskId]
                                            ,T.TSActivityId --AS [HTSActivityId]
                                            ,T.CostCenterId --AS [HCostCenterId]
                                            ,T.VahedCode --AS [HVahedCode]
                                            ,T.FactorId --AS [HFactorId]
                                            --,T.StartDate AS [HStartDate]
                                            --,T.LocCode AS [HLocCode]
                                            FROM __TSTimeSheet__ T
                                            /*sVelvaza 970714*/
                                            --INNER JOIN __TSProject__ P  ON T.TSPrjId=P.Id   
                                            --INNER JOIN __TSPrsInPrj__ PP ON  P.Id=PP.TSPrjId 	 
                                            INNER JOIN __TSProject__ P
                                                ON T.TSPrjId = P.Id
                                                AND P.FPId = T.FPId
                                                AND P.Status = 1
                                            INNER JOIN __TSPrsInPrj__ PP
                                                ON T.TSPrjId = PP.TSPrjId
                                                AND PP.PrsId = T.PrsId
                                                AND T.FPId = PP.FPId
                                            /*end sVelvaza 970714*/
                                            INNER JOIN __BmhGetEndHokm__('{to:yyyy-MM-dd}', @pFPId) FU
                                                ON (FU.PrsId = T.PrsId)
                                            WHERE T.Id > 0
                                            AND T.FPId = @pFPId
                                            AND (T.StartDate >= '{from:yyyy-MM-dd}'
                                            AND T.EndDate <= '{to:yyyy-MM-dd}')
                                            AND (
                                            ({roleType} = 1
                                            AND {personnelId} = (SELECT
                                                PrsId
                                                FROM __TSOrgAdmin__
                                                WHERE Id > 0)
                                            )
                                            OR (
                                            {roleType} = 2
                                            AND T.PrsId IN (SELECT
                                                PrsId
                                                FROM __TSPrsInPrj__
                                                WHERE TSPrjId IN (SELECT
                                                    p.TSPrjId
                                                FROM __TSPrsInPrj__ P
                                                INNER JOIN __TSRole__ T
                                                    ON p.RoleId = T.Id
                                                    AND T.RoleType = 2
                                                WHERE P.PrsId = {personnelId}
                                                AND P.FPId = @pFPId))
                                            AND T.TSPrjId IN (SELECT
                                                TSPrjId
                                                FROM __TSPrsInPrj__
                                                WHERE TSPrjId IN (SELECT
                                                    p.TSPrjId
                                                FROM __TSPrsInPrj__ P
                                                INNER JOIN __TSRole__ T
                                                    ON p.RoleId = T.Id
                                                    AND T.RoleType = 2
                                                WHERE P.PrsId = {personnelId}
                                                AND P.FPId = @pFPId))
                                            )
                                            OR (
                                            {roleType} = 3
                                            AND T.PrsId IN (SELECT
                                                PrsId
                                                FROM __TSPrsInPrj__
                                                WHERE TSPrjId IN (SELECT
                                                    p.TSPrjId
                                                FROM __TSPrsInPrj__ P
                                                INNER JOIN __TSOrgSupervisor__ s
                                                    ON p.PrsId = s.PrsId
                                                    AND s.PrsId = {personnelId}
                                                    AND P.FPId = @pFPId
                                                    AND FU.Vahed = s.VahedCode))
                                            )
                                            OR ({roleType} = -1)
                                            )
                                            /*sVelvaza 970714 --> commented*/
                                            --AND 
                                            --(P.Status=1) 
                                            /*end sVelvaza 970714*/
                                            AND
                                            (
                                            (T.Taeed1 = {reportStatus}
                                            AND {roleType} = 1)
                                            OR (T.Taeed2 = {reportStatus}
                                            AND {roleType} = 2)
                                            OR (T.Taeed3 = {reportStatus}
                                            AND {roleType} = 3)
                                            OR (T.Taeed1 = {reportStatus}
                                            AND {roleType} = -1)
                                            OR (T.Taeed2 = {reportStatus}
                                            AND {roleType} = -1)
                                            OR (T.Taeed3 = {reportStatus}
                                            AND {roleType} = -1)
                                            OR ({reportStatus} = -1)
                                            )
                                            ORDER BY FromDate--[از تاريخ]
                                            OFFSET {rowOffset} ROWS FETCH NEXT {(pageSize == 0 ? 1000 : pageSize)} ROWS ONLY;";
                // Rows reaching here have also passed the status check: reportStatus is compared
                // with Taeed1, Taeed2 or Taeed3 according to roleType, role -1 accepts a match in
                // any of the three, and reportStatus -1 accepts all. Sorting is by FromDate, so
                // rows whose date was turned into NULL come first. With rowOffset 20 and pageSize
                // 0, rows 21 through 1020 of that order are returned. Dapper maps each column to
                // the TSDetails property of the same name, and the unaliased columns map by their
                // column names.
                var result = connection.Query<TSDetails>(commandText).ToArray();
                // Post-processing changes the mapped objects in place, so the array returned below
                // carries the converted values.
                foreach (var item in result)
                {
                    // Each name goes through fromTadbir first and then latinizeNumbers, and this
                    // order is the same for all four names. Unlike _GetTSDetails, a null name is
                    // passed straight to the converters here instead of being replaced by "-".
                    item.ActivityName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(item.ActivityName));
                    item.CostCenterName =_codepageService.latinizeNumbers(_codepageService.fromTadbir(item.CostCenterName));
                    // Only the activity, cost-center, project and task names are converted;
                    // OrgName, EmpLocName, FactorName and the English project fields are returned
                    // as the database gave them.
                    item.PrjName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(item.PrjName));
                    item.TaskName =_codepageService.latinizeNumbers(_codepageService.fromTadbir(item.TaskName));
                    // FromDate is held as a string, and DateTime.Parse followed by ToString both
                    // use the current culture, so the text returned follows the thread culture's
                    // date format. A NULL produced by the date cutoff in the query stays null.
                    item.FromDate = item.FromDate == null ? null : DateTime.Parse(item.FromDate).ToString();
                    // ToDate gets the same culture-dependent round trip; a value that
                    // DateTime.Parse cannot read throws, and the catch below then discards the
                    // whole page.
                    item.ToDate = item.ToDate == null ? null : DateTime.Parse(item.ToDate).ToString();


                }
                // The array can be empty when nothing matches; null is returned only from the
                // catch.
                return result;
            }
            catch (Exception exp)
            {
                // The full ToString output, with the stack trace, is reported here, while
                // _TSConfirm and _GetTSDetails report only the Message.
                exception = exp.ToString();
                // Null is the failure signal, so callers must check for it before reading the
                // rows.
                return null;
            }

        }

        /// <summary>
        /// متاگد کردن فرم های زمان کارکرد
        /// </summary>
        /// <param name="tsConfirmParams"> پارامترهای مربوط به فرم های زمان کارکرد</param>
        /// <param name="personnelId">شماره پرسنلی</param>
        /// <param name="exception">استثنا</param>
        public bool TSConfirm(TSConfirmParams tsConfirmParams, int personnelId, out string exception)
        {
            // The workspace lookup below is outside the try, so an exception there propagates with
            // this empty value still in the out parameter.
            exception = "";
            // Convert.ToInt32 turns a null WorkspacesId into 0, and it throws for text that is not
            // a number. The workspace supplies MdbPath1, from which the payroll connection is
            // built.
            var workSpace = _sysDataAccessLayer.GetWorkspace(Convert.ToInt32(tsConfirmParams.WorkspacesId), true);
            // The using block disposes the connection on every path, including the rethrow below.
            using (SqlConnection connection = CurrentPayrollConnection(workSpace.MdbPath1))
            {
                try
                {
                    // The connection is opened here, and _TSConfirm receives it already open.
                    connection.Open();
                    // _TSConfirm catches its own errors and returns false with a message, so the
                    // catch below mostly sees failures from Open.
                    return _TSConfirm(connection, tsConfirmParams, personnelId, out exception);
                }
                catch (Exception exp)
                {
                    // The message is written to the out parameter before rethrowing; because out
                    // is by reference, a caller that catches the exception can still read it.
                    exception = exp.Message;
                    // A bare throw keeps the original stack trace, so this method never returns
                    // false on an Open failure; it throws instead.
                    throw;
                }
            }

        }

        /// <summary>
        /// تابع متاگد کردن زمان کارکرد
        /// </summary>
        /// <param name="connection">کانکشن دیتابیس</param>
        /// <param name="tsConfirmParams">پارامترهای مربوط به فرم های زمان کارکرد</param>
        /// <param name="personnelId">شماره پرسنلی</param>
        /// <param name="exception">استثنا</param>
        private bool _TSConfirm(SqlConnection connection, TSConfirmParams
            tsConfirmParams, int personnelId, out string exception)
        {
            // Empty on success; set to the exception message when any update fails.
            exception = "";
            try
            {           
                // The same personnel-to-group lookup as in the reads; an unmapped person gives
                // ugId 0 rather than an error.
                var ugId = connection.QueryFirstOrDefault<int>($"SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={personnelId}");
                // Every update below is limited to this FPId, so an id from another FPId is left
                // untouched without any error.
                var lastFPId = connection.QueryFirstOrDefault<int>($"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {ugId}");

                // Each id runs its own batch with no transaction around the loop, so if one fails,
                // the ids before it stay updated and the method returns false. An empty
                // TimeSheetIds list runs nothing and returns true.
                foreach (var item in tsConfirmParams.TimeSheetIds)
                {
                    // Confirm's text is upper-cased and compared with 'TRUE', so true sets @pTaeed
                    // to 1 and anything else to 0. RoleType 1, 2 or 3 chooses the Taeed1/DescT1,
                    // Taeed2/DescT2 or Taeed3/DescT3 pair. Any other role type, such as -1,
                    // matches none of the IF branches, so the batch changes nothing and still
                    // counts as success.
                    string commandText = $@"  DECLARE @pFPId AS INT ={lastFPId}                        
  " + $@" DECLARE @pTaeed AS INT = 0                                                            
  IF '{tsConfirmParams.Confirm.ToString().ToUpper()}' = 'TRUE'   SET @pTaeed = 1                                                         
 " + $@"     DECLARE @pRoleType  AS INT = {tsConfirmParams.RoleType}                                  
  " + $@"     IF(@pRoleType = 1)                                                                        
  " + $@"       UPDATE __TSTimeSheet__ SET Taeed1 = @pTaeed, DescT1 = @pDescs WHERE FPId = @pFPId  AND Id =  {item}     
  " + $@"     ELSE IF(@pRoleType = 2)                                                                                                  
  " + $@"       UPDATE __TSTimeSheet__ SET Taeed2 =  @pTaeed, DescT2 = @pDescs WHERE FPId = @pFPId   AND Id =   {item}   
  " + $@"     ELSE IF(@pRoleType = 3)                                                                                                   
  " + $@"       UPDATE __TSTimeSheet__ SET Taeed3 = @pTaeed, DescT3 = @pDescs WHERE FPId = @pFPId    AND Id =   {item}     
  " + $@"   
  ";

                    // Descs is sent as the Dapper parameter @pDescs rather than spliced into the
                    // text, and the same remark is written to every id in the list.
                    connection.Execute(commandText, new { pDescs = tsConfirmParams.Descs });
                }
                // The row count from Execute is ignored, so true is returned even when an id
                // matched no row.
                return true;
            }
            catch (Exception exp)
            {
                // Only the message is kept here; the stack trace is dropped.
                exception = exp.Message;
                // False tells TSConfirm that nothing more was thrown, and TSConfirm passes that
                // false on to its caller.
                return false;
            }
        }

        /// <summary>
        /// تابع محاسبه جزئیات فرمهای زمانی
        /// </summary>
        /// <param name="personnelId">شماره پرسنلی</param>
        /// <param name="tsDetailsparams">پارامترهای مربوط به زمان کارکرد</param>
        /// <param name="exception">استثنا</param>
        public TSDetails[] GetTSDetails
            (int personnelId, PayTSDetailsParams tsDetailsparams, out string exception)
        {
            // Empty on success. The workspace lookup below sits outside the try, so its failures
            // throw instead of being reported here.
            exception = "";
            // The WorkspacesId conversion and the MdbPath1 connection work as in TSConfirm.
            var workSpace = _sysDataAccessLayer.GetWorkspace(Convert.ToInt32(tsDetailsparams.WorkspacesId), true);
            using (SqlConnection connection = CurrentPayrollConnection(workSpace.MdbPath1))
            {
                try
                {
                    // Opened here so that _GetTSDetails receives a live connection.
                    connection.Open();
                    // _GetTSDetails reports its own query failures through the out parameter with
                    // a null result, so errors from Open are the main thing left for the catch
                    // below.
                    return _GetTSDetails(connection, personnelId, tsDetailsparams, out exception);
                }
                catch (Exception exp)
                {
                    // Unlike TSConfirm, this entry point swallows the exception and reports the
                    // full ToString text, so callers see null instead of an exception.
                    exception = exp.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// اطلاعات فرم زمانی
        /// </summary>
        /// <param name="connection">کانکشن دیتابیس</param>
        /// <param name="personnelId">شماره پرسنلی</param>
        /// <param name="tsDetailsparams">پارامترهای مربوط به زمان کارکرد</param>
        /// <param name="exception">استثنا</param>
        private TSDetails[] _GetTSDetails(SqlConnection connection, int personnelId, PayTSDetailsParams tsDetailsparams, out string exception)
        {
            // Empty on success, otherwise the exception message.
            exception = "";
            try
            {
                // Same personnel-to-group lookup as the other helpers; no mapping yields 0.
                var ugId = connection.QueryFirstOrDefault<int>($"SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={personnelId}");
                // The resulting @pFPId limits the timesheet rows and the task, activity and
                // cost-center name lookups.
                var lastFPId = connection.QueryFirstOrDefault<int>($"SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {ugId}");
                // Unlike _GetTSConfirm, the project is joined on id alone, and its status is
                // filtered by PrjStatus. The LEFT JOIN to __TSPrsInPrj__ adds the RoleType 2
                // assignments of the project, and its PP columns are not selected, so DISTINCT
                // folds the repeated rows back together. That RoleType 2 subquery, like the
                // __TSOrgAdmin__ one, must return at most one row, or SQL Server raises an error.
                // Each optional filter passes every row when its value is -1: VahedId 5 keeps only
                // VahedCode 5, while VahedId -1 turns the test into -1 = -1. Sorting is by
                // T.StartDate, and page size 0 again means 1000.
                string commandText = $@"DECLARE @pFPId AS INT = {lastFPId} 
" + $@"SELECT DISTINCT    
         (SELECT    
               Code      
           FROM [__Personnel__]                                     
          WHERE [__Personnel__].Id = T.PrsId)    
          AS PrsCode--[کد پرسنل]                 
      ,(SELECT                                                        
              Name + ' ' + Family                                 
          FROM [__Personnel__]                          
          WHERE [__Personnel__].Id = T.PrsId)
          AS PrsName--[نام پرسنل]            
      ,(SELECT                                                                                                                                                                
              CASE                                                                                                                                                            
              WHEN T.StartDate <= '1900-10-10 00:00:00.000' THEN NULL       
              ELSE T.StartDate                                              
              END)                                                                                                                                                                
          AS FromDate--[از تاريخ]                                           
      ,(SELECT                                                              
              CASE                                                                                                                                                            
              WHEN T.EndDate <= '1900-10-10 00:00:00.000' THEN NULL         
              ELSE T.EndDate                                                
              END)                                                                                                                                                            
          AS ToDate--[تا تاريخ]                                             
     ,T.TRooz AS DayCount--[تعداد روز]                                      
      ,(SELECT                                                              
              CASE                                                          
              WHEN T.StartTime <= '1899-12-30 00:00:00.000' THEN NULL       
              ELSE T.StartTime                                              
              END)                                                          
          AS FromTime--[از ساعت]                                            
      ,(SELECT                                                              
             CASE                                                          
              WHEN T.EndTime <= '1899-12-30 00:00:00.000' THEN NULL         
              ELSE T.EndTime                                                
              END)                                                          
          AS ToTime--[تا ساعت]                                              
      ,T.ModdatHour AS ModdatHour--[مدت به ساعت]                            
      ,T.ModdatMinute AS ModdatMinute--[مدت به دقيقه]                       
      ,P.PCode AS PrjCode--[کد پروژه]                                       
      ,P.Name AS PrjName--[نام پروژه]                                                                                                                                         
      ,P.EngCode AS PrjEngCode--[کد لاتين پروژه]                             
      ,P.EngName AS PrgEngName--[نام لاتين پروژه]                            
      ,(SELECT                                                              
              Name                                                          
          FROM [__TSTask__]                                                 
          WHERE [__TSTask__].Id = T.TSTaskId                                
          AND [__TSTask__].FPId = @pFPId)                                   
          AS TaskName--[وظيفه]                                              
      ,(SELECT                                                        
              Name                                                          
          FROM [__TSActivity__]                                             
          WHERE [__TSActivity__].Id = T.TSActivityId                        
          AND [__TSActivity__].FPId = @pFPId)                               
          AS ActivityName--[فعاليت]                                         
      ,(SELECT                                                              
              Name                                                          
          FROM [__PayCostCenter__]                                          
          WHERE [__PayCostCenter__].Id = T.CostCenterId                     
          AND [__PayCostCenter__].FPId = @pFPId)                            
          AS CostCenterName--[مرکز هزينه]                                   
      ,(SELECT                                                              
              Name                                                          
          FROM [__PayOrg__]                                                 
          WHERE [__PayOrg__].Code = T.VahedCode)                            
          AS OrgName--[واحد سازماني]                                        
      ,(SELECT                                                              
              Name                                                          
          FROM [__PayEmpLoc__]                                              
          WHERE [__PayEmpLoc__].Code = T.LocCode)                           
          AS EmpLocName--[محل خدمت]                                         
      ,(SELECT                                                              
              Name                                                          
          FROM [__PayFactors__]                                                                                                                                           
          WHERE [__PayFactors__].Id = T.FactorId)                           
          AS FactorName--[عامل مرتبط]                                       
      ,T.MDesc --AS [گزارش کار]                                             
      ,T.DescT1 --AS [توضيحات مديريت ارشد]                                  
      ,T.DescT2 --AS [توضيحات مدير پروژه]                                   
      ,T.DescT3 --AS [توضيحات سرپرست بخش]                                   
      ,T.Taeed1 --AS [تاييد مديريت ارشد]                                    
      ,T.Taeed2 --AS [تاييد مدير پروژه]                                     
      ,T.Taeed3 --AS [تاييد سرپرست بخش]                                     
      ,T.Id --AS [HId]                                                      
      ,T.FPId AS [HFPId]                                                    
      ,T.PrsId AS [HPrsId]                                                  
      ,T.TSPrjId --AS [HTSPrjId]                                            
      ,T.TSTaskId --AS [HTSTaskId]                                          
      ,T.TSActivityId --AS [HTSActivityId]                                  
      ,T.CostCenterId --AS [HCostCenterId]                                  
      ,T.VahedCode --AS [HVahedCode]                                        
      ,T.FactorId --AS [HFactorId]                                          
      ,P.PrjId --AS [HMaliPrjId]                                            
      ,T.StartDate --AS [HStartDate]                                          
      ,T.LocCode --AS [HLocCode]                                             
      FROM __TSTimeSheet__ T                                                
      INNER JOIN __TSProject__ P                                            
          ON T.TSPrjId = P.Id                                               
      LEFT JOIN __TSPrsInPrj__ PP                                           
          ON PP.TSPrjId = T.TSPrjId                                         
          AND PP.FPId = @pFPId                                              
          AND PP.RoleId = (SELECT                                           
              Id                                                            
              FROM __TSRole__                                               
              WHERE RoleType = 2)                                           
      INNER JOIN __BmhGetEndHokm__(@pEndDate, @pFPId) FU  
          ON (FU.PrsId = T.PrsId)                                           
      WHERE T.TSPrjId > 0                                                   
      AND (                                                                 
" + $@"     ({tsDetailsparams.RoleType} = 1                                                       
" + $@"     AND {personnelId} = (SELECT                                                
" + $@"         PrsId                                                         
          FROM __TSOrgAdmin__                                               
          WHERE Id > 0)                                                     
      )                                                                     
      OR (                                                                  
" + $@"     {tsDetailsparams.RoleType}= 2                                                        
" + $@"     AND T.PrsId IN (SELECT                                                
          PrsId                                                             
          FROM __TSPrsInPrj__                                               
          WHERE TSPrjId IN (SELECT                                          
              p.TSPrjId                                                     
          FROM __TSPrsInPrj__ P                                             
          INNER JOIN __TSRole__ T                                           
              ON p.RoleId = T.Id                                            
              AND T.RoleType = 2                                            
" + $@"         WHERE P.PrsId = {personnelId}                                          
" + $@"         AND P.FPId = @pFPId))                                             
      AND T.TSPrjId IN (SELECT                                              
          TSPrjId                                                           
          FROM __TSPrsInPrj__                                               
          WHERE TSPrjId IN (SELECT                                          
              p.TSPrjId                                                     
          FROM __TSPrsInPrj__ P                                             
          INNER JOIN __TSRole__ T                                           
              ON p.RoleId = T.Id                                            
              AND T.RoleType = 2                                            
" + $@"         WHERE P.PrsId = {personnelId}                                           
" + $@"         AND P.FPId = @pFPId))                                             
      )                                                                     
      OR (                                                                  
" + $@"     {tsDetailsparams.RoleType} = 3                                                        
" + $@"     AND T.PrsId IN (SELECT                                                
          PrsId                                                             
          FROM __TSPrsInPrj__                                               
          WHERE TSPrjId IN (SELECT                                          
              p.TSPrjId                                                     
          FROM __TSPrsInPrj__ P                                             
          INNER JOIN __TSOrgSupervisor__ s                                  
              ON p.PrsId = s.PrsId                                          
" + $@"             AND s.PrsId = {personnelId}                                         
" + $@"             AND P.FPId = @pFPId                                           
              AND FU.Vahed = s.VahedCode))                                  
      )                                                                     
" + $@"     OR ({tsDetailsparams.RoleType} = -1)                                                  
" + $@"     )                                                                     
      AND (T.Id > 0)                                                        
      AND (T.FPId = @pFPId)                                                 
      AND P.Id > 0                                                          
      AND (T.StartDate >= @pStartDate                                          
      AND T.EndDate <= @pEndDate)                                               
" + $@"     AND (T.VahedCode = {tsDetailsparams.VahedId}                                          
" + $@"     OR {tsDetailsparams.VahedId} = -1)                                                    
" + $@"     AND (T.CostCenterId = {tsDetailsparams.CostCenterId}                                  
" + $@"    OR {tsDetailsparams.CostCenterId} = -1)                                               
" + $@"    AND (T.TSPrjId = {tsDetailsparams.TSPrjId}                                            
" + $@"    OR {tsDetailsparams.TSPrjId}  = -1)                                                    
" + $@"    AND (T.Taeed1 = {tsDetailsparams.T1}                                                  
" + $@"    OR {tsDetailsparams.T1} = -1)                                                         
" + $@"    AND (T.Taeed2 = {tsDetailsparams.T2}                                                  
" + $@"    OR {tsDetailsparams.T2} = -1)                                                         
" + $@"    AND (T.Taeed3 = {tsDetailsparams.T3}                                                  
" + $@"    OR {tsDetailsparams.T3} = -1)                                                         
" + $@"    AND (P.Status = {tsDetailsparams.PrjStatus}                                           
" + $@"     OR {tsDetailsparams.PrjStatus} = -1)                                                  
" + $@"     AND (P.Type = {tsDetailsparams.PrjType}                                               
" + $@"     OR {tsDetailsparams.PrjType} = -1)                                                    
" + $@"     AND (FactorId =  {tsDetailsparams.FactorId}                                           
" + $@"     OR {tsDetailsparams.FactorId} = -1)                                                   
" + $@"     AND (P.PrjId = {tsDetailsparams.MaliPrjId}                                            
" + $@"     OR  {tsDetailsparams.MaliPrjId}  = -1)                                                  
" + $@"     AND (T.PrsId = {tsDetailsparams.UserId}                                                
" + $@"     OR {tsDetailsparams.UserId} = -1)                                                      
" + $@"     ORDER BY T.StartDate OFFSET {tsDetailsparams.RowOffset} ROWS FETCH NEXT {(tsDetailsparams.PageSize == 0 ? 1000 : tsDetailsparams.PageSize)} ROWS ONLY;";


                // The period bounds go in as Dapper parameters, and @pEndDate serves both as the
                // upper bound on EndDate and as the date passed to __BmhGetEndHokm__.
                var result = connection.Query<TSDetails>(commandText,
                    new { pStartDate = tsDetailsparams.StartDate, pEndDate = tsDetailsparams.EndDate }).ToArray();

                // Each mapped row is normalised in place before the array is returned.
                foreach (var item in result)
                {


                    // A present name gets the same fromTadbir then latinizeNumbers conversion as
                    // in _GetTSConfirm.
                    if (item.ActivityName != null)
                    {
                        item.ActivityName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(item.ActivityName));
                    }
                    else
                    {
                        // A missing name becomes "-", so the four converted names are never null
                        // in the result, unlike in _GetTSConfirm.
                        item.ActivityName = "-";
                    }
                    if (item.CostCenterName != null)
                    {
                        item.CostCenterName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(item.CostCenterName));
                    }
                    else
                    {
                        item.CostCenterName = "-";
                    }
                    
                    // The project name comes straight from the joined project row here, not from a
                    // per-FPId subquery.
                    if (item.PrjName != null)
                    {
                        item.PrjName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(item.PrjName));
                    }
                    else
                    {
                        item.PrjName = "-";
                    }
                    if (item.TaskName != null)
                    {
                        item.TaskName = _codepageService.latinizeNumbers(_codepageService.fromTadbir(item.TaskName));
                    }
                    else
                    {
                        item.TaskName = "-";
                    }
                    // Dates get no "-" placeholder; a NULL from the cutoff stays null, and the
                    // others are reformatted in the current culture.
                    if (item.FromDate!=null)
                    {
                        item.FromDate = DateTime.Parse(item.FromDate).ToString();
                    }
                    if (item.ToDate != null)
                    {
                        // A value that DateTime.Parse cannot read throws, and the catch below then
                        // returns null for the whole page.
                        item.ToDate = DateTime.Parse(item.ToDate).ToString();
                    }
                }
                // An empty array means no row passed the filters; null comes only from the catch.
                return result;
            }
            catch (Exception exp)
            {
                // Only the message is kept, while GetTSDetails reports its own failures with the
                // full ToString output.
                exception = exp.Message;
                // The null result reaches GetTSDetails' caller unchanged, together with this
                // message.
                return null;
            }
        }


    }
}
