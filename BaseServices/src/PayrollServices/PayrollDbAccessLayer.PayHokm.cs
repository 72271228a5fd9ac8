/*
 * Reads PayHokm records and pay stubs for one personnel from the payroll database, attaches detail
 * lines to each item and records the newest item listed in __PrsAppOption__. Public methods open a
 * PayrollConnection and hand it to the underscore-prefixed private methods that do the work.
 * Errors come back through the out string exception: it is empty on success, "403" when a rights
 * check refuses, and otherwise holds a message or exception text, with a null result. The listing
 * methods write the latest-seen markers that GetPayUnSeenDataList later compares against the
 * newest rows. Text columns pass through _codepageService.fromTadbir before being returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BaseServices;
using Dapper;
using Microsoft.Extensions.Configuration;
using MinoTo;
using static System.String;
namespace PayrollServices
{
    public partial class PayrollDbAccessLayer
    {
        /// <summary>
        /// Lists one personnel's PayHokm rows with EjraDate between from and to, newest first, each
        /// with its detail lines. The caller owns the open connection. Passing 1921-03-21 as from
        /// narrows the range to start at the personnel's latest EjraDate. Listing also stores the
        /// newest row's Code as the LatestSeenPayInfoId option.
        /// </summary>
        private PayHokm[] _GetPersonnelPayHokmList(SqlConnection connection, int PersonnelId, int hokmType, DateTime from, DateTime to, out string exception)
        {
            try
            {
                // Both refusals below return null with exception "403", so the caller cannot tell
                // a missing right from a wrong hokmType.
                var rights = _GetPersonnelRights(connection, out exception);
                if (!rights.CanViewLastHokmHoghooghi)
                {
                    exception = "403";
                    return null;
                }
                if (hokmType != (int)PayHokmType.Hoghough) //In barname gheyre hoghooghi natoonad hokm dashte bashe
                {
                    exception = "403";
                    return null;
                }

                string query;
                // The date is compared as text, so only the calendar day matters and any time part
                // of from is ignored.
                if (from.ToString("yyyy-MM-dd") == "1921-03-21")
                {
                    query = $"SELECT Max([EjraDate]) " +
                            $"FROM __PayHokm__ WHERE PrsId = {PersonnelId}";
                    var lastDate = connection.QueryFirstOrDefault<DateTime?>(query);
                    if (lastDate == null)
                    {
                        exception = ".حکمی برای این پرسنل تعریف نشده است";
                        return null;
                    }

                    // From here the range starts at the latest EjraDate. For example, if the
                    // latest is 2020-05-01 and to is earlier than that, the query returns no rows
                    // and an empty array comes back.
                    from = (DateTime) lastDate;
                }

                // Active is computed in SQL: a row whose LRes1 is -1 maps to 0, and every other
                // row maps to 1.
                query = $"SELECT [Code], [PrsId], [Name], [SodoorDate], [EjraDate], [HType], [GCode], [StartDate], [EndDate], [PDesc], [LRes1], [LRes2], [TRes1], [TRes2], [BackPayDate], [TaeedKarfarma], [TaeedPersonel], CASE WHEN [LRes1] = -1 THEN 0 ELSE 1 END AS [Active] " +
                        $"FROM __PayHokm__ WHERE PrsId = {PersonnelId}";
                if (hokmType != -1)
                {
                    query += $" AND [HType] = {hokmType}";
                }

                // Dates are formatted as yyyy-MM-dd, so both bounds are whole days. A row on the
                // to day is included only if its stored EjraDate has no time part after midnight.
                query += $" AND [EjraDate] >= '{from:yyyy-MM-dd}'";
                query += $" AND [EjraDate] <= '{to:yyyy-MM-dd}'";
                query += $" ORDER BY [EjraDate] DESC";

                // The order is EjraDate DESC, so index 0 in this array is the newest PayHokm. The
                // latest-seen write below relies on that.
                var payHokmList = connection.Query<PayHokm>(query).ToArray();

                var list = new List<PayHokm>();
                for (int i = 0; i < payHokmList.Length; i++)
                {
                    var payHokm = payHokmList[i];
                    payHokm.Name = _codepageService.fromTadbir(payHokm.Name);
                    payHokm.PDesc = _codepageService.fromTadbir(payHokm.PDesc);
                    // _GetHokmDetails resets exception to empty before it runs, so any text left
                    // over from the rights call is cleared here. The first failing detail lookup
                    // aborts the whole list.
                    payHokm.Details = _GetHokmDetails(connection, payHokm.Code, out exception);
                    if (!IsNullOrEmpty(exception))
                    {
                        return null;
                    }
                    list.Add(payHokm);
                    // The marker is written only for the newest row, after its details loaded. If
                    // a later row's details then fail, the method returns null but the write has
                    // already happened.
                    if (i == 0)
                    {
                        var optionName = "LatestSeenPayInfoId";
                        var latestSeen = connection.QueryFirstOrDefault<PrsAppOption>(
                            $"SELECT * FROM __PrsAppOption__ WHERE PrsId = {PersonnelId} AND Name = '{optionName}'");
                        if (latestSeen != null)
                        {
                            // Value is stored as text, so the comparison is against Code's string
                            // form. The UPDATE runs only when the stored code differs.
                            if (latestSeen.Value != payHokm.Code.ToString())
                            {
                                connection.Execute(
                                    $"UPDATE __PrsAppOption__ SET Value = '{payHokm.Code}' WHERE PrsId = {PersonnelId} AND Name = '{optionName}'");
                            }
                        }
                        else
                        {
                            // The INSERT is positional, with values in this order: personnel id,
                            // option name, 0, and the code as text. It depends on the column order
                            // of __PrsAppOption__.
                            connection.Execute(
                                $"INSERT INTO __PrsAppOption__  VALUES ({PersonnelId}, '{optionName}', 0, '{payHokm.Code}')");
                        }
                    }
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, becomes the error string.
                exception = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns the non-zero detail lines of one PayHokm. It first checks that the PayHokm with
        /// Code = HokmId belongs to PersonnelId. No rights check is made here.
        /// </summary>
        public NameDoubleValueModel[] GetHokmDetails(int PersonnelId, int HokmId, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    // The lookup returns null when no row matches both ids, which covers both an
                    // unknown HokmId and a PayHokm owned by someone else.
                    var query = $"SELECT Code FROM __PayHokm__ WHERE PrsId = {PersonnelId} AND Code = {HokmId}";
                    var linkId = connection.QueryFirstOrDefault<int?>(query);
                    if (linkId == null)
                    {
                        exception = "حکم مربوط به پرسنل جاری نیست";
                        return null;
                    }

                    return _GetHokmDetails(connection, HokmId, out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns a PayHokm's detail lines by joining __PayHokmDetails__ to __PayFactors__ on
        /// FactorId. Rows whose FactorValue is 0 are dropped, the rest are ordered by the factor's
        /// Code, and FactorValue maps to Value. Returns an empty array when nothing matches.
        /// </summary>
        private NameDoubleValueModel[] _GetHokmDetails(SqlConnection connection, int HokmId, out string exception)
        {
            exception = "";
            try
            {
                var query = $"SELECT [Name], [FactorValue] AS [Value] FROM [__PayHokmDetails__]  " +
                            $"INNER JOIN __PayFactors__ ON [__PayFactors__].Id=[__PayHokmDetails__].FactorId " +
                            $"WHERE ( HokmCode= {HokmId} )  AND FactorValue <> 0 ORDER BY [__PayFactors__].Code";
                var details = connection.Query<NameDoubleValueModel>(query).ToArray();
                var list = new List<NameDoubleValueModel>();
                foreach (var detail in details)
                {
                    // The loop copies every item into a new list. The only change it makes is
                    // converting each Name.
                    detail.Name = _codepageService.fromTadbir(detail.Name);
                    list.Add(detail);
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Every failure, including a failed connection open, is reported as false, so a database
        /// error looks the same as an inactive personnel.
        /// </summary>
        public bool IsPersonnelActive(int PersonnelId)
        {
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _IsPersonnelActive(connection, PersonnelId);
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Decides activity from the HType of the PayHokm with the latest EjraDate. When several
        /// rows share that date, the one with the latest SodoorDate wins.
        /// </summary>
        private bool _IsPersonnelActive(SqlConnection connection, int prsId)
        {
            var query = $"SELECT TOP 1 HType FROM __PayHokm__ WHERE EjraDate IN (SELECT  Max(EjraDate)" +
                        $"FROM __PayHokm__ WHERE PrsId = {prsId}" +
                        $")AND PrsId = {prsId} ORDER BY SodoorDate DESC";
            // With no matching row, Dapper returns default(int), which is 0. A personnel with no
            // PayHokm at all therefore counts as active.
            var hType = connection.QueryFirstOrDefault<int>(query);
            // An HType of 5 or more means inactive, and an HType of 4 or less means active. For
            // example, HType 4 gives true and HType 5 gives false.
            if (hType > 4)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one page of pay stubs of the given type, newest first. startFrom is a zero-based
        /// index into the full result, and a pageSize of -1 returns everything from startFrom on.
        /// </summary>
        public PayStub[] GetPayStubList(int PersonnelId, PayStubType type, int startFrom, int pageSize,
            out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetPayStubList(connection, PersonnelId, type, startFrom, pageSize, out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
        
        
        /// <summary>
        /// Loads every matching stub, then builds details only for the requested page. Each stub's
        /// totals are recomputed from its details. When the page starts at index 0, the first
        /// stub's Code is stored as the latest-seen marker for this type.
        /// </summary>
        private PayStub[] _GetPayStubList(SqlConnection connection, int PersonnelId, PayStubType type, int startFrom, int pageSize,
            out string exception)
        {
            try
            {
                // The rights flag checked depends on the stub type. Any type other than Daily or
                // Delayed falls to the default branch and needs CanViewNormalPayStub.
                var rights = _GetPersonnelRights(connection, out exception);
                switch (type)
                {
                    case PayStubType.Daily:
                        if (!rights.CanViewDailyPayStub)
                        {
                            exception = "403";
                            return null;
                        }

                        break;
                    case PayStubType.Delayed:
                        if (!rights.CanViewDelayedPayStub)
                        {
                            exception = "403";
                            return null;
                        }

                        break;
                    default:
                        if (!rights.CanViewNormalPayStub)
                        {
                            exception = "403";
                            return null;
                        }

                        break;
                }
                // Delayed stubs come from __PayEmpBackPay__ keyed by BackPayDate. Every other type
                // reads __PayEmpPay__ keyed by PayDate.
                var dateColumn = type == PayStubType.Delayed ? "BackPayDate" : "PayDate";
                var table = type == PayStubType.Delayed ? "__PayEmpBackPay__" : "__PayEmpPay__";
                string query;
                if (type == PayStubType.Delayed)
                {
                    // Delayed rows are grouped per BackPayCalcDate, giving one stub per
                    // calculation date. Its Code is the negated Code of one row in that group, and
                    // its Type is 2. Negated codes tell _GetPayStubDetails callers and the seen
                    // markers apart from __PayEmpPay__ codes.
                    query = $"SELECT " +
                        $" (SELECT TOP 1 -b2.[Code] FROM [{table}] b2 WHERE b2.PrsId = {PersonnelId} AND b2.[BackPayCalcDate] = b.[BackPayCalcDate]) AS [Code] , 2 AS [Type]," +
                            $"b.[BackPayCalcDate] AS [PayDate], SUM([JameMazaya]), SUM([JameKosoor]) " +
                            $"FROM [{table}] b WHERE b.PrsId = {PersonnelId} " +
                            $"GROUP BY b.[BackPayCalcDate]ORDER BY b.[BackPayCalcDate] DESC";
                }
                else
                {
                    // Non-daily stubs are tagged with PayStubType.Monthly in the Type column.
                    var typeCode = type == PayStubType.Daily ? (int)PayStubType.Daily : (int)PayStubType.Monthly;
                    query = $"SELECT [Code], {typeCode} AS [Type], [{dateColumn}] AS [PayDate], [JameMazaya], [JameKosoor] " +
                            $"FROM [{table}] WHERE PrsId = {PersonnelId} ";
                    // A stub is daily when its PayDate also appears as a DDate in __PayDaily__.
                    // Every other stub in __PayEmpPay__ counts as non-daily.
                    if (type == PayStubType.Daily)
                    {
                        query += $"AND EXISTS(SELECT *  FROM __PayDaily__ WHERE [DDate] = [{dateColumn}] ) ";
                    }
                    else
                    {
                        query += $"AND NOT EXISTS(SELECT *  FROM __PayDaily__ WHERE [DDate] = [{dateColumn}] ) ";
                    }

                    // OnlyCommitted defaults to true only when the PayEmpPay section is missing.
                    // If the section exists but has no OnlyCommitted key, GetValue<bool> yields
                    // false and uncommitted rows are included.
                    var onlyCommitted = true;
                    var configSection = _configService.GetSection("PayEmpPay");
                    if (configSection != null && configSection.Exists()) onlyCommitted = configSection.GetValue<bool>("OnlyCommitted");
                    if(onlyCommitted)
                    {
                        query += $" AND LRes3 = 1 ";
                    }
                    query += $"ORDER BY {dateColumn} DESC";
                }

                var payStubList = connection.Query<PayStub>(query).ToArray();
                var list = new List<PayStub>();
                // For example, startFrom 10 and pageSize 5 visit indexes 10 through 14, or fewer
                // if the array ends sooner. A startFrom past the end yields an empty array.
                for (int i = startFrom; i < payStubList.Length && (pageSize == -1 || pageSize != -1 && i < startFrom + pageSize); i++)
                {
                    var stub = payStubList[i];
                    // The last argument tells _GetPayStubDetails whether the code is a back-pay
                    // code. Performance lines are fetched only for stubs whose Type is Normal, and
                    // all others get an empty array.
                    stub.Details = _GetPayStubDetails(connection, PersonnelId, type == PayStubType.Delayed, stub.Code, out exception);
                    if (!IsNullOrEmpty(exception)) return null;
                    stub.Performance = stub.Type == PayStubType.Normal
                        ? _GetPayStubKarkardDetails(connection, PersonnelId, stub.PayDate, out exception)
                        : new NameDoubleValueModel[0];
                    // Either detail call can set exception; each is checked after its call.
                    if (!IsNullOrEmpty(exception))
                    {
                        return null;
                    }

                    // The totals from the query are overwritten by these sums. amount adds every
                    // detail. A detail whose UnitName is "1" goes to JameKosoor and all others go
                    // to JameMazaya. For example, details 100 (unit "0") and 30 (unit "1") give
                    // JameMazaya 100, JameKosoor 30 and Amount 130.
                    double jameMazaya = 0, jameKosoor = 0, amount = 0;                           
                    foreach (var detail in stub.Details)
                    {
                        amount += detail.Value;
                        if (detail.UnitName == "1")
                        {
                            jameKosoor += detail.Value;
                        }
                        else
                        {
                            jameMazaya += detail.Value;
                        }
                    }
                    stub.JameMazaya = jameMazaya;
                    stub.JameKosoor = jameKosoor;
                    stub.Amount = amount;

                    list.Add(stub);
                    // i is an absolute index, so the marker is updated only when the requested
                    // page starts at 0. OpIndex keeps a separate marker per stub type.
                    if (i == 0) //آخرین فیش دیده شده
                    {
                        var optionName = "LatestSeenPayStubId";
                        var latestSeen = connection.QueryFirstOrDefault<PrsAppOption>(
                            $"SELECT * FROM __PrsAppOption__ WHERE PrsId = {PersonnelId} AND Name = '{optionName}' AND OpIndex = {(int)type}");
                        if (latestSeen != null)
                        {
                            if (latestSeen.Value != stub.Code.ToString())
                            {
                                connection.Execute(
                                    $"UPDATE __PrsAppOption__ SET Value = '{stub.Code}' WHERE PrsId = {PersonnelId} AND Name = '{optionName}' AND OpIndex = {(int)type}");
                            }
                        }
                        else
                        {
                            connection.Execute(
                                $"INSERT INTO __PrsAppOption__  VALUES ({PersonnelId}, '{optionName}', {(int)type}, '{stub.Code}')");
                        }

                    }
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return null;
            }
        }
        /// <summary>
        /// Returns four counters showing whether the newest PayHokm and the newest monthly, daily
        /// and delayed stubs differ from the stored latest-seen markers.
        /// </summary>
        public PayUnseenData GetPayUnSeenDataList(int PersonnelId, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetPayUnSeenDataList(connection, PersonnelId, out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
        private PayUnseenData _GetPayUnSeenDataList(SqlConnection connection, int PersonnelId, out string exception)
        {
            try
            {
                // The rights result is not used here. The call only fills exception, which stays
                // as returned unless the query below throws.
                _GetPersonnelRights(connection, out exception);

                var onlyCommitted = true;
                var configSection = _configService.GetSection("PayEmpPay");
                if (configSection != null && configSection.Exists()) onlyCommitted = configSection.GetValue<bool>("OnlyCommitted");
                // IsSeenPayHokm is 1 when the newest PayHokm's Code is not among the stored
                // LatestSeenPayInfoId values, and 0 otherwise. IsSeenPayStubMonthly works the same
                // way for the newest non-daily __PayEmpPay__ row, using the OpIndex 0 marker.
                var query = $"SELECT ( " +
                 $" Select  COUNT(Code) FROM __PayHokm__ WHERE PrsId = {PersonnelId}" +
                 $"AND Code not in (SELECT Value FROM __PrsAppOption__ WHERE PrsId = {PersonnelId}" +
                 $" AND Name = 'LatestSeenPayInfoId')" +
     $"AND Code = (Select Top 1 Code FROM __PayHokm__ WHERE PrsId =  {PersonnelId}"+

     $" ORDER BY[EjraDate] DESC)) AS IsSeenPayHokm,"+
       $"   (SELECT COUNT(Code) FROM __PayEmpPay__"+
         $"  WHERE PrsId = {PersonnelId} AND Code NOT IN("+
         $"  SELECT Value FROM __PrsAppOption__  WHERE PrsId = {PersonnelId}"+
         $"   AND Name = 'LatestSeenPayStubId' AND OpIndex = 0 )AND Code = ("+
         $"Select Top 1 Code FROM __PayEmpPay__ WHERE PrsId = {PersonnelId}";
                // Only the monthly counter honours OnlyCommitted. The daily and delayed subqueries
                // below do not filter on LRes3.
                if (onlyCommitted)
                {
                    query += " AND LRes3 = 1 ";
                }
         // The daily and delayed counters work differently from the first two. They count marker
         // rows with OpIndex 1 or 2 whose Value differs from the newest code, and the delayed side
         // compares against the negated back-pay Code. With no marker row stored, they return 0.
         query+="  AND NOT EXISTS(SELECT * FROM __PayDaily__ WHERE[DDate] = [PayDate]) ORDER BY PayDate DESC) ) AS IsSeenPayStubMonthly,"+
         
         $"(SELECT COUNT(Value) FROM __PrsAppOption__  WHERE PrsId = {PersonnelId} AND Name = 'LatestSeenPayStubId'" +
"AND OpIndex = 1 AND Value<>(SELECT TOP 1[Code]" +
$"FROM[__PayEmpPay__] WHERE PrsId = {PersonnelId} AND EXISTS(SELECT* FROM __PayDaily__ WHERE [DDate] = [PayDate])" +
"ORDER BY PayDate DESC)) AS IsSeenPayStubDaily," +
 
$" (SELECT COUNT(Value) FROM __PrsAppOption__  WHERE PrsId =  {PersonnelId} AND Name = 'LatestSeenPayStubId'" +
" AND OpIndex = 2 AND Value<>(Select Top  1 -Code FROM __PayEmpBackPay__ " +
$" WHERE PrsId = {PersonnelId} ORDER BY BackPayCalcDate DESC)) AS IsSeenPayStubDelayed";


                var data=connection.Query<PayUnseenData>(query).ToArray();
                // The query is a SELECT of scalar subqueries with no FROM, so it always yields
                // exactly one row.
                return data[0];
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns every pay stub of the given type dated between from and to, newest first.
        /// Passing 1921-03-21 as from narrows the range to start at the latest stub date of that
        /// type.
        /// </summary>
        public PayStub[] GetPayStubList(int PersonnelId, PayStubType type, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetPayStubList(connection, PersonnelId, type, from, to, out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Date-range counterpart of the paged _GetPayStubList. It uses the same rights checks,
        /// detail loading, total recomputation and latest-seen marker. Here OnlyCommitted applies
        /// only to Normal stubs, and index 0 is always the newest stub in the range.
        /// </summary>
        private PayStub[] _GetPayStubList(SqlConnection connection, int PersonnelId, PayStubType type, DateTime from, DateTime to, out string exception)
        {
            try
            {
                var rights = _GetPersonnelRights(connection, out exception);
                switch (type)
                {
                    case PayStubType.Daily:
                        if (!rights.CanViewDailyPayStub)
                        {
                            exception = "403";
                            return null;
                        }

                        break;
                    case PayStubType.Delayed:
                        if (!rights.CanViewDelayedPayStub)
                        {
                            exception = "403";
                            return null;
                        }

                        break;
                    default:
                        if (!rights.CanViewNormalPayStub)
                        {
                            exception = "403";
                            return null;
                        }

                        break;
                }
                
                var dateColumn = type == PayStubType.Delayed ? "BackPayDate" : "PayDate";
                var table = type == PayStubType.Delayed ? "__PayEmpBackPay__" : "__PayEmpPay__";
                var typeCode = type == PayStubType.Daily ? (int)PayStubType.Daily : (int)PayStubType.Monthly;

                string query;
                var onlyCommitted = true;
                var configSection = _configService.GetSection("PayEmpPay");
                if (configSection != null && configSection.Exists()) onlyCommitted = configSection.GetValue<bool>("OnlyCommitted");
                // The sentinel lookup takes the maximum date column with the same type filter the
                // main query uses. For Delayed stubs that is the maximum BackPayDate with no extra
                // filter.
                if (from.ToString("yyyy-MM-dd") == "1921-03-21")
                {
                    query = $"SELECT Max({dateColumn}) " +
                            $"FROM {table} WHERE PrsId = {PersonnelId}";
                    if (onlyCommitted && type == PayStubType.Normal)
                    {
                        query += $" AND LRes3 = 1 ";
                    }
                    if (type == PayStubType.Daily)
                    {
                        query += $"AND EXISTS(SELECT *  FROM __PayDaily__ WHERE [DDate] = [{dateColumn}] ) ";
                    }
                    else if (type == PayStubType.Normal)
                    {
                        query += $"AND NOT EXISTS(SELECT *  FROM __PayDaily__ WHERE [DDate] = [{dateColumn}] ) ";
                    }

                    var lastDate = connection.QueryFirstOrDefault<DateTime?>(query);
                    if (lastDate != null)
                    {
                        from = (DateTime) lastDate;
                    }
                    else
                    {
                        // With no stub at all, from becomes the current time, so the range usually
                        // yields no rows unless to lies later.
                        from = DateTime.Now;
                    }
                }

                if (type == PayStubType.Delayed)
                {
                    query = $"SELECT " +
                        $" (SELECT TOP 1 -b2.[Code] FROM [{table}] b2 WHERE b2.PrsId = {PersonnelId} AND b2.[BackPayCalcDate] = b.[BackPayCalcDate]) AS [Code] , 2 AS [Type]," +
                            $"b.[BackPayCalcDate] AS [PayDate], SUM([JameMazaya]), SUM([JameKosoor]) " +
                            $"FROM [{table}] b WHERE b.PrsId = {PersonnelId} ";
                    // For Delayed stubs the range filters on BackPayDate, while grouping and
                    // ordering use BackPayCalcDate. A calculation date can therefore show partial
                    // sums when its rows straddle a bound.
                    query += $" AND [BackPayDate] >= '{from:yyyy-MM-dd}'";
                    query += $" AND [BackPayDate] <= '{to:yyyy-MM-dd}'";
                    query += $"GROUP BY b.[BackPayCalcDate]ORDER BY b.[BackPayCalcDate] DESC";
                }
                else
                {
                    query = $"SELECT [Code], {typeCode} AS [Type], [{dateColumn}] AS [PayDate], [JameMazaya], [JameKosoor] " +
                            $"FROM [{table}] WHERE PrsId = {PersonnelId} ";
                    if (type == PayStubType.Daily)
                    {
                        query += $"AND EXISTS(SELECT *  FROM __PayDaily__ WHERE [DDate] = [{dateColumn}] ) ";
                    }
                    else
                    {
                        query += $"AND NOT EXISTS(SELECT *  FROM __PayDaily__ WHERE [DDate] = [{dateColumn}] ) ";
                    }
                    // Both bounds are whole days in yyyy-MM-dd form. A stub dated exactly on to is
                    // included only when its stored value has no time part.
                    query += $" AND {dateColumn} >= '{from:yyyy-MM-dd}'";
                    query += $" AND {dateColumn} <= '{to:yyyy-MM-dd}'";
                    if (onlyCommitted && type == PayStubType.Normal)
                    {
                        query += $" AND LRes3 = 1 ";
                    }
                    query += $"ORDER BY {dateColumn} DESC";
                }


                var payStubList = connection.Query<PayStub>(query).ToArray();
                var list = new List<PayStub>();
                // There is no paging here, so details and performance are loaded for every stub in
                // the range. The first detail failure returns null for the whole call.
                for (int i = 0; i < payStubList.Length; i++)
                {
                    var stub = payStubList[i];
                    stub.Details = _GetPayStubDetails(connection, PersonnelId, type == PayStubType.Delayed, stub.Code, out exception);
                    if (!IsNullOrEmpty(exception)) return null;
                    stub.Performance = stub.Type == PayStubType.Normal
                        ? _GetPayStubKarkardDetails(connection, PersonnelId, stub.PayDate, out exception)
                        : new NameDoubleValueModel[0];
                    if (!IsNullOrEmpty(exception))
                    {
                        return null;
                    }

                    // The totals use the same rule as the paged version: UnitName "1" counts
                    // toward JameKosoor, everything else toward JameMazaya, and Amount is the sum
                    // of all detail values.
                    double jameMazaya = 0, jameKosoor = 0, amount = 0;
                    foreach (var detail in stub.Details)
                    {
                        amount += detail.Value;
                        if (detail.UnitName == "1")
                        {
                            jameKosoor += detail.Value;
                        }
                        else
                        {
                            jameMazaya += detail.Value;
                        }
                    }

                    stub.JameMazaya = jameMazaya;
                    stub.JameKosoor = jameKosoor;
                    stub.Amount = amount;

                    list.Add(stub);
                    // Because the list is sorted descending, the stored marker is the newest stub
                    // inside the requested range. That is not necessarily the newest stub overall.
                    if (i == 0) //آخرین فیش دیده شده
                    {
                        var optionName = "LatestSeenPayStubId";
                        var latestSeen = connection.QueryFirstOrDefault<PrsAppOption>(
                            $"SELECT * FROM __PrsAppOption__ WHERE PrsId = {PersonnelId} AND Name = '{optionName}' AND OpIndex = {(int)type}");
                        if (latestSeen != null)
                        {
                            if (latestSeen.Value != stub.Code.ToString())
                            {
                                connection.Execute(
                                    $"UPDATE __PrsAppOption__ SET Value = '{stub.Code}' WHERE PrsId = {PersonnelId} AND Name = '{optionName}' AND OpIndex = {(int)type}");
                            }
                        }
                        else
                        {
                            connection.Execute(
                                $"INSERT INTO __PrsAppOption__  VALUES ({PersonnelId}, '{optionName}', {(int)type}, '{stub.Code}')");
                        }

                    }
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return null;
            }
        }
    }
}
