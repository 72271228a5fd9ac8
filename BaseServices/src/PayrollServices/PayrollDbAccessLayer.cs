/*
 * Reads payroll records for one person and prints their pay stubs and pay orders, running SQL
 * against a workspace database whose name comes from configuration. Each public method takes a
 * fresh connection from PayrollConnection, disposes it when done, and passes it to a private
 * helper that does the querying. Errors never propagate: they are caught and returned through an
 * out string as the exception text, a "403" marker or a Persian message, with null or 0 as the
 * result. The print methods check rights and find the pay dates first, and only after the
 * connection is closed do they ask the print service for the default report variant and render it.
 */
using BaseServices;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Identity.UI.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MinoTo;
namespace PayrollServices
{
    public partial class PayrollDbAccessLayer : WSDataAccessLayer, Services.IPayrollDbAccessLayer
    {
        /// <summary>
        /// Passes the shared services to the base layer and keeps the system data access layer for
        /// this class.
        /// </summary>
        public PayrollDbAccessLayer(IConfiguration configuration,
            BaseServices.ICodepageConvertor codepageConvertor,
            BaseServices.IImgDataAccessLayer imgDataAccessLayer,
            BaseServices.ILanlafenPrint lanlafenPrint,
            IEmailSender emailSender,
            ISysDataAccessLayer sysDataAccessLayer)
            : base(configuration, codepageConvertor, imgDataAccessLayer, lanlafenPrint, emailSender)
        {
            _sysDataAccessLayer = sysDataAccessLayer;
        }
        /// <summary>
        /// Builds a new, unopened connection on every access from the "SysConnection" string, with
        /// the database swapped for Workspace, so callers own and must dispose it.
        /// </summary>
        private SqlConnection PayrollConnection
        {
            get
            {
                // Only InitialCatalog is replaced, so server, credentials and other settings come
                // from SysConnection unchanged.
                SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder(_configService.GetConnectionString("SysConnection"));
                connStringBuilder.InitialCatalog = Workspace;
                return new SqlConnection(connStringBuilder.ToString());
            }
        }

        public string Workspace
        {
            get
            {
                // Read from the "Payroll" section on each call, so a configuration reload takes
                // effect at once; null if the key is absent.
                return _configService.GetSection("Payroll").GetValue<string>("Workspace");
            }
        }
        /// <summary>
        /// Finds the workspace row whose MdbPath1 ends in the workspace name plus ".SPP", or -1
        /// when none matches; each read runs a fresh query.
        /// </summary>
        public int WorkspaceId
        {
            get
            {
                using (var connection = this.SysConnection)
                {
                    connection.Open();
                    // With Workspace "W1", a path ending in "W1.SPP" matches; TOP 1 picks a single
                    // row if several do.
                    using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT TOP 1 Id FROM __WorkSpace__ WHERE [MdbPath1] LIKE '%' + @workspace + '.SPP'", connection))
                    {
                        // A null workspace becomes "", so the pattern becomes '%.SPP' and matches
                        // any path with that ending.
                        adapter.SelectCommand.Parameters.AddWithValue("@workspace", this.Workspace ?? "");
                        using (DataTable dataTable = new DataTable())
                        {
                            adapter.Fill(dataTable);
                            if (dataTable.Rows.Count > 0)
                                return (int)dataTable.Rows[0]["Id"];
                        }
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns the rendered stub, or null with exceptionStr set when rights, lookup or printing
        /// fail; a negative code selects the record with the positive code and skips the back pay
        /// date lookup.
        /// </summary>
        public string PrintPayStub(int personnelId, int code, bool backPay, out string exceptionStr)
        {
            string persianPayDate = "";
            string persianBackPayDate = "";
            exceptionStr = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    // Rights are loaded once here and checked below for each stub kind.
                    var rights = _GetPersonnelRights(connection, out exceptionStr);
                    if (backPay && !rights.CanViewDelayedPayStub)
                    {
                        exceptionStr = "403";
                        return null;
                    }

                    // Back pay stubs read BackPayCalcDate from the back pay table and regular
                    // stubs read PayDate from the pay table, aliased to the same column.
                    string payDateCol = backPay ? "BackPayCalcDate" : "PayDate";
                    string payRecordTable = backPay ? "__PayEmpBackPay__" : "__PayEmpPay__";
                    // Both -5 and 5 query Code = 5; the sign is used again only at the back pay
                    // date step.
                    int actualCode = code < 0 ? -code : code;
                    string sqlText = $"SELECT [{payDateCol}] AS [PayDate] FROM {payRecordTable} WHERE PrsId = {personnelId} AND Code = {actualCode}";
                    DateTime? payDate = connection.QueryFirstOrDefault<DateTime?>(sqlText);
                    // No row for this person and code means the stub is not theirs, so a Persian
                    // message is returned instead of the report.
                    if (!payDate.HasValue)
                    {
                        exceptionStr = "فیش مربوط به پرسنل جاری نیست";
                        return null;
                    }

                    // Regular stubs need one more right, chosen by whether the pay date is listed
                    // as a daily pay day.
                    if (!backPay)
                    {
                        // Yields 1 when __PayDaily__ has a row whose DDate equals the stub's pay
                        // date, else 0, and that value maps onto PayStubType.
                        sqlText = $@"SELECT CASE WHEN EXISTS (SELECT * FROM __PayDaily__ WHERE DDate = [{payDateCol}]) THEN 1 ELSE 0 END AS [PayType] FROM {payRecordTable} WHERE PrsId = {personnelId} AND Code = {actualCode}";
                        MinoTo.PayStubType payType = connection.QueryFirstOrDefault<MinoTo.PayStubType>(sqlText);
                        if (payType == MinoTo.PayStubType.Daily)
                        {
                            if (!rights.CanViewDailyPayStub)
                            {
                                exceptionStr = "403";
                                return null;
                            }
                        }
                        else
                        {
                            if (!rights.CanViewNormalPayStub)
                            {
                                exceptionStr = "403";
                                return null;
                            }
                        }
                    }
                    var persianCalendar = new System.Globalization.PersianCalendar();
                    // Formats the pay date in the Persian calendar as a four-digit year, two-digit
                    // month and two-digit day separated by slashes.
                    persianPayDate = $"{persianCalendar.GetYear(payDate.Value):D4}/{persianCalendar.GetMonth(payDate.Value):D2}/{persianCalendar.GetDayOfMonth(payDate.Value):D2}";
                    // Starts equal to the pay date, so regular stubs and back pay stubs with a
                    // negative code send the same date twice.
                    persianBackPayDate = persianPayDate;
                    // Only a positive back pay code replaces the second date with BackPayDate;
                    // QueryFirst throws if that row has disappeared, which the catch turns into
                    // text.
                    if (backPay && code > 0)
                    {
                        sqlText = $"SELECT [BackPayDate] AS [PayDate] FROM {payRecordTable} WHERE PrsId = {personnelId} AND Code = {actualCode}";
                        var backPayDate = connection.QueryFirst<DateTime>(sqlText);
                        persianBackPayDate = $"{persianCalendar.GetYear(backPayDate):D4}/{persianCalendar.GetMonth(backPayDate):D2}/{persianCalendar.GetDayOfMonth(backPayDate):D2}";
                    }
                }
                catch (Exception ex)
                {
                    exceptionStr = ex.ToString();
                    return null;
                }
            }
            // The report takes four text parameters in this order: person id, back pay flag as "1"
            // or "0", pay date and back pay date.
            string[] paramTypes = new string[] { "TEXT", "TEXT", "TEXT", "TEXT" };
            string[] paramValues = new string[] { personnelId.ToString(), backPay ? "1" : "0", persianPayDate, persianBackPayDate };
            // The variant group differs between back pay and regular stubs and is passed both to
            // the variant lookup and to PrintReport.
            var variantGroupId = backPay ? 28 : 2;
            // Runs after the connection is disposed; any text left in exceptionStr by the rights
            // lookup is overwritten here.
            var report = _printService.GetDefaultReportVariantForGroup(variantGroupId, true, out exceptionStr);
            if (!string.IsNullOrEmpty(exceptionStr))
                return null;

            // The stored report is converted with fromTadbir before printing, and WorkspaceId is
            // read twice here, each read querying the system database.
            return _printService.PrintReport(MASTER_DBA_ID, WorkspaceId, GetCurrentAccessibleFPIdForUser(WorkspaceId, MASTER_DBA_ID), (int)SubSystems.PAYROLL_SYS, _codepageService.fromTadbir(report),
                paramTypes, paramValues, new string[0], new string[0], "",
                true, variantGroupId, out exceptionStr);
        }
        /// <summary>
        /// Prints a pay order (hokm) only if it is a salary order and the caller may see it;
        /// without the right to see all orders, only the person's newest salary order is allowed.
        /// </summary>
        public string PrintPayHokm(int personnelId, int hokmCode, out string exceptionStr)
        {
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    // QueryFirst throws when the person has no order with this code, and the catch
                    // returns the message as exceptionStr.
                    var hokmType = connection.QueryFirst<int>($"SELECT [HType] FROM [__PayHokm__] WHERE [PrsId] = {personnelId} AND [Code] = {hokmCode}");
                    var rights = _GetPersonnelRights(connection, out exceptionStr);
                    if (!rights.CanViewLastHokmHoghooghi)
                    {
                        exceptionStr = "403";
                        return null;
                    }
                    // Orders of any type other than Hoghough are refused with a Persian message,
                    // not "403".
                    if (hokmType != (int)PayHokmType.Hoghough)
                    {
                        exceptionStr = $"امکان مشاهده حکمهای غیر حقوق و مزایا وجود ندارد.";
                        return null;
                    }
                    if (!rights.CanViewAllHokmHoghooghi)
                    {
                        // Fetches only the newest salary order (start 0, one item) to compare its
                        // code; this call also records that order as the person's latest seen one.
                        var hokms = _GetPersonnelPayHokmList(connection, personnelId, (int)PayHokmType.Hoghough, 0, 1, out exceptionStr);
                        if (!string.IsNullOrEmpty(exceptionStr))
                            return null;
                        if (hokms == null || hokms.Length == 0)
                        {
                            exceptionStr = $"حکم متناظر یافت نشد.";
                            return null;
                        }
                        // An older order than the newest one is refused when the caller lacks the
                        // all-orders right.
                        if (hokms[0].Code != hokmCode)
                        {
                            exceptionStr = "403";
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    exceptionStr = ex.ToString();
                    return null;
                }
            }
            // The report takes the person id and order code as text, and uses variant group 21.
            string[] paramTypes = new string[] { "TEXT", "TEXT" };
            string[] paramValues = new string[] { personnelId.ToString(), hokmCode.ToString() };
            var variantGroupId = 21;
            var report = _printService.GetDefaultReportVariantForGroup(variantGroupId, true, out exceptionStr);
            if (!string.IsNullOrEmpty(exceptionStr))
                return null;

            return _printService.PrintReport(MASTER_DBA_ID, WorkspaceId, GetCurrentAccessibleFPIdForUser(WorkspaceId, MASTER_DBA_ID), (int)SubSystems.PAYROLL_SYS, _codepageService.fromTadbir(report),
                paramTypes, paramValues, new string[0], new string[0], "",
                true, variantGroupId, out exceptionStr);
        }

        /// <summary>
        /// Opens a connection, delegates to _GetPersonnelInfo and turns an open failure into
        /// exception text with a null result.
        /// </summary>
        public MinoTo.PersonnelInfo GetPersonnelInfo(int PersonnelId, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {

                    connection.Open();
                    return _GetPersonnelInfo(connection, PersonnelId, out exception);

                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Builds the full personnel record with one main query, then fills the experience,
        /// education, family, course and body collections with one query each.
        /// </summary>
        private MinoTo.PersonnelInfo _GetPersonnelInfo(SqlConnection connection, int PersonnelId, out string exception)
        {
            exception = "";
            try
            {
                // Coded columns become display names by subqueries on __General__ or __PayGeo__;
                // __PrsOtherInfo__ values use its first row and fall back to '' when the person
                // has none.
                var querySql = "SELECT Id AS [Id], CAST(Code AS INT) AS [Code], [Name] AS [Name], [Family] AS [Family], " + Environment.NewLine +
                "[FatherName] AS [FatherName], [ShenasnamehNum] AS [ShenasnamehNum],[BirthDate]  AS [BirthDate], " + Environment.NewLine +
                "(SELECT Name FROM [__PayGeo__] WHERE Code=[__Personnel__].BirthLocation) AS [BirthLocation], " + Environment.NewLine +
                "(SELECT Name FROM [__PayGeo__] WHERE Code=[__Personnel__].RegLocation) AS [RegLocation], " + Environment.NewLine +
                "(SELECT Name FROM [__General__] WHERE Code=[__Personnel__].Nationality) AS [Nationality], " + Environment.NewLine +
                "(SELECT Name FROM [__General__] WHERE Code=[__Personnel__].Degree) AS [Degree], " + Environment.NewLine +
                "(SELECT Name FROM [__General__] WHERE Code=[__Personnel__].Sex) AS [Gender], " + Environment.NewLine +
                "(SELECT Name FROM [__General__] WHERE Code=[__Personnel__].Religion) AS [Religion], " + Environment.NewLine +
                "(SELECT Name FROM [__General__] WHERE Code=[__Personnel__].Married) AS [MarriageStatus], " + Environment.NewLine +
                "[NationalCode] AS [NationalCode], " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [Email] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS [Email], " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [ShenasnamehSerial] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS [ShenasnamehSerial], " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [PrsMobileNo] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS PrsMobileNo, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [PhoneNo] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS PhoneNo, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [FaxNo] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS FaxNo, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [PassNum] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS PassNum, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [DrvLicNum] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS DrvLicNum, " + Environment.NewLine +
                "(SELECT Name FROM[__General__] WHERE Code =COALESCE((SELECT TOP 1 [HouseCondition] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), -1)) AS HouseCondition, " + Environment.NewLine +
                "(SELECT Name FROM[__General__] WHERE Code =COALESCE((SELECT TOP 1 [LRes] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), -1)) AS Major, " + Environment.NewLine +
                "(SELECT Name FROM[__General__] WHERE Code =COALESCE((SELECT TOP 1 [NezamVazifeh] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), -1)) AS NezamVazifeh, " + Environment.NewLine +
                "(SELECT TOP 1 [NezamStart] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]) AS NezamStart, " + Environment.NewLine +
                "(SELECT TOP 1 [NezamEnd] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]) AS NezamEnd, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [PostAddress] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS PostAddress, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [PostCode] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS PostCode, " + Environment.NewLine +
                "COALESCE((SELECT TOP 1 [PrsCountry] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS PrsCountry, " + Environment.NewLine +
                 "COALESCE((SELECT TOP 1 [CardNo] FROM [__PrsOtherInfo__] WHERE [PrsId] = [__Personnel__].[Id]), '') AS CardNo " + Environment.NewLine +
                $" FROM [__Personnel__] WHERE [Id]  = {PersonnelId}";
                // QueryFirst throws when the id has no personnel row, so an unknown id returns
                // null with the exception text.
                var personnel = connection.QueryFirst<MinoTo.PersonnelInfo>(querySql);

                // Every text field read from the database passes through fromTadbir; a new text
                // column needs the same conversion here.
                personnel.Name = _codepageService.fromTadbir(personnel.Name);
                personnel.Family = _codepageService.fromTadbir(personnel.Family);
                personnel.FatherName = _codepageService.fromTadbir(personnel.FatherName);
                personnel.ShenasnamehNum = _codepageService.fromTadbir(personnel.ShenasnamehNum);
                personnel.BirthLocation = _codepageService.fromTadbir(personnel.BirthLocation);
                personnel.RegLocation = _codepageService.fromTadbir(personnel.RegLocation);
                personnel.Nationality = _codepageService.fromTadbir(personnel.Nationality);
                personnel.Degree = _codepageService.fromTadbir(personnel.Degree);
                personnel.Gender = _codepageService.fromTadbir(personnel.Gender);
                personnel.Religion = _codepageService.fromTadbir(personnel.Religion);
                personnel.MarriageStatus = _codepageService.fromTadbir(personnel.MarriageStatus);
                personnel.NationalCode = _codepageService.fromTadbir(personnel.NationalCode);
                personnel.ShenasnamehSerial = _codepageService.fromTadbir(personnel.ShenasnamehSerial);
                personnel.PrsMobileNo = _codepageService.fromTadbir(personnel.PrsMobileNo);
                personnel.PhoneNo = _codepageService.fromTadbir(personnel.PhoneNo);
                personnel.FaxNo = _codepageService.fromTadbir(personnel.FaxNo);
                personnel.PassNum = _codepageService.fromTadbir(personnel.PassNum);
                personnel.DrvLicNum = _codepageService.fromTadbir(personnel.DrvLicNum);
                personnel.HouseCondition = _codepageService.fromTadbir(personnel.HouseCondition);
                personnel.Major = _codepageService.fromTadbir(personnel.Major);
                personnel.NezamVazifeh = _codepageService.fromTadbir(personnel.NezamVazifeh);
                personnel.PostAddress = _codepageService.fromTadbir(personnel.PostAddress);
                personnel.PostCode = _codepageService.fromTadbir(personnel.PostCode);
                personnel.PrsCountry = _codepageService.fromTadbir(personnel.PrsCountry);
                personnel.CardNo = _codepageService.fromTadbir(personnel.CardNo);


                // Rows with Id 0 or below are excluded, and experiences come back oldest first by
                // StartDate.
                querySql = "SELECT * FROM __PrsExperience__ WHERE Id > 0 AND PrsId = " + PersonnelId + " ORDER BY StartDate";
                var experiences = new List<MinoTo.PrsExperience>(connection.Query<MinoTo.PrsExperience>(querySql));
                foreach (var experience in experiences)
                {
                    experience.JobLocName = _codepageService.fromTadbir(experience.JobLocName);
                    experience.LastPost = _codepageService.fromTadbir(experience.LastPost);
                    experience.ExpDesc = _codepageService.fromTadbir(experience.ExpDesc);
                }
                personnel.Experiences = experiences.ToArray();

                // Education degree, department, college and location are stored as codes and
                // resolved to names from __General__.
                querySql = $"SELECT Id, PrsId, (SELECT Name FROM [__General__] WHERE Code=[__PrsEducation__].Degree) AS [Degree]," +
                $"(SELECT Name FROM [__General__] WHERE Code=[__PrsEducation__].Department) AS [Department]," +
                $"(SELECT Name FROM [__General__] WHERE Code=[__PrsEducation__].CollegeName) AS [CollegeName]," +
                $"(SELECT Name FROM [__General__] WHERE Code=[__PrsEducation__].Location) AS [Location]," +
                $"StartDate, EndDate, EduDesc" + $" FROM __PrsEducation__ WHERE Id > 0 AND PrsId = {PersonnelId} ORDER BY StartDate";
                var educations = new List<MinoTo.PrsEducation>(connection.Query<MinoTo.PrsEducation>(querySql));
                foreach (var education in educations)
                {
                    education.CollegeName = _codepageService.fromTadbir(education.CollegeName);
                    education.Degree = _codepageService.fromTadbir(education.Degree);
                    education.Department = _codepageService.fromTadbir(education.Department);
                    education.EduDesc = _codepageService.fromTadbir(education.EduDesc);
                    education.Location = _codepageService.fromTadbir(education.Location);
                }
                personnel.Educations = educations.ToArray();

                // Family members keep insertion order by Id; Takafol, Aoulad and BirthDate are
                // copied without conversion.
                querySql = "SELECT Id, PrsId, Name, Family, " +
                $"(SELECT Name FROM [__General__] WHERE Code=[__PrsFamily__].Relation) AS [Relation]," +
                $"(SELECT Name FROM [__General__] WHERE Code=[__PrsFamily__].Sex) AS [Sex]," +
                $"(SELECT Name FROM [__General__] WHERE Code=[__PrsFamily__].Education) AS [Education]," +
                "Takafol,Aoulad,BirthDate, FDesc, Shenasnameh, NationalCod " + $" FROM __PrsFamily__ WHERE Id > 0 AND PrsId = {PersonnelId} ORDER BY Id";
                var familyMembers = new List<MinoTo.PrsFamily>(connection.Query<MinoTo.PrsFamily>(querySql));
                foreach (var familyMember in familyMembers)
                {
                    familyMember.Name = _codepageService.fromTadbir(familyMember.Name);
                    familyMember.Family = _codepageService.fromTadbir(familyMember.Family);
                    familyMember.Relation = _codepageService.fromTadbir(familyMember.Relation);
                    familyMember.Sex = _codepageService.fromTadbir(familyMember.Sex);
                    familyMember.Education = _codepageService.fromTadbir(familyMember.Education);
                    familyMember.FDesc = _codepageService.fromTadbir(familyMember.FDesc);
                    familyMember.Shenasnameh = _codepageService.fromTadbir(familyMember.Shenasnameh);
                    familyMember.NationalCod = _codepageService.fromTadbir(familyMember.NationalCod);
                }
                personnel.FamilyMembers = familyMembers.ToArray();

                // LRes is shown as a course-type label. Any value other than 1 or 2 falls into the
                // third label. The labels are Unicode already; only the stored fields pass through
                // codepage conversion below.
                querySql = "SELECT Id, PrsId, (SELECT Name FROM[__General__] WHERE Code =[__PrsCourse__].[Course]) AS [Course],[Degree],[StartDate],[EndDate],[PDesc]," +
                    "CASE [LRes] WHEN 1 THEN N'نیمه تخصصی' WHEN 2 THEN N'کارشناسی و مدیریت' ELSE N'عمومی و خدماتی' END AS [CourseType], [DRes] AS [Hours], [TRes] AS [Place] " +
                    $" FROM __PrsCourse__ WHERE Id > 0 AND PrsId = {PersonnelId} ORDER BY EndDate DESC";
                var courses = new List<MinoTo.PrsCourse>(connection.Query<MinoTo.PrsCourse>(querySql));
                foreach (var course in courses)
                {
                    course.Course = _codepageService.fromTadbir(course.Course);
                    course.PDesc = _codepageService.fromTadbir(course.PDesc);
                    course.Place = _codepageService.fromTadbir(course.Place);
                    course.Degree = _codepageService.fromTadbir(course.Degree);
                }
                personnel.Courses = courses.ToArray();

                // Body data is a single optional row; columns that are codes are resolved to names
                // through __General__.
                querySql = "SELECT Id, PrsId, Height, Weight, (SELECT Name FROM[__General__] WHERE Code =[__PrsBody__].SkinColor) AS [SkinColor], (SELECT Name FROM[__General__] WHERE Code =[__PrsBody__].EyeColor) AS [EyeColor], (SELECT Name FROM[__General__] WHERE Code =[__PrsBody__].HairColor) AS [HairColor], (SELECT Name FROM[__General__] WHERE Code =[__PrsBody__].BloodGroup) AS [BloodGroup], ClothSize, ShoeSize, (SELECT Name FROM[__General__] WHERE Code =[__PrsBody__].BodyType) AS [BodyType], " +
                    $"PrsBodyDesc FROM __PrsBody__ WHERE PrsId = {PersonnelId}";
                // A person without a body row keeps PrsBody as null, so readers must check it.
                var body = connection.QueryFirstOrDefault<MinoTo.PrsBody>(querySql);
                if (body != null)
                {
                    body.SkinColor = _codepageService.fromTadbir(body.SkinColor);
                    body.EyeColor = _codepageService.fromTadbir(body.EyeColor);
                    body.HairColor = _codepageService.fromTadbir(body.HairColor);
                    body.BloodGroup = _codepageService.fromTadbir(body.BloodGroup);
                    body.ClothSize = _codepageService.fromTadbir(body.ClothSize);
                    body.ShoeSize = _codepageService.fromTadbir(body.ShoeSize);
                    body.BodyType = _codepageService.fromTadbir(body.BodyType);
                    body.PrsBodyDesc = _codepageService.fromTadbir(body.PrsBodyDesc);
                }
                personnel.PrsBody = body;
                return personnel;
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return null;
            }
        }
        /// <summary>
        /// Returns the database Id for a personnel code; 0 means either no match or an error, told
        /// apart by whether exception is empty.
        /// </summary>
        public int GetPersonnelId(int PersonnelCode, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {
                    connection.Open();
                    return _GetPersonnelId(connection, PersonnelCode, out exception);
                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return 0;
                }
            }
        }
        private int _GetPersonnelId(SqlConnection connection, int personnelCode, out string exception)
        {
            exception = "";
            try
            {
                string sql = $"SELECT Id FROM __Personnel__ WHERE Code = {personnelCode}";
                // QuerySingleOrDefault gives 0 when no row matches and throws when more than one
                // does, which the catch also turns into 0.
                return connection.QuerySingleOrDefault<int>(sql);
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return 0;
            }
        }
        /// <summary>
        /// Public paging entry that always asks for salary orders.
        /// </summary>
        public MinoTo.PayHokm[] GetPersonnelPayHokmList(int PersonnelId, int startFrom, int pageSize, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {

                    connection.Open();
                    return _GetPersonnelPayHokmList(connection, PersonnelId, (int)PayHokmType.Hoghough, startFrom, pageSize, out exception);

                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns a page of the person's orders, newest first by EjraDate; pageSize -1 means every
        /// order from startFrom on.
        /// </summary>
        private MinoTo.PayHokm[] _GetPersonnelPayHokmList(SqlConnection connection, int PersonnelId, int hokmType, int startFrom, int pageSize, out string exception)
        {
            try
            {
                // exception is set by the rights lookup first, then overwritten by each detail
                // lookup below.
                var rights = _GetPersonnelRights(connection, out exception);
                if (!rights.CanViewLastHokmHoghooghi)
                {
                    exception = "403";
                    return null;
                }
                if (hokmType != (int)PayHokmType.Hoghough)
                {
                    exception = "403";
                    return null;
                }
                if (startFrom > 0 && !rights.CanViewAllHokmHoghooghi)
                {
                    exception = "403";
                    return null;
                }
                if (!rights.CanViewAllHokmHoghooghi)
                {
                    pageSize = 1;
                }
                // Active is 0 when LRes1 is -1 and 1 otherwise.
                var querySql = "SELECT [Code], [PrsId], [Name], [SodoorDate], [EjraDate], [HType], [GCode], [StartDate], [EndDate], [PDesc], [LRes1], [LRes2], [TRes1], [TRes2], [BackPayDate], [TaeedKarfarma], [TaeedPersonel], " +
                    "CASE WHEN [LRes1] = -1 THEN 0 ELSE 1 END AS [Active] " +
                     $"FROM __PayHokm__ WHERE PrsId = {PersonnelId}";
                // A hokmType of -1 would drop the type filter, but the check above lets only
                // salary orders through.
                if (hokmType != -1)
                {
                    querySql += $" AND [HType] = {hokmType}";
                }
                querySql += " ORDER BY [EjraDate] DESC";
                var hokms = connection.Query<MinoTo.PayHokm>(querySql).ToArray();
                List<MinoTo.PayHokm> payHokms = new List<MinoTo.PayHokm>();
                // With startFrom 2 and pageSize 3, indices 2, 3 and 4 are returned, fewer if the
                // list runs out.
                for (int i = startFrom; i < hokms.Length && (pageSize == -1 || (pageSize != -1 && i < startFrom + pageSize)); i++)
                {
                    var hokm = hokms[i];
                    hokm.Name = _codepageService.fromTadbir(hokm.Name);
                    hokm.PDesc = _codepageService.fromTadbir(hokm.PDesc);
                    // Each returned order gets its details loaded, and the first detail failure
                    // stops the whole page with null.
                    hokm.Details = _GetHokmDetails(connection, hokm.Code, out exception);
                    if (!string.IsNullOrEmpty(exception))
                    {
                        return null;
                    }
                    payHokms.Add(hokm);

                    // Only a page that includes the newest order updates the person's
                    // LatestSeenPayInfoId option to that order's code, inserting the option row
                    // when it is absent.
                    if (i == 0)
                    {
                        string optionName = "LatestSeenPayInfoId";
                        var appOption = connection.QueryFirstOrDefault<MinoTo.PrsAppOption>($"SELECT * FROM __PrsAppOption__ WHERE PrsId = {PersonnelId} AND Name = '{optionName}'");
                        if (appOption != null)
                        {
                            // The update runs only when the stored value differs from the code,
                            // saving a write on repeat views.
                            if (appOption.Value != hokm.Code.ToString())
                                connection.Execute($"UPDATE __PrsAppOption__ SET Value = '{hokm.Code}' WHERE PrsId = {PersonnelId} AND Name = '{optionName}'");
                        }
                        else
                        {
                            // The insert gives values for every column in table order: person id,
                            // option name, 0, then the code.
                            connection.Execute($"INSERT INTO __PrsAppOption__  VALUES ({PersonnelId}, '{optionName}', 0, '{hokm.Code}')");
                        }
                    }
                }
                return payHokms.ToArray();
            }
            catch (Exception ex)
            {
                exception = ex.ToString();
                return null;
            }
        }
        /// <summary>
        /// Same connection handling as the paging overload, but it selects salary orders by a from
        /// and to date.
        /// </summary>
        public MinoTo.PayHokm[] GetPersonnelPayHokmList(int PersonnelId, DateTime from, DateTime to, out string exception)
        {
            exception = "";
            using (SqlConnection connection = PayrollConnection)
            {
                try
                {

                    connection.Open();
                    // Date-range variant of the list; its overload is in PayrollDbAccessLayer.PayHokm.cs.
                    return _GetPersonnelPayHokmList(connection, PersonnelId, (int)PayHokmType.Hoghough, from, to, out exception);

                }
                catch (Exception ex)
                {
                    exception = ex.ToString();
                    return null;
                }
            }
        }
    }
}
