/*
 * Computes one employee's leave report from the payroll database: Compute gathers totals for a
 * date window, balances carried from earlier Shamsi years and the current year's figures, and
 * packs them into a VacationResult. The database helpers each run their own SQL on the caller's
 * SqlConnection through DbUtils, and most turn a missing row or a NULL into 0 or a fallback value.
 * Dates move back and forth between DateTime and yyyy-MM-dd Shamsi strings. Most settings come
 * from __MorSetting__, keyed by the employee's EType code and Shamsi year, so the EType lookup
 * through GetPrsOrgInfo comes first on most paths. Hours become days through a per-EType ratio,
 * and many results are rounded to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using MinoTo;

namespace PayrollServices.Services.Implementation
{
    public static class PayrollVacationReportComputer
    {
        /// <summary>
        /// The hour-to-day ratio is fetched once for startDate and passed to both window sums, so
        /// hours in either table convert at the rate in force at the start of the window. The
        /// Shamsi year of startDate picks the two balances, while the item figures run up to
        /// endDate. Example: with ratio 8, 3 days plus 4 hours of leave records in the window give
        /// SumMojavvez 3.5.
        /// </summary>
        public static VacationResult Compute(SqlConnection connection,
                                             int nPrsId,
                                             DateTime startDate,
                                             DateTime endDate)
        {
            // GetMSNesbatRoozToSaat already falls back to 8 when it finds no setting row or a
            // NULL, so this 7.33 fallback applies only when the stored ratio is 0.
            double dNesbat = GetMSPrsNesbatRoozToSaat(connection, nPrsId, startDate);
            if (dNesbat == 0)
            {
                dNesbat = 7.33;
            }
            double dMorMojavvez = GetMorMojavvezSum(connection, nPrsId, startDate, endDate, dNesbat);
            double dMorKarkard = GetMorKarkardSum(connection, nPrsId, startDate, endDate, dNesbat);
            // MiladiToShamsi always pads to yyyy-MM-dd, so the first four characters are the
            // Shamsi year.
            string strCurDate = MiladiToShamsi(startDate);
            int nCurYear = int.Parse(strCurDate.Substring(0, 4));
            // MandehPerYears sums every stored balance row before that year, while MandehCurYear
            // is the single row for that year; both are 0 when nothing is stored.
            double dMorMandeh = GetMorMandehSum(connection, nPrsId, nCurYear);
            double dCurMorMandeh = GetCurMorMandeh(connection, nPrsId, nCurYear);
            // Both flags are true here, so the SaghfEnteghal cap inside GetPrsMorItems never
            // applies and its one-month step back is skipped.
            var prsMorItems = GetPrsMorItems(connection, nPrsId, endDate, true, true);
            return new VacationResult
            {
                SumMojavvez = dMorMojavvez,
                SumEstelaji = dMorKarkard,
                SumBazkharid = prsMorItems.Bazkharid,
                SumEstehghaghi = prsMorItems.Estehghagh,
                MandehCurYear = dCurMorMandeh,
                MandehPerYears = dMorMandeh,
                MandehMojaz = prsMorItems.Mojaz,
                MorMandeh = prsMorItems.MorMandeh
            };
        }

        /// <summary>
        /// Works from the start of date's Shamsi year up to date. It returns all zeros when
        /// no employment type is found.
        /// </summary>
        private static PrsMorItems GetPrsMorItems(SqlConnection connection, int nPrsId, DateTime date, bool bSal, bool bRep)
        {
            // Starting from zeros means an early return still hands back a fully set object.
            var prsMorItems = new PrsMorItems { Estehghagh = 0, Bazkharid = 0, Mojaz = 0, Mojavvez = 0, MorMandeh = 0 };
            // Factor ids are looked up by type 3 and a subtype. A missing factor gives id 0, and
            // GetSumFactorValue then skips its query and yields 0.
            int nFactorId = GetFactorIdFromTypeSubType(connection, 3, 8);
            int nFactorId2 = GetFactorIdFromTypeSubType(connection, 3, 13);
            int nFactorId3 = GetFactorIdFromTypeSubType(connection, 3, 14);
            int nFactorId4 = GetFactorIdFromTypeSubType(connection, 3, 15);
            DateTime sDate = date;
            DateTime eDate = date;
            double dEstehghagh = 0;
            double dBazkharid = 0;
            double dMandehEvel = 0;
            double dMo3rok = 0;
            double dSaghf = 0;
            // sDate becomes 1 Farvardin of date's Shamsi year while eDate stays at date, so every
            // sum below covers the year so far, with both ends inclusive.
            sDate = PayFormatDate(sDate, PAY_DATE_TYPE.PAY_DATE_YEAR);
            string strEType = GetPrsEType(connection, nPrsId, date);
            if (strEType == "")
            {
                return prsMorItems;
            }
            // CalcMojavvez picks how Estehghagh is gathered: 0 sums factor subtype 8 over the year
            // so far, 1 takes the __MorMojavvez__ records through GetPrsMorMojavvez from 1
            // Farvardin, and 2 combines a day factor with an hour factor. Any other value leaves
            // Estehghagh at 0, and a missing setting row reads as mode 0.
            double dCalcMojavvez = GetMSMojavvezCalc(connection, strEType, sDate);
            if (dCalcMojavvez == 0)
            {
                GetSumFactorValue(connection, nPrsId, nFactorId, sDate, eDate, bKarkard: true, bBackPay: false, out dEstehghagh);
            }
            if (dCalcMojavvez == 1)
            {
                dEstehghagh = GetPrsMorMojavvez(connection, nPrsId, eDate, false);
            }
            if (dCalcMojavvez == 2)
            {
                nFactorId3 = GetFactorIdFromTypeSubType(connection, 3, 14);
                nFactorId4 = GetFactorIdFromTypeSubType(connection, 3, 15);
                // Days under factor subtype 14 are added to hours under subtype 15, which are read
                // with minutes as base-60 fractions and then divided by the EType's ratio.
                // Example: 12 hours at ratio 8 plus 3 days give 1.5 + 3 = 4.5.
                GetSumFactorValue(connection, nPrsId, nFactorId3, sDate, eDate, bKarkard: true, bBackPay: false, out dMo3rok);
                GetSumFactorValueForMorakhasi(connection, nPrsId, nFactorId4, sDate, eDate, out var dSaat);
                double dNesbat = GetMSNesbatRoozToSaat(connection, strEType, eDate);
                double dRooz = 0;
                // A ratio of 0 would make the division meaningless, so the hours then count as no
                // days.
                if (dNesbat != 0)
                {
                    dRooz = dSaat / dNesbat;
                }
                // The round trip through a 0.## string rounds to at most two decimals, for example
                // 4.4567 becomes 4.46.
                dEstehghagh = double.Parse((dRooz + dMo3rok).ToString("0.##"));
            }
            dSaghf = 0;
            // SaghfEnteghal is read only when bSal is set; otherwise it stays 0, and that also
            // turns off the cap further down.
            if (bSal)
            {
                dSaghf = GetMSSaghfEnteghal(connection, strEType, sDate);
            }
            // Steps back one Shamsi month and clamps the day to that month's length, for example
            // day 31 in month 7 becomes day 30 in month 6. None of these values reach the query
            // below, which still uses eDate.
            if (!bSal)
            {
                string strCurrDate = MiladiToShamsi(eDate);
                int iCurrDay = int.Parse(strCurrDate.Substring(8, 2));
                int nCurrYear = int.Parse(strCurrDate.Substring(0, 4));
                int iCurrMonth = int.Parse(strCurrDate.Substring(5, 2));
                if (iCurrMonth > 1)
                {
                    iCurrMonth--;
                }
                else
                {
                    nCurrYear--;
                }
                string strCurrN = ((iCurrMonth >= 10) ? $"{iCurrMonth}" : $"0{iCurrMonth}");
                DateTime dtDate = ShamsiToMiladi(string.Format("{0}-{1}-{2}", nCurrYear, strCurrN, "01"));
                int nDayPerMonth = GetDayPerMonth(dtDate);
                if (iCurrDay > nDayPerMonth)
                {
                    iCurrDay = nDayPerMonth;
                }
            }

            // Bazkharid is factor subtype 13 summed over the same year-to-date window, whichever
            // mode filled Estehghagh.
            GetSumFactorValue(connection, nPrsId, nFactorId2, sDate, eDate, bKarkard: true, bBackPay: false, out dBazkharid);
            dMandehEvel = GetPrsInitMorMandeh(connection, nPrsId, date);
            double dMorMojaz = GetPrsMojazMor(connection, nPrsId, date);
            // The balance is the opening balance plus Mojaz, minus Estehghagh and Bazkharid.
            // Example: 10 + 15 − (4.5 + 2) = 18.5.
            double dMorMandeh = dMandehEvel + dMorMojaz - (dEstehghagh + dBazkharid);
            // The cap needs bRep false, bSal true and a nonzero SaghfEnteghal. Example: 18.5 with
            // SaghfEnteghal 15 becomes 15, while 12 stays 12.
            if (!bRep && bSal && dSaghf != 0 && dMorMandeh > dSaghf)
            {
                dMorMandeh = dSaghf;
            }
            prsMorItems.Estehghagh = dEstehghagh;
            prsMorItems.Bazkharid = dBazkharid;
            prsMorItems.Mojaz = dMorMojaz;
            // Mojavvez is fetched from 1 Farvardin to the end of eDate's month in every mode, so
            // it is filled even when Estehghagh came from factors.
            prsMorItems.Mojavvez = GetPrsMorMojavvez(connection, nPrsId, eDate, false);
            prsMorItems.MorMandeh = dMorMandeh;
            return prsMorItems;
        }

        /// <summary>
        /// Adds one monthly amount for each Shamsi month from 1 through date's own month, using a
        /// single __MorSetting__ row for the EType and year of date. Each month's amount is that
        /// month's Nesbat plus its PrsHadde divided by the column-6 divisor, optionally scaled by a
        /// ratio of factor sums to the calendar's day count. The total is rounded to two decimals,
        /// and it is 0 when the setting row is missing.
        /// </summary>
        private static double GetPrsMojazMor(SqlConnection connection, int nPrsId, DateTime dtDate)
        {
            string strDate = MiladiToShamsi(dtDate);
            string yearText = strDate.Substring(0, 4);
            int iMMonth = int.Parse(strDate.Substring(5, 2));
            string strEType = GetPrsEType(connection, nPrsId, dtDate);

            // The row is read by column position below, so the column order of __MorSetting__ is
            // part of this method's contract, and the (double) unboxing casts require float
            // columns.
            string strQuery = "SELECT  *  FROM\t [__MorSetting__] WHERE [__MorSetting__].EType= " + strEType + " AND  MYear =  " + yearText;
            string sFarvardinEstehghag;
            string sOrdibeheshtEstehghag;
            string sKhordadEstehghag;
            string sTirEstehghag;
            string sMordadEstehghag;
            double isalType;
            double dCurTashil;
            List<double> lstNesbat = new List<double>();
            List<double> lstPrsHadde = new List<double>();
            string sMorMojazType;
            double dCalcType;
            using (DataTable dtResults = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtResults.Rows.Count == 0)
                {
                    return 0;
                }
                sFarvardinEstehghag = dtResults.Rows[0][0].ToString();
                sOrdibeheshtEstehghag = dtResults.Rows[0][1].ToString();
                sKhordadEstehghag = dtResults.Rows[0][2].ToString();
                sTirEstehghag = dtResults.Rows[0][3].ToString();
                sMordadEstehghag = dtResults.Rows[0][4].ToString();
                // Column 5 chooses the scaling branch in the loop, and column 6 is the divisor
                // applied to PrsHadde, read as 0 when NULL.
                isalType = (double)dtResults.Rows[0][5];
                dCurTashil = ((dtResults.Rows[0][6] == DBNull.Value) ? 0 : ((double)dtResults.Rows[0][6]));
                // Columns 7 to 18 hold twelve Nesbat values and columns 19 to 30 twelve PrsHadde
                // values, one per Shamsi month in order, with NULL read as 0.
                for (int i = 7; i < 19; i++)
                {
                    lstNesbat.Add((dtResults.Rows[0][i] == DBNull.Value) ? 0 : ((double)dtResults.Rows[0][i]));
                }
                for (int j = 19; j < 31; j++)
                {
                    lstPrsHadde.Add((dtResults.Rows[0][j] == DBNull.Value) ? 0 : ((double)dtResults.Rows[0][j]));
                }

                sMorMojazType = dtResults.Rows[0][31].ToString();
                // Column 33 is CalcType; a value of 1.0 makes the loop subtract factor subtype 4
                // from the factor day count.
                dCalcType = (double)dtResults.Rows[0][33];
            }

            double iSaatePrsHadde = 0.0;
            double iSaatePrsNesbat = 0.0;
            double dYearRatio = 1.0;
            int nRoozId = GetFactorIdFromTypeSubType(connection, 3, 2);
            // A zero divisor falls back to 7.33, so the PrsHadde division below never divides by
            // zero.
            if (dCurTashil == 0)
            {
                dCurTashil = 7.33;
            }
            double iMonthRatio = 0.0;
            double dSum = 0.0;
            double dMonthRooz = 0.0;
            double sAbsDay = 30;
            double dRooz = 0.0;
            // k runs from 0 to iMMonth − 1, which covers months 1 through date's month; since a
            // Shamsi month is at most 12, k stays inside the twelve-entry lists.
            for (int k = 0; k < iMMonth; k++)
            {
                iSaatePrsNesbat = lstNesbat[k];
                iSaatePrsHadde = lstPrsHadde[k];
                int iM = k + 1;
                string PersMon = ((iM < 10) ? ("0" + iM) : $"{iM}");
                DateTime day2 = ShamsiToMiladi($"{yearText}-{PersMon}-01");
                // The EType is checked on the first day of each month. "0" means GetPrsOrgInfo
                // found no row or an empty EType for that day, and the month then contributes
                // nothing.
                string strETypeCode = GetPrsEType(connection, nPrsId, day2);
                if (strETypeCode == "0")
                {
                    iSaatePrsNesbat = 0.0;
                    iSaatePrsHadde = 0.0;
                }
                // Division binds tighter, so only PrsHadde is divided. Example: Nesbat 2.5 and
                // PrsHadde 3.665 with divisor 7.33 give 2.5 + 0.5 = 3.0 for the month.
                iMonthRatio = iSaatePrsNesbat + iSaatePrsHadde / dCurTashil;
                int iM2 = k + 1;
                string PersMon2 = ((iM2 < 10) ? ("0" + iM2) : $"{iM2}");
                DateTime day = ShamsiToMiladi($"{yearText}-{PersMon2}-01");
                // GetRooz returns 0 when no calendar row exists, and both branches then skip
                // rescaling for this month.
                dMonthRooz = GetRooz(connection, strEType, day);
                if (isalType == 1.0)
                {
                    // With sDate equal to eDate, only work records dated exactly on the month's
                    // first day are summed, and the sum is 0 when there are none. Example: 15 over
                    // 30 calendar days gives 0.5, so a 3.0 month adds 1.5; with CalcType 1,
                    // subtype 4 is subtracted first, so (15 − 3) / 30 = 0.4.
                    GetSumFactorValue(connection, nPrsId, nRoozId, day, day, bKarkard: true, bBackPay: false, out sAbsDay);
                    if (dMonthRooz > 0.0)
                    {
                        dYearRatio = sAbsDay / dMonthRooz;
                        if (dCalcType == 1.0)
                        {
                            int nSaat2 = GetFactorIdFromTypeSubType(connection, 3, 4);
                            GetSumFactorValue(connection, nPrsId, nSaat2, day, day, bKarkard: true, bBackPay: false, out dRooz);
                            dYearRatio = (sAbsDay - dRooz) / dMonthRooz;
                        }
                        iMonthRatio *= dYearRatio;
                    }
                }
                else
                {
                    if (dCalcType == 1.0 && dMonthRooz > 0.0)
                    {
                        int nSaat = GetFactorIdFromTypeSubType(connection, 3, 4);
                        dYearRatio = (dMonthRooz - dRooz) / dMonthRooz;
                    }
                    iMonthRatio *= dYearRatio;
                }
                dSum += iMonthRatio;
            }

            // Rounds the yearly total to at most two decimals.
            return double.Parse(dSum.ToString("0.##"));
        }

        /// <summary>
        /// Reads the __PayCalendar__ row for the EType and the year of date, keyed by 1 Farvardin
        /// written as a Gregorian yyyy-MM-dd string. It then picks that month's column at 5 + (m −
        /// 1) × 3, so month 1 is column 5 and month 4 is column 14. Returns 0 when no row exists.
        /// </summary>
        private static double GetRooz(SqlConnection connection, string strEmpType, DateTime date)
        {
            double nRooz = 0;
            int nMonth = GetMonthNumber(date);
            date = PayFormatDate(date, PAY_DATE_TYPE.PAY_DATE_YEAR);
            // The placeholders are replaced as plain text, and @pDate already sits inside quotes,
            // so the inserted date becomes a SQL string literal.
            string strSql = "SELECT * FROM [__PayCalendar__] WHERE ETypeCode=@pEmpType AND CYear='@pDate'";
            strSql = strSql.Replace("@pEmpType", strEmpType);
            strSql = strSql.Replace("@pDate", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            using (DataTable dtCalendar = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtCalendar.Rows.Count > 0)
                {
                    nRooz = (int)dtCalendar.Rows[0][5 + (nMonth - 1) * 3];
                }
            }
            return nRooz;
        }

        /// <summary>
        /// Opening leave balance for date's Shamsi year. It is 0 when there is no row or the
        /// value is NULL.
        /// </summary>
        private static double GetPrsInitMorMandeh(SqlConnection connection, int nPrsId, DateTime date)
        {
            string strCurrDate = MiladiToShamsi(date);
            string currYearText = strCurrDate.Substring(0, 4);
            string strQuery = string.Format("SELECT  MandehValue   FROM\t[__MorMandeh__] WHERE PrsId = {0}  AND  MandehYear = {1}", nPrsId, currYearText);

            double dMorMandeh = 0;
            using (DataTable dtResult = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtResult.Rows.Count > 0 && dtResult.Rows[0][0] != DBNull.Value)
                {
                    dMorMandeh = (double)dtResult.Rows[0][0];
                }
            }
            return dMorMandeh;
        }

        /// <summary>
        /// Returns 0 when there is no setting row or the value is NULL, and GetPrsMorItems reads 0
        /// as no cap.
        /// </summary>
        private static double GetMSSaghfEnteghal(SqlConnection connection, string strETypeCode, DateTime date)
        {
            double nSaghf = 0;
            string strCurrDate = MiladiToShamsi(date);
            string currYearText = strCurrDate.Substring(0, 4);
            string strQuery = "SELECT   SaghfEnteghal       FROM\t[__MorSetting__]  WHERE [__MorSetting__].EType= " + strETypeCode + " AND  MYear = " + currYearText;
            using (DataTable dtResult = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtResult.Rows.Count > 0 && dtResult.Rows[0][0] != DBNull.Value)
                {
                    nSaghf = (double)dtResult.Rows[0][0];
                }
            }
            return nSaghf;
        }

        /// <summary>
        /// Works like the work-record mode of GetSumFactorValue, but reads each FactorValue as
        /// hours.minutes: 2.30 becomes 2 + 30/60 = 2.5 hours, with the minute part rounded to two
        /// decimals. It always returns true, and the sum is 0 when nothing matches.
        /// </summary>
        private static bool GetSumFactorValueForMorakhasi(SqlConnection connection, int nPrsId, int nFactorId, DateTime sDate, DateTime eDate, out double sum)
        {
            sum = 0.0;
            string strSql = "SELECT SUM(FLOOR(FactorValue)+ ROUND((((FactorValue - FLOOR(FactorValue))) * 100) / 60, 2) ) FROM __PayEmpKarkardDetails__ WHERE((EmpKarkardCode IN (SELECT Code FROM[__PayEmpKarkard__] WHERE  KarkardDate >= @pSDate AND  KarkardDate <= @pEDate AND PrsId = @pPrsId) ) AND FactorId = @pFactorId )";
            strSql = strSql.Replace("@pPrsId", nPrsId.ToString());
            strSql = strSql.Replace("@pFactorId", nFactorId.ToString());
            // These dates are quoted here because this template has no quotes around its
            // placeholders, unlike the templates in GetSumFactorValue.
            strSql = strSql.Replace("@pSDate", "'" + sDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
            strSql = strSql.Replace("@pEDate", "'" + eDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
            using (DataTable dtFactorValue = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtFactorValue.Rows.Count > 0 && dtFactorValue.Rows[0][0] != DBNull.Value)
                {
                    sum = (double)dtFactorValue.Rows[0][0];
                }
            }
            return true;
        }

        /// <summary>
        /// Adds up recorded leave in days from the start of the month, or from 1 Farvardin when
        /// bIsMonth is false, to the last day of date's month.
        /// </summary>
        private static double GetPrsMorMojavvez(SqlConnection connection,
                                                int nPrsId,
                                                DateTime date,
                                                bool bIsMonth = true)
        {
            double dMojavvezRooz = 0.0;
            double dMojavvezSaat = 0.0;
            DateTime sDate, eDate;
            // eDate is the last Shamsi day of date's month, so leave recorded later in that same
            // month is still counted.
            eDate = GetMonthLastDayDate(date);
            sDate = PayFormatDate(date, PAY_DATE_TYPE.PAY_DATE_MONTH);
            if (!bIsMonth)
            {
                string strCurrDate = MiladiToShamsi(sDate);
                string currYearText = strCurrDate.Substring(0, 4);
                sDate = ShamsiToMiladi(currYearText + "-" + "01" + "-" + "01");
            }
            // Both ends of the MojavvezDate range are inclusive, and a SUM over no rows comes back
            // as NULL, which is read as 0.
            string strSql = string.Format("SELECT  SUM( TedadRooz ),   SUM( TedadSaat ) FROM\t[__MorMojavvez__]  WHERE\t   PrsId = {0}",
                                                                                      nPrsId) + " AND  MojavvezDate <= '" + eDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'" + " AND  MojavvezDate >= '" + sDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            using (DataTable dtData = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtData.Rows.Count > 0)
                {
                    dMojavvezRooz = ((dtData.Rows[0][0] == DBNull.Value) ? 0 : ((double)dtData.Rows[0][0]));
                    dMojavvezSaat = ((dtData.Rows[0][1] == DBNull.Value) ? 0 : ((double)dtData.Rows[0][1]));
                }
            }
            // Uses the employee's ratio at date, falling back to 7.33 only when the stored value
            // is 0. Example: 5 days and 12 hours at ratio 8 give 6.5.
            double multiplier = GetMSPrsNesbatRoozToSaat(connection, nPrsId, date);
            if (multiplier == 0)
            {
                multiplier = 7.33;
            }
            dMojavvezRooz = dMojavvezRooz + dMojavvezSaat / multiplier;
            string strEType = GetPrsEType(connection, nPrsId, date);
            // A MaxSaat of 0, or a missing setting row, turns off the per-date adjustment below.
            double dMSMaxSaat = GetMSMaxSaat(connection, strEType, date);
            using (DataTable dtSaat = GetPrsMorRoozSaat(connection, nPrsId, sDate, eDate))
            {
                int iSaatCount = dtSaat.Rows.Count;
                double dTempSaat = 0.0;
                if (dMSMaxSaat != 0)
                {
                    // For each date whose summed hours of the filtered MorType exceed MaxSaat,
                    // that date's hours in days are taken off and one whole day is added. Example:
                    // ratio 8, MaxSaat 4 and a date with 6 hours give 1 − 0.75, adding 0.25, so
                    // the 0.75 counted above becomes 1.0.
                    for (int i = 0; i < iSaatCount; i++)
                    {
                        dTempSaat = (double)dtSaat.Rows[i][0];
                        if (dTempSaat > dMSMaxSaat)
                        {
                            dTempSaat /= multiplier;
                            dMojavvezRooz += 1.0;
                            dMojavvezRooz -= dTempSaat;
                        }
                    }
                }

            }
            // Rounds the day total to at most two decimals.
            return double.Parse(dMojavvezRooz.ToString("0.##"));
        }

        /// <summary>
        /// Returns one row per MojavvezDate in the inclusive range, holding that date's summed
        /// nonzero TedadSaat for a single MorType; the caller owns the table and disposes it.
        /// </summary>
        private static DataTable GetPrsMorRoozSaat(SqlConnection connection, int nPrsId, DateTime sDate, DateTime eDate)
        {
            string strSql = "SELECT     SUM(TedadSaat)   FROM         __MorMojavvez__    WHERE     (TedadSaat <> 0)  AND (PrsId = @pPrsId ) AND ( MojavvezDate >= @pSDate  ) AND ( MojavvezDate <= @pEDate )   AND ( MorType = 'استحقاقي ساعتي' )  GROUP BY MojavvezDate ";
            strSql = strSql.Replace("@pPrsId", nPrsId.ToString());
            strSql = strSql.Replace("@pSDate", "'" + sDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
            strSql = strSql.Replace("@pEDate", "'" + eDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
            return DbUtils.GetQueryResults(connection, strSql);
        }

        /// <summary>
        /// Returns 0 when no setting row exists, and GetPrsMorMojavvez reads 0 as no per-date
        /// limit.
        /// </summary>
        private static double GetMSMaxSaat(SqlConnection connection, string strETypeCode, DateTime date)
        {
            string strCurrDate = MiladiToShamsi(date);
            string currYearText = strCurrDate.Substring(0, 4);
            string strQuery = "SELECT  MaxSaat    FROM   [__MorSetting__]  WHERE [__MorSetting__].EType= " + strETypeCode + " AND  MYear = " + currYearText;
            using (DataTable dtResult = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtResult.Rows.Count > 0)
                {
                    return (double)dtResult.Rows[0][0];
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds the Shamsi date for the last day of date's month. The day count is always two
        /// digits, 29–31.
        /// </summary>
        private static DateTime GetMonthLastDayDate(DateTime date)
        {
            // Keeps the yyyy-MM- prefix of date and appends the month's length. Example: a date in
            // month 3 gives day 31 of month 3, and a date in month 12 of a non-leap year gives day
            // 29.
            int nDayCount = GetDayPerMonth(date);
            string strCurrDate = MiladiToShamsi(date);
            strCurrDate = strCurrDate.Substring(0, 8);
            strCurrDate += nDayCount.ToString();
            return ShamsiToMiladi(strCurrDate);
        }

        private static int GetDayPerMonth(DateTime date)
        {
            string strCurrDate = MiladiToShamsi(date);

            string padDate = strCurrDate.PadRight(5);
            if (padDate == "12-30")
            {
                return 30;
            }

            int nMonth = GetMonthNumber(date);
            nMonth -= 1;
            // Index 11 is Shamsi month 12, the only month whose length depends on the leap year.
            if (nMonth == 11)
            {
                return IsLeapYear(date) ? 30 : 29;
            }

            // Shamsi months 1 to 6 have 31 days and months 7 to 11 have 30; month 12 is handled
            // above.
            int[] months = new int[12] { 31, 31, 31, 31, 31, 31, 30, 30, 30, 30, 30, 29 };
            if (nMonth >= 0 && nMonth < 12)
            {
                return months[nMonth];
            }
            return months[0];
        }

        /// <summary>
        /// Tests the Shamsi year that varDate falls in.
        /// </summary>
        private static bool IsLeapYear(DateTime varDate)
        {
            PersianCalendar objPC = new PersianCalendar();
            return objPC.IsLeapYear(objPC.GetYear(varDate));
        }

        /// <summary>
        /// Parses the two-digit month from the fixed-layout Shamsi string, giving 1 to 12.
        /// </summary>
        private static int GetMonthNumber(DateTime date)
        {
            string strCurrDate = MiladiToShamsi(date);
            string currMonthText = strCurrDate.Substring(5, 2);
            return int.Parse(currMonthText);
        }

        /// <summary>
        /// Sums FactorValue for one factor across detail rows whose header row belongs to nPrsId
        /// and falls in the inclusive date range. bKarkard selects the work-record tables and takes
        /// precedence; otherwise bBackPay chooses between the pay tables and the back-pay tables.
        /// The sum is 0 when nothing matches.
        /// </summary>
        private static bool GetSumFactorValue(SqlConnection connection, int nPrsId, int nFactorId, DateTime sDate, DateTime eDate, bool bKarkard, bool bBackPay, out double sum)
        {
            sum = 0.0;
            // A 0 id, which GetFactorIdFromTypeSubType returns for an unknown factor, skips the
            // query and leaves the sum at 0; the callers here only read the out value.
            if (nPrsId == 0 || nFactorId == 0)
            {
                return false;
            }
            string strSql = "";
            if (bKarkard)
            {
                strSql = "SELECT SUM(FactorValue) FROM __PayEmpKarkardDetails__ WHERE( ( EmpKarkardCode IN ( SELECT Code FROM [__PayEmpKarkard__] WHERE  KarkardDate>='@pSDate' AND  KarkardDate<='@pEDate' AND PrsId=@pPrsId ) ) AND FactorId=@pFactorId )";
            }
            else if (!bBackPay)
            {
                strSql = "SELECT SUM(FactorValue) FROM __PayEmpPayDetails__ WHERE( ( EmpPayCode IN ( SELECT Code FROM [__PayEmpPay__] WHERE  PayDate>='@pSDate' AND  PayDate<='@pEDate' AND PrsId=@pPrsId ) ) AND FactorId=@pFactorId )";
            }
            else if (bBackPay)
            {
                strSql = "SELECT SUM(FactorValue) FROM __PayEmpBackPayDetails__ WHERE( ( EmpPayCode IN ( SELECT Code FROM [__PayEmpBackPay__] WHERE  BackPayCalcDate>='@pSDate' AND  BackPayCalcDate<='@pEDate' AND PrsId=@pPrsId ) ) AND FactorId=@pFactorId )";
            }
            strSql = strSql.Replace("@pPrsId", nPrsId.ToString());
            strSql = strSql.Replace("@pFactorId", nFactorId.ToString());
            // The templates already quote the date placeholders, so only the bare yyyy-MM-dd text
            // is inserted.
            strSql = strSql.Replace("@pSDate", sDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            strSql = strSql.Replace("@pEDate", eDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            using (DataTable dtFactorValue = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtFactorValue.Rows.Count > 0 && dtFactorValue.Rows[0][0] != DBNull.Value)
                {
                    sum = ((dtFactorValue.Rows[0][0] == DBNull.Value) ? 0.0 : ((double)dtFactorValue.Rows[0][0]));
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when there is no row or the value is NULL. The value is unboxed as int, so the
        /// column must be an int column, and it is then widened to double for the mode checks in
        /// GetPrsMorItems.
        /// </summary>
        private static double GetMSMojavvezCalc(SqlConnection connection, string strETypeCode, DateTime date)
        {
            string strCurrDate = MiladiToShamsi(date);
            string currYearText = strCurrDate.Substring(0, 4);
            string strQuery = "SELECT  CalcMojavvez   FROM\t[__MorSetting__] WHERE [__MorSetting__].EType = " + strETypeCode + " AND  MYear = " + currYearText;
            using (DataTable dtResult = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtResult.Rows.Count > 0)
                {
                    return (dtResult.Rows[0]["CalcMojavvez"] == DBNull.Value) ? 0 : ((int)dtResult.Rows[0]["CalcMojavvez"]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the __PayFactors__ Id that matches both FactorType and FSubType, or 0 when no
        /// value comes back.
        /// </summary>
        private static int GetFactorIdFromTypeSubType(SqlConnection connection, int nType, int nSType)
        {
            object objValue = DbUtils.GetColumnFromColumn(connection, "__PayFactors__", "Id", new string[2] { "FactorType", "FSubType" }, new object[2] { nType, nSType });
            if (objValue == null)
            {
                return 0;
            }
            return int.Parse(objValue.ToString());
        }

        /// <summary>
        /// Reads the single balance row for nPrsId and nYear, rounded to two decimals, or 0 when
        /// GetColumnFromColumn returns null.
        /// </summary>
        private static double GetCurMorMandeh(SqlConnection connection, int nPrsId, int nYear)
        {
            object objValue = DbUtils.GetColumnFromColumn(connection, "__MorMandeh__", "MandehValue", new string[2] { "PrsId", "MandehYear" }, new object[2] { nPrsId, nYear });
            if (objValue != null)
            {
                return double.Parse(((double)objValue).ToString("0.##"));
            }
            return 0.0;
        }

        /// <summary>
        /// COALESCE turns an empty match into 0, so the query always yields one non-NULL value.
        /// Example: balances of 4 and 6.5 in two earlier years give 10.5.
        /// </summary>
        private static double GetMorMandehSum(SqlConnection connection, int nPrsId, int nYear)
        {
            string strSql = "SELECT  COALESCE( SUM( MandehValue), 0) " + Environment.NewLine + "FROM [__MorMandeh__] " + Environment.NewLine + string.Format("WHERE  PrsId = {0}  AND MandehYear < {1} {2}", nPrsId, nYear, Environment.NewLine);
            using (DataTable dtResults = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtResults.Rows.Count > 0)
                {
                    double dValue = (double)dtResults.Rows[0][0];
                    return double.Parse(dValue.ToString("0.##"));
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Sums TedadRooz plus TedadSaat / dNesbat over __PayEmpKarkardCardex__ rows whose SabtDate
        /// lies in the inclusive range. Example at ratio 8: a row of 1 day and 4 hours plus a row
        /// of 2 days give 1.5 + 2 = 3.5.
        /// </summary>
        private static double GetMorKarkardSum(SqlConnection connection, int nPrsId, DateTime sDate, DateTime eDate, double dNesbat)
        {
            string strSDateArg = sDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string strEDateArg = eDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The ratio is formatted with the invariant culture, so the SQL always gets a dot
            // decimal separator.
            string strSql = string.Format(CultureInfo.InvariantCulture, "SELECT COALESCE( SUM(TedadRooz+TedadSaat/ {0}), 0) {1}", dNesbat, Environment.NewLine) + "FROM [__PayEmpKarkardCardex__] " + Environment.NewLine + string.Format("WHERE  PrsId = {0}  AND (SabtDate >='{1}' {2}", nPrsId, strSDateArg, Environment.NewLine) + "AND  SabtDate <='" + strEDateArg + "')";
            using (DataTable dtResults = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtResults.Rows.Count > 0)
                {
                    double dValue = (double)dtResults.Rows[0][0];
                    return double.Parse(dValue.ToString("0.##"));
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Uses the same formula as GetMorKarkardSum, but over __MorMojavvez__ filtered by
        /// MojavvezDate, again with the ratio written in the invariant culture.
        /// </summary>
        private static double GetMorMojavvezSum(SqlConnection connection, int nPrsId, DateTime sDate, DateTime eDate, double dNesbat)
        {
            string strSDateArg = sDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string strEDateArg = eDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string strSql = string.Format(CultureInfo.InvariantCulture, "SELECT COALESCE( SUM(TedadRooz+TedadSaat/ {0}), 0) {1}", dNesbat, Environment.NewLine) + "FROM [__MorMojavvez__] " + Environment.NewLine + string.Format("WHERE  PrsId = {0}  AND (MojavvezDate >='{1}' {2}", nPrsId, strSDateArg, Environment.NewLine) + "AND  MojavvezDate <='" + strEDateArg + "')";
            using (DataTable dtResults = DbUtils.GetQueryResults(connection, strSql))
            {
                if (dtResults.Rows.Count > 0)
                {
                    double dValue = (double)dtResults.Rows[0][0];
                    return double.Parse(dValue.ToString("0.##"));
                }
            }
            return 0.0;
        }

        /// <summary>
        /// The EType in force at date is resolved first, so a change of employment type also
        /// changes the ratio, and the code "0" is looked up like any other.
        /// </summary>
        private static double GetMSPrsNesbatRoozToSaat(SqlConnection connection,
                                                       int nPrsId,
                                                       DateTime date)
        {
            string strEType = GetPrsEType(connection, nPrsId, date);
            return GetMSNesbatRoozToSaat(connection, strEType, date);
        }

        /// <summary>
        /// Gives "0" when there is no row or the EType column is empty.
        /// </summary>
        private static string GetPrsEType(SqlConnection connection,
                                          int nPrsId,
                                          DateTime dtDate)
        {
            var row = GetPrsOrgInfo(connection, nPrsId, dtDate);
            if (row == null)
            {
                return "0";
            }
            // Index 5 is the EType column in GetPrsOrgInfo's select list, so reordering that list
            // breaks this lookup.
            string strEType = row[5].ToString();
            if (strEType == "")
            {
                return "0";
            }
            return strEType;
        }

        /// <summary>
        /// Takes the first row of a join of __Personnel__, __PayEmpHokm__ and the table-valued
        /// function __PrsEHokmMinQueryI__ called with date. The join keeps the __PayEmpHokm__ rows
        /// whose PrsId and EjraDate match the function's MPrsId and MEjraDate. Returns null when
        /// nothing matches; columns come back in select order and are read by index.
        /// </summary>
        private static DataRow GetPrsOrgInfo(SqlConnection connection, int nPrsId, DateTime date)
        {
            string strSqlDate = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string strQuery = "SELECT " + Environment.NewLine + "[__PayEmpHokm__].Vahed, " + Environment.NewLine + "[__PayEmpHokm__].Post, " + Environment.NewLine + "[__PayEmpHokm__].Job, " + Environment.NewLine + "(SELECT Name FROM[__PayEmpLoc__] WHERE Code =[__PayEmpHokm__].EmpLoc), " + Environment.NewLine + "[__PayEmpHokm__].CCenter," + Environment.NewLine + "[__PayEmpHokm__].EType, " + Environment.NewLine + "[__PayEmpHokm__].EShift, " + Environment.NewLine + "[__PayEmpHokm__].BankAcc, " + Environment.NewLine + "(SELECT Name FROM[__PayLoc__] WHERE Code =[__PayEmpHokm__].PayLocation), " + Environment.NewLine + "[__PayEmpHokm__].PayGroup," + Environment.NewLine + "[__PayEmpHokm__].PayBase, " + Environment.NewLine + "[__PayEmpHokm__].BimehShomareh, " + Environment.NewLine + "[__PayEmpHokm__].ShenasKar, " + Environment.NewLine + "[__PayEmpHokm__].LRes1," + Environment.NewLine + "[__PayEmpHokm__].LRes2," + Environment.NewLine + "[__PayEmpHokm__].LRes3," + Environment.NewLine + "[__PayEmpHokm__].LRes4," + Environment.NewLine + "[__PayEmpHokm__].LRes5," + Environment.NewLine + "[__PayEmpHokm__].LRes6," + Environment.NewLine + "[__PayEmpHokm__].LRes7," + Environment.NewLine + "[__PayEmpHokm__].EmpAccId, " + Environment.NewLine + "(SELECT EmpLocNo   FROM[__PayEmpLoc__] WHERE Code =[__PayEmpHokm__].EmpLoc),    " + Environment.NewLine + "[__PayEmpHokm__].LRes8," + Environment.NewLine + "[__PayEmpHokm__].LRes9," + Environment.NewLine + "[__PayEmpHokm__].LRes10," + Environment.NewLine + "[__PayEmpHokm__].TRes1," + Environment.NewLine + "[__PayEmpHokm__].TRes2," + Environment.NewLine + "[__PayEmpHokm__].TRes3," + Environment.NewLine + "[__PayEmpHokm__].TRes4," + Environment.NewLine + "[__PayEmpHokm__].TRes5," + Environment.NewLine + "[__PayEmpHokm__].TRes6,  " + Environment.NewLine + "(SELECT NameOfHoze   FROM[__PayTaxLoc__] WHERE[__PayTaxLoc__].Id=[__PayEmpHokm__].TaxLocId ),    " + Environment.NewLine + "[__PayEmpHokm__].DetCode, " + Environment.NewLine + "[__PayEmpHokm__].FAccId ," + Environment.NewLine + "[__Personnel__].NationalCode  " + Environment.NewLine + "FROM[__Personnel__],[__PayEmpHokm__],__PrsEHokmMinQueryI__('" + strSqlDate + "' ) " + Environment.NewLine + $"WHERE(( [__Personnel__].Id<>0  AND[__Personnel__].Id= {nPrsId} AND {Environment.NewLine}" + "([__Personnel__].Id=[__PayEmpHokm__].PrsId) AND " + Environment.NewLine + "([__PayEmpHokm__].PrsId=[__PrsEHokmMinQueryI__].MPrsId) AND " + Environment.NewLine + "([__PayEmpHokm__].EjraDate=[__PrsEHokmMinQueryI__].MEjraDate) ) )";
            using (DataTable dtPrsInfo = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtPrsInfo.Rows.Count > 0)
                {
                    return dtPrsInfo.Rows[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Defaults to 8 when no setting row exists or the value is NULL.
        /// </summary>
        private static double GetMSNesbatRoozToSaat(SqlConnection connection, string strETypeCode, DateTime date)
        {
            double nPrsNesbat = 8;
            string strCurrDate = MiladiToShamsi(date);
            string currYearText = strCurrDate.Substring(0, 4);
            string strQuery = "SELECT  Nesbat  FROM\t[__MorSetting__]  WHERE [__MorSetting__].EType= " + strETypeCode + " AND  MYear = " + currYearText;
            using (DataTable dtResult = DbUtils.GetQueryResults(connection, strQuery))
            {
                if (dtResult.Rows.Count > 0 && dtResult.Rows[0][0] != DBNull.Value)
                {
                    nPrsNesbat = (double)dtResult.Rows[0][0];
                }
            }
            return nPrsNesbat;
        }

        /// <summary>
        /// Pads month and day to two digits, so callers can slice the result at fixed positions:
        /// the year at 0 to 3, the month at 5 to 6 and the day at 8 to 9.
        /// </summary>
        private static string MiladiToShamsi(DateTime dtDate)
        {
            PersianCalendar objPC = new PersianCalendar();
            string year = objPC.GetYear(dtDate).ToString();
            string month = objPC.GetMonth(dtDate).ToString();
            if (month.Length < 2)
            {
                month = "0" + month;
            }
            string day = objPC.GetDayOfMonth(dtDate).ToString();
            if (day.Length < 2)
            {
                day = "0" + day;
            }
            return (year + "-" + month + "-" + day);
        }

        /// <summary>
        /// Reads year, month and day at fixed positions, so the input must be yyyy-MM-dd with a
        /// two-digit month and day. PersianCalendar.ToDateTime throws when the day lies past the
        /// end of its month.
        /// </summary>
        private static DateTime ShamsiToMiladi(string strDate)
        {
            PersianCalendar objDate = new PersianCalendar();
            return
            objDate.ToDateTime((int.Parse(strDate.Substring(0, 4))),
                                (int.Parse(strDate.Substring(5, 2))),
                                (int.Parse(strDate.Substring(8, 2))), 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Only PAY_DATE_YEAR moves the date, to 1 Farvardin of the same Shamsi year; any other
        /// type returns the same calendar day at midnight, because the Shamsi string carries no
        /// time.
        /// </summary>
        private static DateTime PayFormatDate(DateTime dtDate, PAY_DATE_TYPE payDateType)
        {
            string strDate = MiladiToShamsi(dtDate);
            if (payDateType == PAY_DATE_TYPE.PAY_DATE_YEAR)
            {
                strDate = strDate.Substring(0, 4) + "-01-01";
            }
            return ShamsiToMiladi(strDate);
        }

        /// <summary>
        /// Holds the figures GetPrsMorItems builds and hands to Compute.
        /// </summary>
        private class PrsMorItems
        {
            public double Estehghagh { get; set; }
            public double Bazkharid { get; set; }
            public double Mojaz { get; set; }
            public double Mojavvez { get; set; }
            public double MorMandeh { get; set; }
        }
    }
}
