/*
 * Reads and writes payroll timesheet data. It computes the minutes that punch pairs overlap a
 * configured break window, totals the recorded duration of a person's timesheet rows for one day,
 * loads the lookup lists for the timesheet entry form, inserts and updates timesheet rows, reads
 * punch records, and runs a paged confirmation query. Each public instance method resolves a
 * workspace, opens a SqlConnection from its MdbPath1, and hands the open connection to a private
 * underscore-prefixed counterpart. Most of these look up the person's UgId in __TSPrsAndUser__,
 * then read LastFPId for that UgId from __UserServiceLogin__, and scope their queries by that
 * FPId. Failures are caught and returned as exception text in the out parameter, with null or
 * false as the result.
 */
using BaseServices;
using Dapper;
using PayrollServices.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MinoTo;

namespace PayrollServices
{
    /// <summary>
    /// PayrollDbAccessLayer is the class that responsible to get information from database and convert it to an object.
    /// </summary>
    public partial class PayrollDbAccessLayer : WSDataAccessLayer, IPayrollDbAccessLayer
    {
        /// <summary>
        /// این متد تعداد دقایق استراحت را برای ورودها و خروجهای داده شده
        /// محاسبه می کند که زمان آنها در بازه شروع و پایان استراحت می باشد
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="inIOsList">ورودها و خروجهای مورد نظر</param>
        /// <returns>تعداد دقایق استراحت</returns>
        public static int LunchTotalMinute(SqlConnection connection, List<MinoTo.TSIO> inIOsList)
        {
            // The list is read as consecutive (in, out) pairs, so each pair of rows is one
            // interval, and the result is the sum of each interval's overlap with the break
            // window.
            int totalMinutes = 0;

            // check
            if (inIOsList.Count < 0)
                return totalMinutes;
            // An odd count would leave the last pair without its second element, and the loop
            // reads index i + 1, so an odd list returns 0 instead of pairing anything.
            if (inIOsList.Count % 2 != 0)
                return totalMinutes;

            // Only the time of day from the first row of __TSSetting__ is used. If the table has
            // no rows, QueryFirstOrDefault yields default(DateTime), so the bound becomes 00:00.
            TimeSpan fromTimeSetting = connection.QueryFirstOrDefault<DateTime>(
                @" SELECT t.FromTime FROM __TSSetting__ t").TimeOfDay;
            // The window end is read the same way in a separate query. When the table is empty,
            // both bounds are 00:00, the window is empty, and the branches below add nothing or 0
            // minutes.
            TimeSpan toTimeSetting = connection.QueryFirstOrDefault<DateTime>(
                @" SELECT t.ToTime FROM __TSSetting__ t").TimeOfDay;

            // The loop steps by two, so element i opens an interval and element i + 1 closes it.
            for (int i = 0; i < inIOsList.Count; i = i + 2)
            {
                // The dates are discarded and only times of day are compared. Intervals that cross
                // midnight are therefore handled as same-day times.
                TimeSpan inTime = inIOsList[i].IOTime.TimeOfDay;
                TimeSpan outTime = inIOsList[i + 1].IOTime.TimeOfDay;
                // After this swap, inTime <= outTime, whichever order the two punches appear in.
                // The case chain below relies on that ordering.
                if (inTime > outTime)
                {
                    TimeSpan swap = inTime;
                    inTime = outTime;
                    outTime = swap;
                }
                // The branches are tested in order, and the first match wins. Example with a
                // 12:00–13:00 window: 10:00–11:00 matches here and adds 0. 11:00–14:00 adds 60.
                // 11:30–12:40 adds 40. 12:10–12:50 adds 40. 12:30–13:30 adds 30. A pair starting
                // exactly at 13:00 matches no branch and adds nothing.
                if (inTime < fromTimeSetting && outTime < fromTimeSetting)
                {
                    // خارج
                }
                else if (inTime > toTimeSetting && outTime > toTimeSetting)
                {
                    // خارج
                }
                else if (inTime < fromTimeSetting && outTime >= toTimeSetting)
                {
                    // The interval covers the whole window, so the full window length is added.
                    // The (int) cast truncates seconds, so a 59.5-minute span counts as 59.
                    totalMinutes = totalMinutes + (int)(toTimeSetting - fromTimeSetting).TotalMinutes;
                }
                else if (inTime < fromTimeSetting && outTime < toTimeSetting)
                {
                    // The interval starts before the window and ends inside it, so only the part
                    // from the window start to outTime counts.
                    totalMinutes = totalMinutes + (int)(outTime - fromTimeSetting).TotalMinutes;
                }
                else if (inTime >= fromTimeSetting && outTime <= toTimeSetting)
                {
                    // The interval lies wholly inside the window and counts in full. When inTime
                    // equals the window start and outTime runs past the end, this branch is
                    // skipped and the next one adds the full window.
                    totalMinutes = totalMinutes + (int)(outTime - inTime).TotalMinutes;
                }
                else if (inTime < toTimeSetting && outTime > toTimeSetting)
                {
                    // The interval starts inside the window and ends after it, so only the part
                    // from inTime to the window end counts.
                    totalMinutes = totalMinutes + (int)(toTimeSetting - inTime).TotalMinutes;
                }
            }
            // Pairs are summed independently, so two pairs that overlap the same part of the
            // window both count it.
            return totalMinutes;
        }
        /// <summary>
        /// Totals ModdatHour and ModdatMinute over the person's timesheet rows for one start date
        /// within the derived FPId. Any exception, including a failed lookup, yields 0, the same
        /// value as having no matching rows.
        /// </summary>
        public static int TSGetTotalMinute(SqlConnection connection, int inPrsId, DateTime inDate)
        {
            int totalMinutes = 0;
            try
            {
                // If the person has no __TSPrsAndUser__ row, ugId is 0, and the LastFPId lookup
                // then runs with ugId 0.
                int ugId = connection.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", inPrsId));
                int fpid = connection.QueryFirstOrDefault<int>
                    (string.Format("SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}",
                        ugId));
                // StartDate is compared with a day string formatted as 'yyyy-MM-dd'. SQL Server
                // reads that string as midnight, so only rows whose StartDate is exactly that
                // midnight match.
                string timesheetQuery =
                    String.Format("  SELECT * FROM __TSTimeSheet__ ts WHERE ts.PrsId={0} AND ts.StartDate = '{1}' AND ts.FPId= {2} ",
                    inPrsId, inDate.ToString("yyyy-MM-dd"), fpid);
                List<PayTSTimeSheet> timesheetRows = connection.Query<PayTSTimeSheet>(timesheetQuery).ToList();

                foreach (var item in timesheetRows)
                {
                    // Hours and minutes are cast to int separately, dropping any fraction. For
                    // example, ModdatHour 2 and ModdatMinute 15 give 135 minutes.
                    int lTmpTotalMinute = ((int)item.ModdatHour * 60) + (int)item.ModdatMinute;
                    totalMinutes = totalMinutes + lTmpTotalMinute;
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return totalMinutes;
        }

        /// <summary>
        /// The workspace lookup and connection creation sit outside the try, so exceptions from
        /// them reach the caller instead of the out string. The using block disposes the connection
        /// after the inner call returns.
        /// </summary>
        public TSApplyFormData GetTSApplyFormData(int personnelId, int wsId, out string exception)
        {
            exception = "";

            var currentWorkspace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            using (SqlConnection connection = CurrentPayrollConnection(currentWorkspace.MdbPath1))
            {
                try
                {
                    connection.Open();
                    // The inner method catches its own exceptions and fills the out string, so
                    // this catch only sees failures from opening the connection.
                    return _GetTSApplyFormData(connection, personnelId, out exception);
                }
                catch (Exception exp)
                {
                    exception = exp.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Runs six lookup queries one after another on the caller's open connection and packs them
        /// into one TSApplyFormData. Any failure discards everything and returns null with the
        /// exception text, so a caller never gets a partly filled result.
        /// </summary>
        private TSApplyFormData _GetTSApplyFormData(SqlConnection connection, int personnelId, out string exception)
        {
            exception = "";
            try
            {
                #region Db Connection & initial variables

                // The person's FPId is resolved once here and reused by the project, task,
                // activity and cost-centre queries below.
                int ugId = connection.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", personnelId));
                int fpid = connection.QueryFirstOrDefault<int>
                    (string.Format("SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}",
                        ugId));

                #endregion Db Connection & initial variables

                #region __TSProject__  930218 stand for Task
                // 1 - Create SQL Statement of Data

                string spQuery = string.Format(
                    @" DECLARE @pFPId AS INT ={1}
                                                SELECT DISTINCT
                                                p.Name --AS [نام]
                                               ,p.PCode --AS [کد]
                                               ,p.Id --AS [HId]
                                               ,p.EngName --AS [HEngName]
                                               ,p.EngCode --AS [HEngCode]
                                              FROM __TSProject__ p
                                              INNER JOIN __TSPrsInPrj__ pp
                                                ON p.Id = pp.TSPrjId  /*sVelvaza 970714*/ AND p.FPId = pp.FPId  /*end sVelvaza 970714*/
                                              WHERE
                                               -- p.Name LIKE '%' + @pPrjName + '%' AND
                                                p.Id > 0
                                              AND p.FPId = @pFPId
                                              AND p.Status = 1
                                              AND (pp.PrsId = {0}
                                              OR {0} = -1)
                                              ORDER BY PCode", personnelId, fpid);

                // 2 - Execute Sql Query
                var projects = connection.Query<TSProject>(spQuery).ToArray();

                // 3 - convert items' names to Unicode
                projects
                    .ToList()
                    .ForEach(
                        delegate (TSProject i)
                        {
                            // The project query above returns active projects (Status = 1) linked
                            // to the person through __TSPrsInPrj__ in the same FPId, or all such
                            // projects when personnelId is -1. DISTINCT collapses rows repeated by
                            // several links. Each name goes through fromTadbir first, and its
                            // result then through latinizeNumbers.
                            i.Name = _codepageService.latinizeNumbers(_codepageService.fromTadbir(i.Name));
                        });

                #endregion __TSProject__

                #region __TSTask__   930214  stand for Title
                
                // Tasks are not filtered by person or project. All tasks with Id > 0 in the FPId
                // come back, each carrying the TSPrjId that ties it to a project.
                spQuery = string.Format(
                    @"  DECLARE @pFPId AS INT = {0}  
                                        SELECT DISTINCT
                                        TCode --AS[کد]
                                       , Name --AS[نام وظيفه]
                                       --, (SELECT Name
                                       --   FROM __TSProject__
                                       --   WHERE Id = TSPrjId
                                       --   AND FPId = @pFPId)  AS TSPrjId --[نام پروژه]
                                       ,Id --AS[HId]
                                        , TSPrjId
                                      FROM __TSTask__
                                      WHERE 
                                        --Name LIKE '%' + @pTaskName + '%' AND
                                      Id > 0
                                      AND FPId = @pFPId
                                      --AND TSPrjId = @pTSPrjId
                                      ORDER BY TCode", fpid);

                // 2 - Execute Sql Query
                var tasks = connection.Query<TSTask>(spQuery).ToArray();

                // 3 - convert items' names to Unicode
                tasks
                    .ToList()
                    .ForEach(
                        delegate (TSTask i)
                        {
                            // Task names get the same two-step conversion as project names.
                            i.Name = _codepageService.latinizeNumbers(_codepageService.fromTadbir(i.Name));
                        });

                #endregion __TSTask__

                #region __TSActivity__   930214 stand for Activity
              
                // Activities are reached through their task, the person–project link and the
                // project. Only activities of active projects linked to this exact PrsId are kept;
                // there is no -1 wildcard here, unlike the project query. TSPrjId is taken from
                // p.Id, and DISTINCT removes rows repeated by the joins.
                spQuery = string.Format(
                    @"   DECLARE @pFPId AS INT ={0}
                                      SELECT DISTINCT
                                        a.ACode --AS [کد]
                                       ,a.Name --AS [نام فعاليت]
                                       ,a.Id --AS [HId]
                                       ,a.TSTaskId --AS [HTSTaskId]
                                       ,p.Id AS TSPrjId
                                      FROM __TSActivity__ a INNER JOIN __TSTask__ t
                                      ON a.TSTaskId = t.Id
                                      INNER JOIN __TSPrsInPrj__ pp
                                      ON t.TSPrjId = pp.TSPrjId
                                      INNER JOIN __TSProject__ p
                                      ON p.Id = t.TSPrjId
                                      WHERE
                                      --  a.Name LIKE '%' + @pActName + '%'AND 
                                      a.Id > 0
                                      AND a.FPId = @pFPId
                                     -- AND (a.TSTaskId = @pTSTaskId OR @pTSTaskId = -1)
                                      AND PrsId = {1}
                                      AND p.Status = 1
                                      ORDER BY ACode", fpid, personnelId);

                // 2 - Execute Sql Query
                var activities = connection.Query<TSActivity>(spQuery).ToArray();

                // 3 - convert items' names to Unicode
                activities
                    .ToList()
                    .ForEach(
                        delegate (TSActivity i)
                        {
                            // Activity names get the same two-step conversion.
                            i.Name = _codepageService.latinizeNumbers(_codepageService.fromTadbir(i.Name));
                        });

                #endregion __TSActivity__

                #region __CostCenter__
                
                // Cost centres are limited to Id > 0 in the person's FPId and sorted by CCCode.
                spQuery = string.Format(
                    @"DECLARE @pFPId AS INT = {0}
                                        SELECT
                                        Name --AS [مرکز هزينه]
                                        ,CCCode --AS [کد]
                                        ,Id --AS [HId ]
                                        FROM __PayCostCenter__
                                        WHERE
                                        -- Name LIKE '%' + @pCCenterName + '%'  AND
                                        Id > 0
                                        AND FPId = @pFPId
                                        ORDER BY CCCode
                                        ", fpid);

                // 2 - Execute Sql Query
                var CCs = connection.Query<CostCenter>(spQuery).ToArray();

                // 3 - convert items' names to Unicode
                CCs
                    .ToList()
                    .ForEach(
                        delegate (CostCenter i)
                        {
                            // Cost-centre names get the same two-step conversion.
                            i.Name = _codepageService.latinizeNumbers(_codepageService.fromTadbir(i.Name));
                        });

                #endregion __CostCenter__

                #region __PayOrg__  __PayPost__

                // Org units with Code > 0 are listed by Code. Their names, unlike the lists above,
                // are not passed through the codepage conversion.
                spQuery = string.Format(
                    @"   DECLARE @pFPId AS INT ={0}
                                      SELECT
                                        Name --AS [نام واحد]
                                       ,Code --AS [کد]
                                      FROM __PayOrg__
                                      WHERE 
                                        --Name LIKE '%' + @pVahedName + '%'  AND
                                       Code > 0
                                      ORDER BY Code
                                    ", fpid);


                var orgs = connection.Query<PayOrg>(spQuery).ToArray();

                #endregion __PayOrg__  __PayPost__

                #region __PayFactors__

                // Only factors with FactorType '3' and Id > 0 are listed. The query takes no FPId
                // and no person filter, and the names are left unconverted.
                spQuery =
                    @"  SELECT
                                        Name --AS [نام عامل]
                                       ,Code --AS [کد]
                                       ,Id --AS [HId]
                                      FROM __PayFactors__
                                      WHERE 
                                       -- Name LIKE '%' + @pFactorName + '%'  AND 
                                        Id > 0
                                      AND FactorType = '3'
                                      ORDER BY Code";

                var factors = connection.Query<PayFactor>(spQuery).ToArray();

                #endregion __PayFactors__


                // This point is reached only when all six queries succeeded.
                var data = new TSApplyFormData();
                data.Projects = projects;
                data.Tasks = tasks;
                data.Activities = activities;
                data.CostCenters = CCs;
                data.Orgs = orgs;
                data.Factors = factors;
                return data;
            }
            catch (Exception exp)
            {
                // ToString includes the exception type, message and stack trace, so the caller
                // gets the full detail as text.
                exception = exp.ToString();
                return null;
            }
        }
        /// <summary>
        /// this method will Insert user's TSApply into database.
        /// </summary>
        /// <param name="tsApply">row data from grid row</param>
        /// <param name="exception">return message</param>
        /// <returns>check that Insert successfully </returns>
        public bool InsertTSApply(int personnelId, PayTSTimeSheet tsApply, out string exception)
        {
            // The workspace comes from tsApply.WorkspacesId, not from a separate argument.
            // personnelId only drives the FPId lookup, while the row's PrsId comes from
            // tsApply.PrsId.
            exception = "";

            // As with the other public wrappers, errors from the workspace lookup or connection
            // creation propagate to the caller instead of setting the out string.
            var currentWorkspace = _sysDataAccessLayer.GetWorkspace(Convert.ToInt32(tsApply.WorkspacesId), true);
            using (SqlConnection connection = CurrentPayrollConnection(currentWorkspace.MdbPath1))
            {
                try
                {
                    connection.Open();
                    return _InsertTSApply(connection, tsApply,personnelId, out exception);
                }
                catch (Exception exp)
                {
                    exception = exp.ToString();
                    return false;
                }
            }
        }
        /// <summary>
        /// Assigns the next serial Id within the person's FPId, writes the row, and reports
        /// success. New rows start unapproved: Taeed1–3 and LocCode are 0 and DescT1–3 are empty.
        /// </summary>
        private bool _InsertTSApply(SqlConnection connection, PayTSTimeSheet tsApply, int personnelId, out string exception)
        {
            exception = "";
            try
            {
                #region Db Connection & initial variables = 
                // The FPId used for both the serial and the inserted row is derived from
                // personnelId, not read from tsApply.
                int ugId = connection.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", personnelId));
                int fpid = connection.QueryFirstOrDefault<int>
                    (string.Format("SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}",
                        ugId));
                #endregion Db Connection & initial variables 

                #region calculating serial in database
                var lastIdSql = string.Format(
                    @"DECLARE @pFPId AS INT ={0}  
                                            SELECT MAX(Id) FROM __TSTimeSheet__ WHERE FPId= @pFPId", fpid); 

                int lastId = connection.QueryFirstOrDefault<int?>(
                    lastIdSql) ?? 0; // MAX(Id) is NULL before the period's first row
                // The new Id is MAX(Id) + 1 within the FPId. For example, a max of 41 gives 42,
                // and a period without rows gives 1. The value is written back into tsApply, so
                // the caller's object carries the new Id after the call.
                tsApply.Id = lastId + 1; 
                #endregion calculating serial in database

                #region sql statement
                // Numeric fields are placed in the text by string.Format, and the {n} placeholders
                // map in order to the argument list below. Dates and MDesc are sent as SQL
                // parameters instead.
                string sql = string.Format(
                    @"INSERT INTO dbo.__TSTimeSheet__ 
 (                      
 Id                     
 ,PrsId                 
 ,StartDate             
 ,EndDate               
 ,TRooz                 
 ,StartTime             
 ,EndTime                  
 ,ModdatHour               
 ,ModdatMinute             
 ,TSPrjId                   
 ,TSTaskId                  
 ,TSActivityId              
 ,CostCenterId              
 ,VahedCode                 
 ,FactorId                  
 ,MDesc                     
 ,Taeed1                    
 ,Taeed2                    
 ,Taeed3                    
 ,DescT1                    
 ,DescT2                    
 ,DescT3                    
 ,FPId                      
 ,LocCode                   
 )                      
 VALUES                 
 (                      
 {0} -- Id - int NOT NULL                                           
 ,{1} -- PrsId - int                                                  
 ,@StartDate -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- StartDate - datetime 
 ,@EndDate -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- EndDate - datetime   
 ,{2} -- TRooz - float                                            
 ,@StartTime -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- StartTime - datetime 
 ,@EndTime -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- EndTime - datetime   
 ,{3} -- ModdatHour - float                                       
 ,{4} -- ModdatMinute - float        
 ,{5} -- TSPrjId - int                 
 ,{6} -- TSTaskId - int                
 ,{7} -- TSActivityId - int                
 ,{8} -- CostCenterId - int                
 ,{9} -- VahedCode - int                   
 ,{10} -- FactorId - int                        
 ,@MDesc -- MDesc - varchar(5000)                
 ,0 -- Taeed1 - int                          
 ,0 -- Taeed2 - int                          
 ,0 -- Taeed3 - int                          
 ,'' -- DescT1 - varchar(255)                
 ,'' -- DescT2 - varchar(255)            
 ,'' -- DescT3 - varchar(255)            
 ,{11} -- FPId - smallint NOT NULL          
 ,0 -- LocCode - int      
 )",
                    tsApply.Id,
                    tsApply.PrsId,
                    tsApply.TRooz,
                    tsApply.ModdatHour,
                    tsApply.ModdatMinute,
                    tsApply.TSPrjId,
                    tsApply.TSTaskId,
                    tsApply.TSActivityId,
                    tsApply.CostCenterId,
                    tsApply.VahedCode,
                    tsApply.FactorId,
                    fpid); 
                #endregion sql statement

                // Dapper binds the anonymous object's property names to @StartDate, @EndDate,
                // @StartTime, @EndTime and @MDesc. A null MDesc is stored as an empty string.
                connection.Execute(sql, new
                {
                    tsApply.StartDate,
                    tsApply.EndDate,
                    tsApply.StartTime,
                    tsApply.EndTime,
                    MDesc = tsApply.MDesc ?? ""
                });

                // Success is reported without checking the affected row count. Any database error
                // goes to the catch below instead.
                return true;
            }
            catch (Exception exp)
            {
                exception = exp.ToString();
                return false;
            }
        }
        public bool UpdateTimesheet(int personnelId, PayTSTimeSheet tsApply, out string exception)
        {
            // As in InsertTSApply, the workspace comes from tsApply.WorkspacesId.
            exception = "";

            var currentWorkspace = _sysDataAccessLayer.GetWorkspace(Convert.ToInt32(tsApply.WorkspacesId), true);
            using (SqlConnection connection = CurrentPayrollConnection(currentWorkspace.MdbPath1))
            {
                try
                {
                    connection.Open();
                    return _UpdateTimesheet(connection, tsApply, personnelId,out exception);
                }
                catch (Exception exp)
                {
                    exception = exp.ToString();
                    return false;
                }
            }
        }
        /// <summary>
        /// Rewrites every column except Id on the row matched by tsApply.Id and the FPId derived
        /// from personnelId. Unlike the insert, the approval fields Taeed1–3, DescT1–3 and LocCode
        /// are taken from tsApply.
        /// </summary>
        private bool _UpdateTimesheet(SqlConnection connection, PayTSTimeSheet tsApply, int personnelId,out string exception)
        {
            exception = "";
            try
            {
                #region Db Connection & initial variables = 
                int ugId = connection.QueryFirstOrDefault<int>(string.Format("SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", personnelId));
                int fpid = connection.QueryFirstOrDefault<int>
                    (string.Format("SELECT  LastFPId FROM __sys__.dbo.__UserServiceLogin__ WHERE ugId = {0}",
                        ugId));
                #endregion Db Connection & initial variables 
                #region sql statement
                // Argument {1} appears only inside an SQL line comment, so the Id column is never
                // changed. The row is found by {16}, which is tsApply.Id again.
                string sql = string.Format(
                    @" DECLARE @pFPId AS INT = {0}                   
 UPDATE dbo.__TSTimeSheet__                                                                
     SET                                                                                    
      --Id = {1} -- Id - int NOT NULL                                                          
      --,                                                                                                 
      PrsId = {2} -- PrsId - int                                                             
     ,StartDate = @StartDate -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- StartDate - datetime          
      ,EndDate = @EndDate -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- EndDate - datetime              
     ,TRooz = {3} -- TRooz - float                                                         
     ,StartTime = @StartTime -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- StartTime - datetime          
      ,EndTime = @EndTime -- 'YYYY-MM-DD hh:mm:ss[.nnn]'-- EndTime - datetime              
     ,ModdatHour = {4} -- ModdatHour - float                                               
     ,ModdatMinute = {5} -- ModdatMinute - float                                           
     ,TSPrjId = {6} -- TSPrjId - int                                                         
     ,TSTaskId = {7} -- TSTaskId - int                                                       
     ,TSActivityId = {8} -- TSActivityId - int                                               
     ,CostCenterId = {9} -- CostCenterId - int                                               
     ,VahedCode = {10} -- VahedCode - int                                                     
     ,FactorId = {11} -- FactorId - int                                                       
     ,MDesc = @MDesc -- MDesc - varchar(5000)                                                  
     ,Taeed1 = {12} -- Taeed1 - int                                                           
     ,Taeed2 = {13} -- Taeed2 - int                                                           
     ,Taeed3 = {14} -- Taeed3 - int                                                           
     ,DescT1 = @DescT1 -- DescT1 - varchar(255)                                                 
      ,DescT2 = @DescT2 -- DescT2 - varchar(255)                                                 
      ,DescT3 = @DescT3 -- DescT3 - varchar(255)                                                 
      ,FPId = @pFPId -- FPId - smallint NOT NULL                                                 
     ,LocCode = {15} -- LocCode - int                                                         
     WHERE                                                                                 
       Id = {16} -- Id - int NOT NULL                                                         
       AND FPId = @pFPId -- FPId - smallint NOT NULL                                            
      ; ",
                    fpid,
                    tsApply.Id,
                    tsApply.PrsId,
                    tsApply.TRooz,
                    tsApply.ModdatHour,
                    tsApply.ModdatMinute,
                    tsApply.TSPrjId,
                    tsApply.TSTaskId,
                    tsApply.TSActivityId,
                    tsApply.CostCenterId,
                    tsApply.VahedCode,
                    tsApply.FactorId,
                    tsApply.Taeed1,
                    tsApply.Taeed2,
                    tsApply.Taeed3,
                    tsApply.LocCode,
                    tsApply.Id
                    );
                #endregion sql statement

                // The four description texts are passed as parameters, and null values become
                // empty strings.
                int affectedRows = connection.Execute(sql, new
                {
                    tsApply.StartDate,
                    tsApply.EndDate,
                    tsApply.StartTime,
                    tsApply.EndTime,
                    MDesc = tsApply.MDesc ?? "",
                    DescT1 = tsApply.DescT1 ?? "",
                    DescT2 = tsApply.DescT2 ?? "",
                    DescT3 = tsApply.DescT3 ?? ""
                });
                // A missing Id in this FPId updates nothing and returns false while the exception
                // text stays empty. That tells a failed match apart from a database error.
                return affectedRows > 0;
            }
            catch (Exception exp)
            {
                exception = exp.ToString();
                return false;
            }
        }

        /// <summary>
        /// this method will get user's row from timesheet
        /// </summary>
        /// <param name="from">from date</param>
        /// <param name="to">to date</param>
        /// <param name="wsId">workspace id</param>
        /// <param name="exception">return message</param>
        /// <returns>user timsheet data-details</returns>
        public TSIO[] GetTSIO(int personnelId, DateTime from, DateTime to, int wsId, out string exception)
        {
            // Uses the same pattern: resolve the workspace, open the connection, delegate, and
            // turn errors on the open into null plus text.
            exception = "";

            var currentWorkspace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            using (SqlConnection connection = CurrentPayrollConnection(currentWorkspace.MdbPath1))
            {
                try
                {
                    connection.Open();
                    return _GetTSIO(connection, personnelId,from, to, out exception);
                }
                catch (Exception exp)
                {
                    exception = exp.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Reads the person's punch records whose IODate falls between from and to. No FPId lookup
        /// is made here.
        /// </summary>
        private TSIO[] _GetTSIO(SqlConnection connection, int personnelId, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            try
            {
                // Both bounds are inclusive and compared with day strings formatted as
                // 'yyyy-MM-dd'. Rows are ordered by IOTime, so consecutive records follow time
                // order, which is the order pair-based processing such as LunchTotalMinute reads.
                string sqlIOQuery = string.Format(
                                      @"SELECT
                                              Id
                                             ,Almosana
                                             ,PrsId
                                             ,CardNo
                                             ,Flags
                                             ,IOTime
                                             ,IODate
                                             ,IOType
                                             ,IODesc
                                            FROM dbo.__TSIO__
                                            WHERE PrsId = {0} AND IODate >= '{1}' AND IODate <= '{2}'
                                            ORDER BY IOTime;",
                                      personnelId, from.ToString("yyyy-MM-dd"), to.ToString("yyyy-MM-dd"));

                // Dapper maps the selected columns by name onto TSIO properties, and an empty
                // range yields an empty array rather than null.
                TSIO[] tsIO = connection.Query<TSIO>(sqlIOQuery).ToArray();

                return tsIO;

            }
            catch (Exception exp)
            {
                exception = exp.ToString();
                return null;
            }
        }
        /// <summary>
        /// Uses the same workspace and connection pattern. The date range, reportStatus, roleType,
        /// rowOffset and pageSize are passed unchanged to _GetTSConfirm on the open connection.
        /// </summary>
        public TSDetails[] GetTSConfirm(int personnelId, DateTime from, DateTime to, int reportStatus, int roleType, int rowOffset, int pageSize, int wsId, out string exception)
        {
            exception = "";

            var currentWorkspace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            using (SqlConnection connection = CurrentPayrollConnection(currentWorkspace.MdbPath1))
            {
                try
                {
                    connection.Open();
                    return _GetTSConfirm(connection, personnelId, from, to, reportStatus, roleType, rowOffset, pageSize, out exception);
                }
                catch (Exception exp)
                {
                    // Only failures from opening the connection or thrown out of _GetTSConfirm
                    // land here and produce null with the exception text.
                    exception = exp.ToString();
                    return null;
                }
            }
        }
    }
}
