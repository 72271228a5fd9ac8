/*
 * Reads one person's payroll records from SQL Server through Dapper and returns them as model
 * arrays: back-pay stubs with their factor lines and work-record lines, leave cardex entries,
 * loans, missions, vacation reports, access rights and personnel info. Most public methods open a
 * connection, pass it to a private worker named with a leading underscore, and turn any exception
 * into its text in the out parameter with a null result. Before querying, the workers and
 * GetVacationReport load the shared rights row from _GetPersonnelRights and return null with
 * exception "403" when the needed flag is false. Text columns go through
 * _codepageService.fromTadbir before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MinoTo;
using BaseServices;
using Microsoft.Extensions.Configuration;
using System.IO;

#nullable enable

namespace PayrollServices
{
    public partial class PayrollDbAccessLayer : WSDataAccessLayer, Services.IPayrollDbAccessLayer
    {
        /// <summary>
        /// Builds one stub's factor lines. With backPay it reads the back-pay record's two dates
        /// and sums the matching back-pay detail rows. Otherwise it sums the pay detail rows of
        /// this person's pay records whose EmpPayCode equals paymentCode. Returns an empty array
        /// when no rows match, and null with the exception text on any failure.
        /// </summary>
        private NameDoubleValueModel[] _GetPayStubDetails(SqlConnection connection, int PersonnelId, bool backPay, int paymentCode, out string exception)
        {
            exception = "";
            try 
            {
                // Both dates are overwritten from the back-pay record when backPay is true, and
                // only the back-pay query reads them.
                DateTime backPayDate = DateTime.Now, backPayCalcDate = DateTime.Now;
                string sqlQuery;
                if (backPay)
                {
                    // The record is read by absolute value, so a negated code and its positive
                    // form load the same two dates.
                    int absPaymentCode = paymentCode < 0 ? -paymentCode : paymentCode;
                    // QueryFirst throws when no back-pay record has this code, and the catch below
                    // turns that into a null result.
                    backPayDate = connection.QueryFirst<DateTime>($"SELECT BackPayDate FROM __PayEmpBackPay__ WHERE Code = {absPaymentCode}");
                    backPayCalcDate = connection.QueryFirst<DateTime>($"SELECT BackPayCalcDate FROM __PayEmpBackPay__ WHERE Code = {absPaymentCode}");
                    // With a negative code, backPayDate equals backPayCalcDate. The filter then matches rows
                    // whose BackPayDate or BackPayCalcDate equals the calc date.
                    if (paymentCode < 0)
                        backPayDate = backPayCalcDate;
                }
                    
                // Rows from every back-pay record of this person with the same date pair are
                // summed per factor, not just row absPaymentCode. The first half returns FType 1/7 with
                // UnitName '0'. The second half returns FType 2/8/6 with a negated Value and
                // UnitName '1'. ORDER BY UnitName therefore lists all '0' rows before all '1'
                // rows. Callers tell the two groups apart by UnitName.
                sqlQuery = backPay ? "SELECT (SELECT Name FROM __PayFactors__ WHERE Id=[__PayEmpBackPayDetails__].FactorId) AS [Name],Sum([__PayEmpBackPayDetails__].FactorValue) AS [Value],0 AS [Kosoor] ,0 AS [Code] ,'0' AS [UnitName] FROM __PayEmpBackPayDetails__ WHERE [__PayEmpBackPayDetails__].EmpPayCode IN " + $"(SELECT Code FROM __PayEmpBackPay__ WHERE PrsId={PersonnelId} AND" + $"((BackPayDate='{backPayDate:yyyy-MM-dd}' OR BackPayCalcDate='{backPayDate:yyyy-MM-dd}' ) AND  BackPayCalcDate='{backPayCalcDate:yyyy-MM-dd}')"+")"
                                            + " AND FType<>4 AND (FType=1 OR FType=7) GROUP BY [__PayEmpBackPayDetails__].FactorId " + Environment.NewLine + 
                                            "UNION ALL SELECT (SELECT Name FROM __PayFactors__ WHERE Id=[__PayEmpBackPayDetails__].FactorId) AS [Name],-Sum([__PayEmpBackPayDetails__].FactorValue) AS [Value],-Sum([__PayEmpBackPayDetails__].FactorValue) AS [Kosoor] ,0 AS [Code] ,'1' AS [UnitName] FROM __PayEmpBackPayDetails__ WHERE [__PayEmpBackPayDetails__].EmpPayCode IN " + 
                                            $"(SELECT Code FROM __PayEmpBackPay__ WHERE PrsId={PersonnelId} AND" + $"((BackPayDate='{backPayDate:yyyy-MM-dd}' OR BackPayCalcDate='{backPayDate:yyyy-MM-dd}' ) AND  BackPayCalcDate='{backPayCalcDate:yyyy-MM-dd}')" + ")" +
                                            "   AND FType<>4 AND ( FType=2 OR FType=8 OR FType=6)GROUP BY [__PayEmpBackPayDetails__].FactorId " +
                                            " ORDER BY  [UnitName], [Kosoor], [Code]" 
                                        : 
                                            "SELECT (SELECT Name FROM __PayFactors__ WHERE Id=[__PayEmpPayDetails__].FactorId) AS [Name], Sum([__PayEmpPayDetails__].FactorValue) AS [Value], 0 AS [Kosoor], [__PayEmpPayDetails__].Code AS [Code] ,'0' AS [UnitName] FROM __PayEmpPayDetails__ WHERE((([__PayEmpPayDetails__].EmpPayCode) In " +
                                            $"(SELECT Code FROM __PayEmpPay__ WHERE PrsId = {PersonnelId} AND " +
                                            $"EmpPayCode = {paymentCode}))) AND FType<>4 AND (FType= 1 OR FType = 7) " +
                                            "GROUP BY [__PayEmpPayDetails__].FactorId,[__PayEmpPayDetails__].Code " +
                                            "UNION ALL "+
                                            "SELECT(SELECT Name FROM __PayFactors__ WHERE Id =[__PayEmpPayDetails__].FactorId) AS [Name], " +
                                            "-Sum([__PayEmpPayDetails__].FactorValue) AS [Value], Sum([__PayEmpPayDetails__].FactorValue) AS [Kosoor], " +
                                            "[__PayEmpPayDetails__].Code AS [Code] ,'1' AS [UnitName] " +
                                            "FROM __PayEmpPayDetails__ " +
                                            "WHERE((([__PayEmpPayDetails__].EmpPayCode) In " +
                                            $"(SELECT Code FROM __PayEmpPay__ WHERE PrsId = {PersonnelId} AND " +
                                            $"EmpPayCode = {paymentCode}))) AND FType<>4 AND " +
                                            "(FType= 2 OR FType = 8 OR FType = 6) GROUP BY [__PayEmpPayDetails__].FactorId, [__PayEmpPayDetails__].Code ORDER BY  [UnitName], [Kosoor], [Code]";

                // In the regular-pay branch, deduction rows keep a positive Kosoor beside their
                // negated Value, and rows are grouped per FactorId and Code. In the back-pay
                // branch Kosoor equals Value and Code is always 0. Dapper maps the result columns
                // onto NameDoubleValueModel by column name.
                NameDoubleValueModel[] result = connection.Query<NameDoubleValueModel>(sqlQuery).ToArray();
                // Names are converted in place by fromTadbir, and the list keeps the query's sort
                // order.
                List<NameDoubleValueModel> details = new List<NameDoubleValueModel>();
                foreach (var r in result)
                {
                    r.Name = _codepageService.fromTadbir(r.Name);
                    details.Add(r);
                }
                return details.ToArray();
            }
            catch (Exception e)
            {
                exception = e.ToString();
                // Callers detect failure by testing exception for a non-empty value, not by
                // testing the returned array.
                return null;
            }
        }

        /// <summary>
        /// Returns the non-zero work-record factor lines from the person's work record on the given
        /// date. Returns an empty array when no record exists on that date, and null with the
        /// exception text on failure.
        /// </summary>
        private NameDoubleValueModel[] _GetPayStubKarkardDetails(SqlConnection connection, int PersonnelId, DateTime date, out string exception)
        {
            exception = "";
            try
            {
                List<NameDoubleValueModel> details = new List<NameDoubleValueModel>();
                
                // The date is compared at day precision as a yyyy-MM-dd string, so any time of day
                // on date is ignored.
                var sqlQuery = 
                    $"SELECT Code FROM __PayEmpKarkard__ WHERE PrsId = {PersonnelId} AND KarkardDate = '{date:yyyy-MM-dd}'";
                // Asking for int? makes a missing record come back as null instead of throwing,
                // which leaves details empty. When several records share the date, only the first
                // code returned is used.
                var empKarkardCode = connection.QueryFirstOrDefault<int?>(sqlQuery);
                if (empKarkardCode != null)
                {
                    // UnitName is one of two fixed labels, chosen by the largest Prop1 among the
                    // factor's property rows with Vazeeat 1. Prop1 1 picks the first label and 2
                    // the second. Any other value, or no such row, gives an empty string. Detail
                    // rows with Code 1 or a zero FactorValue are skipped, and the rest come out in
                    // Code order.
                    sqlQuery = "SELECT (SELECT Name FROM __PayFactors__ WHERE Id=[__PayEmpKarkardDetails__].FactorId) AS [Name],[__PayEmpKarkardDetails__].FactorValue AS [Value],CASE COALESCE((SELECT MAX(Prop1) FROM [__PayFactorsProp__] WHERE [__PayFactorsProp__].FactorId = [__PayEmpKarkardDetails__].FactorId AND [__PayFactorsProp__].Vazeeat=1), 0) WHEN 1 THEN 'روز' WHEN 2 THEN 'ساعت' ELSE '' END AS [UnitName] " +
                               $"FROM [__PayEmpKarkardDetails__] WHERE [__PayEmpKarkardDetails__].Code <> 1 " +
                               $"AND [__PayEmpKarkardDetails__].EmpKarkardCode = {empKarkardCode.Value} " +
                               "AND [__PayEmpKarkardDetails__].FactorValue <> 0 ORDER BY [__PayEmpKarkardDetails__].Code";

                    NameDoubleValueModel[] result = connection.Query<NameDoubleValueModel>(sqlQuery).ToArray();
                    foreach (var r in result)
                    {
                        r.Name = _codepageService.fromTadbir(r.Name);
                        details.Add(r);
                    }
                }

                return details.ToArray();
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }


        /// <summary>
        /// Opens the default payroll connection for the paging worker. The using block disposes the
        /// connection whether the worker returns or throws.
        /// </summary>
        public PayStub[] GetDetailedBackPayStubs(int PersonnelId, int samplePayStubId, int startFrom, int pageSize, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetDetailedBackPayStubs(connection, PersonnelId, samplePayStubId, startFrom,
                        pageSize, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists every back-pay stub of the person that shares the sample stub's calculation date,
        /// newest BackPayDate first. It then pages the list and fills each stub with detail lines,
        /// work lines and totals rebuilt from those lines.
        /// </summary>
        private PayStub[] _GetDetailedBackPayStubs(SqlConnection connection, int PersonnelId, int samplePayStubId, int startFrom, int pageSize, out string exception)
        {
            try
            {
                // _GetPersonnelRights returns null when its query fails or finds no row. Reading
                // the flag then throws, and the catch reports that exception rather than "403".
                PayStubPersonnelAccessRights rights = _GetPersonnelRights(connection, out exception);
                if (!rights.CanViewDelayedPayStub)
                {
                    exception = "403";
                    return null;
                }

                // The Delayed stub list hands out negated codes (-57 for row 57); both name the same row.
                if (samplePayStubId < 0) samplePayStubId = -samplePayStubId;
                // The sample's BackPayCalcDate is loaded into PayDate only so the next query can
                // filter on it. QueryFirst throws when the code does not exist.
                string sqlQuery = "SELECT [Code], 2 AS [Type], [BackPayCalcDate] AS [PayDate], [JameMazaya], [JameKosoor] " +
                                  $"FROM [__PayEmpBackPay__] WHERE Code = {samplePayStubId}";
                var samplePayStub = connection.QueryFirst<PayStub>(sqlQuery);

                // Here PayDate holds each record's own BackPayDate, so every stub shows its own
                // period while all of them share the sample's calculation date.
                sqlQuery = "SELECT [Code], 2 AS [Type], [BackPayDate] AS [PayDate], [JameMazaya], [JameKosoor] " +
                           $"FROM[__PayEmpBackPay__] WHERE PrsId = {PersonnelId} AND [BackPayCalcDate] = '{samplePayStub.PayDate:yyyy-MM-dd}' " +
                           "ORDER BY [BackPayDate] DESC";
                var stubs = connection.Query<PayStub>(sqlQuery).ToArray();
                List<PayStub> result = new List<PayStub>();
                // A pageSize of -1 takes every stub from startFrom onward, and any other value
                // takes at most pageSize stubs. Example: with 12 stubs, startFrom 10 and pageSize
                // 5 yield indices 10 and 11. A startFrom at or past the end yields an empty array.
                for (int i = startFrom; i < stubs.Length && (pageSize == -1 || (pageSize != -1 && i < startFrom + pageSize)); i++)
                {
                    PayStub stub = stubs[i];
                    // The stub's Code is positive, so the details query matches records whose
                    // BackPayDate or BackPayCalcDate equals this stub's BackPayDate, within the
                    // shared calculation date. Any error abandons the whole page with null.
                    stub.Details = _GetPayStubDetails(connection, PersonnelId, true, stub.Code, out exception);
                    if (!String.IsNullOrEmpty(exception)) return null;
                    // Work lines are looked up by the stub's BackPayDate, and an error here also
                    // abandons the whole page.
                    stub.Performance = _GetPayStubKarkardDetails(connection, PersonnelId, stub.PayDate, out exception);
                    if (!String.IsNullOrEmpty(exception))
                    {
                        return null;
                    }

                    // Totals are recomputed from the detail lines and replace the values read from
                    // the table. Deduction lines (UnitName "1") hold negated sums, so JameKosoor
                    // is normally zero or negative and Amount is earnings plus that figure.
                    // Example: earnings 1000 and 300 with a deduction of -200 give JameMazaya
                    // 1300, JameKosoor -200 and Amount 1100.
                    double mazaya_jame = 0.0, kosoor_jame = 0.0, jame = 0.0;
                    foreach (NameDoubleValueModel m in stub.Details)
                    {
                        jame += m.Value;
                        if (m.UnitName == "1")
                            kosoor_jame += m.Value;
                        else
                            mazaya_jame += m.Value;
                    }
                    stub.JameMazaya = mazaya_jame;
                    stub.JameKosoor = kosoor_jame;
                    stub.Amount = jame;
                    result.Add(stub);
                }

                

                return result.ToArray();
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Opens the default payroll connection for the leave cardex worker and reports any failure
        /// through exception.
        /// </summary>
        public PayVacation[] GetMorCardex(int PersonnelId, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetMorCardex(connection, PersonnelId, from, to, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Merges three sources of leave entries for the range. The first is __MorMojavvez__ rows
        /// filtered by MojavvezDate. The second is cardex rows whose start or end date falls inside
        /// the range. The third is positive work-record values of factors with FactorType 3 and the
        /// listed FSubType values, filtered by KarkardDate. All entries come back sorted by start
        /// date, end date and type.
        /// </summary>
        private PayVacation[] _GetMorCardex(SqlConnection connection, int PersonnelId, DateTime from, DateTime to, out string exception)
        {
            try
            {
                PayStubPersonnelAccessRights rights = _GetPersonnelRights(connection, out exception);
                if (!rights.CanViewVacations)
                {
                    exception = "403";
                    return null;
                }

                // Both bounds are inclusive and compared as yyyy-MM-dd strings.
                var start = from.ToString("yyyy-MM-dd");
                var end = to.ToString("yyyy-MM-dd");
                // In the first two parts Amount is TedadRooz plus TedadSaat divided by 7.3. In the
                // third part it is the raw FactorValue, with start and end both set to
                // KarkardDate. The first part takes MType from the MorType column, while the
                // others use factor names. A cardex entry that starts before the range and ends
                // after it matches neither test. For example, with a range of the 10th to the
                // 20th, an entry from the 5th to the 25th is left out.
                string sqlQuery = ""
                        + "SELECT  MorSDate AS [StartDate], MorEDate AS [EndDate], MorType AS [MType], (TedadRooz+TedadSaat/7.3) AS [Amount] " + Environment.NewLine +
                          $"FROM __MorMojavvez__ WHERE PrsId = {PersonnelId} {Environment.NewLine}" +
                          "AND MojavvezDate >='" + start + "' AND MojavvezDate <='" + end + "'" +
                          "UNION ALL " + Environment.NewLine +
                          "SELECT StartDate AS [StartDate], EndDate AS [EndDate], (SELECT [Name] FROM [__PayFactors__] WHERE Id=[__PayEmpKarkardCardex__].KarkardId) AS [MType], (TedadRooz+TedadSaat/7.3) AS [Amount]  " + Environment.NewLine +
                          $"FROM __PayEmpKarkardCardex__  WHERE  PrsId ={PersonnelId} {Environment.NewLine} " +
                          "AND ((StartDate >='" + start + "' AND StartDate <='" + end + "') OR (EndDate >='" + start + "' AND EndDate <='" + end + "'))" +
                          "UNION ALL " + Environment.NewLine +
                          "SELECT [__PayEmpKarkard__].KarkardDate AS [StartDate],  [__PayEmpKarkard__].KarkardDate AS [EndDate], [__PayFactors__].Name AS [MType], __PayEmpKarkardDetails__.FactorValue AS [Amount] " + Environment.NewLine +
                          "FROM __PayEmpKarkardDetails__ INNER JOIN __PayEmpKarkard__ ON __PayEmpKarkardDetails__.EmpKarkardCode = __PayEmpKarkard__.Code INNER JOIN __PayFactors__ ON __PayEmpKarkardDetails__.FactorId = __PayFactors__.Id " +
                          $"WHERE __PayEmpKarkard__.PrsId = {PersonnelId} {Environment.NewLine} " +
                          "AND __PayEmpKarkard__.KarkardDate >='" + start + "' AND __PayEmpKarkard__.KarkardDate <='" + end + "'" +
                          "AND [__PayFactors__].FactorType = 3 " + Environment.NewLine + 
                          " AND ([__PayFactors__].FSubType IN (14, 15, 13, 9, 8) )  " +
                          "AND ( __PayEmpKarkardDetails__.FactorValue > 0  ) " + Environment.NewLine +
                          " ORDER BY [StartDate], [EndDate], [MType]";
                var result = connection.Query<PayVacation>(sqlQuery).ToArray();
                List<PayVacation> vacations = new List<PayVacation>();
                foreach (var r in result)
                {
                    r.MType = _codepageService.fromTadbir(r.MType);
                    vacations.Add(r);
                }
                return vacations.ToArray();
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }



        /// <summary>
        /// Opens the default payroll connection for the loan list worker and reports any failure
        /// through exception.
        /// </summary>
        public PayEmpLoan[] GetLoansList(int PersonnelId, bool onlyActive, out string exception)
        {        
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetLoansList(connection, PersonnelId, onlyActive, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the person's loans with amounts adjusted by
        /// dbo.__GetSumMablaghFromPayVamTadil__. With onlyActive, it keeps only loans that still
        /// owe money and carry the active status label. Without it, loans that still owe money come
        /// first and settled ones follow.
        /// </summary>
        private PayEmpLoan[] _GetLoansList(SqlConnection connection, int PersonnelId, bool onlyActive, out string exception)
        {        
            try
            {
                PayStubPersonnelAccessRights rights = _GetPersonnelRights(connection, out exception);
                if (!rights.CanViewLoans)
                {
                    exception = "403";
                    return null;
                }
                
                // Total is LoanValue minus the function's sum, treated as 0 when null. Remaining
                // also subtracts InitLoanVal from LoanBalance. PaidCount adds InitLoanCount to the
                // view's count, or is InitLoanCount alone when the view has no row. TotalCount
                // divides the adjusted total by LoanShareValue, and a zero share divides by -1
                // instead, so a total of 1000 gives -1000. Status 2 and 3 map to two labels, and
                // every other value maps to the active label.
                string sqlQuery =
                        $"SELECT " + Environment.NewLine + 
                        $"(SELECT Name FROM [__PayFactors__] WHERE Id = [__PayEmpLoan__].LoanType) AS [LoanType], " + Environment.NewLine +
                        $"[__PayEmpLoan__].LoanValue - COALESCE(dbo.__GetSumMablaghFromPayVamTadil__([__PayEmpLoan__].PrsId,[__PayEmpLoan__].Code),0) AS [Total], " + Environment.NewLine +
                        $"[__PayEmpLoan__].LoanShareValue AS [PartAmount], " + Environment.NewLine +
                        $"( [__PayEmpLoan__].LoanBalance -COALESCE(dbo.__GetSumMablaghFromPayVamTadil__([__PayEmpLoan__].PrsId,[__PayEmpLoan__].Code),0)- [__PayEmpLoan__].InitLoanVal ) AS [Remaining], " + Environment.NewLine +
                        $"( [__PayEmpLoan__].LoanValue - (  [__PayEmpLoan__].LoanBalance  - [__PayEmpLoan__].InitLoanVal ) ) AS [Paid], " + Environment.NewLine +
                        $" [__PayEmpLoan__].LoanDate AS [LoanDate], " + Environment.NewLine +
                        $"( CASE  WHEN  (   ( SELECT CountOfLoan   FROM [__PayCountOfPaymentLoanView__]  WHERE  [__PayCountOfPaymentLoanView__].PrsId = [__PayEmpLoan__].PrsId   AND    [__PayCountOfPaymentLoanView__].LoanCode = [__PayEmpLoan__].Code )   IS NOT NULL  )  THEN (  ( SELECT CountOfLoan   FROM [__PayCountOfPaymentLoanView__]  WHERE  [__PayCountOfPaymentLoanView__].PrsId = [__PayEmpLoan__].PrsId   AND    [__PayCountOfPaymentLoanView__].LoanCode = [__PayEmpLoan__].Code )  + InitLoanCount     )  ELSE    InitLoanCount     END   )  AS [PaidCount], " + Environment.NewLine +
                        "\tCEILING( (LoanValue -COALESCE(dbo.__GetSumMablaghFromPayVamTadil__([__PayEmpLoan__].PrsId,[__PayEmpLoan__].Code),0)) /  ( CASE WHEN ( LoanShareValue <> 0  )  THEN   LoanShareValue  ELSE  -1 END )   )  AS [TotalCount]," + Environment.NewLine +
                        "[__PayEmpLoan__].LoanKasrDate AS [FirstPaymentDate]," + Environment.NewLine +
                        "CASE [__PayEmpLoan__].LoanStatus WHEN 2 THEN 'تعلیق' WHEN 3 THEN 'تسویه' ELSE 'فعال' END AS [LoanStatus]," + Environment.NewLine +
                        "[__PayEmpLoan__].LoanNumber AS [LoanNumber]," + Environment.NewLine + 
                        "[__PayEmpLoan__].Code AS [LoanCode]" + Environment.NewLine +
                        " FROM [__PayEmpLoan__] WHERE " + 
                        $"[__PayEmpLoan__].PrsId = {PersonnelId} " +
                        "ORDER BY [__PayEmpLoan__].LoanDate DESC";
                        
                // Rows come newest LoanDate first, and both passes below keep that order.
                var result = connection.Query<PayEmpLoan>(sqlQuery).ToArray();


                List<PayEmpLoan> loans = new List<PayEmpLoan>();
                foreach (var l in result)
                {
                    // The first pass keeps loans with Remaining above zero. With onlyActive it
                    // also requires LoanStatus to equal the active label, which the query assigns
                    // to every status except 2 and 3.
                    if (
                            (!onlyActive || (onlyActive && (l.Remaining > 0 && l.LoanStatus == "فعال")))
                        &&
                            (l.Remaining > 0)
                        )
                    {
                        l.LoanType = _codepageService.fromTadbir(l.LoanType);
                        l.LoanNumber = _codepageService.fromTadbir(l.LoanNumber);
                        loans.Add(l);
                    }
                }
                // The second pass runs only without onlyActive and appends loans with Remaining at
                // or below zero. Because the two conditions do not overlap, each loan is added and
                // converted by fromTadbir at most once.
                if(!onlyActive)
                {
                    foreach (var l in result)
                    {
                        if (
                                (!onlyActive || (onlyActive && (l.Remaining > 0 && l.LoanStatus == "فعال")))
                              &&
                                (l.Remaining <= 0)
                        )
                        {
                            l.LoanType = _codepageService.fromTadbir(l.LoanType);
                            l.LoanNumber = _codepageService.fromTadbir(l.LoanNumber);
                            loans.Add(l);
                        }

                    }
                }


                return loans.ToArray();
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Checks CanViewVacations on the same open connection, then hands that connection to
        /// PayrollVacationReportComputer.Compute. Any exception from Compute becomes the exception
        /// text here.
        /// </summary>
        public VacationResult GetVacationReport(int PersonnelId, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    PayStubPersonnelAccessRights rights = _GetPersonnelRights(connection, out exception);
                    if (!rights.CanViewVacations)
                    {
                        exception = "403";
                        return null;
                    }

                    return Services.Implementation.PayrollVacationReportComputer.Compute(connection, PersonnelId, from, to);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Opens the default payroll connection for the mission list worker and reports any failure
        /// through exception.
        /// </summary>
        public PayMission[] GetPersonnelPayMissionList(int PersonnelId, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetPersonnelPayMissionList(connection, PersonnelId, from, to, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists the person's missions whose EblaghDate falls in the inclusive range, newest first.
        /// It converts the text fields and reduces the time fields to a time of day.
        /// </summary>
        private PayMission[] _GetPersonnelPayMissionList(SqlConnection connection, int PersonnelId, DateTime from, DateTime to, out string exception)
        {
            try
            {
                PayStubPersonnelAccessRights rights = _GetPersonnelRights(connection, out exception);
                if (!rights.CanViewMissions)
                {
                    exception = "403";
                    return null;
                }

                string sqlQuery = "";
                // A from date that formats as 1921-03-21 is handled specially: the range then
                // starts at the person's latest EblaghDate. The result is only the missions with
                // that latest date, provided it is not after to. With no missions, from becomes
                // the current time.
                if (from.ToString("yyyy-MM-dd") == "1921-03-21")
                {
                    sqlQuery = "SELECT Max(EblaghDate) " +
                               $"FROM __PayEmpMamooriat__ WHERE PrsId = {PersonnelId}";
                    var sdate = connection.QueryFirstOrDefault<DateTime?>(sqlQuery);
                    if (sdate.HasValue)
                    {
                        from = sdate.Value;
                    }
                    else
                    {
                        from = DateTime.Now;
                    }
                }

                // missionType is the factor name looked up by MamooriatId, and unlike the reason
                // and description it is not passed through fromTadbir.
                sqlQuery = "SELECT (SELECT Name FROM [__PayFactors__] WHERE Id=b.MamooriatId) as missionType,MamooriatReason " +
                           ",EblaghDate " +
                           ",StartDate  " +
                           ",EndDate,TedadRooz,StartTime,EndTime " +
                           ",TedadSaat  " +
                           ",MamooriatDesc " +
                           $"FROM [__PayEmpMamooriat__] b WHERE b.PrsId = {PersonnelId} ";
                           
                // Both bounds are compared as day strings, so the time part of from and to is
                // ignored.
                sqlQuery += $" AND [EblaghDate] >= '{from:yyyy-MM-dd}'";
                sqlQuery += $" AND [EblaghDate] <= '{to:yyyy-MM-dd}'";
               
                
                sqlQuery += " ORDER BY b.[EblaghDate] DESC";

                var result = connection.Query<PayMission>(sqlQuery).ToArray();
                List<PayMission> missions = new List<PayMission>();
                foreach (var r in result)
                {
                    r.MamooriatDesc = _codepageService.fromTadbir(r.MamooriatDesc);
                    r.MamooriatReason = _codepageService.fromTadbir(r.MamooriatReason);
                    
                    // StartTime and EndTime arrive as strings and are rewritten as 24-hour
                    // HH:mm:ss, dropping any date part. DateTime.Parse throws on a null or
                    // malformed value, and that makes the whole list fail.
                    DateTime start = DateTime.Parse(r.StartTime);
                    DateTime end = DateTime.Parse(r.EndTime);
                    
                    r.StartTime = start.ToString("HH:mm:ss");
                    r.EndTime = end.ToString("HH:mm:ss");
                    missions.Add(r);
                }
                return missions.ToArray();
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Opens the default payroll connection just to read the shared rights row.
        /// </summary>
        public PayStubPersonnelAccessRights GetPersonnelRights(out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetPersonnelRights(connection, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the first __Miscllaneous__ row with Type 3 and maps DRes20 through DRes27 onto the
        /// eight view flags. The query has no person filter, so every caller gets the same flags.
        /// Returns null when no such row exists or when the query fails, and in the failure case
        /// exception holds the error.
        /// </summary>
        private PayStubPersonnelAccessRights _GetPersonnelRights(SqlConnection connection, out string exception)
        {
            exception = "";
            try
            {
                string sqlQuery = "SELECT " +
                                  "DRes20 AS [CanViewNormalPayStub], DRes21 AS [CanViewDailyPayStub], DRes22 AS [CanViewDelayedPayStub], " +
                                  "DRes23 AS [CanViewLastHokmHoghooghi], DRes24 AS [CanViewAllHokmHoghooghi], DRes25 AS [CanViewLoans], " +
                                  "DRes26 AS [CanViewVacations], DRes27 AS [CanViewMissions] " +
                                  "FROM __Miscllaneous__ WHERE [Type] = 3";
                return connection.QueryFirstOrDefault<PayStubPersonnelAccessRights>(sqlQuery);
            }
            catch (Exception e)
            {
                exception = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Builds an unopened connection to another database on the same server, and the caller
        /// owns it. It copies the SysConnection string and replaces the catalog with mdbPath's file
        /// name without its extension. Backslashes become slashes first, so the name is split
        /// correctly on any platform. Example: D:\Files\Payroll.mdb gives the catalog Payroll.
        /// </summary>
        private SqlConnection CurrentPayrollConnection(string mdbPath)
        {
            SqlConnectionStringBuilder payrollConnectionBuilder = new SqlConnectionStringBuilder(
                _configService.GetConnectionString("SysConnection")
            );

            payrollConnectionBuilder.InitialCatalog = Path.GetFileNameWithoutExtension(mdbPath.Replace('\\', '/'));

            return new SqlConnection(payrollConnectionBuilder.ToString());
        }



        /// <summary>
        /// Uses the workspace database from MdbPath1 when GetWorkspace returns a workspace, and the
        /// default PayrollConnection when it returns null. GetWorkspace runs outside the try, so
        /// its exceptions reach the caller instead of the out parameter.
        /// </summary>
        public PersonnelInfo GetTSPersonnelInfo(int PersonnelId, int wsId, out string exception)
        {
            exception = "";
            var workSpace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            
            using (SqlConnection payConn = workSpace == null ? PayrollConnection : CurrentPayrollConnection(workSpace.MdbPath1))
            {
                try
                {
                    payConn.Open();
                    return _GetPersonnelInfo(payConn, PersonnelId, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Chooses the connection the same way as GetTSPersonnelInfo, then reads the rights for
        /// prsId through _GetTSPersonnelRights. Failures after the connection is chosen come back
        /// as null with the exception text.
        /// </summary>
        public PayTSPersonnelAccessRights GetTSPersonnelRights(int prsId, int wsId, out string exception)
        {
            exception = "";
            var workSpace = _sysDataAccessLayer.GetWorkspace(wsId, true);
            
            using (SqlConnection payConn = workSpace == null ? PayrollConnection : CurrentPayrollConnection(workSpace.MdbPath1))
            {
                try
                {
                    payConn.Open();
                    return _GetTSPersonnelRights(prsId, payConn, out exception);
                }
                catch (Exception e)
                {
                    exception = e.ToString();
                    return null;
                }
            }
        }
    }
}
