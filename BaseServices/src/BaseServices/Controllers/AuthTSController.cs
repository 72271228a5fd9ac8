/*
 * Exposes a JSON API under api/authts that logs personnel in, renews an expired session, changes a
 * password, logs out, lists a person's events and answers a ping. Login authenticates through the
 * system data layer, maps the user's ugId to a personnel id and runs eligibility checks. It then
 * stores the session twice: once as a user session carrying the token, and once as a payroll
 * session in the auth layer. The authorized endpoints read PersonnelId and SessionId claims and
 * look up that payroll session, so they rely on Login having stored it. Failures come back as 400
 * responses holding either the out-parameter error text or the exception text, not as thrown
 * errors.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using PayrollServices.Services;
using TELRANIX.CPConverter;
using MinoTo;

namespace BaseServices.Controllers
{
    [Produces("application/json")]
    [Route("api/authts")]
    public class AuthTSController : Controller
    {
        private readonly ISysDataAccessLayer _sysDataAccessLayer;
        private readonly ISPPCTokenService _tokenService;
        private readonly IPayrollDbAccessLayer _payrollAccessLayer;
        private readonly IAuthDbAccessLayer _authAccessLayer;
        private readonly ICodepageConvertor _codepageService;
        private readonly IVersioningService _versioningService;
        /// <summary>
        /// Used only to read the caller's remote IP address from the current request; that value
        /// goes into session records and event-log text.
        /// </summary>
        private IHttpContextAccessor _accessor;

        /// <summary>
        /// Every dependency is injected and stored as given, with no null checks, so a missing
        /// service only shows up when an endpoint first uses it.
        /// </summary>
        public AuthTSController(ISysDataAccessLayer sysDataAccessLayer, ISPPCTokenService tokenService,
            IHttpContextAccessor accessor,
            IPayrollDbAccessLayer payrollDbAccessLayer, IAuthDbAccessLayer authAccessLayer, ICodepageConvertor codepageService,
            IVersioningService versioningService)
        {
            _sysDataAccessLayer = sysDataAccessLayer;
            _tokenService = tokenService;
            _accessor = accessor;
            _payrollAccessLayer = payrollDbAccessLayer;
            _authAccessLayer = authAccessLayer;
            _codepageService = codepageService;
            _versioningService = versioningService;
        }

        /// <summary>
        /// Runs a chain of checks, each ending the request with a 400 on failure, before it creates
        /// anything. The order of the later steps matters: the session id must exist before the
        /// user session is stored, and the token is built from that stored session's id before it
        /// is saved back. Most data-layer calls report errors through the shared exceptionStr, and
        /// each check reads only the value left by the call just before it.
        /// </summary>
        [Route("perslogin"), HttpPost]
        [ProducesResponseType(typeof(PersonnelLoginResponseModel), 200)]
        [ProducesResponseType(typeof(FailedLoginResponseModel), 400)]
        public IActionResult Login([FromBody] LoginViewModel loginModel)
        {
            // Any exception, including a null RemoteIpAddress or a null body, ends in the catch
            // below and is reported as DbConnectionError with the full exception text.
            try
            {
                // get remote ip address
                string remoteIp = _accessor.HttpContext.Connection.RemoteIpAddress.ToString();

                // Authenticate user and getLogin service bit
                var authRes = _sysDataAccessLayer.AuthenticateTSUser(loginModel, remoteIp);
                // AuthenticateTSUser returns a pair: Item1 holds the result code and any extra
                // error message, and Item2 holds the service login. Any code other than success is
                // sent back with a message localized through loginModel.Language.
                if (authRes.Item1.Code != LanlafenAuthenticationResultCode.AuthenticationSuccess)
                    return BadRequest(new FailedLoginResponseModel()
                    {
                        code = authRes.Item1.Code,
                        lanlafenAuthenticationResult = _sysDataAccessLayer.GetAuthenticationResultMessage(authRes.Item1.Code, loginModel.Language),
                        additionalInformation = authRes.Item1.AdditionalErrorMessage
                    });
                // The ugId, MCheckSum, LastWorkspaceId and LastFPId of this login are copied into
                // the session further down.
                UserServiceLogin userServiceLogin = authRes.Item2;

                // Check user eligibility to login to TimeSheet
                if (!_sysDataAccessLayer.IsAnyWorkspaceAccessibleForUser(userServiceLogin.ugId))
                    return BadRequest(new FailedLoginResponseModel()
                    {
                        code = LanlafenAuthenticationResultCode.AuthenticationFailure,
                        lanlafenAuthenticationResult = _sysDataAccessLayer.GetAuthenticationResultMessage(LanlafenAuthenticationResultCode.AuthenticationFailure, loginModel.Language),
                        additionalInformation = "کاربر به هیچ شرکتی دسترسی ندارد."
                    });

                // Get persId
                string exceptionStr = "";
                // Only the returned id is tested, and zero means no linked personnel. Whatever
                // this call writes to exceptionStr is replaced by the next call that uses it.
                int persId = _authAccessLayer.GetPrsIdFromUgId(userServiceLogin.ugId, out exceptionStr);
                if (persId == 0)
                {
                    return BadRequest(new FailedLoginResponseModel()
                    {
                        code = LanlafenAuthenticationResultCode.NotLinkedToLanlafenUser,
                        lanlafenAuthenticationResult = _sysDataAccessLayer.GetAuthenticationResultMessage(LanlafenAuthenticationResultCode.AuthenticationFailure, loginModel.Language),
                        additionalInformation = "کاربر تدبیر مورد نظر به پرسنلی متصل نیست. لطفا با واحد اداری تماس حاصل فرمایید."
                    });
                }

                // Get personnel info
                PersonnelInfo personnelInfo = _payrollAccessLayer.GetPersonnelInfo(persId, out exceptionStr);
                // This error is returned as a bare string body rather than as a
                // FailedLoginResponseModel.
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // Check if login is from TimeSheert and the linked personnel is also a lanlafen desktop user as well
                if (!_authAccessLayer.IsLinkedToLanlafenDesktopUsers(persId) && loginModel.ClientAppName.Contains("تایم شیت"))
                {
                    // The request is rejected only when both conditions hold. Personnel without a
                    // desktop user are still let in if ClientAppName lacks that text. When they
                    // are not linked, a null ClientAppName throws in Contains and lands in the
                    // catch.
                    return BadRequest(new FailedLoginResponseModel()
                    {
                        code = LanlafenAuthenticationResultCode.NotLinkedToLanlafenUser,
                        lanlafenAuthenticationResult = _sysDataAccessLayer.GetAuthenticationResultMessage(LanlafenAuthenticationResultCode.AuthenticationFailure, loginModel.Language),
                        additionalInformation = "پرسنل مورد نظر دارای کاربری تدبیر نمی باشد. لطفا با واحد اداری تماس حاصل فرمایید."
                    });
                }

                // Check if linked personnel is active
                if (!_authAccessLayer.IsPersonnelActive(persId))
                {
                    // Inactive personnel also get the NotLinkedToLanlafenUser code, so clients can
                    // tell these cases apart only by additionalInformation.
                    return BadRequest(new FailedLoginResponseModel()
                    {
                        code = LanlafenAuthenticationResultCode.NotLinkedToLanlafenUser,
                        lanlafenAuthenticationResult = _sysDataAccessLayer.GetAuthenticationResultMessage(LanlafenAuthenticationResultCode.AuthenticationFailure, loginModel.Language),
                        additionalInformation = "پرسنل مورد نظر فعال نمی باشد. لطفا با واحد اداری تماس حاصل فرمایید."
                    });
                }

                // Create session id
                Guid sessionId = _authAccessLayer.GetNextSessionId(personnelInfo.Id, out exceptionStr);
                // The next session id is requested for the personnel id.
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest("_payrollAccessLayer.GetNextSessionId : " + exceptionStr);
                // Guid.Empty counts as failure even when no error text was reported.
                if (sessionId == Guid.Empty) return BadRequest("_payrollAccessLayer.GetNextSessionId: error finding a new session id");

                // Add user session
                TadbirUserSession userSession = new TadbirUserSession()
                {
                    UserId = userServiceLogin.ugId,
                    AppName = loginModel.ClientAppName,
                    IpAddress = remoteIp,
                    LoginTime = DateTime.Now,
                    LastRenewal = DateTime.Now,
                    ValidUntil = DateTime.Now + TimeSpan.FromSeconds(30 * 24 * 3600),
                    UserLoginMCheckSum = userServiceLogin.MCheckSum,
                    Token = "",
                    ServiceAccessType = loginModel.ServiceAccessType,
                    Language = loginModel.Language,
                    CurrentWorkspaceId = userServiceLogin.LastWorkspaceId,
                    CurrentFPId = userServiceLogin.LastFPId,
                    PersonnelId = personnelInfo.Id,
                    SessionId = sessionId
                };
                // The session built above is valid for 30 days, since 30 × 24 × 3600 = 2,592,000
                // seconds counted from local time. Token starts empty because the token needs the
                // session id. The object AddUserSession returns replaces the local one, and its
                // SessionId is the one used from here on.
                userSession = _sysDataAccessLayer.AddUserSession(userSession, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // Generate user Token
                string token = _tokenService.GenerateToken(persId, userServiceLogin, userSession.SessionId, (int)userSession.ServiceAccessType);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // Update token on db
                _sysDataAccessLayer.UpdateSessionToken(userSession.SessionId, token, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);
                // The token is first written to the stored user session and then copied onto the
                // local object, so the response below carries it.
                userSession.Token = token;

                // The same session in __PayrollSession__, where changepassword, logmeout, events and the pay endpoints look
                _authAccessLayer.AddSession(new PayrollSession() { PersonnelId = personnelInfo.Id, SessionId = userSession.SessionId, IpAddress = remoteIp, AppName = loginModel.ClientAppName,
                    LoginTime = userSession.LoginTime, LastRenewal = userSession.LastRenewal, ValidUntil = userSession.ValidUntil, Token = token, Language = loginModel.Language }, out exceptionStr);
                // If this step fails, the 400 is returned after the user session and its token are
                // already stored. Nothing done earlier is undone.
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);
                // log the personnel's login where the events list reads it, as logmeout logs the logout
                _sysDataAccessLayer.TadbirLogEvent(new EventLog() { UserId = AdoAccessLayer.MASTER_DBA_ID, WSId = _authAccessLayer.WorkspaceId, SubSystem = (int)SubSystems.PAYROLL_SYS, FormId = -1, ObjId = personnelInfo.Id,
                    ObjNo = personnelInfo.Code.ToString(), EventId = LanlafenEventLogType.ET_PERSONNEL_LOGIN, EventDate = DateTime.Now, EventTime = DateTime.Now,
                    EDesc = _codepageService.toTadbir(string.Format("ورود پرسنل به سیستم شماره: {0} نام: {1} نام خانوادگی: {2} - نشانی:{3} - برنامه: {4}",
                        personnelInfo.Code, personnelInfo.Name, personnelInfo.Family, remoteIp, loginModel.ClientAppName)) });

                // The boolean result of the login event above is not checked, so a failed log
                // write does not stop the login.
                var model = new PayTSPersonnelLoginResponseModel()
                {
                    PersonnelId = personnelInfo.Id,
                    SessionId = userSession.SessionId,
                    LoginTime = userSession.LoginTime,
                    LastRenewal = userSession.LastRenewal,
                    ValidUntil = userSession.ValidUntil,
                    Token = userSession.Token,
                    Code = personnelInfo.Code,
                    Name = personnelInfo.Name,
                    Family = personnelInfo.Family,
                    Gender = personnelInfo.Gender,
                    ShouldChangePassword = personnelInfo.ShouldChangePassword,
                    Rights = _payrollAccessLayer.GetTSPersonnelRights(personnelInfo.Id, userSession.CurrentWorkspaceId, out exceptionStr),
                    Version = _versioningService.ServiceVersionNumber,
                    CurrentFPId = userSession.CurrentFPId,
                    CurrentWorkspaceId = userSession.CurrentWorkspaceId
                };
                // Here exceptionStr holds only the result of GetTSPersonnelRights, the last call
                // that writes it inside the initializer. The rights are read for the session's
                // current workspace.
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // No status code is set on the ObjectResult, so it is sent as 200.
                return new ObjectResult(model);
            }
            catch (Exception exc)
            {
                // loginModel is read with ?. here because a null body can be what caused the
                // exception.
                return BadRequest(new FailedLoginResponseModel()
                {
                    code = LanlafenAuthenticationResultCode.DbConnectionError,
                    lanlafenAuthenticationResult = _sysDataAccessLayer.GetAuthenticationResultMessage(LanlafenAuthenticationResultCode.DbConnectionError, loginModel?.Language),
                    additionalInformation = exc.ToString()
                });
            }
        }

        [Produces("application/json")]
        [Route("newsession"), HttpPut]
        [ProducesResponseType(typeof(PayTSPersonnelLoginResponseModel), 200)]
        [ProducesResponseType(typeof(string), 400)]
        public IActionResult RenewExpiredUserSession([FromBody] LanlafenUserSessionModel lanlafenUserSessionModel)
        {
            // Looks up the old user session by UserId and SessionId and removes it, then checks
            // that the user's login data is unchanged. It then regenerates the token from the old
            // one and stores the same session again with a new IP, token and validity. The session
            // is removed before the checksum test, so a mismatch leaves no session and the user
            // must log in again. This method stores nothing through _authAccessLayer, which holds
            // the payroll sessions that the authorized endpoints look up.
            try
            {
                if (lanlafenUserSessionModel == null)
                    return BadRequest("lanlafenUserSessionModel == null");

                // Get expired user session
                string exceptionStr = "";
                TadbirUserSession userSession = _sysDataAccessLayer.GetUserSession(lanlafenUserSessionModel.UserId, lanlafenUserSessionModel.SessionId, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);
                if (userSession == null) return BadRequest("userSession == null");

                // Remove expired user session
                _sysDataAccessLayer.RemoveUserSession(userSession, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // Get user service login status, if user service login status changed, then abort
                UserServiceLogin userServiceLogin = _sysDataAccessLayer.GetUserServiceLogin(lanlafenUserSessionModel.UserId);
                // MCheckSum was copied into the session at login. Any difference means the user's
                // login data changed after that.
                if (userServiceLogin.MCheckSum != userSession.UserLoginMCheckSum)
                    return BadRequest("اطلاعات اساسی کاربر تغییر کرده است");

                // Renew user token
                string renewedToken = _tokenService.RegenerateToken(userSession.Token, out exceptionStr);
                // A null token signals failure, and exceptionStr is appended only as detail.
                if (renewedToken == null)
                    return BadRequest("تولید مجدد رمز کاربر با خطا مواجه شد. " + exceptionStr);

                // Renew user session
                userSession.IpAddress = _accessor.HttpContext.Connection.RemoteIpAddress.ToString();
                userSession.Token = renewedToken;
                userSession.LastRenewal = DateTime.Now;
                userSession.ValidUntil = DateTime.Now + TimeSpan.FromSeconds(30 * 24 * 3600);
                // The same object is stored again, so SessionId, LoginTime and the workspace and
                // period values carry over. LastRenewal and ValidUntil move to now and now plus 30
                // days.
                userSession = _sysDataAccessLayer.AddUserSession(userSession, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);
                if (userSession == null) return BadRequest("userSession = _sysDataAccessLayer.AddUserSession(userSession, out exceptionStr) failed");

                // Log user relogin
                _sysDataAccessLayer.LogUserSessionRenewal(userServiceLogin, userSession.IpAddress, out exceptionStr);

                // The result of LogUserSessionRenewal is not checked, and its exceptionStr is
                // overwritten by this call.
                int persId = _authAccessLayer.GetPrsIdFromUgId(lanlafenUserSessionModel.UserId, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);
                if (persId == 0) return BadRequest("کاربر تدبیر مورد نظر به پرسنلی متصل نیست. لطفا با واحد اداری تماس حاصل فرمایید.");

                // Get personnel info
                PersonnelInfo personnelInfo = _payrollAccessLayer.GetPersonnelInfo(persId, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // Unlike Login, this response leaves CurrentFPId and CurrentWorkspaceId unset.
                var model = new PayTSPersonnelLoginResponseModel()
                {
                    PersonnelId = personnelInfo.Id,
                    SessionId = userSession.SessionId,
                    LoginTime = userSession.LoginTime,
                    LastRenewal = userSession.LastRenewal,
                    ValidUntil = userSession.ValidUntil,
                    Token = userSession.Token,
                    Code = personnelInfo.Code,
                    Name = personnelInfo.Name,
                    Family = personnelInfo.Family,
                    Gender = personnelInfo.Gender,
                    ShouldChangePassword = personnelInfo.ShouldChangePassword,
                    Rights = _payrollAccessLayer.GetTSPersonnelRights(personnelInfo.Id, userSession.CurrentWorkspaceId, out exceptionStr),
                    Version = _versioningService.ServiceVersionNumber
                };
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                return new ObjectResult(model);
            }
            catch(Exception exc)
            {
                return BadRequest(exc.ToString());
            }
        }

        [Produces("application/json")]
        [Route("changepassword"), Authorize, HttpPut]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(string), 400)]
        public IActionResult ChangePassword([FromBody] ChangePasswordModel passwordModel)
        {
            try
            {
                // If the PersonnelId or SessionId claim read next is missing, FirstOrDefault gives
                // null and .Value throws. A malformed value throws in int.Parse or in the Guid
                // constructor. Each case ends in the catch as a 400.
                if (passwordModel == null) return BadRequest("passwordModel == null");

                // Get userId and sessionId from Http User
                int persId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
                Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

                // Get session
                string exceptionStr = "";
                var session = _authAccessLayer.GetSession(persId, sessionId, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest("_payrollAccessLayer.GetSession : " + exceptionStr);
                // The session from the token must still exist in the payroll store. A token that
                // passes Authorize is still refused if its session was deleted.
                if (session == null) return BadRequest("رمز کاربر تغییر کرده یا جلسه او روی این دستگاه حذف شده است. لازم است مجددا وارد شوید.");

                string remoteIp = _accessor.HttpContext.Connection.RemoteIpAddress.ToString();
                // The session id and caller IP are passed to the auth layer along with the new
                // password. A false result returns the error text it reported.
                if (!_authAccessLayer.ChangePassword(persId, sessionId, passwordModel.Password, remoteIp, out exceptionStr))
                    return BadRequest(exceptionStr);

                return Ok(true);
            }
            catch (Exception exc)
            {
                return BadRequest(exc.ToString());
            }
        }
        /// <summary>
        /// Deletes the payroll session named by the token's claims and then writes a logout event.
        /// </summary>
        [Produces("application/json")]
        [Route("logmeout"), Authorize, HttpDelete]
        [ProducesResponseType(typeof(bool), 200), ProducesResponseType(typeof(string), 400), ProducesResponseType(401)]
        public IActionResult LogMeOut()
        {
            try
            {
                // Get userId and sessionId from Http User
                int persId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
                Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

                // Get session
                string exceptionStr = "";
                var session = _authAccessLayer.GetSession(persId, sessionId, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest("_payrollAccessLayer.GetSession : " + exceptionStr);
                if (session == null) return BadRequest("session == null");

                // Delete session
                bool deleted = _authAccessLayer.DeleteSession(session, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

                // log logout
                PersonnelInfo persInfo = _payrollAccessLayer.GetPersonnelInfo(session.PersonnelId, out exceptionStr);
                if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest("_payrollAccessLayer.GetPersonnelInfo: " + exceptionStr);

                string remoteIp = _accessor.HttpContext.Connection.RemoteIpAddress.ToString();
                // A 200 is returned only if DeleteSession returned true and the event was written.
                // Otherwise the response is a 400, even when the session is already gone.
                if (deleted)
                {
                    // The description is built with the app name stored in the session, not one
                    // sent by the client, and is then passed through the codepage converter like
                    // the login event.
                    var eventDescription = _codepageService.toTadbir(string.Format("خروج پرسنل از سیستم شماره: {0} نام: {1} نام خانوادگی: {2} - نشانی:{3} - برنامه: {4}",
                        persInfo.Code, persInfo.Name, persInfo.Family, remoteIp, session.AppName));
                    var evLog = new EventLog()
                    {
                        UserId = AdoAccessLayer.MASTER_DBA_ID,
                        WSId = _authAccessLayer.WorkspaceId,
                        SubSystem = (int)SubSystems.PAYROLL_SYS,
                        FormId = -1,
                        ObjId = persInfo.Id,
                        ObjNo = persInfo.Code.ToString(),
                        EventId = LanlafenEventLogType.ET_PERSONNEL_LOGOUT,
                        EDesc = eventDescription,
                        EventDate = DateTime.Now,
                        EventTime = DateTime.Now,
                        LVal = 0,
                        DVal = 0
                    };
                    if (_sysDataAccessLayer.TadbirLogEvent(evLog))
                        return new ObjectResult(true);
                }

                return BadRequest("RemoveSession(session) returned false");
            }
            catch (Exception exc)
            {
                return BadRequest(exc.ToString());
            }
        }

        /// <summary>
        /// There is no try/catch here, so a missing or malformed claim, or a null
        /// personnelInfo.Code, throws out of the action. Any session lookup error or missing
        /// session becomes 401 rather than 400.
        /// </summary>
        [HttpGet("events"), Authorize]
        [ProducesResponseType(typeof(PaystubEventModel[]), 200), ProducesResponseType(401)]
        public IActionResult Get(int limit = -1)
        {
            // Get userId and sessionId from Http User
            int persId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            // Get session
            string exceptionStr = "";
            var session = _authAccessLayer.GetSession(persId, sessionId, out exceptionStr);
            if (!string.IsNullOrEmpty(exceptionStr) || session == null) return Unauthorized();

            // Get personnel info
            PersonnelInfo personnelInfo = _payrollAccessLayer.GetPersonnelInfo(persId, out exceptionStr);
            // Personnel info is tested for null rather than by its error text.
            if (personnelInfo == null) return BadRequest(exceptionStr);

            // Get personnel events
            PaystubEventModel[] events = _authAccessLayer.GetPersonnelEvents(personnelInfo.Code.ToString(), limit, out exceptionStr);
            if (!string.IsNullOrEmpty(exceptionStr)) return BadRequest(exceptionStr);

            return new ObjectResult(events);
        }

        /// <summary>
        /// Open to anonymous callers. It touches no dependency and always returns true with a 200.
        /// </summary>
        [Route("ping"), HttpGet, AllowAnonymous]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult Ping()
        {
            return new ObjectResult(true);
        }
    }
}
