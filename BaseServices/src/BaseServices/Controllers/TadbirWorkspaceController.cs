/*
 * Lets a signed-in user list the workspaces and fiscal periods open to them, switch a session's
 * workspace and fiscal period, read menus and options, push a workspace's web XML date-time
 * forward, and request a backup. Each authorized action reads the numeric user id from the
 * LanlafenUserId claim and passes it, with request values, to one of two injected data layers.
 * Failures come back as 400 with a text message, mostly the out exceptionStr the layers fill.
 * SelectWorkspace and GetFiscalPeriods first refuse a workspace whose database version is below
 * MinDbVersion.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using MinoTo;

namespace BaseServices.Controllers
{
    [Produces("application/json")]
    [Route("api/workspaces")]
    public class TadbirWorkspaceController : Controller
    {
        /// <summary>
        /// Version floor checked by SelectWorkspace and GetFiscalPeriods. The version text is
        /// parsed as a float and compared with this value, so 10.2 passes and 9.8 is rejected.
        /// </summary>
        private const float MinDbVersion = 9.9f;
        /// <summary>
        /// System-level layer: sessions, the workspace list and workspace access, web options,
        /// last-workspace bookkeeping and backup.
        /// </summary>
        private readonly ISysDataAccessLayer _sysDataAccessLayer;
        /// <summary>
        /// Per-workspace layer: database version, fiscal periods, menus, options and the web XML
        /// date-time.
        /// </summary>
        private readonly IWSDataAccessLayer _wsDataAccessLayer;

        /// <summary>
        /// Lists the workspaces the caller may open and passes payroll through unchanged. A null
        /// result means the lookup failed, and its message is returned as a 400; an empty array is
        /// still a 200. This action has no try block, so an exception goes to the ASP.NET Core
        /// pipeline instead of becoming a 400.
        /// </summary>
        [HttpGet]
        [Authorize]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(WorkSpace[]))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult Get(bool payroll = true)
        {
            // If the LanlafenUserId claim is absent, FirstOrDefault returns null and reading Value
            // throws.
            var workSpaces = _sysDataAccessLayer.GetUserAccessibleWorkspaces(int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value), payroll, out string exceptionStr);

            if (workSpaces != null)
                return new ObjectResult(workSpaces);
            else
                return BadRequest(exceptionStr);
        }

        /// <summary>
        /// Switches a session to a workspace and fiscal period. The session must exist, the user
        /// must have access to the workspace, the workspace record must load, its database version
        /// must meet MinDbVersion, and the fiscal period must be accessible. Only after all of
        /// these checks is anything written.
        /// </summary>
        [HttpPut]
        [Authorize]
        [Route("select")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult SelectWorkspace([FromBody] SelectWorkspaceModel selwsParams)
        {
            try
            {
                var userId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

                var session = _sysDataAccessLayer.GetUserSession(userId, selwsParams.SessionId, out string exceptionStr);

                // Both the message and a null session are checked, since the lookup can either
                // fail with a message or find nothing.
                if (!string.IsNullOrEmpty(exceptionStr))
                    return BadRequest(exceptionStr);

                if (session == null)
                    return BadRequest("اطلاعات جلسه کاربر یافت نشد.");

                if (!_sysDataAccessLayer.IsWorkspaceAccessibleForUser(selwsParams.WorkspaceId, userId))
                    return BadRequest("کاربر جاری به شرکت مورد نظر دسترسی ندارد.");

                // exceptionStr is reused as the out target for each later call, so every check
                // reads only the message from the call just made.
                var workSpace = _sysDataAccessLayer.GetWorkspaceInfo(selwsParams.WorkspaceId, out exceptionStr);

                if (workSpace == null)
                    return BadRequest("اطلاعاتی برای شرکت با شناسه ارسالی وجود ندارد. " + exceptionStr);

                //Check database version to be compatible with Web server
                var dbVersion = _wsDataAccessLayer.GetDatabaseVersion(selwsParams.WorkspaceId, out exceptionStr);
                if (!string.IsNullOrWhiteSpace(exceptionStr))
                {
                    return BadRequest($"خطا در استخراج اطلاعات نسخه پایگاه داده\u200Cها.  {exceptionStr}");
                }
                // Without a format provider, float.TryParse uses the server's current culture.
                // Text that does not parse ends the request.
                if (!float.TryParse(dbVersion, out var version))
                {
                    return BadRequest($"خطا در تبدیل اطلاعات نسخه پایگاه داده\u200Cها.  {exceptionStr}");
                }
                if (version < MinDbVersion)
                {
                    return BadRequest($"نگارش پایگاه داده\u200Cها می\u200Cبایست حداقل {MinDbVersion} باشد. نگارش جاری :{dbVersion}");
                }

                //در این قسمت در صورتی که مقدار شماره سال مالی  برابر صفر بود
                //شماره آخرین سال مالی قابل دسترس کاربر تنظیم می شود
                int newFPId = selwsParams.FpId;
                // A substituted id still goes through the accessibility check below, like an id
                // sent by the client.
                if (newFPId == 0)
                {
                    newFPId = _wsDataAccessLayer.GetLastAccessibleFPIdForUser(selwsParams.WorkspaceId, userId);
                }

                if (!_wsDataAccessLayer.IsFiscalPeriodAccessibleForUser(selwsParams.WorkspaceId, newFPId, userId))
                    return BadRequest("دوره مالی انتخاب شده برای کاربر جاری در دسترس نیست.");

                // The session is changed in memory and then persisted. If UpdateSession reports an
                // error, the request ends before the last-workspace record is written.
                session.CurrentWorkspaceId = selwsParams.WorkspaceId;
                session.CurrentFPId = newFPId;
                _sysDataAccessLayer.UpdateSession(session, out exceptionStr);

                if (!string.IsNullOrEmpty(exceptionStr))
                    return BadRequest(exceptionStr);

                // Records the workspace as WorkspaceType.Access, identified by its MdbPath1,
                // together with the fiscal period. The boolean returned here is not checked, so it
                // does not affect the response.
                _sysDataAccessLayer.UpdateUserServiceLoginLastWorkspaceInfo(userId, WorkspaceType.Access, workSpace.MdbPath1, newFPId);

                // False means 0 was stored as the fiscal period, which can only happen if 0 passed
                // the accessibility check above.
                return new ObjectResult(newFPId != 0);
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing or non-numeric user id claim, ends
                // the request with a 400 instead of escaping the action.
                return BadRequest(ex.ToString());
            }

        }
        /// <summary>
        /// Returns the caller's accessible fiscal periods for a workspace, after the same version
        /// check as SelectWorkspace. No session is consulted.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("fiscalperiods")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(FiscalPeriod[]))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult GetFiscalPeriods(int workspaceId)
        {
            try
            {
                //Check database version to be compatible with Web server
                var dbVersion = _wsDataAccessLayer.GetDatabaseVersion(workspaceId, out string exceptionStr);
                if (!string.IsNullOrWhiteSpace(exceptionStr))
                {
                    return BadRequest($"خطا در استخراج اطلاعات نسخه پایگاه داده\u200Cها.  {exceptionStr}");
                }
                if (!float.TryParse(dbVersion, out var version))
                {
                    return BadRequest($"خطا در تبدیل اطلاعات نسخه پایگاه داده\u200Cها.  {exceptionStr}");
                }
                if (version < MinDbVersion)
                {
                    return BadRequest($"نگارش پایگاه داده\u200Cها می\u200Cبایست حداقل {MinDbVersion} باشد. نگارش جاری :{dbVersion}");
                }

                return new ObjectResult(_wsDataAccessLayer.GetUserAccessibleFiscalPeriods(workspaceId, int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value)));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.ToString());
            }

        }
        /// <summary>
        /// Returns the caller's menus for a workspace. Unlike GetMenuItems, it makes no session or
        /// version check.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("menus")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(URMenu[]))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult GetMenus(int workspaceId)
        {
            try
            {
                return new ObjectResult(_wsDataAccessLayer.GetAvailableMenus(
                    workspaceId,
                    int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value)));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.ToString());
            }
        }

        /// <summary>
        /// Moves a workspace's web XML date-time forward. A false result becomes a 400 only when it
        /// comes with a message; false with an empty message is a 200 with body false.
        /// </summary>
        [HttpPut]
        [Authorize]
        [Route("cacherefresh")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult ForceCacheForward(int workspace)
        {
            var result = _wsDataAccessLayer.PushWebXmlDateTimeForward(workspace, out string exceptionStr);
            if (!result && !string.IsNullOrEmpty(exceptionStr))
                return BadRequest(exceptionStr);
            return new ObjectResult(result);
        }

        /// <summary>
        /// Loads one menu's items only after confirming that sessionId is a known session of the
        /// caller. The session is not otherwise used, and workspaceId comes from the request rather
        /// than from the session.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("menuitems")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(IEnumerable<URMenuItem>))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult GetMenuItems(Guid sessionId, int workspaceId, int menuId)
        {
            try
            {
                var userId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

                var session = _sysDataAccessLayer.GetUserSession(userId, sessionId, out string exceptionStr);

                if (!string.IsNullOrEmpty(exceptionStr))
                    return BadRequest(exceptionStr);

                if (session == null)
                    return BadRequest("اطلاعات جلسه کاربر یافت نشد.");

                return new ObjectResult(_wsDataAccessLayer.LoadMenu(workspaceId, menuId, userId));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.ToString());
            }
        }

        /// <summary>
        /// Reads a workspace option for the caller, passing defValue to the layer. A null result is
        /// a failure and returns a 400 with the layer's message.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("optionvalue")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult GetOption(int workspaceId, LanlafenOption option, string defValue)
        {
            var userId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            var result = _wsDataAccessLayer.GetOption(workspaceId, userId, option, defValue, out string exceptionStr);
            if (result == null)
                return BadRequest(exceptionStr);
            return new ObjectResult(result);
        }

        /// <summary>
        /// Reads a web option of the caller, passing codePageConvertionIsNeeded as the layer's
        /// third argument. A null value becomes an empty string, so this action never returns
        /// BadRequest.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("weboption")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult WebOption(LanlafenWebOption option, bool codePageConvertionIsNeeded)
        {
            var userId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            var result = _sysDataAccessLayer.GetWebOptionValue(userId, option, codePageConvertionIsNeeded);
            if (result == null)
                result = "";
            return new ObjectResult(result);
        }

        /// <summary>
        /// Asks the system layer to back up a workspace to backPath for the caller. False becomes a
        /// 400 with the layer's message; success returns true.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("backup")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401)]
        public IActionResult Backup(int workspaceId, string backPath)
        {
            var userId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            var result = _sysDataAccessLayer.Backup(workspaceId, userId, backPath, out string exceptionStr);
            if (!result)
                return BadRequest(exceptionStr);
            return new ObjectResult(true);
        }

        /// <summary>
        /// Returns true to any caller, signed in or not, without touching either data layer.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(bool))]
        [HttpGet]
        [AllowAnonymous]
        [Route("keep-alive")]
        [SwaggerOperation(Tags = new[] { "Workspace API" })]
        public IActionResult KeepAlive() => Ok(true);

        /// <summary>
        /// Both layers come from dependency injection; neither is checked for null.
        /// </summary>
        public TadbirWorkspaceController(ISysDataAccessLayer sysDataAccessLayer, IWSDataAccessLayer wsDataAccessLayer)
        {
            _sysDataAccessLayer = sysDataAccessLayer;
            _wsDataAccessLayer = wsDataAccessLayer;
        }
    }
}
