/*
 * Implements the system-database side of the service: authenticating users against stored login
 * rows, keeping per-user web options, tracking sessions, checking workspace and form rights,
 * writing event log rows and taking database backups. Each public method takes a fresh
 * SqlConnection from SysConnection, opens it and disposes it, so no connection or transaction is
 * shared between calls; only small helpers such as GetFirstWorkspaceId reuse the caller's already
 * open connection. The login flows validate input, look the user up, compare hashes and then
 * record the outcome through TadbirLogEvent and, when the Email configuration section allows it,
 * notification emails. Sessions are held in two places: rows in __UserSession__, reached through
 * the async methods and Dapper, and an XML list kept as an image whose id and guid sit in the
 * UserTokenStore web option. Text read from or written to the database passes through the codepage
 * service's fromTadbir and toTadbir conversions.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.AspNetCore.Http;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;
using MinoTo;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Diagnostics;
using System.Security.Claims;
using Dapper;

namespace BaseServices
{
    /// <summary>
    /// Holds only the injected services; every piece of data lives in the database, so methods can
    /// be called in any order and each one sets up its own connection.
    /// </summary>
    public class SysDataAccessLayer : AdoAccessLayer, ISysDataAccessLayer
    {
        /// <summary>
        /// Supplies the SysConnection connection string used by every query and the Email section
        /// flags that gate the notification mails.
        /// </summary>
        protected IConfiguration _configService { get; }
        /// <summary>
        /// Converts text between Unicode and the database's stored encoding: toTadbir is applied
        /// before writing names, descriptions, options and log text, and fromTadbir after reading
        /// them.
        /// </summary>
        protected ICodepageConvertor _codepageService { get; }
        /// <summary>
        /// Loads, inserts and rewrites the image records that carry each user's XML session list.
        /// </summary>
        protected IImgDataAccessLayer _imgDataAccessService { get; }
        /// <summary>
        /// Sends the login, failure and session renewal notification emails built in this class.
        /// </summary>
        protected IEmailSender _emailSender { get; }
        #region Props
        public SysDataAccessLayer(IConfiguration configuration, ICodepageConvertor codepageConvertor, IImgDataAccessLayer imgDataAccessLayer, IEmailSender emailSender)
        {
            _configService = configuration;
            _codepageService = codepageConvertor;
            _imgDataAccessService = imgDataAccessLayer;
            _emailSender = emailSender;
        }
        /// <summary>
        /// Builds a new, unopened connection on every access, so each caller opens it itself and
        /// owns its disposal; reading the property twice gives two independent connections.
        /// </summary>
        public SqlConnection SysConnection
        {
            get
            {
                return new SqlConnection(_configService.GetConnectionString("SysConnection"));
            }
        }
        /// <summary>
        /// True only when Email:Configured parses as a true bool; a missing key makes GetValue
        /// return null, bool.Parse then throws, and the catch turns that into false, as it does for
        /// any text bool.Parse rejects, such as yes.
        /// </summary>
        protected bool EmailConfigured
        {
            get
            {
                try
                {
                    var section = _configService.GetSection("Email");
                    if (section != null)
                    {
                        return bool.Parse(section.GetValue<string>("Configured"));
                    }
                    else
                        return false;
                }
                catch { return false; }
            }
        }
        /// <summary>
        /// Reads Email:NotifyAdminOnLogin with the same parsing as EmailConfigured; callers always
        /// check EmailConfigured as well, so admin mails need both flags set.
        /// </summary>
        protected bool NotifyAdminOnLoginByEmail
        {
            get
            {
                try
                {
                    var section = _configService.GetSection("Email");
                    if (section != null)
                    {
                        return bool.Parse(section.GetValue<string>("NotifyAdminOnLogin"));
                    }
                    else
                        return false;
                }
                catch { return false; }
            }
        }
        /// <summary>
        /// Reads Email:NotifyUserOnLogin with the same parsing; the login and renewal paths also
        /// require the user to have a nonempty EMail before sending.
        /// </summary>
        protected bool NotifyUserOnLoginByEmail
        {
            get
            {
                try
                {
                    var section = _configService.GetSection("Email");
                    if (section != null)
                    {
                        return bool.Parse(section.GetValue<string>("NotifyUserOnLogin"));
                    }
                    else
                        return false;
                }
                catch { return false; }
            }
        }
        #endregion Props

        #region AuthenticateUser related methods
        /// <summary>
        /// Checks a web login and returns the result code together with the loaded user on success,
        /// or null as the user otherwise. The order is: validate input, open the connection,
        /// require at least one workspace, find exactly one enabled user by logon name, compare the
        /// password hash, check the requested service access, then verify the row checksum. Wrong
        /// passwords, checksum mismatches and unknown or duplicate names all end at the
        /// AuthenticationFailure return at the bottom; only input, connection, access and
        /// unexpected errors return early with their own codes.
        /// </summary>
        public Tuple<TadbirAuthenticationResult, UserServiceLogin> AuthenticateUser(LoginViewModel loginModel, string clientIPAddress)
        {
            // A null username or password, or a request for no service at all, is rejected before
            // any database work; empty strings still pass this check and go on to the lookup.
            if (loginModel.Username == null || loginModel.Password == null || loginModel.ServiceAccessType == LanlafenServiceAccesType.None)
                return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.InvalidInputParams), null);
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    // Opening has its own try so that an unreachable server is reported as
                    // DbConnectionError with its message rather than as UnknownServerError.
                    connection.Open();
                }
                catch (Exception ex)
                {
                    return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.DbConnectionError, ex.Message), null);
                }
                try
                {
                    // The lowest workspace Id is the fallback workspace for log rows; 0 means
                    // __WorkSpace__ is empty, and the login is refused because no log row could
                    // point at a workspace.
                    int nWorkSpaceId = GetFirstWorkspaceId(connection);
                    if (nWorkSpaceId == 0)
                    {
                        return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.DbConnectionError, "No workspace is defined"), null);
                    }
                    // Finds an enabled user (ugFlag = 0) by logon name and derives LastWorkSpaceId
                    // from the first workspace whose MdbPath contains a backslash, the stored
                    // LastWokspace and .SPP, or 0 when none does; LastWokspace ACC01 matches a
                    // path ending in \ACC01.SPP.
                    string query = "SELECT US.*, ISNULL((SELECT  TOP 1 Id FROM __WorkSpace__ WHERE CHARINDEX( '\\' + US.LastWokspace + '.SPP', __WorkSpace__.MdbPath) > 0), 0) AS LastWorkSpaceId FROM __UserServiceLogin__ AS US INNER JOIN __Enroll__ AS EN ON US.ugId = EN.ugId WHERE EN.ugFlag = 0 AND LogonName = @userName";

                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        // The logon name is bound as a VarChar parameter instead of being placed
                        // in the query text.
                        command.Parameters.Add("@userName", SqlDbType.VarChar);
                        command.Parameters["@userName"].Value = loginModel.Username;
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        using (DataTable table = new DataTable())
                        {
                            adapter.Fill(table);
                            // Only a single match counts; zero rows and duplicate logon names both
                            // go to the unknown-user branch at the end.
                            if (table.Rows.Count == 1)
                            {
                                string storedServiceLogonPassword = table.Rows[0]["SvcPassword"].ToString();
                                // Keeps the remembered workspace when it still exists and
                                // otherwise substitutes the first one, so the log rows written
                                // below refer to an existing workspace whenever any exists.
                                int nUserSpecificWorkspaceId = GetWsIdIfValidOrFirstOneIfInvalid(connection, int.Parse(table.Rows[0]["LastWorkSpaceId"].ToString()));
                                // Hashes the typed password with MD5 over its ASCII bytes;
                                // ASCIIEncoding turns characters outside ASCII into '?', so the
                                // stored SvcPassword has to have been produced from the same
                                // encoding to match.
                                byte[] dump = MD5.Create().ComputeHash(new ASCIIEncoding().GetBytes(loginModel.Password));

                                // Create a StringBuilder object.
                                StringBuilder sb = new StringBuilder();

                                // Loop through each byte in the hashed data 
                                // and format each one as a hexadecimal string.
                                for (int i = 0; i < dump.Length; i++)
                                {
                                    // X2 writes two uppercase hex digits per byte, 32 characters
                                    // in all for the 16-byte MD5 hash; byte 10 becomes 0A and byte
                                    // 255 becomes FF.
                                    sb.Append(string.Format("{0:X2}", dump[i]));
                                }
                                string computedPasswordHash = sb.ToString();

                                // Plain string equality is ordinal and case-sensitive, so a stored
                                // hash must use uppercase hex digits to compare equal.
                                if (computedPasswordHash == storedServiceLogonPassword)
                                {
                                    DataRow row = table.Rows[0];
                                    // Maps the joined row into the returned object; RealName is
                                    // converted back from the stored encoding, and the int.Parse
                                    // and Guid.Parse calls throw on DBNull columns, whose ToString
                                    // is empty, which the outer catch reports as
                                    // UnknownServerError.
                                    UserServiceLogin userServiceLogin = new UserServiceLogin()
                                    {
                                        ugId = (int)row["ugId"],
                                        LogonName = row["LogonName"].ToString(),
                                        RealName = _codepageService.fromTadbir(row["RealName"].ToString()),
                                        SvcPassword = row["SvcPassword"].ToString(),
                                        EMail = row["EMail"].ToString(),
                                        MCheckSum = row["MCheckSum"].ToString(),
                                        IsPayroll = int.Parse(row["LastWokspaceType"].ToString()),
                                        LastWokspace = row["LastWokspace"].ToString(),
                                        LastFPId = int.Parse(row["LastFPId"].ToString()),
                                        ImageId = int.Parse(row["ImageId"].ToString()),
                                        ImageGuid = Guid.Parse(row["ImageGuid"].ToString()),
                                        WebSkin = row["WebSkin"].ToString(),
                                        LastWorkspaceId = int.Parse(row["LastWorkSpaceId"].ToString())
                                    };
                                    int nServiceAccess = (int)row["ServiceAccess"];
                                    List<LanlafenServiceAccesType> serviceAccessTypes = new List<LanlafenServiceAccesType>();
                                    // ServiceAccess is a bit mask, and each test keeps a flag only
                                    // when all of its bits are already set, because OR-ing them in
                                    // then leaves the mask unchanged. With a mask of 5 and a flag
                                    // of 4, 5 | 4 is 5 and the flag is kept; with a flag of 2, 5 |
                                    // 2 is 7 and the flag is dropped.
                                    if ((nServiceAccess | (int)LanlafenServiceAccesType.SeePayWeb) == nServiceAccess)
                                        serviceAccessTypes.Add(LanlafenServiceAccesType.SeePayWeb);
                                    if ((nServiceAccess | (int)LanlafenServiceAccesType.ManagePayWeb) == nServiceAccess)
                                        serviceAccessTypes.Add(LanlafenServiceAccesType.ManagePayWeb);
                                    if ((nServiceAccess | (int)LanlafenServiceAccesType.SeeAcdWeb) == nServiceAccess)
                                        serviceAccessTypes.Add(LanlafenServiceAccesType.SeeAcdWeb);
                                    if ((nServiceAccess | (int)LanlafenServiceAccesType.ManageAcdWeb) == nServiceAccess)
                                        serviceAccessTypes.Add(LanlafenServiceAccesType.ManageAcdWeb);
                                    userServiceLogin.ServiceAccessTypes = serviceAccessTypes.ToArray();
                                    // The caller asks for one service; if the decoded list lacks
                                    // it, the attempt is logged, the admin may be mailed, and
                                    // InvalidServiceAccessType is returned before the checksum is
                                    // ever compared.
                                    if (!userServiceLogin.ServiceAccessTypes.Contains(loginModel.ServiceAccessType))
                                    {
                                        // Logged against the user's own workspace, or the first
                                        // workspace when the remembered one is gone, with the
                                        // client address and app name in the description.
                                        TadbirLogEvent(new EventLog()
                                        {
                                            UserId = userServiceLogin.ugId,
                                            WSId = nUserSpecificWorkspaceId,
                                            SubSystem = 1,
                                            FormId = -1,
                                            ObjId = 0,
                                            ObjNo = "---",
                                            EventId = LanlafenEventLogType.ET_Failure_Login,
                                            EDesc = $"عدم دسترسی به سرویس برای {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                            EventDate = DateTime.Now,
                                            EventTime = DateTime.Now,
                                            LVal = 0,
                                            DVal = 0
                                        });
                                        // Admin mail needs both email flags and an admin record
                                        // that passes its own checksum and has a nonempty EMail;
                                        // GetUserServiceLogin opens a second connection for this
                                        // lookup.
                                        if (EmailConfigured && NotifyAdminOnLoginByEmail)
                                        {
                                            UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                            if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                            {
                                                // The client app name is HTML-encoded before it
                                                // enters the mail body, while the real and logon
                                                // names are inserted as they came from the database.
                                                string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/> کاربر «{userServiceLogin.RealName}» با نام کاربری {userServiceLogin.LogonName} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود که به دلیل عدم دسترسی به سرویس مجوز ورود داده نشد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                                // The send is started without awaiting the returned
                                                // task, so the login result is returned without
                                                // waiting for mail delivery.
                                                _emailSender.SendEmailAsync(admin.EMail, $"تلاش برای ورود غیرمجاز به سیستم تدبیر وب توسط کاربر «{userServiceLogin.RealName}»", message);
                                            }
                                        }
                                        return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.InvalidServiceAccessType), null);
                                    }

                                    // Recomputes the checksum over id, logon name, stored password
                                    // hash, email and the raw access mask; changing any of these
                                    // columns without recomputing MCheckSum makes the comparison
                                    // below fail.
                                    string computedUserInfoHash = ComputeUserServiceLoginHash(userServiceLogin.ugId,
                                        userServiceLogin.LogonName,
                                        userServiceLogin.SvcPassword,
                                        userServiceLogin.EMail,
                                        nServiceAccess);
                                    // Only a matching checksum lets the login through; a mismatch
                                    // is logged as a failure and execution continues to the final
                                    // AuthenticationFailure return.
                                    if (computedUserInfoHash == userServiceLogin.MCheckSum)
                                    {
                                        // Success is logged with ET_Login before any mail is sent,
                                        // so the log row does not depend on mail settings.
                                        TadbirLogEvent(new EventLog()
                                        {
                                            UserId = userServiceLogin.ugId,
                                            WSId = nUserSpecificWorkspaceId,
                                            SubSystem = 1,
                                            FormId = -1,
                                            ObjId = 0,
                                            ObjNo = "---",
                                            EventId = LanlafenEventLogType.ET_Login,
                                            EDesc = $"ورود به سیستم {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                            EventDate = DateTime.Now,
                                            EventTime = DateTime.Now,
                                            LVal = 0,
                                            DVal = 0
                                        });
                                        // The admin and user notifications are decided
                                        // independently; either, both or neither may go out
                                        // depending on the two flags.
                                        if (EmailConfigured)
                                        {
                                            if (NotifyAdminOnLoginByEmail)
                                            {
                                                UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                                if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                                {
                                                    string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/> کاربر «{userServiceLogin.RealName}» با نام کاربری {userServiceLogin.LogonName} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> وارد سیستم شد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                                    _emailSender.SendEmailAsync(admin.EMail, $"ورود به سیستم تدبیر وب توسط کاربر «{userServiceLogin.RealName}»", message);
                                                }
                                            }
                                            // The user's own notice is sent only to a nonempty
                                            // address, whatever the flag says.
                                            if (NotifyUserOnLoginByEmail && !string.IsNullOrEmpty(userServiceLogin.EMail))
                                            {
                                                string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{userServiceLogin.RealName} گرامی!<br/>شما از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> وارد سیستم تدبیر شدید.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                                _emailSender.SendEmailAsync(userServiceLogin.EMail, $"ورود به سیستم تدبیر وب توسط شما با نام کاربری «{userServiceLogin.RealName}»", message);
                                            }
                                        }
                                        // The only path in this method that returns a user object.
                                        return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.AuthenticationSuccess), userServiceLogin);
                                    }
                                    else
                                    {
                                        // Checksum mismatch branch: logged as a failed login with
                                        // its own description, then control falls through to the
                                        // AuthenticationFailure return.
                                        TadbirLogEvent(new EventLog()
                                        {
                                            UserId = userServiceLogin.ugId,
                                            WSId = nUserSpecificWorkspaceId,
                                            SubSystem = 1,
                                            FormId = -1,
                                            ObjId = 0,
                                            ObjNo = "---",
                                            EventId = LanlafenEventLogType.ET_Failure_Login,
                                            EDesc = $"دستکاری احتمالی دیتابیسی اطلاعات {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                            EventDate = DateTime.Now,
                                            EventTime = DateTime.Now,
                                            LVal = 0,
                                            DVal = 0
                                        });
                                        // Uses the same admin gate as the other failure branches;
                                        // the username is HTML-encoded because it comes from the
                                        // caller rather than the database.
                                        if (EmailConfigured && NotifyAdminOnLoginByEmail)
                                        {
                                            UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                            if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                            {
                                                string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/>نام کاربری {WebUtility.HtmlEncode(loginModel.Username)} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود که به دلیل ورود اطلاعات ناصحیح مجوز ورود داده نشد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                                _emailSender.SendEmailAsync(admin.EMail, $"تلاش ناموفق برای ورود به سیستم تدبیر وب توسط کاربر «{loginModel.Username}»", message);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Wrong password: the row's ugId is known, so the failed
                                    // attempt is logged against that user and the remembered
                                    // workspace.
                                    TadbirLogEvent(new EventLog()
                                    {
                                        UserId = (int)table.Rows[0]["ugId"],
                                        WSId = nUserSpecificWorkspaceId,
                                        SubSystem = 1,
                                        FormId = -1,
                                        ObjId = 0,
                                        ObjNo = "---",
                                        EventId = LanlafenEventLogType.ET_Failure_Login,
                                        EDesc = $"تلاش ناموفق برای ورود به سیستم با کاربر {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                        EventDate = DateTime.Now,
                                        EventTime = DateTime.Now,
                                        LVal = 0,
                                        DVal = 0
                                    });
                                    if (EmailConfigured && NotifyAdminOnLoginByEmail)
                                    {
                                        UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                        if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                        {
                                            string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/>نام کاربری {WebUtility.HtmlEncode(loginModel.Username)} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود که به دلیل ورود اطلاعات ناصحیح مجوز ورود داده نشد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                            _emailSender.SendEmailAsync(admin.EMail, $"تلاش ناموفق برای ورود به سیستم تدبیر وب توسط کاربر «{loginModel.Username}»", message);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Unknown or duplicate name: logged with UserId 0 and the first
                                // workspace, since no single user row was found.
                                TadbirLogEvent(new EventLog()
                                {
                                    UserId = 0,
                                    WSId = nWorkSpaceId,
                                    SubSystem = 1,
                                    FormId = -1,
                                    ObjId = 0,
                                    ObjNo = "---",
                                    EventId = LanlafenEventLogType.ET_Failure_Login,
                                    EDesc = $"تلاش برای ورود با کاربر ناشناخته {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                    EventDate = DateTime.Now,
                                    EventTime = DateTime.Now,
                                    LVal = 0,
                                    DVal = 0
                                });
                                // The admin mail names the attempted username, HTML-encoded,
                                // because no stored user name exists for it.
                                if (EmailConfigured && NotifyAdminOnLoginByEmail)
                                {
                                    UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                    if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                    {
                                        string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/>نام کاربری ناموجود {WebUtility.HtmlEncode(loginModel.Username)} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                        _emailSender.SendEmailAsync(admin.EMail, $"تلاش ناموفق برای ورود به سیستم تدبیر وب توسط کاربر ناموجود «{loginModel.Username}»", message);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception after the connection opened, including parse failures in the
                    // row mapping and mail or log errors, becomes UnknownServerError carrying the
                    // exception message.
                    return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.UnknownServerError, ex.Message), null);
                }
            }
            // Reached for wrong passwords, checksum mismatches and unknown or duplicate usernames.
            return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.AuthenticationFailure), null);
        }
        /// <summary>
        /// Checks a login against the __Enroll__ table's Password1 column instead of the web
        /// SvcPassword and grants only the TS_Updater service. The username and password are
        /// converted into the stored byte forms; the password is tried as typed and with its digits
        /// converted by ToFarsiNumber, each scrambled by EncryptPassword and read back as code page
        /// 1256 text, so either form can match. There is no MCheckSum comparison here, but the
        /// result codes and the logging and mail pattern follow AuthenticateUser.
        /// </summary>
        public Tuple<TadbirAuthenticationResult, UserServiceLogin> AuthenticateTSUser(LoginViewModel loginModel, string clientIPAddress)
        {
            if (loginModel.Username == null || loginModel.Password == null || loginModel.ServiceAccessType == LanlafenServiceAccesType.None)
                return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.InvalidInputParams), null);
            string exception = "";
            using SqlConnection connection = SysConnection;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.DbConnectionError, ex.Message), null);
            }

            try
            {
                // The username is converted to code page 1256 bytes with its digits turned by
                // ToFarsiNumber; the password goes to the converter's own byte form because
                // EncryptPassword and the later conversion operate on those bytes.
                TELRANIX.CPConverter.SamanConverter converter = new TELRANIX.CPConverter.SamanConverter();
                byte[] usernameBytes = converter.UnicodeToTadbir1256(loginModel.Username);
                byte[] samanPassword = converter.UnicodeToSaman(loginModel.Password);
                usernameBytes = converter.ToFarsiNumber(usernameBytes);

                byte[] samanPasswordFarsiDigits = converter.ToFarsiNumber(samanPassword);
                byte[] encryptedPassword = EncryptPassword(samanPassword);
                byte[] encryptedPasswordFarsiDigits = EncryptPassword(samanPasswordFarsiDigits);

                byte[] encryptedPassword1256 = converter.SamanToTadbir1256(encryptedPassword);
                byte[] encryptedPasswordFarsiDigits1256 = converter.SamanToTadbir1256(encryptedPasswordFarsiDigits);
                // Encoding.GetEncoding(1256) needs a registered code pages provider on .NET Core;
                // if it throws, the outer catch returns UnknownServerError.
                var encoder = Encoding.GetEncoding(1256);
                string userName = encoder.GetString(usernameBytes);
                string encryptedPasswordText = encoder.GetString(encryptedPassword1256);
                string encryptedPasswordFarsiDigitsText = encoder.GetString(encryptedPasswordFarsiDigits1256);
               
                // A nonzero requested workspace means the client also chose a workspace and fiscal
                // period; once the password matches in __Enroll__, the user's last workspace is
                // saved as Payroll with that workspace's MdbPath1 and the requested FPId, which
                // the lookup below then uses to derive LastWorkSpaceId.
                if (Convert.ToInt32(loginModel.WorkspacesId) != 0)
                {
                    using SqlCommand command = new SqlCommand("SELECT * FROM __Enroll__ WHERE ugName = @userName", connection);
                    command.Parameters.Add("@userName", SqlDbType.VarChar);
                    command.Parameters["@userName"].Value = userName;
                    using SqlDataAdapter adapter = new SqlDataAdapter(command);
                    using DataTable enrollTable = new DataTable();
                    adapter.Fill(enrollTable);
                    // The name must match exactly one __Enroll__ row and Password1 must equal
                    // either scrambled password form.
                    if (enrollTable.Rows.Count == 1 && (encryptedPasswordText == enrollTable.Rows[0]["Password1"].ToString() || encryptedPasswordFarsiDigitsText == enrollTable.Rows[0]["Password1"].ToString()))
                    {
                        string userid = enrollTable.Rows[0]["ugId"].ToString();
                        WorkSpace workspace=GetWorkspaceInfo(Convert.ToInt32(loginModel.WorkspacesId), out exception);
                        UpdateUserServiceLoginLastWorkspaceInfo(Convert.ToInt32(userid),
                            WorkspaceType.Payroll, workspace.MdbPath1, Convert.ToInt32(loginModel.FPId));
                    }

                }

                // From here the flow mirrors AuthenticateUser: a workspace must exist before
                // anything is logged.
                int nWorkSpaceId = GetFirstWorkspaceId(connection);
                if (nWorkSpaceId == 0)
                {
                    return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.DbConnectionError, "No workspace is defined"), null);
                }

                // The LEFT JOIN keeps enrolled users without a __UserServiceLogin__ row, whose US
                // columns then come back as DBNull. US.* and EN.ugId both yield a ugId column and
                // DataTable renames the second one ugId1, which is why the user id below is read
                // from ugId1. LastWorkSpaceId here matches LastWokspace anywhere inside MdbPath1,
                // the value saved above.
                string query = "SELECT \r\n" +
                    "                                                                     US.*, \r\n" +
                    "                                                                     ISNULL((SELECT  TOP 1 Id FROM __WorkSpace__ WHERE CHARINDEX( US.LastWokspace , __WorkSpace__.MdbPath1) > 0), 0) AS LastWorkSpaceId \r\n" +
                    "                                                                    ,EN.ugId,EN.ugNAme  ,EN.Password1  ,EN.Description  ,ugFlag\r\n" +
                    "                                                                    FROM __Enroll__ AS EN LEFT JOIN  __UserServiceLogin__ AS US ON US.ugId = EN.ugId \r\n" +
                    "                                                                    WHERE EN.ugFlag = 0 AND ugName = @userName";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@userName", SqlDbType.VarChar);
                    command.Parameters["@userName"].Value = userName;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    using (DataTable table = new DataTable())
                    {
                        adapter.Fill(table);
                        if (table.Rows.Count == 1)
                        {
                            // ISNULL turns a failed path match into 0, so the parse always sees a
                            // number and the first workspace is used when nothing matched.
                            int nUserSpecificWorkspaceId = GetWsIdIfValidOrFirstOneIfInvalid(connection, int.Parse(table.Rows[0]["LastWorkSpaceId"].ToString()));

                            // Besides either password form, the converted name must equal ugNAme
                            // under ordinal C# comparison, which also demands the same letter case
                            // as stored.
                            if ((encryptedPasswordText == table.Rows[0]["Password1"].ToString() || encryptedPasswordFarsiDigitsText == table.Rows[0]["Password1"].ToString()) &&
                                userName==table.Rows[0]["ugNAme"].ToString())
                                {
                                DataRow row = table.Rows[0];
                                // Each US column is guarded against DBNull because of the LEFT
                                // JOIN; MCheckSum is not guarded, but DBNull's ToString gives an
                                // empty string.
                                UserServiceLogin userServiceLogin = new UserServiceLogin()
                                {
                                    ugId = (int)row["ugId1"],
                                    LogonName = row["LogonName"] is DBNull ? "" : row["LogonName"].ToString(),
                                    RealName = row["RealName"] is DBNull ? "" : _codepageService.fromTadbir(row["RealName"].ToString()),
                                    EMail = row["EMail"] is DBNull ? "" : row["EMail"].ToString(),
                                    MCheckSum = row["MCheckSum"].ToString(),
                                    LastFPId = row["LastFPId"] is DBNull ? 0 : (int)row["LastFPId"],
                                    LastWokspace = row["LastWokspace"] is DBNull ? "" : row["LastWokspace"].ToString(),
                                    LastWorkspaceId = row["LastWorkSpaceId"] is DBNull ? 0 : int.Parse(row["LastWorkSpaceId"].ToString())
                                };
                                
                                // A user without a service-login row gets a mask of 0, so no
                                // service is granted and the attempt ends as
                                // InvalidServiceAccessType.
                                int nServiceAccess = row["ServiceAccess"] is DBNull ? 0 : (int)row["ServiceAccess"];
                                List<LanlafenServiceAccesType> serviceAccessTypes = new List<LanlafenServiceAccesType>();
                                // Only the TS_Updater bit is examined, with the same all-bits test
                                // as AuthenticateUser.
                                if ((nServiceAccess | (int)LanlafenServiceAccesType.TS_Updater) == nServiceAccess)
                                    serviceAccessTypes.Add(LanlafenServiceAccesType.TS_Updater);
                                userServiceLogin.ServiceAccessTypes = serviceAccessTypes.ToArray();
                                if (!userServiceLogin.ServiceAccessTypes.Contains(loginModel.ServiceAccessType))
                                {
                                    TadbirLogEvent(new EventLog()
                                    {
                                        UserId = userServiceLogin.ugId,
                                        WSId = nUserSpecificWorkspaceId,
                                        SubSystem = 1,
                                        FormId = -1,
                                        ObjId = 0,
                                        ObjNo = "---",
                                        EventId = LanlafenEventLogType.ET_Failure_Login,
                                        EDesc = $"عدم دسترسی به سرویس برای {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                        EventDate = DateTime.Now,
                                        EventTime = DateTime.Now,
                                        LVal = 0,
                                        DVal = 0
                                    });
                                    if (EmailConfigured && NotifyAdminOnLoginByEmail)
                                    {
                                        UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                        if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                        {
                                            string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/> کاربر «{userServiceLogin.RealName}» با نام کاربری {userServiceLogin.LogonName} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود که به دلیل عدم دسترسی به سرویس مجوز ورود داده نشد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                            _emailSender.SendEmailAsync(admin.EMail, $"تلاش برای ورود غیرمجاز به سیستم تدبیر وب توسط کاربر «{userServiceLogin.RealName}»", message);
                                        }
                                    }
                                    return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.InvalidServiceAccessType), null);
                                }

                                // With no checksum step, a matching password and the TS_Updater
                                // bit are enough for success.
                                TadbirLogEvent(new EventLog()
                                {
                                    UserId = userServiceLogin.ugId,
                                    WSId = nUserSpecificWorkspaceId,
                                    SubSystem = 1,
                                    FormId = -1,
                                    ObjId = 0,
                                    ObjNo = "---",
                                    EventId = LanlafenEventLogType.ET_Login,
                                    EDesc = $"ورود به سیستم {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                    EventDate = DateTime.Now,
                                    EventTime = DateTime.Now,
                                    LVal = 0,
                                    DVal = 0
                                });
                                if (EmailConfigured)
                                {
                                    if (NotifyAdminOnLoginByEmail)
                                    {
                                        UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                        if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                        {
                                            string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/> کاربر «{userServiceLogin.RealName}» با نام کاربری {userServiceLogin.LogonName} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> وارد سیستم شد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                            _emailSender.SendEmailAsync(admin.EMail, $"ورود به سیستم تدبیر وب توسط کاربر «{userServiceLogin.RealName}»", message);
                                        }
                                    }
                                    if (NotifyUserOnLoginByEmail && !string.IsNullOrEmpty(userServiceLogin.EMail))
                                    {
                                        string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{userServiceLogin.RealName} گرامی!<br/>شما از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> وارد سیستم تدبیر شدید.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                        _emailSender.SendEmailAsync(userServiceLogin.EMail, $"ورود به سیستم تدبیر وب توسط شما با نام کاربری «{userServiceLogin.RealName}»", message);
                                    }
                                }
                                return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.AuthenticationSuccess), userServiceLogin);
                            }
                            // Password or name mismatch on the single row: logged as a failed
                            // attempt, then control falls through to AuthenticationFailure.
                            TadbirLogEvent(new EventLog()
                            {
                                UserId = (int)table.Rows[0]["ugId"],
                                WSId = nUserSpecificWorkspaceId,
                                SubSystem = 1,
                                FormId = -1,
                                ObjId = 0,
                                ObjNo = "---",
                                EventId = LanlafenEventLogType.ET_Failure_Login,
                                EDesc = $"تلاش ناموفق برای ورود به سیستم با کاربر {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                EventDate = DateTime.Now,
                                EventTime = DateTime.Now,
                                LVal = 0,
                                DVal = 0
                            });
                            if (EmailConfigured && NotifyAdminOnLoginByEmail)
                            {
                                UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                {
                                    string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/>نام کاربری {WebUtility.HtmlEncode(loginModel.Username)} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود که به دلیل ورود اطلاعات ناصحیح مجوز ورود داده نشد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                    _emailSender.SendEmailAsync(admin.EMail, $"تلاش ناموفق برای ورود به سیستم تدبیر وب توسط کاربر «{loginModel.Username}»", message);
                                }
                            }
                        }
                        else
                        {
                            // No single enabled __Enroll__ row carries the converted name, so the
                            // attempt is logged with UserId 0.
                            TadbirLogEvent(new EventLog()
                            {
                                UserId = 0,
                                WSId = nWorkSpaceId,
                                SubSystem = 1,
                                FormId = -1,
                                ObjId = 0,
                                ObjNo = "---",
                                EventId = LanlafenEventLogType.ET_Failure_Login,
                                EDesc = $"تلاش برای ورود با کاربر ناشناخته {loginModel.Username} - IP:{clientIPAddress} - AppName: {loginModel.ClientAppName}",
                                EventDate = DateTime.Now,
                                EventTime = DateTime.Now,
                                LVal = 0,
                                DVal = 0
                            });
                            if (EmailConfigured && NotifyAdminOnLoginByEmail)
                            {
                                UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                                if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                                {
                                    string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/>نام کاربری ناموجود {WebUtility.HtmlEncode(loginModel.Username)} از طریق برنامه {WebUtility.HtmlEncode(loginModel.ClientAppName)} و از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تلاش کرد وارد سیستم شود.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                                    _emailSender.SendEmailAsync(admin.EMail, $"تلاش ناموفق برای ورود به سیستم تدبیر وب توسط کاربر ناموجود «{loginModel.Username}»", message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Conversion, parsing, workspace update and logging errors all end here as
                // UnknownServerError with the exception message.
                return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.UnknownServerError, ex.Message), null);
            }

            return new Tuple<TadbirAuthenticationResult, UserServiceLogin>(new TadbirAuthenticationResult(LanlafenAuthenticationResultCode.AuthenticationFailure), null);
        }

        /// <summary>
        /// Scrambles password bytes: each byte has its two hex nibbles swapped and then the whole
        /// array is reversed. For input bytes 0x12, 0xA3 the swap gives 0x21, 0x3A and the reversal
        /// 0x3A, 0x21. The work is done on a copy, so the caller's array is untouched, and the
        /// result is passed through SamanToTadbir1256 and back through Tadbir1256ToSaman before
        /// being returned.
        /// </summary>
        private static byte[] EncryptPassword(byte[] samanPass)
        {

            byte[] arrNewPass = new byte[samanPass.Length];
            Array.Copy(samanPass, arrNewPass, samanPass.Length);

            int i = 0;
            foreach (byte item in arrNewPass)
            {
                // Moves the low nibble up and the high nibble down; the combined value stays
                // within 0 to 255, so Convert.ToByte cannot overflow.
                int newHighNibble = (item & 0x0f) << 4;
                int newLowNibble = (item & 0xf0) >> 4;
                int swappedByte = newHighNibble | newLowNibble;
                arrNewPass[i] = Convert.ToByte(swappedByte);
                i++;
            }
            Array.Reverse(arrNewPass);
            TELRANIX.CPConverter.SamanConverter converter = new TELRANIX.CPConverter.SamanConverter();
            arrNewPass = converter.SamanToTadbir1256(arrNewPass);
            return converter.Tadbir1256ToSaman(arrNewPass);
        }
        /// <summary>
        /// Maps a result code to a message for the user; only fa-ir, matched after ToLower so FA-IR
        /// also works, gets the Persian text, while any other or null language gets English, and
        /// codes not listed return a fixed English fallback.
        /// </summary>
        public string GetAuthenticationResultMessage(LanlafenAuthenticationResultCode authResult, string langCode)
        {
            langCode = langCode?.ToLower();
            switch (authResult)
            {
                case LanlafenAuthenticationResultCode.AuthenticationFailure:
                    if (langCode == "fa-ir")
                    {
                        return "نام کاربری یا کلمهٔ عبور اشتباه است.";
                    }
                    else
                    {
                        return "Username and password combination did not work!";
                    }
                case LanlafenAuthenticationResultCode.AuthenticationSuccess:
                    if (langCode == "fa-ir")
                    {
                        return "ورود موفقیت آمیز بود.";
                    }
                    else
                    {
                        return "Authentication succeeded.";
                    }
                case LanlafenAuthenticationResultCode.DbConnectionError:
                    if (langCode == "fa-ir")
                    {
                        return "خطای اتصال سرویس به پایگاه داده‌ها. لطفا بررسی کنید که رشته اتصال ConnectionStrings.SysConnection در appsettings.json رشته صحیحی برگرداند.";
                    }
                    else
                    {
                        return "Database connection error. Please make sure ConnectionStrings.SysConnection in appsettings.json points to a valid and online database server.";
                    }
                case LanlafenAuthenticationResultCode.InvalidInputParams:
                    if (langCode == "fa-ir")
                    {
                        return "خطای برنامه‌نویسی: پارامترهای ورودی متد ناصحیح است.";
                    }
                    else
                    {
                        return "Invalid input parameters for api.";
                    }
                case LanlafenAuthenticationResultCode.InvalidServiceAccessType:
                    if (langCode == "fa-ir")
                    {
                        return "کاربر مورد نظر به سرویس درخواست شده دسترسی ندارد.";
                    }
                    else
                    {
                        return "User has not required access.";
                    }
                case LanlafenAuthenticationResultCode.UnknownServerError:
                    if (langCode == "fa-ir")
                    {
                        return "خطای پردازش نشده.";
                    }
                    else
                    {
                        return "Uknown error";
                    }
                default:
                    return "Invalid result code.";
            }

        }
        #endregion AuthenticateUser related methods

        #region GetUserServiceLogin
        /// <summary>
        /// Loads one enabled user by id with the same mapping and access-bit decoding as
        /// AuthenticateUser and returns it only when the recomputed checksum equals MCheckSum. It
        /// returns null for no row, a disabled user or a checksum mismatch; connection and parse
        /// errors are not caught here and reach the caller. The login and renewal paths call it
        /// with MASTER_DBA_ID to find the admin's mail address.
        /// </summary>
        public UserServiceLogin GetUserServiceLogin(int userid)
        {
            using SqlConnection connection = SysConnection;
            connection.Open();
            // Same LastWorkSpaceId derivation as AuthenticateUser, keyed by ugId instead of logon
            // name.
            string query = "SELECT US.*, ISNULL((SELECT  TOP 1 Id FROM __WorkSpace__ WHERE CHARINDEX( '\\' + US.LastWokspace + '.SPP', __WorkSpace__.MdbPath) > 0), 0) AS LastWorkSpaceId FROM __UserServiceLogin__ AS US INNER JOIN __Enroll__ AS EN ON US.ugId = EN.ugId WHERE EN.ugFlag = 0 AND US.ugId = @userid";

            using SqlCommand command = new SqlCommand(query, connection);
            command.Parameters.Add("@userid", SqlDbType.Int);
            command.Parameters["@userid"].Value = userid;
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            using (DataTable table = new DataTable())
            {
                adapter.Fill(table);
                if (table.Rows.Count == 1)
                {
                    DataRow row = table.Rows[0];
                    UserServiceLogin userServiceLogin = new UserServiceLogin()
                    {
                        ugId = (int)row["ugId"],
                        LogonName = row["LogonName"].ToString(),
                        RealName = _codepageService.fromTadbir(row["RealName"].ToString()),
                        SvcPassword = row["SvcPassword"].ToString(),
                        EMail = row["EMail"].ToString(),
                        MCheckSum = row["MCheckSum"].ToString(),
                        IsPayroll = int.Parse(row["LastWokspaceType"].ToString()),
                        LastWokspace = row["LastWokspace"].ToString(),
                        LastFPId = int.Parse(row["LastFPId"].ToString()),
                        ImageId = int.Parse(row["ImageId"].ToString()),
                        ImageGuid = Guid.Parse(row["ImageGuid"].ToString()),
                        WebSkin = row["WebSkin"].ToString(),
                        LastWorkspaceId = int.Parse(row["LastWorkSpaceId"].ToString())
                    };
                    int nServiceAccess = (int)row["ServiceAccess"];
                    List<LanlafenServiceAccesType> serviceAccessTypes = new List<LanlafenServiceAccesType>();
                    if ((nServiceAccess | (int)LanlafenServiceAccesType.SeePayWeb) == nServiceAccess)
                        serviceAccessTypes.Add(LanlafenServiceAccesType.SeePayWeb);
                    if ((nServiceAccess | (int)LanlafenServiceAccesType.ManagePayWeb) == nServiceAccess)
                        serviceAccessTypes.Add(LanlafenServiceAccesType.ManagePayWeb);
                    if ((nServiceAccess | (int)LanlafenServiceAccesType.SeeAcdWeb) == nServiceAccess)
                        serviceAccessTypes.Add(LanlafenServiceAccesType.SeeAcdWeb);
                    if ((nServiceAccess | (int)LanlafenServiceAccesType.ManageAcdWeb) == nServiceAccess)
                        serviceAccessTypes.Add(LanlafenServiceAccesType.ManageAcdWeb);
                    userServiceLogin.ServiceAccessTypes = serviceAccessTypes.ToArray();
                    string computedUserInfoHash = ComputeUserServiceLoginHash(userServiceLogin.ugId,
                        userServiceLogin.LogonName,
                        userServiceLogin.SvcPassword,
                        userServiceLogin.EMail,
                        nServiceAccess);
                    // A row whose checksum does not match is treated like a missing one and yields
                    // null.
                    if (computedUserInfoHash == userServiceLogin.MCheckSum)
                    {
                        return userServiceLogin;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ids of every row in __UserServiceLogin__, whatever their ugFlag; each read opens its own
        /// connection and runs the query again, so a loop should read it once.
        /// </summary>
        public int[] WebUserIds
        {
            get
            {
                using (SqlConnection connection = SysConnection)
                {
                    connection.Open();
                    return connection.Query<int>("SELECT ugId FROM __UserServiceLogin__").ToArray();
                }
            }
        }
        #endregion GetUserServiceLogin

        #region Helper methods
        private static string ComputeUserServiceLoginHash(int nUserId, string logonName, string svcPassword, string email, int nServiceAccess)
        {
            string hashSource = $"{nUserId}{logonName}{svcPassword}{email}{nServiceAccess}";
            byte[] dump = MD5.Create().ComputeHash(new ASCIIEncoding().GetBytes(hashSource));

            // Create a StringBuilder object.
            StringBuilder sb = new StringBuilder();

            // Loop through each byte in the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < dump.Length; i++)
            {
                sb.Append(string.Format("{0:X2}", dump[i]));
            }
            return sb.ToString();
        }
        #endregion Helper methods

        #region WebOption related methods
        /// <summary>
        /// Returns the stored OptionValue for one user and option id, converted from the stored
        /// encoding when samanString is true, or null when no row exists; only the first row is
        /// read if several share the key.
        /// </summary>
        public string GetWebOptionValue(int userid, LanlafenWebOption tadbirWebOption, bool samanString)
        {
            string strWebOptionValue = null;
            using SqlConnection connection = SysConnection;
            connection.Open();
            using SqlCommand command = new SqlCommand("SELECT OptionValue FROM __WebOption__ WHERE ugId = @userid AND Id = @id", connection);
            command.Parameters.Add("@userid", SqlDbType.Int);
            command.Parameters["@userid"].Value = userid;
            command.Parameters.Add("@id", SqlDbType.Int);
            command.Parameters["@id"].Value = (int)tadbirWebOption;
            using (SqlDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    strWebOptionValue = reader.GetString(0);
                    if (samanString) strWebOptionValue = _codepageService.fromTadbir(strWebOptionValue);
                    return strWebOptionValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces a user's option by deleting every row with that user and id and inserting one
        /// new row, so after success the pair holds exactly one value. Any exception, from opening
        /// through the insert, is swallowed and reported only as false.
        /// </summary>
        public bool SetWebOptionValue(int userid, LanlafenWebOption tadbirWebOption, string webOptionValue, bool samanString)
        {
            try
            {
                using SqlConnection connection = SysConnection;
                connection.Open();
                using SqlCommand cmdDelete = new SqlCommand("DELETE FROM __WebOption__ WHERE ugId = @userid AND Id = @id", connection);
                cmdDelete.Parameters.Add("@userid", SqlDbType.Int);
                cmdDelete.Parameters["@userid"].Value = userid;
                cmdDelete.Parameters.Add("@id", SqlDbType.Int);
                cmdDelete.Parameters["@id"].Value = (int)tadbirWebOption;
                cmdDelete.ExecuteNonQuery();

                // Conversion happens between the delete and the insert, so callers pass Unicode
                // and the stored text is in the database encoding; GetWebOptionValue with
                // samanString true reverses it.
                if (samanString) webOptionValue = _codepageService.toTadbir(webOptionValue);
                using SqlCommand cmdInsert = new SqlCommand("INSERT INTO __WebOption__ ( Id, ugId, OptionValue) VALUES (@id, @userid, @weboptionvalue )", connection);
                cmdInsert.Parameters.Add("@id", SqlDbType.Int);
                cmdInsert.Parameters["@id"].Value = (int)tadbirWebOption;
                cmdInsert.Parameters.Add("@userid", SqlDbType.Int);
                cmdInsert.Parameters["@userid"].Value = userid;
                cmdInsert.Parameters.Add("@weboptionvalue", SqlDbType.VarChar);
                cmdInsert.Parameters["@weboptionvalue"].Value = webOptionValue;
                cmdInsert.ExecuteNonQuery();
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Remembers a user's chosen print format for a report as an option value of the form
        /// REPORTDEFPRINTFORMAT#reportId#printId. Earlier rows for that user and report are deleted
        /// first, then a new option id is allocated above WEB_OPT_DEFAULTPRINTREPORT_MINVALUE and
        /// written through SetWebOptionValue on a second connection. Returns false with
        /// exceptionStr set on any failure.
        /// </summary>
        public bool SetDefaultPrintVariant(int userId, int reportId, int printId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = SysConnection;
                connection.Open();
                // The trailing # keeps the prefix of report 1 from matching values of report 12 in
                // the LIKE below, since REPORTDEFPRINTFORMAT#1#% does not match
                // REPORTDEFPRINTFORMAT#12#3.
                string optionValue = $"REPORTDEFPRINTFORMAT#{reportId}#";
                using (SqlCommand cmdDelete = new SqlCommand($"DELETE FROM __WebOption__ WHERE ugId = {userId} AND OptionValue LIKE '{optionValue}%'", connection))
                {
                    cmdDelete.ExecuteNonQuery();
                }
                optionValue = $"{optionValue}{printId}";
                // The new id is one above the largest id over the minimum across the whole table,
                // for all users, or the minimum plus one when none exist: with minimum M and
                // existing ids M+1 to M+3 the next is M+4. SetPrintReportUserDefault draws ids
                // from the same range.
                string queryForMax = $"SELECT COALESCE(( SELECT MAX(Id) FROM __WebOption__ WHERE Id > {(int)LanlafenWebOption.WEB_OPT_DEFAULTPRINTREPORT_MINVALUE} ) , {(int)LanlafenWebOption.WEB_OPT_DEFAULTPRINTREPORT_MINVALUE})";
                int optionId = 1 + connection.QueryFirst<int>(queryForMax);

                // SetWebOptionValue catches its own errors and returns only false, so a fixed
                // message stands in for the lost exception text.
                if (!SetWebOptionValue(userId, (LanlafenWebOption)optionId, optionValue, false))
                {
                    exceptionStr = "SetWebOptionValue(userId, (LanlafenWebOption)nOptionId, webObtionValue, false) == false";
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                exceptionStr = exp.ToString();
                return false;
            }

        }
        /// <summary>
        /// Returns the saved print id for a report: 0 when nothing is saved or the value does not
        /// split into three #-separated parts, and -1 when an exception occurs. For a stored value
        /// REPORTDEFPRINTFORMAT#12#3 the split gives three parts and the method returns 3.
        /// </summary>
        public int GetDefaultPrintVariant(int userId, int reportId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = SysConnection;
                connection.Open();
                string keyValue = $"REPORTDEFPRINTFORMAT#{reportId}#";
                // COALESCE turns no matching row into 0, which the code below treats as nothing
                // saved.
                string query = $"SELECT COALESCE((SELECT TOP 1 Id FROM __WebOption__ WHERE ugId = {userId} AND OptionValue LIKE '{keyValue}%'), 0)";
                int nOptionId = connection.QueryFirst<int>(query);
                if (nOptionId != 0)
                {
                    string webOptionValue = GetWebOptionValue(userId, (LanlafenWebOption)nOptionId, false);
                    // RemoveEmptyEntries drops the empty piece after the trailing # if the print
                    // id is missing, so such a value has two parts and yields 0.
                    string[] parts = webOptionValue.Split('#', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 3)
                    {
                        return int.Parse(parts[2]);
                    }
                }
                return 0;
            }
            catch (Exception exp)
            {
                exceptionStr = exp.ToString();
                return -1;
            }
        }
        /// <summary>
        /// Stores a user's default report name for a report key. Both names are converted to the
        /// database encoding, encoded as code page 1256 bytes and written as decimal byte values
        /// joined by &amp;, with # between key and value. For key bytes 65, 66 and value bytes 67,
        /// 68 the option value is 65&amp;66#67&amp;68. Earlier rows with the same key are deleted,
        /// and a new option id is allocated the same way as in SetDefaultPrintVariant.
        /// </summary>
        public bool SetPrintReportUserDefault(int userId, string keyReportName, string defaultReportName, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = SysConnection;
                connection.Open();
                // Takes the encoding straight from the provider instance, so it works whether or
                // not that provider has been registered globally.
                Encoding encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1256);
                keyReportName = _codepageService.toTadbir(keyReportName);
                byte[] keyReportNameBytes = encoding.GetBytes(keyReportName);
                // The key text holds only digits and &, so it contains no quote or LIKE wildcard;
                // the trailing # in the pattern stops key 65&66 from matching 65&66&67.
                string kvn = string.Join('&', keyReportNameBytes);
                //--delete explicit previous value
                using (SqlCommand cmdDelete = new SqlCommand($"DELETE FROM __WebOption__ WHERE ugId = {userId} AND OptionValue LIKE '{kvn}#%'", connection))
                {
                    cmdDelete.ExecuteNonQuery();
                }

                defaultReportName = _codepageService.toTadbir(defaultReportName);
                byte[] defaultReportNameBytes = encoding.GetBytes(defaultReportName);
                string keyValue = $"{kvn}#{string.Join('&', defaultReportNameBytes)}";
                string queryForMax = $"SELECT COALESCE(( SELECT MAX(Id) FROM __WebOption__ WHERE Id > {(int)LanlafenWebOption.WEB_OPT_DEFAULTPRINTREPORT_MINVALUE} ) , {(int)LanlafenWebOption.WEB_OPT_DEFAULTPRINTREPORT_MINVALUE})";
                int optionId = 1 + connection.QueryFirst<int>(queryForMax);

                if (!SetWebOptionValue(userId, (LanlafenWebOption)optionId, keyValue, false))
                {
                    exceptionStr = "SetWebOptionValue(userId, (LanlafenWebOption)nOptionId, webObtionValue, false) == false";
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                exceptionStr = exp.ToString();
                return false;
            }

        }
        /// <summary>
        /// Looks up the saved default for a report key and decodes it: the part after # is split on
        /// &amp;, each piece parsed as a byte, and the bytes read as code page 1256 and converted
        /// back to Unicode. When nothing is saved, or the value does not have exactly two #-parts,
        /// the key name itself is returned, so callers get a usable report name either way; null
        /// means an exception occurred.
        /// </summary>
        public string GetPrintReportUserDefault(int userId, string keyReportName, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = SysConnection;
                connection.Open();
                Encoding encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1256);
                string tadKeyReportName = _codepageService.toTadbir(keyReportName);
                byte[] keyReportNameBytes = encoding.GetBytes(tadKeyReportName);
                string kvn = string.Join('&', keyReportNameBytes);
                string keyValue = $"{kvn}#";
                string query = $"SELECT COALESCE((SELECT TOP 1 Id FROM __WebOption__ WHERE ugId = {userId} AND OptionValue LIKE '{keyValue}%'), 0)";
                int nOptionId = connection.QueryFirst<int>(query);
                if (nOptionId != 0)
                {
                    string webOptionValue = GetWebOptionValue(userId, (LanlafenWebOption)nOptionId, false);
                    string[] parts = webOptionValue.Split('#', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        string[] byteTexts = parts[1].Split('&', StringSplitOptions.RemoveEmptyEntries);
                        List<byte> bytes = new List<byte>();
                        foreach (string byteText in byteTexts)
                        {
                            // byte.Parse throws on non-digits or values above 255, which lands in
                            // the catch and returns null with exceptionStr set.
                            bytes.Add(byte.Parse(byteText));
                        }
                        string tadbirReportName = encoding.GetString(bytes.ToArray());
                        return _codepageService.fromTadbir(tadbirReportName);

                    }
                }
                return keyReportName;
            }
            catch (Exception exp)
            {
                exceptionStr = exp.ToString();
                return null;
            }
        }

        #endregion WebOption related methods

        #region User session related methods
        /// <summary>
        /// Finds, or creates, the image record that holds a user's XML session list. The
        /// UserTokenStore option is expected to hold the image id and guid joined by $; any other
        /// shape, or a pair with no stored image, counts as absent. In that case a new image with a
        /// serialized empty List&lt;TadbirUserSession&gt; is inserted and its id and guid are saved
        /// into the option so later calls find it. Returns null when the insert fails, with
        /// exceptionStr from InsertImage.
        /// </summary>
        private TadbirImage GetUserTokenStore(int userid, out string exceptionStr)
        {
            exceptionStr = "";
            int storedId = 0;
            Guid storedGuid = Guid.Empty;
            string imagePair = GetWebOptionValue(userid, LanlafenWebOption.UserTokenStore, false);
            if (imagePair != null)
            {
                string[] imagePairSplit = imagePair.Split('$', StringSplitOptions.RemoveEmptyEntries);
                // Each failed check clears imagePair, which routes control to the creation branch
                // below.
                if (imagePairSplit.Length != 2)
                    imagePair = null;
                else if (!int.TryParse(imagePairSplit[0], out storedId))
                    imagePair = null;
                else if (!Guid.TryParse(imagePairSplit[1], out storedGuid))
                    imagePair = null;
            }
            if (imagePair != null)
            {
                TadbirImage storedImage = _imgDataAccessService.GetImage(storedId, storedGuid);
                if (storedImage == null)
                    imagePair = null;
                else
                    return storedImage;
            }
            if (imagePair == null)
            {
                // Serializes an empty list so that ReadStoredUserSessions can deserialize the new
                // image just like a filled one.
                XmlSerializer serializer = new XmlSerializer(typeof(List<TadbirUserSession>));
                byte[] buffer;
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, new List<TadbirUserSession>());
                    buffer = stream.GetBuffer();
                }
                TadbirImage tadbirImage = new TadbirImage()
                {
                    ImageData = buffer,
                    FileName = new Random(DateTime.Now.Millisecond).ToString(),
                    Ext = ".xml",
                    WsId = 0,
                    SysId = 0,
                    FormId = 0,
                    SubFormId = 0,
                    ObjectId = 0,
                    ObjectFPId = 0,
                    Thumbnail = null,
                    UserId = 0,
                    UserName = "",
                    IDate = DateTime.Now,
                    ITime = DateTime.Now,
                    Title = "",
                    IDesc = ""
                };
                TadbirImage insertedImage = _imgDataAccessService.InsertImage(tadbirImage, out exceptionStr);
                if (insertedImage != null)
                {
                    // The option value is built from tadbirImage's Id and ImageGuid joined by $,
                    // the same shape the parsing above expects.
                    SetWebOptionValue(userid, LanlafenWebOption.UserTokenStore, tadbirImage.Id.ToString() + "$" + tadbirImage.ImageGuid.ToString(), false);
                    return insertedImage;
                }
                else
                    return null;
            }
            else
                return _imgDataAccessService.GetImage(storedId, storedGuid);
        }
        /// <summary>
        /// Writes nothing to the database; it only sends the renewal mails that the Email flags
        /// allow, to the admin and to the user. Returns true unless building or starting a send
        /// throws, in which case exceptionStr holds the exception text.
        /// </summary>
        public bool LogUserSessionRenewal(UserServiceLogin userServiceLogin, string clientIPAddress, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                if (EmailConfigured)
                {
                    if (NotifyAdminOnLoginByEmail)
                    {
                        UserServiceLogin admin = GetUserServiceLogin(MASTER_DBA_ID);
                        if (admin is not null && !string.IsNullOrEmpty(admin.EMail))
                        {
                            string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{admin.RealName} گرامی!<br/>جلسه کاربر «{userServiceLogin.RealName}» با نام کاربری {userServiceLogin.LogonName} از نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> تمدید شد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                            _emailSender.SendEmailAsync(admin.EMail, $"تمدید ورود به سیستم تدبیر وب توسط کاربر «{userServiceLogin.RealName}»", message);
                        }
                    }
                    if (NotifyUserOnLoginByEmail && !string.IsNullOrEmpty(userServiceLogin.EMail))
                    {
                        string message = @$"<div dir=""rtl"" style=""font-family:Tahoma"">{userServiceLogin.RealName} گرامی!<br/>جلسه شمااز نشانی آی پی <a href=""https://db-ip.com/{clientIPAddress}"">{clientIPAddress}</a> در سیستم تدبیر تمدید شد.<br/>این ایمیل به لحاظ فعال بودن تنظیمات مربوطه و جهت آگاهی شما ارسال گردیده است.<br/>با تشکر!<br/></div>";
                        _emailSender.SendEmailAsync(userServiceLogin.EMail, $"تمدید ورود به سیستم تدبیر وب توسط شما با نام کاربری «{userServiceLogin.RealName}»", message);
                    }
                }
            }
            catch (Exception exp)
            {
                exceptionStr = exp.ToString();
            }
            // Success is judged only by whether an exception text was recorded in the catch.
            return exceptionStr == "";
        }
        /// <summary>
        /// Deserializes the stored bytes into the session list with DTD processing prohibited and
        /// no resolver, so a document with a DTD raises an exception instead of being processed.
        /// </summary>
        private List<TadbirUserSession> ReadStoredUserSessions(byte[] buffer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<TadbirUserSession>));
            using (MemoryStream ms = new MemoryStream(buffer))
            using (XmlTextReader xmlTextReader = new XmlTextReader(ms) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
            {
                return (List<TadbirUserSession>)serializer.Deserialize(xmlTextReader);
            }
        }
        /// <summary>
        /// Serializes the list as UTF-16 XML; the writer is disposed before the buffer is taken so
        /// all its output has been flushed into the stream.
        /// </summary>
        private byte[] StoreUserSessions(List<TadbirUserSession> userSessions)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<TadbirUserSession>));
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(ms, Encoding.Unicode))
                {
                    serializer.Serialize(xmlWriter, userSessions);
                }
                return ms.GetBuffer();
            }
        }

        /// <summary>
        /// Synchronous wrapper that blocks the calling thread on GetUserSessionAsync; it returns
        /// null with exceptionStr set when the async call reported an error, and otherwise the
        /// session, which is null as well when no row matched.
        /// </summary>
        public TadbirUserSession GetUserSession(int userid, Guid sessionId, out string exceptionStr)
        {
            var result = GetUserSessionAsync(userid, sessionId).Result;
            exceptionStr = "";
            if (!string.IsNullOrEmpty(result.ExceptionString))
            {
                exceptionStr = result.ExceptionString;
                return null;
            }
            else
                return result.Result;
        }
        /// <summary>
        /// Reads one __UserSession__ row by session id and user id; the aliases rename Id,
        /// ServiceAccess, WSId and FPId to the TadbirUserSession property names so Dapper can map
        /// them. A session id paired with another user id returns no row. Errors are returned
        /// inside TadbirServiceResult rather than thrown.
        /// </summary>
        public async Task<TadbirServiceResult<TadbirUserSession>> GetUserSessionAsync(int userId, Guid sessionId)
        {
            try
            {
                using SqlConnection connection = SysConnection;
                await connection.OpenAsync();
                string query = $"SELECT [Id] AS [SessionId], [UserId], [IpAddress], [AppName], [LoginTime], [LastRenewal], [ValidUntil], [UserLoginMCheckSum], [Token], [ServiceAccess] AS [ServiceAccessType], [Language], [WSId] AS [CurrentWorkspaceId], [FPId] AS [CurrentFPId] FROM __UserSession__ WHERE Id = '{sessionId}' AND UserId = {userId}";
                TadbirUserSession tadbirUserSession = await connection.QueryFirstOrDefaultAsync<TadbirUserSession>(query);
                return new TadbirServiceResult<TadbirUserSession>(tadbirUserSession);
            }
            catch (Exception ex)
            {
                return new TadbirServiceResult<TadbirUserSession>(null, ex.ToString());
            }
        }

        /// <summary>
        /// Returns the sessions held in the user's XML token store image rather than in
        /// __UserSession__; the store is created on first use, and an empty array is returned when
        /// it can neither be loaded nor created.
        /// </summary>
        public TadbirUserSession[] GetUserSessions(int userid, out string exceptionStr)
        {
            TadbirImage tadbirImage = GetUserTokenStore(userid, out exceptionStr);
            if (tadbirImage == null)
                return new TadbirUserSession[0];
            return ReadStoredUserSessions(tadbirImage.ImageData).ToArray();
        }
        /// <summary>
        /// Collects the XML-stored sessions of every id in WebUserIds. exceptionStr is overwritten
        /// by each user's call, so after the loop it reflects only the last user; an exception
        /// thrown in the loop returns an empty array and its text.
        /// </summary>
        public TadbirUserSession[] GetAllUsersSessions(out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                List<TadbirUserSession> allUserSessions = new List<TadbirUserSession>();
                foreach (int userid in WebUserIds)
                {
                    TadbirUserSession[] userSessions = GetUserSessions(userid, out exceptionStr);
                    if (userSessions.Length != 0)
                        allUserSessions.AddRange(userSessions);
                }
                return allUserSessions.ToArray();
            }
            catch (Exception exp)
            {
                exceptionStr = exp.ToString();
            }
            return new TadbirUserSession[0];
        }
        /// <summary>
        /// Removes one session from the user's XML store by SessionId and writes the whole
        /// remaining list back. Returns false when the store cannot be loaded, the session is not
        /// in it, or UpdateImageContent returns null.
        /// </summary>
        public bool RemoveUserSession(TadbirUserSession tadbirUserSession, out string exceptionStr)
        {
            TadbirImage tadbirImage = GetUserTokenStore(tadbirUserSession.UserId, out exceptionStr);
            if (tadbirImage == null)
                return false;
            List<TadbirUserSession> tadbirUserSessions = ReadStoredUserSessions(tadbirImage.ImageData);
            TadbirUserSession storedSession = tadbirUserSessions.Find(u => u.SessionId == tadbirUserSession.SessionId);
            if (storedSession == null)
                return false;
            tadbirUserSessions.Remove(storedSession);
            tadbirImage.ImageData = StoreUserSessions(tadbirUserSessions);
            if (_imgDataAccessService.UpdateImageContent(tadbirImage, out exceptionStr) == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Clears all of a user's XML-stored sessions by overwriting the image with an empty list;
        /// rows in __UserSession__ are left as they are.
        /// </summary>
        public bool RemoveUserSessions(int userid, out string exceptionStr)
        {
            TadbirImage tadbirImage = GetUserTokenStore(userid, out exceptionStr);
            if (tadbirImage == null)
                return false;
            tadbirImage.ImageData = StoreUserSessions(new List<TadbirUserSession>());
            if (_imgDataAccessService.UpdateImageContent(tadbirImage, out exceptionStr) == null)
                return false;
            else
                return true;
        }


        /// <summary>
        /// Runs on the caller's open connection; COALESCE makes the result 0 for an empty table, so
        /// there is always exactly one row to read.
        /// </summary>
        private int GetFirstWorkspaceId(SqlConnection connection)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT COALESCE((SELECT MIN(Id) FROM __WorkSpace__), 0)", connection))
            using (DataTable table = new DataTable())
            {
                adapter.Fill(table);
                return (int)table.Rows[0][0];
            }
        }
        /// <summary>
        /// Returns wsId when a workspace with that id exists, otherwise the lowest workspace id, or
        /// 0 when there are none. For wsId 0, which the login queries produce when no path matches,
        /// nothing is found and the first workspace is used.
        /// </summary>
        private int GetWsIdIfValidOrFirstOneIfInvalid(SqlConnection connection, int wsId)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter($"SELECT COALESCE((SELECT  TOP 1 Id FROM __WorkSpace__ WHERE Id = {wsId} ), 0)", connection))
            using (DataTable table = new DataTable())
            {
                adapter.Fill(table);
                if (table.Rows.Count == 0 || (int)table.Rows[0][0] == 0)
                    return GetFirstWorkspaceId(connection);
                else
                    return wsId;
            }
        }
        #endregion User session related methods

        #region Logging related methods
        /// <summary>
        /// Writes one event row through the __EventLogView__ view on its own connection, replacing
        /// a WSId of 0 with the first workspace. Only the eight values in the VALUES list are sent,
        /// in the view's column order, so EventDate, EventTime, LVal and DVal set by callers are
        /// not part of the insert. The description is converted to the stored encoding first. Any
        /// exception, including a failed open, returns false, and the login paths do not check the
        /// result.
        /// </summary>
        public bool TadbirLogEvent(EventLog eventLog)
        {
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    if (eventLog.WSId == 0)
                        eventLog.WSId = GetFirstWorkspaceId(connection);
                    using (SqlCommand command = new SqlCommand("INSERT INTO dbo.__EventLogView__ VALUES(@UserId, @WSId, @SubSystem, @FormId, @ObjId, @ObjNo, @EventId, @EDesc)", connection))
                    {
                        command.Parameters.Add("@UserId", SqlDbType.Int);
                        command.Parameters.Add("@WSId", SqlDbType.Int);
                        command.Parameters.Add("@SubSystem", SqlDbType.Int);
                        command.Parameters.Add("@FormId", SqlDbType.Int);
                        command.Parameters.Add("@ObjId", SqlDbType.Int);
                        command.Parameters.Add("@ObjNo", SqlDbType.VarChar);
                        command.Parameters.Add("@EventId", SqlDbType.Int);
                        command.Parameters.Add("@EDesc", SqlDbType.VarChar);

                        command.Parameters["@UserId"].Value = eventLog.UserId;
                        command.Parameters["@WSId"].Value = eventLog.WSId;
                        command.Parameters["@SubSystem"].Value = eventLog.SubSystem;
                        command.Parameters["@FormId"].Value = eventLog.FormId;
                        command.Parameters["@ObjId"].Value = eventLog.ObjId;
                        command.Parameters["@ObjNo"].Value = eventLog.ObjNo;
                        command.Parameters["@EventId"].Value = (int)eventLog.EventId;
                        command.Parameters["@EDesc"].Value = _codepageService.toTadbir(eventLog.EDesc);
                        command.ExecuteNonQuery();
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion Logging related methods

        #region Workspaces

        /// <summary>
        /// Lists the workspaces a user may open. The stored procedure __WorkSpaces1__ or
        /// __WorkSpaces__ is chosen by bPayroll, and its rows are read by position: name, path, id.
        /// A user is restricted only when IsAdmin is false and __WSUser__ has at least one row; a
        /// restricted user sees only workspaces with an AccessType 1 row of their own and gets an
        /// empty array when there are none. Returns null with exceptionStr set on any error.
        /// </summary>
        public WorkSpace[] GetUserAccessibleWorkspaces(int nUserId, bool bPayroll, out string exceptionStr)
        {
            exceptionStr = "";
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    int nameField = 0;
                    int pathField = 1;
                    int idField = 2;
                    string storedProcName = bPayroll ? "__WorkSpaces1__" : "__WorkSpaces__";
                    var wsQueryResults = GetQueryResults(connection, $"EXEC dbo.{storedProcName}");
                    if (wsQueryResults.Count == 0)
                    {
                        return new WorkSpace[0];
                    }

                    // An empty __WSUser__ table means no restrictions are set up, so every user
                    // sees every workspace the procedure lists.
                    bool restrictedUser = !IsAdmin(nUserId) && GetQueryResults(connection, $"SELECT TOP 1 * FROM __WSUser__").Count != 0;

                    int[] workspaceIds = null;
                    if (restrictedUser)
                    {
                        List<int> workspaceIdsList = new List<int>();
                        foreach (DataRow row in GetQueryResults(connection, $"SELECT WSId FROM __WSUser__ WHERE UserId = {nUserId} AND AccessType = 1"))
                        {
                            workspaceIdsList.Add((int)row["WSId"]);
                        }
                        workspaceIds = workspaceIdsList.ToArray();
                        if (workspaceIds.Length == 0)
                            return new WorkSpace[0];
                    }
                    List<WorkSpace> allowedWorkspaces = new List<WorkSpace>();
                    foreach (DataRow row in wsQueryResults)
                    {
                        int wsId = (int)row[idField];
                        // MdbPath becomes the file name without directory or extension, with
                        // backslashes turned into slashes first so Path splits them on any
                        // platform: D:\Data\ACC01.SPP gives ACC01.
                        if (!restrictedUser || Array.IndexOf(workspaceIds, wsId) != -1)
                            allowedWorkspaces.Add(new WorkSpace()
                            {
                                Id = wsId,
                                Name = _codepageService.fromTadbir(row[nameField].ToString()),
                                MdbPath = Path.GetFileNameWithoutExtension(row[pathField].ToString().Replace('\\', '/')),
                                MdbPath1 = "",
                                MdbPath2 = "",
                                MdbPath3 = "",
                                MdbPath4 = "",
                                WSType = 0
                            });
                    }
                    return allowedWorkspaces.ToArray();
                }
                catch (Exception ex)
                {
                    exceptionStr = ex.ToString();
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads one workspace with all its path columns; MdbPath is reduced to its file name
        /// without extension while MdbPath1 to MdbPath4 stay as stored. Returns the first row, or
        /// null when none exists or an error occurs, with exceptionStr set in the latter case.
        /// </summary>
        public WorkSpace GetWorkspaceInfo(int workspaceId, out string exceptionStr)
        {
            exceptionStr = "";
            using SqlConnection connection = SysConnection;
            try
            {
                connection.Open();
                var workspaceQueryResults = GetQueryResults(connection, $"SELECT Id, Name, MdbPath, MdbPath1, MdbPath2, MdbPath3, MdbPath4, WSType FROM __WorkSpace__ WHERE Id = {workspaceId}");
                foreach (DataRow row in workspaceQueryResults)
                {
                    return new WorkSpace()
                    {
                        Id = (int)row["Id"],
                        Name = _codepageService.fromTadbir(row["Name"].ToString()),
                        MdbPath = Path.GetFileNameWithoutExtension(row["MdbPath"].ToString().Replace('\\', '/')),
                        MdbPath1 = row["MdbPath1"].ToString(),
                        MdbPath2 = row["MdbPath2"].ToString(),
                        MdbPath3 = row["MdbPath3"].ToString(),
                        MdbPath4 = row["MdbPath4"].ToString(),
                        WSType = (int)row["WSType"]
                    };
                }
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Dapper counterpart of GetWorkspaceInfo that lets exceptions reach the caller. When
        /// payroll is true, MdbPath is replaced by the file name of MdbPath1 instead, so the
        /// returned object no longer carries the full MdbPath.
        /// </summary>
        public WorkSpace GetWorkspace(int workspaceId, bool payroll = false)
        {
            using SqlConnection connection = SysConnection;
            connection.Open();
            var workspace = connection.QueryFirstOrDefault<WorkSpace>($"SELECT Id, Name, MdbPath, MdbPath1, MdbPath2, MdbPath3, MdbPath4, WSType FROM __WorkSpace__ WHERE Id = {workspaceId}");
            if (workspace is not null)
            {
                workspace.Name = _codepageService.fromTadbir(workspace.Name);
                workspace.MdbPath = payroll ? Path.GetFileNameWithoutExtension(workspace.MdbPath1.Replace('\\', '/')) : Path.GetFileNameWithoutExtension(workspace.MdbPath.Replace('\\', '/'));
            }
            return workspace;
        }
        /// <summary>
        /// Async counterpart of GetWorkspace with the same name conversion and payroll rule.
        /// </summary>
        public async Task<WorkSpace> GetWorkspaceAsync(int workspaceId, bool payroll = false)
        {
            using SqlConnection connection = SysConnection;
            await connection.OpenAsync();
            var workspace = await connection.QueryFirstOrDefaultAsync<WorkSpace>($"SELECT Id, Name, MdbPath, MdbPath1, MdbPath2, MdbPath3, MdbPath4, WSType FROM __WorkSpace__ WHERE Id = {workspaceId}");
            if (workspace is not null)
            {
                workspace.Name = _codepageService.fromTadbir(workspace.Name);
                workspace.MdbPath = payroll ? Path.GetFileNameWithoutExtension(workspace.MdbPath1.Replace('\\', '/')) : Path.GetFileNameWithoutExtension(workspace.MdbPath.Replace('\\', '/'));
            }
            return workspace;
        }
        /// <summary>
        /// Admins, and every user while __WSUser__ is empty, may open any workspace; otherwise a
        /// row with this user, this workspace and AccessType 1 is required. Errors are swallowed
        /// and give false.
        /// </summary>
        public bool IsWorkspaceAccessibleForUser(int workspaceId, int nUserId)
        {
            if (IsAdmin(nUserId))
                return true;
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    if (GetQueryResults(connection, $"SELECT TOP 1 * FROM __WSUser__").Count == 0)
                        return true;
                    if (GetQueryResults(connection, $"SELECT WSId FROM __WSUser__ WHERE UserId = {nUserId} AND WSId = {workspaceId} AND AccessType = 1").Count > 0)
                        return true;
                }
                catch { }
            }
            return false;
        }


        /// <summary>
        /// Records the user's last workspace type, name and fiscal period id; a null name is stored
        /// as an empty string, and any error returns false.
        /// </summary>
        public bool UpdateUserServiceLoginLastWorkspaceInfo(int userid, WorkspaceType lastWokspaceType, string lastWokspace, int lastFPId)
        {
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand($"UPDATE __UserServiceLogin__ SET LastWokspaceType = {(int)lastWokspaceType}, LastWokspace = @lastWokspace, LastFPId = {lastFPId} WHERE ugId = {userid}", connection))
                    {
                        command.Parameters.Add("@lastWokspace", SqlDbType.VarChar);
                        command.Parameters["@lastWokspace"].Value = lastWokspace ?? "";
                        command.ExecuteNonQuery();
                    }
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Returns the GroupId of the first __UserGroup__ row for the user, or -1 when there is
        /// none or an error occurs; QueryFirstOrDefault&lt;int&gt; yields 0 for no row, so a stored
        /// group id of 0 also gives -1.
        /// </summary>
        public int GetGroupIdHavingUser(int userId)
        {
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    var groupId = connection.QueryFirstOrDefault<int>($"SELECT GroupId FROM __UserGroup__ WHERE UserId = {userId}");
                    if (groupId != 0)
                        return groupId;
                }
                catch { }
            }
            return -1;
        }

        /// <summary>
        /// Loads the __Enroll__ row for a user or group id with its name and description converted
        /// back to Unicode; returns null when missing or on error.
        /// </summary>
        public Enroll GetUserOrGroupInfo(int userId)
        {
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    var ugInfo = connection.QueryFirstOrDefault<Enroll>($"SELECT * FROM __Enroll__ WHERE ugId = {userId}");
                    if (ugInfo is not null)
                    {
                        ugInfo.ugName = _codepageService.fromTadbir(ugInfo.ugName);
                        ugInfo.Description = _codepageService.fromTadbir(ugInfo.Description);
                    }
                    return ugInfo;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Casts the enum arguments to int and defers to the int overload.
        /// </summary>
        public bool SEC_GetRight(SubSystems sysId, ACC_FORM formId, AccessRightPos position, int userId)
        {
            return SEC_GetRight((int)sysId, (int)formId, (int)position, userId);
        }
        /// <summary>
        /// Admins get every right. Otherwise the user's group row in __Rights__ for the subsystem
        /// and form holds a string of 0 and 1 characters, one per right position. With AccessRight
        /// 0110, positions 1 and 2 are granted, 0 is not, and 4 lies beyond the string and is
        /// denied. A user without a group queries ugId -1 and is denied unless such a row exists; a
        /// negative position throws into the catch and also denies.
        /// </summary>
        public bool SEC_GetRight(int sysId, int formId, int position, int userId)
        {
            if (IsAdmin(userId))
                return true;
            int groupId = GetGroupIdHavingUser(userId);
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    var accessRight = connection.QueryFirstOrDefault<string>($"SELECT AccessRight FROM __Rights__ WHERE ugId = {groupId} AND subSystem = {sysId} AND formId = {formId}");
                    if (accessRight != null && position < accessRight.Length)
                        return accessRight[position] == '1';
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Reads saved column widths stored as numbers separated by $; empty pieces are skipped and
        /// any non-numeric piece becomes 100, so 100$abc$120$$ gives 100, 100, 120. Returns an
        /// empty array when no settings row exists, and null with exceptionStr set on error.
        /// </summary>
        public int[] GetSavedColumnWidths(int userId, int sysId, int formId, int subFormId, out string exceptionStr)
        {
            exceptionStr = "";
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    var strwidths = connection.QueryFirstOrDefault<string>($"SELECT Columns FROM __SettingSubForms__ WHERE UserId = {userId} AND SubSystem = {sysId} AND FormId = {formId} AND SubFormId = {subFormId}");
                    if (strwidths is not null)
                    {
                        string[] strparts = strwidths.Split('$', StringSplitOptions.RemoveEmptyEntries);
                        List<int> widths = new List<int>();
                        foreach (var strwidth in strparts)
                        {
                            int width;
                            if (int.TryParse(strwidth, out width))
                                widths.Add(width);
                            else
                                widths.Add(100);
                        }
                        return widths.ToArray();
                    }
                    else
                        return new int[0];

                }
                catch (Exception exp)
                {
                    exceptionStr = exp.ToString();
                }
            }
            return null;
        }
        /// <summary>
        /// Writes the widths as each value followed by $, plus one more $, so 100 and 120 become
        /// 100$120$$, and GetSavedColumnWidths drops the empty pieces. Only an existing
        /// __SettingSubForms__ row is updated; with no row the UPDATE changes nothing and the
        /// method still returns true.
        /// </summary>
        public bool SaveColumnWidths(int userId, int sysId, int formId, int subFormId, int[] widths, out string exceptionStr)
        {
            exceptionStr = "";
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    string strwidths = "";
                    foreach (int width in widths)
                    {
                        strwidths += width.ToString();
                        strwidths += @"$";
                    }
                    strwidths += @"$";
                    connection.Execute($"UPDATE __SettingSubForms__ SET Columns = '{strwidths}' WHERE UserId = {userId} AND SubSystem = {sysId} AND FormId = {formId} AND SubFormId = {subFormId}");
                    return true;
                }
                catch (Exception exp)
                {
                    exceptionStr = exp.ToString();
                }
            }
            return false;
        }

        /// <summary>
        /// Backs up the chosen workspace database, then the system database and __Data__, all over
        /// one connection to master built from the SysConnection string. The workspace backup uses
        /// a daily file name and decides the result: a failure is logged and returns false, a
        /// success is logged and its folder saved as the admin's WEB_OPT_DB_BACKUP_PATH option.
        /// Failures of the two later backups are logged but the method still returns true, with
        /// exceptionStr cleared at the end.
        /// </summary>
        public bool Backup(int workspaceId, int userId, string backPath, out string exceptionStr)
        {
            WorkSpace tadbirWorkspace = GetWorkspaceInfo(workspaceId, out exceptionStr);
            if (tadbirWorkspace is null)
                return false;
            try
            {
                string connectionString = _configService.GetConnectionString("SysConnection");
                SqlConnectionStringBuilder masterConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
                // The shrink and backup commands name their target database, so the connection is
                // pointed at master rather than the system database itself.
                masterConnectionStringBuilder.InitialCatalog = "master";
                using (SqlConnection connection = new SqlConnection(masterConnectionStringBuilder.ToString()))
                {
                    connection.Open();
                    // GetWorkspaceInfo has already reduced MdbPath to a file name without
                    // extension, and that name is used as the database name.
                    string dailyBackup = CreateDBBackup(connection, tadbirWorkspace.MdbPath, backPath, true, out exceptionStr);
                    EventLog tadbirEventLog = new EventLog();
                    tadbirEventLog.UserId = userId;
                    tadbirEventLog.WSId = workspaceId;
                    tadbirEventLog.SubSystem = 1;
                    tadbirEventLog.FormId = -1;
                    tadbirEventLog.ObjId = 0;
                    tadbirEventLog.ObjNo = "---";
                    // An empty returned path is the failure signal from CreateDBBackup, so both
                    // the event id and the description depend on it.
                    tadbirEventLog.EventId = (string.IsNullOrEmpty(dailyBackup) ? LanlafenEventLogType.ET_WS_Back_Up_Failure : LanlafenEventLogType.ET_WS_Back_Up_Successful);
                    tadbirEventLog.EDesc = string.IsNullOrEmpty(dailyBackup) ?
                        $"پشتیبان گیری شرکت {tadbirWorkspace.Name} در مسیر {backPath} با خطا مواجه شد." :
                        $"پشتیبان گیری شرکت {tadbirWorkspace.Name} در مسیر {dailyBackup} با موفقیت انجام شد.";
                    tadbirEventLog.EventDate = DateTime.Now;
                    tadbirEventLog.EventTime = DateTime.Now;
                    tadbirEventLog.LVal = 0;
                    tadbirEventLog.DVal = 0;
                    TadbirLogEvent(tadbirEventLog);

                    if (string.IsNullOrEmpty(dailyBackup))
                        return false;
                    SetWebOptionValue(MASTER_DBA_ID, LanlafenWebOption.WEB_OPT_DB_BACKUP_PATH, backPath, false);

                    SqlConnectionStringBuilder sysConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
                    // InitialCatalog of the unchanged SysConnection string is the system
                    // database's name.
                    if (string.IsNullOrEmpty(CreateDBBackup(connection, sysConnectionStringBuilder.InitialCatalog, backPath, false, out exceptionStr)))
                    {
                        TadbirLogEvent(new EventLog()
                        {
                            UserId = userId,
                            WSId = workspaceId,
                            SubSystem = 1,
                            FormId = -1,
                            ObjId = 0,
                            ObjNo = "---",
                            EventId = LanlafenEventLogType.ET_WS_Back_Up_Failure,
                            EDesc = exceptionStr,
                            EventDate = DateTime.Now,
                            EventTime = DateTime.Now,
                            LVal = 0,
                            DVal = 0
                        });
                    }
                    if (string.IsNullOrEmpty(CreateDBBackup(connection, "__Data__", backPath, false, out exceptionStr)))
                    {
                        TadbirLogEvent(new EventLog()
                        {
                            UserId = userId,
                            WSId = workspaceId,
                            SubSystem = 1,
                            FormId = -1,
                            ObjId = 0,
                            ObjNo = "---",
                            EventId = LanlafenEventLogType.ET_WS_Back_Up_Failure,
                            EDesc = exceptionStr,
                            EventDate = DateTime.Now,
                            EventTime = DateTime.Now,
                            LVal = 0,
                            DVal = 0
                        });
                    }
                    // Cleared so that errors from the two later backups, already logged, are not
                    // reported to the caller as a failure.
                    exceptionStr = "";
                }
                return true;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
            }

            return false;
        }
        /// <summary>
        /// Creates backup from specified database, then returns final backup path. Otherwise returns empty string
        /// </summary>
        private string CreateDBBackup(SqlConnection conn, string dbName, string backPath, bool daily, out string exceptionStr)
        {
            // Shrinks the database, then writes a full backup into backPath and returns the file
            // path, or an empty string with exceptionStr set on failure. A daily backup appends
            // the Persian calendar day of month, so the same file name comes back each month on
            // that day.
            exceptionStr = "";
            try
            {
                // Both shrink commands run before the backup; if either throws, the catch returns
                // empty and no backup is taken.
                SqlCommand cmd = new SqlCommand($"DBCC SHRINKDATABASE({dbName}, TRUNCATEONLY )", conn);
                cmd.ExecuteNonQuery();
                cmd = new SqlCommand($"DBCC SHRINKDATABASE({dbName}, 0 )", conn);
                cmd.ExecuteNonQuery();
                System.Globalization.PersianCalendar persianCalendarHelper = new System.Globalization.PersianCalendar();
                string day = persianCalendarHelper.GetDayOfMonth(DateTime.Now).ToString();
                // Pads the day to two digits, so 5 becomes 05 and file names sort by day.
                day = day.Length == 1 ? "0" + day : day;

                // If listing the admin's workspaces fails, the backup is abandoned and empty is
                // returned with that listing's error text.
                WorkSpace[] workspaces = GetUserAccessibleWorkspaces(MASTER_DBA_ID, false, out exceptionStr);
                if (workspaces == null)
                {
                    return "";
                }
                // Uppercases and strips any directories and extension: C:\Data\acc01.spp becomes
                // ACC01, and its daily file is ACC01_05.BAK on the fifth day.
                string uDBName = dbName.ToUpper();
                while (uDBName.IndexOf('\\') != -1)
                {
                    uDBName = uDBName.Substring(uDBName.IndexOf('\\') + 1);
                }
                if (uDBName.IndexOf('.') != -1)
                {
                    uDBName = uDBName.Substring(0, uDBName.IndexOf('.'));
                }

                string backupFile = daily ? Path.Combine(backPath, uDBName + "_" + day + ".BAK") : Path.Combine(backPath, uDBName + ".BAK");
                cmd = new SqlCommand($"BACKUP DATABASE [{uDBName}] TO DISK=@backupPath", conn);
                cmd.Parameters.Add("@backupPath", SqlDbType.NVarChar);
                cmd.Parameters["@backupPath"].Value = backupFile;
                // Gives the backup up to 300 seconds instead of the default 30, since large
                // databases take longer to write.
                cmd.CommandTimeout = 300;
                cmd.ExecuteNonQuery();
                return backupFile;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
            }
            return "";
        }

        /// <summary>
        /// Turns one encoded filter into a SQL condition. The text is split at the first $OR$, or
        /// if there is none at the first $AND$, and both halves are converted recursively and
        /// wrapped in parentheses, so OR is split first and binds loosest. A leaf is
        /// field$type$op$operand1, optionally followed by more operands; fewer than four pieces
        /// gives an empty string. Field names are bracketed with ] doubled and operands quoted with
        /// ' doubled.
        /// </summary>
        protected string _ProcessFilterExpression(string ftStr)
        {
            if (ftStr.IndexOf(@"$OR$") != -1)
            {
                string fts1 = ftStr.Substring(0, ftStr.IndexOf(@"$OR$"));
                string fts2 = ftStr.Substring(ftStr.IndexOf(@"$OR$") + 4);
                string f1 = _ProcessFilterExpression(fts1);
                string f2 = _ProcessFilterExpression(fts2);
                return @"(" + f1 + @") OR (" + f2 + @")";
            }
            else if (ftStr.IndexOf(@"$AND$") != -1)
            {
                string fts1 = ftStr.Substring(0, ftStr.IndexOf(@"$AND$"));
                string fts2 = ftStr.Substring(ftStr.IndexOf(@"$AND$") + 5);
                string f1 = _ProcessFilterExpression(fts1);
                string f2 = _ProcessFilterExpression(fts2);
                return @"(" + f1 + @") AND (" + f2 + @")";
            }
            string filter = "";
            // Empty pieces are removed by the split, so doubled $ signs do not shift the positions
            // of field, type, operator and operands.
            string[] list = ftStr.Split('$', StringSplitOptions.RemoveEmptyEntries);
            int nFieldName = 0;
            int nFieldType = 1;
            int nOp = 2;
            int nOperand1 = 3;
            int nOperand2 = 4;

            if (list.Length >= (nOperand1 + 1))
            {
                string fieldName = _codepageService.toTadbir(list[nFieldName]).Replace("]", "]]");
                string dataType = list[nFieldType];
                string op = list[nOp];
                string operand1 = list[nOperand1].Trim().Replace("'", "''");
                string operand2 = (list.Length > (nOperand1 + 1) ? list[nOperand2].Trim().Replace("'", "''") : "");
                // varchar operands are converted to the database encoding and float operands lose
                // thousands separators, 1,250.5 becoming 1250.5; any other type keeps its text as
                // it is.
                switch (dataType)
                {
                    case "varchar":
                        operand1 = _codepageService.toTadbir(operand1);
                        operand2 = _codepageService.toTadbir(operand2);
                        break;
                    case "float":
                        operand1 = operand1.Replace(",", "");
                        operand2 = operand2.Replace(",", "");
                        break;
                }
                switch (op)
                {
                    case "LIKE":
                    case "NOT LIKE":
                        // LIKE and NOT LIKE wrap operand1 in %, so Name$varchar$LIKE$ab selects
                        // values that contain ab anywhere.
                        filter = "[" + fieldName + "] " + op + " " + "'%" + operand1 + "%'";
                        break;
                    case "BETWEEN":
                        // BETWEEN becomes an inclusive range on both operands; with only one
                        // operand given, the upper bound is an empty string.
                        filter = "[" + fieldName + "] >= " + "'" + operand1 + "'" + " AND " + "[" + fieldName + "] <= " + "'" + operand2 + "'";
                        break;
                    case "IN":
                        // IN collects operand1, operand2 and every later piece, each trimmed,
                        // quote-doubled and converted like the first two, then joins them as
                        // quoted values: F$int$IN$1$2$3 gives the converted field name followed by
                        // IN ('1','2','3').
                        List<string> ops = new List<string>();
                        ops.Add(operand1);
                        if (list.Length > (nOperand1 + 1))
                            ops.Add(operand2);
                        for (int k = nOperand1 + 2; k < list.Length; k++)
                        {
                            string op1 = list[k].Trim().Replace("'", "''");
                            switch (dataType)
                            {
                                case "varchar":
                                    op1 = _codepageService.toTadbir(op1);
                                    break;
                                case "float":
                                    op1 = op1.Replace(",", "");
                                    break;
                            }
                            ops.Add(op1);
                        }
                        filter = "[" + fieldName + "] " + op + " (";
                        for (int k = 0; k < ops.Count - 1; k++)
                        {
                            filter += "'" + ops[k] + "',";
                        }
                        filter += "'" + ops[ops.Count - 1] + "')";
                        break;
                    default:
                        // Only the listed comparison operators are accepted and written without
                        // spaces; any other operator leaves the condition empty.
                        if (new[] { "=", "<>", "!=", "<", ">", "<=", ">=" }.Contains(op))
                            filter = "[" + fieldName + "]" + op + "'" + operand1 + "'";
                        break;
                }
            }
            return filter;
        }
        /// <summary>
        /// ANDs all expressions, each wrapped in parentheses; an empty array gives an empty string,
        /// and an expression that produces no condition still adds an empty pair of parentheses.
        /// </summary>
        protected string _ProcessFilterExpressions(string[] filterExpressions)
        {
            string filter = "";
            foreach (string filterExpression in filterExpressions)
            {
                if (filter != "")
                    filter += " AND ";
                filter += "(" + _ProcessFilterExpression(filterExpression) + ")";
            }
            return filter;
        }

        /// <summary>
        /// Same rules as IsWorkspaceAccessibleForUser without a specific workspace: admins, an
        /// empty __WSUser__ table, or any AccessType 1 row for the user give true; errors give
        /// false.
        /// </summary>
        public bool IsAnyWorkspaceAccessibleForUser(int nUserId)
        {
            if (IsAdmin(nUserId))
                return true;
            using (SqlConnection connection = SysConnection)
            {
                try
                {
                    connection.Open();
                    if (GetQueryResults(connection, $"SELECT TOP 1 * FROM __WSUser__").Count == 0)
                        return true;
                    if (GetQueryResults(connection, $"SELECT WSId FROM __WSUser__ WHERE UserId = {nUserId} AND AccessType = 1").Count > 0)
                        return true;
                }
                catch { }
            }
            return false;
        }
        /// <summary>
        /// Synchronous wrapper that blocks on AddUserSessionAsync; returns the session with its new
        /// SessionId, or null with exceptionStr set when the insert reported an error.
        /// </summary>
        public TadbirUserSession AddUserSession(TadbirUserSession tadbirUserSession, out string exceptionStr)
        {
            exceptionStr = "";
            var result = AddUserSessionAsync(tadbirUserSession).Result;
            if (!string.IsNullOrEmpty(result.ExceptionString))
            {
                exceptionStr = result.ExceptionString;
                return null;
            }
            else
                return result.Result;
        }
        /// <summary>
        /// Blocking wrapper over UpdateSessionTokenAsync; true unless the async call reported an
        /// error text.
        /// </summary>
        public bool UpdateSessionToken(Guid sessionId, string token, out string exceptionStr)
        {
            exceptionStr = "";
            var result = UpdateSessionTokenAsync(sessionId, token).Result;
            if (!string.IsNullOrEmpty(result.ExceptionString))
            {
                exceptionStr = result.ExceptionString;
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Sets the token on one session row matched by id alone, whichever user owns it; a null
        /// token is stored as an empty string, and a missing id changes nothing but still reports
        /// true.
        /// </summary>
        public async Task<TadbirServiceResult<bool>> UpdateSessionTokenAsync(Guid sessionId, string token)
        {
            try
            {
                using (SqlConnection connection = SysConnection)
                {
                    await connection.OpenAsync();
                    string query = $@"UPDATE __UserSession__  SET Token = @token WHERE Id = '{sessionId}'";
                    await connection.ExecuteAsync(query, new { token = token ?? "" });
                    return new TadbirServiceResult<bool>(true);
                }
            }
            catch (Exception ex)
            {
                return new TadbirServiceResult<bool>(false, ex.ToString());
            }

        }
        /// <summary>
        /// Blocking wrapper over UpdateSessionAsync; returns its bool result, or false with
        /// exceptionStr set.
        /// </summary>
        public bool UpdateSession(TadbirUserSession tadbirUserSession, out string exceptionStr)
        {
            exceptionStr = "";
            var result = UpdateSessionAsync(tadbirUserSession).Result;
            if (!string.IsNullOrEmpty(result.ExceptionString))
            {
                exceptionStr = result.ExceptionString;
                return false;
            }
            else
                return result.Result;
        }
        /// <summary>
        /// Stores the session's current workspace and fiscal period on its __UserSession__ row
        /// matched by user and session id; when no row matches nothing changes and true is still
        /// returned.
        /// </summary>
        public async Task<TadbirServiceResult<bool>> UpdateSessionAsync(TadbirUserSession tadbirUserSession)
        {
            try
            {
                using (SqlConnection connection = SysConnection)
                {
                    await connection.OpenAsync();
                    string query = $@"UPDATE __UserSession__ SET WSId = {tadbirUserSession.CurrentWorkspaceId}, FPId = {tadbirUserSession.CurrentFPId}  WHERE UserId = {tadbirUserSession.UserId} AND Id = '{tadbirUserSession.SessionId}'";
                    await connection.ExecuteAsync(query);
                    return new TadbirServiceResult<bool>(true);
                }
            }
            catch (Exception ex)
            {
                return new TadbirServiceResult<bool>(false, ex.ToString());
            }
        }
        /// <summary>
        /// Inserts a session row and reads back the database-generated Id through OUTPUT
        /// INSERTED.Id, assigning it to the passed object's SessionId. String values go as
        /// parameters with nulls replaced by empty strings, while numbers and times are written
        /// into the statement text.
        /// </summary>
        public async Task<TadbirServiceResult<TadbirUserSession>> AddUserSessionAsync(TadbirUserSession tadbirUserSession)
        {
            try
            {
                using (SqlConnection connection = SysConnection)
                {
                    await connection.OpenAsync();
                    // Every -- comment ends with a newline so the value after it is not commented
                    // out, and the closing parenthesis sits on its own line after the last one.
                    // Times are written to whole seconds, so 14:05:09.750 is stored as 14:05:09.
                    string query = @"INSERT INTO __UserSession__ ( UserId, IpAddress, AppName, LoginTime, LastRenewal, ValidUntil, UserLoginMCheckSum, Token, ServiceAccess, Language, WSId, FPId) OUTPUT INSERTED.Id VALUES( " + Environment.NewLine +
                        $"{tadbirUserSession.UserId}, --UserId {Environment.NewLine}" +
                        $"@IpAddress, --IpAddress {Environment.NewLine}" +
                        $"@AppName, --AppName {Environment.NewLine}" +
                        $"'{tadbirUserSession.LoginTime:yyyy-MM-dd HH:mm:ss}', --LoginTime {Environment.NewLine}" +
                        $"'{tadbirUserSession.LastRenewal:yyyy-MM-dd HH:mm:ss}', --LastRenewal {Environment.NewLine}" +
                        $"'{tadbirUserSession.ValidUntil:yyyy-MM-dd HH:mm:ss}', --ValidUntil {Environment.NewLine}" +
                        $"@UserLoginMCheckSum, --UserLoginMCheckSum {Environment.NewLine}" +
                        $"@Token, --Token {Environment.NewLine}" +
                        $"{(int)tadbirUserSession.ServiceAccessType}, --ServiceAccess {Environment.NewLine}" +
                        $"@Language, --Language {Environment.NewLine}" +
                        $"{tadbirUserSession.CurrentWorkspaceId}, --WSId {Environment.NewLine}" +
                        $"{tadbirUserSession.CurrentFPId}-- FPId {Environment.NewLine}" +
                        ")";
                    var parameters = new
                    {
                        IpAddress = tadbirUserSession.IpAddress ?? "",
                        AppName = tadbirUserSession.AppName ?? "",
                        UserLoginMCheckSum = tadbirUserSession.UserLoginMCheckSum ?? "",
                        Token = tadbirUserSession.Token ?? "",
                        Language = tadbirUserSession.Language ?? ""
                    };
                    // QuerySingleAsync throws when the statement returns no row or more than one,
                    // which the catch turns into an error result.
                    tadbirUserSession.SessionId = await connection.QuerySingleAsync<Guid>(query, parameters);
                    return new TadbirServiceResult<TadbirUserSession>(tadbirUserSession);
                }
            }
            catch (Exception ex)
            {
                return new TadbirServiceResult<TadbirUserSession>(null, ex.ToString());
            }
        }
        /// <summary>
        /// Synchronous lookup of one session row by user and session id using the raw column names;
        /// returns null when no row matches, and null with only the exception message when the
        /// query fails or matches more than one row.
        /// </summary>
        public TadbirUserSession GetUserSession2(int userid, Guid sessionId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using (SqlConnection connection = SysConnection)
                {
                    connection.Open();
                    string query = @$"SELECT 
                          Id ,UserId ,IpAddress ,AppName ,LoginTime ,LastRenewal ,ValidUntil ,UserLoginMCheckSum ,Token ,ServiceAccess ,Language 
                          ,WSId ,FPId 
                         FROM dbo.__UserSession__ 

                            WHERE UserId = {userid} AND Id = '{sessionId}'
                    ";
                    return connection.QuerySingleOrDefault<TadbirUserSession>(query);
                }
            }
            catch (Exception ex)
            {
                exceptionStr = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns every row of __WSWebMessaging__ and opens a new connection on each read of the
        /// property.
        /// </summary>
        public WSWebMessaging[] WSWebMessagingInfo
        {
            get
            {
                using (SqlConnection connection = SysConnection)
                {
                    connection.Open();
                    return connection.Query<WSWebMessaging>("SELECT * FROM __WSWebMessaging__").ToArray();
                }
            }
        }

        #endregion Workspaces
    }
}
