/*
 * Authenticates payroll personnel against a workspace-specific payroll database and manages their
 * web sessions, password changes and audit trail. PayrollConnection copies the system connection
 * string and swaps in the configured Workspace as catalog, while WorkspaceId and personnel events
 * are read through SysConnection. AuthenticatePersonnel normalizes the credentials, finds the
 * personnel row by code, compares an MD5 hex of id plus password with the hash in
 * __PrsOtherInfo__, checks the latest decree type, then writes an event log and may send emails.
 * Session helpers insert, read and delete rows in __PayrollSession__ keyed by personnel id and
 * session GUID. ChangePassword deletes the person's other sessions after storing the new hash.
 * Many public methods catch exceptions and report them through an out string alongside a sentinel
 * return value.
 */
using BaseServices;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MinoTo;
using Microsoft.AspNetCore.Identity.UI.Services;

namespace PayrollServices.Services.Implementation
{
    /// <summary>
    /// Members such as _configService, _codepageService, SysConnection, TadbirLogEvent,
    /// MASTER_DBA_ID and the email flags come from the WSDataAccessLayer base.
    /// </summary>
    public class AuthDbAccessLayer : WSDataAccessLayer, IAuthDbAccessLayer
    {
        /// <summary>
        /// Shared services go to the base constructor; only the payroll access layer is kept here,
        /// for GetPersonnelInfo lookups.
        /// </summary>
        public AuthDbAccessLayer(IPayrollDbAccessLayer payrollDbAccessLayer, IConfiguration configuration, ICodepageConvertor codepageConvertor, IImgDataAccessLayer imgDataAccessLayer, ILanlafenPrint lanlafenPrint, IEmailSender emailSender) : base(configuration, codepageConvertor, imgDataAccessLayer, lanlafenPrint, emailSender)
        {
            _payrollDbAccessLayer = payrollDbAccessLayer;
        }

        protected IPayrollDbAccessLayer _payrollDbAccessLayer { get; private set; }

        /// <summary>
        /// Each read returns a new, unopened connection, so every caller opens it and disposes it
        /// with using. The catalog comes from Workspace, so the configuration decides which payroll
        /// database is hit.
        /// </summary>
        private SqlConnection PayrollConnection
        {
            get
            {
                SqlConnectionStringBuilder sysCsb = new SqlConnectionStringBuilder(_configService.GetConnectionString("SysConnection"));
                sysCsb.InitialCatalog = Workspace;
                return new SqlConnection(sysCsb.ToString());
            }
        }

        /// <summary>
        /// Read from the "Payroll" configuration section on every access, with no caching.
        /// </summary>
        public string Workspace => _configService.GetSection("Payroll").GetValue<string>("Workspace");
        /// <summary>
        /// Runs a query on each access, and AuthenticatePersonnel reads it once per event log it
        /// writes. A workspace named Pay1 matches a row whose MdbPath1 ends in "Pay1.SPP", whatever
        /// folder comes before it; -1 means no row matched.
        /// </summary>
        public int WorkspaceId
        {
            get
            {
                using (SqlConnection connection = SysConnection)
                {
                    connection.Open();
                    string query = "SELECT TOP 1 Id FROM __WorkSpace__ WHERE [MdbPath1] LIKE '%' + @workspace + '.SPP'";
                    using SqlCommand cmd = new SqlCommand(query, connection);
                    // A null Workspace becomes an empty string, so the pattern reduces to '%.SPP'
                    // and the first path ending in ".SPP" wins.
                    cmd.Parameters.AddWithValue("@workspace", Workspace ?? "");
                    using SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    using DataTable queryResult = new DataTable();
                    adapter.Fill(queryResult);
                    if (queryResult.Rows.Count > 0)
                    {
                        return (int)queryResult.Rows[0]["Id"];
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns the result code paired with PersonnelInfo, which is non-null only on success or
        /// on InvalidHokmType. Null credentials give InvalidInputParams, a failed Open gives
        /// DbConnectionError, and any later exception gives UnknownServerError with its message.
        /// Unknown or duplicated codes and wrong passwords log the attempt and fall through to
        /// AuthenticationFailure.
        /// </summary>
        public Tuple<TadbirAuthenticationResult, PersonnelInfo> AuthenticatePersonnel(LoginViewModel loginModel, string clientIPAddress)
        {
            if (loginModel.Username == null || loginModel.Password == null)
            {
                return new Tuple<TadbirAuthenticationResult, PersonnelInfo>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.InvalidInputParams, ""), null);
            }
            using (SqlConnection payrollConnection = PayrollConnection)
            {
                try
                {
                    payrollConnection.Open();
                }
                catch (Exception ex)
                {
                    return new Tuple<TadbirAuthenticationResult, PersonnelInfo>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.DbConnectionError, ex.Message), null);
                }
                try
                {
                    // Every non-digit character is dropped, so a code typed as "12 34" is searched
                    // as "1234". The cleaned value is written back into loginModel, and the logs
                    // and emails below show it.
                    loginModel.Username = new string(_codepageService.latinizeNumbers(loginModel.Username).Where(c => char.IsDigit(c)).ToArray());
                    // The password gets the same normalization that ChangePassword applies before
                    // hashing, so both sides hash the same form of the text.
                    loginModel.Password = _codepageService.latinizeNumbers(loginModel.Password);
                    string sqlCmd = "SELECT * FROM __Personnel__ WHERE Code = @userName";
                    using SqlCommand cmd = new SqlCommand(sqlCmd, payrollConnection);
                    cmd.Parameters.Add("@userName", SqlDbType.VarChar);
                    cmd.Parameters["@userName"].Value = loginModel.Username;
                    using SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    using DataTable queryResult = new DataTable();
                    adapter.Fill(queryResult);
                    // Exactly one row is required. Zero rows, and also several rows with the same
                    // code, go to the else branch that logs a nonexistent code.
                    if (queryResult.Rows.Count == 1)
                    {
                        DataRow row = queryResult.Rows[0];
                        var prsId = (int)row["Id"];

                        var md5 = MD5.Create();
                        // Stored hash format: MD5 over the UTF-8 bytes of the personnel id
                        // followed directly by the password. For id 57 and password "abc123" the
                        // input is "57abc123". ChangePassword must build the hash the same way or
                        // changed passwords stop working.
                        var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}{1}", prsId, loginModel.Password)));
                        string hashedPasswordStr = "";
                        for (int i = 0; i < hash.Length; i++)
                        {
                            // X2 yields two uppercase hex digits per byte, 32 characters in all.
                            // The comparison below is an exact, case-sensitive string match.
                            hashedPasswordStr += string.Format("{0:X2}", hash[i]);
                        }

                        {
                            // A missing __PrsOtherInfo__ row gives null, and that is handled like
                            // a wrong password.
                            PayStubPassword payStubPassword = _GetPayStubPassword(payrollConnection, prsId);
                            if (payStubPassword != null && payStubPassword.HashedPassword == hashedPasswordStr)
                            {
                                PersonnelInfo pInfo = _payrollDbAccessLayer.GetPersonnelInfo(prsId, out string exceptionStr);
                                if (!string.IsNullOrEmpty(exceptionStr))
                                {
                                    // Thrown so the outer catch reports UnknownServerError with
                                    // this message.
                                    throw new Exception(exceptionStr);
                                }
                                // Checked only after the password matches, on a separate
                                // connection. An inactive person still gets their PersonnelInfo
                                // back with the InvalidHokmType code.
                                if (!IsPersonnelActive(prsId))
                                {
                                    return new Tuple<TadbirAuthenticationResult, PersonnelInfo>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.InvalidHokmType, "پرسنل مورد نظر فعال نمی باشد. لطفا با واحد اداری تماس حاصل فرمایید."), pInfo);
                                }
                                // ObjNo holds the personnel code, and _GetPersonnelEvents filters
                                // on ObjNo, so this entry appears in that person's event list.
                                EventLog log = new EventLog();
                                log.UserId = MASTER_DBA_ID;
                                log.WSId = WorkspaceId;
                                log.SubSystem = (int)SubSystems.PAYROLL_SYS;
                                log.FormId = -1;
                                log.ObjId = pInfo.Id;
                                log.ObjNo = pInfo.Code.ToString();
                                log.EventId = LanlafenEventLogType.ET_PERSONNEL_LOGIN;
                                log.EDesc = _codepageService.toTadbir(string.Format("ورود پرسنل به سیستم شماره: {0} نام: {1} نام خانوادگی: {2} - نشانی:{3} - برنامه: {4}", pInfo.Code, pInfo.Name, pInfo.Family, clientIPAddress, loginModel.ClientAppName));
                                log.EventDate = DateTime.Now;
                                log.EventTime = DateTime.Now;
                                log.LVal = 0;
                                log.DVal = 0;
                                TadbirLogEvent(log);

                                // SendEmailAsync is called without await. The login result is
                                // returned without waiting for delivery, and the admin lookup runs
                                // only when both flags allow it.
                                if (EmailConfigured)
                                {
                                    if (NotifyAdminOnLoginByEmail)
                                    {
                                        UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                        if (admin != null && !string.IsNullOrEmpty(admin.EMail))
                                        {
                                            string subject = "ورود به سیستم تدبیر وب توسط پرسنل " + @" «" + pInfo.Name + " " + pInfo.Family + "»";
                                            string msg =
                                                "<div dir=\"rtl\" style=\"font-family:Tahoma\">" +
                                                admin.RealName + " گرامی!<br/>" +
                                                string.Format(" پرسنل با شماره پرسنلی «{0}» با نام و نام خانودگی {1} {2} از طریق برنامه {3} و از نشانی آی پی <a href=\"https://db-ip.com/{4}\">{5}</a> وارد سیستم شد.<br/>", pInfo.Code, pInfo.Name, pInfo.Family, WebUtility.HtmlEncode(loginModel.ClientAppName), clientIPAddress, clientIPAddress) +
                                                "این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است." + "<br/>" +
                                                "با تشکر!" + "<br/>" +
                                                "</div>";
                                            _emailSender.SendEmailAsync(admin.EMail, subject, msg);
                                        }
                                    }
                                    if (NotifyUserOnLoginByEmail)
                                    {
                                        if (!string.IsNullOrEmpty(pInfo.Email))
                                        {
                                            string subject = "ورود به سیستم تدبیر وب توسط شما با شماره پرسنلی " +
                                                string.Format("«{0}»", pInfo.Code);
                                            string msg =
                                                "<div dir=\"rtl\" style=\"font-family:Tahoma\">" +
                                                pInfo.Name + " " + pInfo.Family + " گرامی!<br/>" +
                                                "شما از طریق برنامه " + WebUtility.HtmlEncode(loginModel.ClientAppName) + " و از نشانی آی پی " + "<a href=\"https://db-ip.com/" + clientIPAddress + "\">" + clientIPAddress + "</a> وارد سیستم تدبیر شدید." + "<br/>" +
                                                "این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است." + "<br/>" +
                                                "با تشکر!" + "<br/>" +
                                                "</div>";
                                            _emailSender.SendEmailAsync(pInfo.Email, subject, msg);
                                        }
                                    }
                                }
                                // Stays true until ChangePassword stores a new hash and sets
                                // IsChangedPassword to 1.
                                pInfo.ShouldChangePassword = payStubPassword.IsChangedPassword == 0;
                                return new Tuple<TadbirAuthenticationResult, PersonnelInfo>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.AuthenticationSuccess, ""), pInfo);
                            }
                            // Reached when the hash row is missing or the hash differs. The entry
                            // uses ObjId 0 and the cleaned code as ObjNo.
                            EventLog failLog = new EventLog();
                            failLog.UserId = MASTER_DBA_ID;
                            failLog.WSId = WorkspaceId;
                            failLog.SubSystem = (int)SubSystems.PAYROLL_SYS;
                            failLog.FormId = -1;
                            failLog.ObjId = 0;
                            failLog.ObjNo = loginModel.Username;
                            failLog.EventId = LanlafenEventLogType.ET_Failure_Login;
                            failLog.EDesc = _codepageService.toTadbir("تلاش ناموفق برای ورود به سیستم با شماره پرسنلی " + loginModel.Username + " - نشانی:" + clientIPAddress + " - برنامه: " + loginModel.ClientAppName);
                            failLog.EventDate = DateTime.Now;
                            failLog.EventTime = DateTime.Now;
                            failLog.LVal = 0;
                            failLog.DVal = 0;
                            TadbirLogEvent(failLog);

                            if (EmailConfigured)
                            {
                                if (NotifyAdminOnLoginByEmail)
                                {
                                    UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                    if (admin != null && !string.IsNullOrEmpty(admin.EMail))
                                    {
                                        string subject = "تلاش ناموفق برای ورود به سیستم تدبیر وب توسط پرسنل " + string.Format("«{0}»", loginModel.Username);
                                        string msg =
                                            "<div dir=\"rtl\" style=\"font-family:Tahoma\">" +
                                            admin.RealName + " گرامی!<br/>" +
                                            "شماره پرسنلی " + loginModel.Username + " از طریق برنامه " + WebUtility.HtmlEncode(loginModel.ClientAppName) + " و از نشانی آی پی <a href=\"https://db-ip.com/" + clientIPAddress + "\">" + clientIPAddress + "</a> تلاش کرد وارد سیستم شود که به دلیل ورود اطلاعات ناصحیح مجوز ورود داده نشد." + "<br/>" +
                                            "این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است." + "<br/>" +
                                            "با تشکر!" + "<br/>" +
                                            "</div>";
                                        _emailSender.SendEmailAsync(admin.EMail, subject, msg);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Unlike the other branches, UserId is 0 here and no PersonnelInfo is
                        // loaded.
                        EventLog log = new EventLog();
                        log.UserId = 0;
                        log.WSId = WorkspaceId;
                        log.SubSystem = (int)SubSystems.PAYROLL_SYS;
                        log.FormId = -1;
                        log.ObjId = 0;
                        log.ObjNo = loginModel.Username;
                        log.EventId = LanlafenEventLogType.ET_Failure_Login;
                        log.EDesc = _codepageService.toTadbir("تلاش برای ورود با شماره پرسنلی ناموجود " + loginModel.Username + " - نشانی:" + clientIPAddress + " - برنامه: " + loginModel.ClientAppName);
                        log.EventDate = DateTime.Now;
                        log.EventTime = DateTime.Now;
                        log.LVal = 0;
                        log.DVal = 0;
                        TadbirLogEvent(log);

                        if (EmailConfigured)
                        {
                            if (NotifyAdminOnLoginByEmail)
                            {
                                UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                if (admin != null && !string.IsNullOrEmpty(admin.EMail))
                                {
                                    string subject = "تلاش ناموفق برای ورود به سیستم تدبیر وب توسط شماره پرسنلی ناموجود " + string.Format("«{0}»", loginModel.Username);
                                    string msg =
                                        "<div dir=\"rtl\" style=\"font-family:Tahoma\">" +
                                        admin.RealName + " گرامی!<br/>" +
                                        "شماره پرسنلی ناموجود " + loginModel.Username + " از طریق برنامه " + WebUtility.HtmlEncode(loginModel.ClientAppName) + " و از نشانی آی پی <a href=\"https://db-ip.com/" + clientIPAddress + "\">" + clientIPAddress + "</a> تلاش کرد وارد سیستم شود." + "<br/>" +
                                        "این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است." + "<br/>" +
                                        "با تشکر!" + "<br/>" +
                                        "</div>";
                                    _emailSender.SendEmailAsync(admin.EMail, subject, msg);
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    return new Tuple<TadbirAuthenticationResult, PersonnelInfo>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.UnknownServerError, ex.Message), null);
                }
            }
            // Reached after either failure branch finishes logging and emailing without an
            // exception.
            return new Tuple<TadbirAuthenticationResult, PersonnelInfo>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.AuthenticationFailure, ""), null);
        }

        /// <summary>
        /// Checks run in this order: demo mode, an existing hash, minimum length, personnel lookup,
        /// new differs from current. Only then are the update, the removal of other sessions and
        /// the log written. Each rejection returns false with a message in exceptionStr; exceptions
        /// return false with ex.ToString().
        /// </summary>
        public bool ChangePassword(int prsId, Guid sessionId, string newPassword, string clientIPAddress, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using (SqlConnection payrollConnection = PayrollConnection)
                {
                    payrollConnection.Open();
                    string demoMode = _configService.GetSection("Payroll").GetValue<string>("DemoMode");
                    // When any DemoMode value is configured, "123456" is the only new password
                    // accepted.
                    if (demoMode != null && newPassword != "123456")
                    {
                        exceptionStr = "امکان تغییر گذرواژه در دموی برنامه وجود ندارد.";
                        return false;
                    }
                    PayStubPassword payStubPassword = _GetPayStubPassword(payrollConnection, prsId);
                    // A stored hash of "0" counts as having no password, so the change is refused
                    // just as for a missing row.
                    if (payStubPassword == null || payStubPassword.HashedPassword == "0")
                    {
                        exceptionStr = "payStubPassword == null || payStubPassword.HashedPassword == 0";
                        return false;
                    }
                    newPassword = _codepageService.latinizeNumbers(newPassword);
                    // Length is measured after normalization; "12345" is rejected and "123456"
                    // passes.
                    if (newPassword.Length < 6)
                    {
                        exceptionStr = "طول رمز جدید می‌بایست حداقل ۶ نویسه باشد.";
                        return false;
                    }

                    PersonnelInfo pInfo = _payrollDbAccessLayer.GetPersonnelInfo(prsId, out string personnelInfoError);
                    if (!string.IsNullOrEmpty(personnelInfoError))
                    {
                        throw new Exception(personnelInfoError);
                    }

                    var md5 = MD5.Create();
                    // Same scheme as in AuthenticatePersonnel: the id followed by the password,
                    // MD5, uppercase hex.
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}{1}", prsId, newPassword)));
                    string hashedPasswordStr = "";
                    for (int i = 0; i < hash.Length; i++)
                    {
                        hashedPasswordStr += string.Format("{0:X2}", hash[i]);
                    }
                    // A new password whose hash equals the stored one is refused.
                    if (payStubPassword.HashedPassword == hashedPasswordStr)
                    {
                        exceptionStr = "رمز جدید نمی‌تواند با رمز فعلی یکسان باشد.";
                        return false;
                    }
                    // Setting IsChangedPassword to 1 makes the next login report
                    // ShouldChangePassword as false.
                    payrollConnection.Execute(string.Format("UPDATE __PrsOtherInfo__ SET HashedPassword = '{0}', IsChangedPassword = 1 WHERE PrsId = {1}", hashedPasswordStr, prsId));

                    // The caller's own session is kept; every other session row of this personnel
                    // id is deleted.
                    _DeleteOtherSessions(payrollConnection, prsId, sessionId);

                    EventLog log = new EventLog();
                    log.UserId = MASTER_DBA_ID;
                    log.WSId = WorkspaceId;
                    log.SubSystem = (int)SubSystems.PAYROLL_SYS;
                    log.FormId = -1;
                    log.ObjId = pInfo.Id;
                    log.ObjNo = pInfo.Code.ToString();
                    log.EventId = LanlafenEventLogType.ET_PERSONNEL_CHANGEPASSWORD;
                    log.EDesc = _codepageService.toTadbir(string.Format("تغییر رمز پرسنل به سیستم شماره: {0} نام: {1} نام خانوادگی: {2} - IP:{3}", pInfo.Code, pInfo.Name, pInfo.Family, clientIPAddress));
                    log.EventDate = DateTime.Now;
                    log.EventTime = DateTime.Now;
                    log.LVal = 0;
                    log.DVal = 0;
                    TadbirLogEvent(log);
                    return true;
                }
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Opens its own connection for _GetPayStubPassword. A null return means either no row or
        /// an error, and exceptionStr tells the two apart.
        /// </summary>
        public PayStubPassword GetPayStubPassword(int prsId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection payrollConnection = PayrollConnection;
                payrollConnection.Open();
                return _GetPayStubPassword(payrollConnection, prsId);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Dapper maps the HashedPassword and IsChangedPassword columns by name and returns null
        /// when PrsId has no row.
        /// </summary>
        private PayStubPassword _GetPayStubPassword(SqlConnection connection, int prsId)
        {
            return connection.QueryFirstOrDefault<PayStubPassword>(string.Format("SELECT HashedPassword, IsChangedPassword FROM __PrsOtherInfo__ WHERE PrsId = {0}", prsId));
        }

        /// <summary>
        /// Guid.Empty signals failure, with details in exceptionStr.
        /// </summary>
        public Guid GetNextSessionId(int personnelId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                return _GetNextSessionId(personnelId);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Draws new GUIDs until none matches an existing session of the same personnel id. Nothing
        /// is inserted here, so the GUID is reserved only once AddSession stores it.
        /// </summary>
        private Guid _GetNextSessionId(int personnelId)
        {
            Guid sessionId = Guid.NewGuid();
            using (SqlConnection payrollConnection = PayrollConnection)
            {
                payrollConnection.Open();
                while (payrollConnection.QueryFirstOrDefault<PayrollSession>(string.Format("SELECT * FROM __PayrollSession__ WHERE [PersonnelId] = {0} AND [SessionId] = '{1}'", personnelId, sessionId)) != null)
                {
                    sessionId = Guid.NewGuid();
                }
            }
            return sessionId;
        }

        /// <summary>
        /// Null means either no matching session or an error; check exceptionStr to tell which.
        /// </summary>
        public PayrollSession GetSession(int personnelId, Guid sessionId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection payrollConnection = PayrollConnection;
                payrollConnection.Open();
                return payrollConnection.QueryFirstOrDefault<PayrollSession>(string.Format("SELECT * FROM __PayrollSession__ WHERE [PersonnelId] = {0} AND [SessionId] = '{1}'", personnelId, sessionId));
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns true even when no row matched, because the deleted row count is not checked.
        /// </summary>
        public bool DeleteSession(PayrollSession session, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using (SqlConnection payrollConnection = PayrollConnection)
                {
                    payrollConnection.Open();
                    _DeleteSession(payrollConnection, session.PersonnelId, session.SessionId);
                }
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return false;
            }
            return true;
        }

        private void _DeleteSession(SqlConnection connection, int personnelId, Guid sessionId)
        {
            connection.Execute(string.Format("DELETE FROM __PayrollSession__ WHERE [PersonnelId] = {0} AND [SessionId] = '{1}'", personnelId, sessionId));
        }

        /// <summary>
        /// The &lt;&gt; test deletes every session of the person except the given one.
        /// </summary>
        private void _DeleteOtherSessions(SqlConnection connection, int personnelId, Guid sessionId)
        {
            connection.Execute(string.Format("DELETE FROM __PayrollSession__ WHERE [PersonnelId] = {0} AND [SessionId] <> '{1}'", personnelId, sessionId));
        }

        /// <summary>
        /// Only an event log entry is written. LastRenewal and ValidUntil in __PayrollSession__ are
        /// not touched here, and the result of TadbirLogEvent is returned as is.
        /// </summary>
        public bool LogSessionRenewal(PayrollSession session, string clientIPAddress, string personnelCode, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                EventLog log = new EventLog();
                log.UserId = MASTER_DBA_ID;
                log.WSId = WorkspaceId;
                log.SubSystem = (int)SubSystems.PAYROLL_SYS;
                log.FormId = -1;
                log.ObjId = session.PersonnelId;
                log.ObjNo = personnelCode;
                log.EventId = LanlafenEventLogType.ET_SESSION_RENEWALL;
                log.EDesc = _codepageService.toTadbir("تمدید جلسه پرسنل شماره " + personnelCode + " - نشانی:" + clientIPAddress + " - برنامه: " + session.AppName);
                log.EventDate = DateTime.Now;
                log.EventTime = DateTime.Now;
                log.LVal = 0;
                log.DVal = 0;
                return TadbirLogEvent(log);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return false;
            }
        }

        public PayrollSession AddSession(PayrollSession session, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                return _AddSession(session);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Dapper binds each @ parameter to the PayrollSession property of the same name. The same
        /// object is returned unchanged, with nothing read back from the insert.
        /// </summary>
        private PayrollSession _AddSession(PayrollSession session)
        {
            using (SqlConnection payrollConnection = PayrollConnection)
            {
                payrollConnection.Open();
                const string addCmd = "INSERT INTO __PayrollSession__ " +
                        "( PersonnelId, SessionId, IpAddress, AppName, LoginTime, LastRenewal, ValidUntil, Token, Language) " +
                        "VALUES (@PersonnelId, @SessionId, @IpAddress, @AppName, @LoginTime, @LastRenewal, @ValidUntil, @Token, @Language)";
                payrollConnection.Execute(addCmd, session);
                return session;
            }
        }

        /// <summary>
        /// Uses SysConnection rather than the payroll catalog, because __EventLog__ is read there;
        /// null signals an error.
        /// </summary>
        public PaystubEventModel[] GetPersonnelEvents(string personnelCode, int nLimit, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = SysConnection;
                connection.Open();
                return _GetPersonnelEvents(connection, personnelCode, nLimit);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// No link row yields the default 0 from QueryFirstOrDefault&lt;int&gt;, so the result is
        /// false; any UgId above 0 counts as linked.
        /// </summary>
        public bool IsLinkedToLanlafenDesktopUsers(int prsId)
        {
            using (SqlConnection payrollConnection = PayrollConnection)
            {
                payrollConnection.Open();

                bool isLinked = false;
                int ugId = payrollConnection.QueryFirstOrDefault<int>(string.Format(@"SELECT UgId FROM __TSPrsAndUser__ WHERE PrsId={0}", prsId));
                if (ugId > 0)
                {
                    isLinked = true;
                }

                return isLinked;
            }
        }

        /// <summary>
        /// Takes HType from the decree with the latest EjraDate, and when several share that date,
        /// the latest SodoorDate. HType 5 or higher means inactive, so 3 returns true and 5 returns
        /// false. No decree yields 0, which counts as active. The pieces join without spaces, as in
        /// "Max(EjraDate)FROM __PayHokm__ WHERE PrsId = 7)AND PrsId = 7", which T-SQL accepts
        /// because the parentheses separate the tokens.
        /// </summary>
        public bool IsPersonnelActive(int prsId)
        {
            using (SqlConnection payrollConnection = PayrollConnection)
            {
                payrollConnection.Open();
                int prsHType = payrollConnection.QueryFirstOrDefault<int>( @"SELECT TOP 1 HType FROM __PayHokm__ WHERE EjraDate IN (SELECT  Max(EjraDate)" +
                    string.Format(@"FROM __PayHokm__ WHERE PrsId = {0}", prsId)+ 
                    string.Format(@")AND PrsId = {0} ORDER BY SodoorDate DESC", prsId));

                if (prsHType > 4)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Get personnel events
        /// </summary>
        /// <param name="personnelCode">Personnel code</param>
        /// <param name="nLimit">-1: ALL</param>
        /// <returns></returns>
        private PaystubEventModel[] _GetPersonnelEvents(SqlConnection connection, string personnelCode, int nLimit)
        {
            // nLimit 10 gives "SELECT TOP 10 [EDesc] ..." and -1 drops TOP. Any other value,
            // including 0, is used as written. Rows are matched on WorkspaceId, the payroll
            // subsystem, FormId -1 and ObjNo, the same values the log entries of this class carry.
            // Time style 14 formats EventTime as hh:mi:ss:mmm in 24-hour form.
            string query = @"SELECT ";
            if (nLimit != -1)
            {
                query += string.Format("TOP {0} ", nLimit);
            }
            query += @"[EDesc] AS [EventDesc], [EventDate] AS [EventDate], CONVERT(varchar, [EventTime], 14) AS [EventTime] FROM [__EventLog__] WHERE " +
            string.Format("[WSId] = {0} AND [SubSystem] = {1} AND [FormId] = -1 AND ObjNo = @personnelCode", WorkspaceId, (int)SubSystems.PAYROLL_SYS) +
            @" ORDER BY [EventDate] DESC, [EventTime] DESC";
            var events = connection.Query<PaystubEventModel>(query, new { personnelCode }, buffered: true).ToArray();
            var pc = new PersianCalendar();
            foreach (var e in events)
            {
                // Converts the Gregorian EventDate into a Persian calendar year, month and day,
                // zero-padded, so month 7 and day 3 become "07" and "03".
                e.EventDateShamsi = string.Format("{0:D4}/{1:D2}/{2:D2}", pc.GetYear(e.EventDate), pc.GetMonth(e.EventDate), pc.GetDayOfMonth(e.EventDate));
            }
            return events;
        }

        /// <summary>
        /// Returns 0 when no personnel is linked to the UgId or when an error occurs. The helper
        /// catches its own query errors, so this catch mainly sees connection failures.
        /// </summary>
        public int GetPrsIdFromUgId(int ugId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = PayrollConnection;
                connection.Open();
                return _GetPrsIdFromUgId(connection, ugId, out exceptionStr);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return 0;
            }
        }

        /// <summary>
        /// Reports only ex.Message, unlike the ex.ToString() used by the public methods.
        /// </summary>
        private int _GetPrsIdFromUgId(SqlConnection connection, int ugId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                return connection.QueryFirstOrDefault<int>(string.Format("SELECT PrsId FROM __TSPrsAndUser__ WHERE UgId={0}", ugId));
            }
            catch (Exception ex)
            {
                exceptionStr = ex.Message;
                return 0;
            }
        }
    }
}
