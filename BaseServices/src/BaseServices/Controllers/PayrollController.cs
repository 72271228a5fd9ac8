/*
 * Serves a JSON API under api/payroll through which a signed-in employee reads their own payroll
 * records and timesheet data, prints two kinds of PDF, and creates, updates, deletes and confirms
 * timesheet entries. Every action follows the same path. It parses PersonnelId and SessionId from
 * the token, plus LanlafenUserId for timesheet actions. It confirms the session in a database
 * through the auth layer or the sys layer, and in most actions confirms the employee is active. It
 * then makes one payroll-layer call and turns that call's out error message into a status code.
 * Errors are carried as an out string rather than exceptions: the exact text "403" becomes status
 * 403, and any other non-empty text becomes a 400 carrying that text. The controller keeps no
 * state of its own between calls beyond the three injected layers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MinoTo;
using PayrollServices.Services;

namespace BaseServices.Controllers
{
    /// <summary>
    /// All endpoints take the caller's identity only from the token claims. A request body or query
    /// cannot name another employee's personnel id.
    /// </summary>
    [Produces("application/json")]
    [Route("api/payroll")]
    public class PayrollController : Controller
    {
        /// <summary>
        /// The data layers are injected once per controller instance and never reassigned. The
        /// getters have no setter, so only the constructor can set them.
        /// </summary>
        protected IPayrollDbAccessLayer _payrollAccessLayer { get; }
        /// <summary>
        /// Thirteen actions use this layer to validate their session, from the paystub route
        /// through missionlist. Each calls GetSession with the token's PersonnelId and SessionId,
        /// so those sessions are looked up by personnel record.
        /// </summary>
        protected IAuthDbAccessLayer _authDbAccessLayer { get; }
        /// <summary>
        /// The other thirteen actions use this layer instead: tspersinfo, the three timesheet verbs
        /// and every ts- route. They call GetUserSession2 with LanlafenUserId and SessionId, so
        /// their tokens need that third claim or int.Parse throws.
        /// </summary>
        protected ISysDataAccessLayer _sysDataAccessLayer { get; }
        /// <summary>
        /// The three layers split the work. The auth layer checks payroll sessions and the sys
        /// layer checks timesheet user sessions. The payroll layer does every data read, write and
        /// PDF output.
        /// </summary>
        public PayrollController(IPayrollDbAccessLayer payrollDbAccessLayer,
            IAuthDbAccessLayer authDbAccessLayer, ISysDataAccessLayer sysDataAccessLayer)
        {
            // The constructor only stores the layers and does no database work, so building the
            // controller has no side effects. All checking happens inside each action.
            _payrollAccessLayer = payrollDbAccessLayer;
            _authDbAccessLayer = authDbAccessLayer;
            _sysDataAccessLayer = sysDataAccessLayer;
        }
        /// <summary>
        /// Produces the caller's pay stub PDF, chosen by Code and BackPay from the body, and
        /// streams it back. The steps run in a fixed order: parse claims, check the session, check
        /// active status, print, then open the file. Each failure returns before any later step
        /// runs, so no PDF is produced for a caller whose session or active check fails.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("paystub")]
        [ProducesResponseType(200, Type = typeof(FileResult))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401, Type = typeof(void))]
        public IActionResult Post([FromBody]PayStubParams payStubParams)
        {
            // The token must carry a numeric PersonnelId claim and a GUID SessionId claim.
            // FirstOrDefault returns null for a missing claim, so reading Value would throw
            // instead of returning 401.
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            // new Guid throws FormatException on text that is not a GUID, and int.Parse above does
            // the same on non-numeric text. A malformed claim therefore ends the request with an
            // exception rather than 401, just as a missing one does.
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            // The null start value is never read as a result. An out argument must be assigned by
            // the callee before it returns, so each later call overwrites errMsg, and each check
            // sees only the message of the call just made.
            string errMsg = null;
            // The session is checked against the database on every call, so a signed token alone
            // is not enough. A non-empty error message also counts as failure, even if a session
            // object came back.
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            // The active check comes after the session check. A former employee with a live
            // session is still refused with 401 rather than 403.
            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // A null path means the PDF was not produced, and errMsg then holds the reason sent
            // back to the client.
            string resultFile = _payrollAccessLayer.PrintPayStub(personnelId, payStubParams.Code, payStubParams.BackPay, out errMsg);
            // The "403" test is an exact, case-sensitive string comparison. For example, "403 "
            // with a trailing space or "Forbidden" falls through to BadRequest and is sent as the
            // 400 body.
            if (resultFile == null)
                return errMsg == "403" ? StatusCode(403) : BadRequest(errMsg);

            // The PDF may still be locked by the process writing it. Opening is tried up to 100
            // times with a 100 ms pause, so the worst case is about 10 seconds before the final
            // 400.
            int counter = 0;
            // The loop ends only by returning: after a successful open, after a non-IO exception,
            // or after the hundredth IOException pushes counter to 100 and the test fails.
            while (counter < 100)
            {
                // The catch clauses are tried in order. IOException and its subclasses, including
                // FileNotFoundException, are retried, so a file that does not exist yet is also
                // waited for. Other errors, such as UnauthorizedAccessException, which is not an
                // IOException, go to the general catch and are not retried.
                try
                {
                    // The stream asks for read access and shares read only. The open therefore
                    // fails while another handle still has the file open for writing.
                    FileStream stream = new FileStream(resultFile, FileMode.Open, FileAccess.Read);
                    // The file result takes ownership of the stream and disposes it after the
                    // response is written.
                    return File(stream, "application/pdf");
                }
                catch (IOException)
                {
                    // Worked example: the writer releases the file 0.25 s after the first attempt.
                    // Opens at about 0, 0.1 and 0.2 s fail, counter reaches 3, and the fourth open
                    // at about 0.3 s succeeds after three sleeps.
                    counter++;
                    // The pause blocks the request thread, so each slow PDF ties up one worker for
                    // up to the full retry window.
                    Thread.Sleep(100);
                    // continue only jumps back to the loop test. It behaves the same as leaving
                    // the catch block normally.
                    continue;
                }
                catch (Exception e)
                {
                    // Any non-IO failure ends the request at once with a 400 whose body is the
                    // full exception text, including its type and stack trace, without using the
                    // remaining attempts.
                    return BadRequest(e.ToString());
                }
            }

            // This is reached only after all 100 attempts hit an IOException.
            return BadRequest("خطای دسترسی به فایل خروجی");
        }
        /// <summary>
        /// Returns the PDF that PrintPayHokm produces for paybaseParams.Code. Only Code is passed,
        /// with no BackPay flag. After printing, the 403 mapping, the 100-try open loop and the
        /// fixed final message all match the paystub action.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("paybase")]
        [ProducesResponseType(200, Type = typeof(FileResult))]
        [ProducesResponseType(400, Type = typeof(string))]
        [ProducesResponseType(401, Type = typeof(void))]
        public IActionResult CreateHokmPdf([FromBody]PayBaseParams paybaseParams)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            // The session is looked up with the same PersonnelId that then selects the PDF. The
            // document printed is therefore for the personnel id the session was checked against.
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            // Only the session is checked before printing here; there is no active-employee check.
            string resultFile = _payrollAccessLayer.PrintPayHokm(personnelId, paybaseParams.Code, out errMsg);
            // A null path with errMsg "403" gives 403. Any other null result, including one with
            // an empty or null message, gives 400.
            if (resultFile == null)
                return errMsg == "403" ? StatusCode(403) : BadRequest(errMsg);

            // This uses the same retry rule as the paystub download: 100 tries, 100 ms apart,
            // about 10 seconds at most.
            int counter = 0;
            while (counter < 100)
            {
                try
                {
                    // A new stream is created on every attempt. If the constructor throws, no
                    // stream object exists, so a failed attempt leaves nothing open and nothing to
                    // dispose.
                    FileStream stream = new FileStream(resultFile, FileMode.Open, FileAccess.Read);
                    return File(stream, "application/pdf");
                }
                catch (IOException)
                {
                    counter++;
                    Thread.Sleep(100);
                    continue;
                }
                catch (Exception e)
                {
                    return BadRequest(e.ToString());
                }
            }

            // The same fixed message as the paystub download is returned once all 100 opens have
            // failed with an IOException.
            return BadRequest("خطای دسترسی به فایل خروجی");
        }
        /// <summary>
        /// Returns the caller's personnel record. Like paybase and paystubchildren, it checks the
        /// session but not active status. A caller whose session is valid but who fails
        /// IsPersonnelActive gets 200 here while the list actions answer 401.
        /// </summary>
        [HttpGet("persinfo")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PersonnelInfo))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult Get()
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            // The session step has no fallback. Any message or a null session gives 401 before
            // GetPersonnelInfo is called.
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            PersonnelInfo personnelInfo = _payrollAccessLayer.GetPersonnelInfo(personnelId, out errMsg);
            // Here failure is detected by a null result, not by errMsg as in the list endpoints.
            // An info object returned along with an error message is still sent as 200.
            if (personnelInfo == null)
            {
                // The data layer reports a forbidden request by setting errMsg to the literal text
                // "403". Every endpoint maps that to status 403 and any other message to 400.
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            // An ObjectResult with no status code set is written as 200. With the Produces
            // attribute on the class, the body is formatted as JSON.
            return new ObjectResult(personnelInfo);
        }
        /// <summary>
        /// Pages the caller's pay stubs of one type. type, startFrom and pageSize bind from the
        /// query string. A missing number binds as 0, and none of the values is range-checked here.
        /// For example, ?startFrom=20&amp;pageSize=10 passes 20 and 10 straight to GetPayStubList.
        /// </summary>
        [HttpGet("paystublist")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayStub[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetPayStubList(PayStubType type, int startFrom, int pageSize)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayStub[] result = _payrollAccessLayer.GetPayStubList(personnelId, type, startFrom, pageSize, out errMsg);
            // A list call counts as failed only when errMsg is non-empty. A null or empty array
            // with no message is returned as a 200 body.
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Works like paystublist but calls the GetPayStubList overload that takes a date range
        /// instead of paging values. DateTime query values are parsed with the invariant culture. A
        /// missing one stays DateTime.MinValue, and from is not compared with to before the call.
        /// </summary>
        [HttpGet("paystublistwithdate")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayStub[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetPayStubListWithDate(PayStubType type, DateTime from, DateTime to)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayStub[] result = _payrollAccessLayer.GetPayStubList(personnelId, type, from, to, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Pages the stubs linked to samplePayStubId, using startFrom and pageSize. Only the
        /// session is checked, not active status. The token's personnel id is passed alongside
        /// samplePayStubId, and this method does not compare the two itself.
        /// </summary>
        [HttpGet("paystubchildren")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayStub[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetDetailedBackPayStubs(int samplePayStubId, int startFrom, int pageSize)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            PayStub[] result = _payrollAccessLayer.GetDetailedBackPayStubs(personnelId, samplePayStubId, startFrom, pageSize, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Takes no query parameters: the caller is identified only by the token. Unlike the other
        /// list actions, it returns a single PayUnseenData object, so a successful call with no
        /// message may return a null body with status 200.
        /// </summary>
        [HttpGet("payunseendatalist")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayStub[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetPayUnSeenDataList()
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayUnseenData result = _payrollAccessLayer.GetPayUnSeenDataList(personnelId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Pages the caller's PayHokm records through GetPersonnelPayHokmList. startFrom and
        /// pageSize pass through unchanged, exactly as in paystublist.
        /// </summary>
        [HttpGet("hokmlist")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayHokm[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetPayHokmList(int startFrom, int pageSize)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayHokm[] result = _payrollAccessLayer.GetPersonnelPayHokmList(personnelId, startFrom, pageSize, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Calls the date-range overload of GetPersonnelPayHokmList. The same binding rules as
        /// paystublistwithdate apply: invariant-culture dates, and a missing value stays MinValue.
        /// </summary>
        [HttpGet("hokmlistwithdate")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayHokm[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetPayHokmListWithDate(DateTime from, DateTime to)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayHokm[] result = _payrollAccessLayer.GetPersonnelPayHokmList(personnelId, from, to, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Returns PayVacation entries between from and to, read through GetMorCardex after the
        /// session and active checks.
        /// </summary>
        [HttpGet("vacations")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayVacation[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetVacations(DateTime from, DateTime to)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayVacation[] result = _payrollAccessLayer.GetMorCardex(personnelId, from, to, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Returns one VacationResult for the range rather than an array. Success is still decided
        /// only by errMsg, so a null result with no message is sent as 200.
        /// </summary>
        [HttpGet("vacationrep")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(VacationResult))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetVacationReport(DateTime from , DateTime to)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            VacationResult result = _payrollAccessLayer.GetVacationReport(personnelId, from,to,out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }
            return new ObjectResult(result);
        }
        /// <summary>
        /// onlyActive binds from the query string. When it is absent, it binds as false, and false
        /// is what the data layer receives.
        /// </summary>
        [HttpGet("loans")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayEmpLoan[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetLoansList(bool onlyActive)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // The personnel id comes from the token, so the loan list can only be asked for the
            // caller, whatever the query holds.
            PayEmpLoan[] result = _payrollAccessLayer.GetLoansList(personnelId, onlyActive, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Returns PayMission records between from and to through GetPersonnelPayMissionList, with
        /// the same checks and error mapping as the other date-range lists.
        /// </summary>
        [HttpGet("missionlist")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayMission[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetPayMissions(DateTime from, DateTime to)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            PayrollSession session = _authDbAccessLayer.GetSession(personnelId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayMission[] result = _payrollAccessLayer.GetPersonnelPayMissionList(personnelId, from, to, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Returns the personnel record selected by wsId, using the timesheet session rather than
        /// the payroll session. Like persinfo, it has no active check and treats a null result as
        /// failure. Any failure with a message other than "403", including a null message, becomes
        /// a 400.
        /// </summary>
        [HttpGet("tspersinfo")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PersonnelInfo))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSPersInfo(int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);
            // LanlafenUserId must be present and numeric, or int.Parse throws before any session
            // check.
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

            // The sys layer's session check writes into the same errMsg later used by
            // GetTSPersonnelInfo. Because both are out arguments, the second call replaces the
            // first message.
            string errMsg = null;
            // This session is looked up by user id and session id only. PersonnelId is then taken
            // from the same token.
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            // wsId is passed through to pick the work setting. As with persinfo, failure is
            // detected by a null result.
            PersonnelInfo personnelInfo = _payrollAccessLayer.GetTSPersonnelInfo(personnelId, wsId, out errMsg);
            if (personnelInfo == null)
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(personnelInfo);
        }
        /// <summary>
        /// Returns timesheet rows matching the filters in the JSON body. The personnel id, not the
        /// body, decides whose rows are read. The array is returned unchanged, with no paging or
        /// filtering in this method.
        /// </summary>
        [HttpPost("timesheet")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayTSTimeSheetQuery[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTimeSheet([FromBody] PayTSTimeSheetParams timeSheetParams)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            // In the timesheet actions, the session is found by LanlafenUserId while the active
            // check uses PersonnelId. Both come from the same token, so a request passes only when
            // both ids in it pass their checks.
            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // The filter values come from the body while the personnel id comes from the token, so
            // the query is limited to the caller.
            PayTSTimeSheetQuery[] result = _payrollAccessLayer.GetPayTimeSheet(personnelId, timeSheetParams, out errMsg);

            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// selectedTimesheet and wsId come from the query string, since this DELETE reads no body.
        /// A missing value binds as 0 and is passed on without a check here.
        /// </summary>
        [HttpDelete("timesheet")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayTSTimeSheetQuery[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult DeleteTimesheet(int selectedTimesheet, int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // The bool is returned as the body. false with an empty errMsg is still a 200 whose
            // body is false.
            bool result = _payrollAccessLayer.DeleteTimesheet(personnelId, selectedTimesheet, wsId, out errMsg);

            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Takes the same PayTSTimeSheet body type as ts-apply but calls UpdateTimesheet rather
        /// than InsertTSApply. The bool result is sent back as the body.
        /// </summary>
        [HttpPut("timesheet")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayTSTimeSheetQuery[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult UpdateTimesheet([FromBody] PayTSTimeSheet tsApply)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // As with delete, the client must read the bool body, because a false result with no
            // message does not become an error status.
            bool result = _payrollAccessLayer.UpdateTimesheet(personnelId, tsApply, out errMsg);

            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Returns the TSUnusedHour rows for the caller between from and to in work setting wsId.
        /// None of the three values is checked before the call.
        /// </summary>
        [HttpGet("ts-unused-hours")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayTSTimeSheetQuery[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetUnusedHours(DateTime from, DateTime to, int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            TSUnusedHour[] result = _payrollAccessLayer.GetUnusedHours(personnelId, from, to ,wsId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// From here on, the claims are read in a different order, with LanlafenUserId before
        /// SessionId. This changes nothing, because all three are parsed before any check runs.
        /// </summary>
        [HttpGet("ts-apply-formdata")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(TSApplyFormData))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSApplyFormData(int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // wsId passes straight through. The single TSApplyFormData object is returned with
            // status 200 whenever errMsg is empty, even if it is null.
            TSApplyFormData result = _payrollAccessLayer.GetTSApplyFormData(personnelId, wsId ,out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }
            return new ObjectResult(result);
        }
        /// <summary>
        /// Inserts one timesheet entry from the body for the caller through InsertTSApply. It runs
        /// the same session and active checks as the other timesheet actions.
        /// </summary>
        [HttpPost("ts-apply")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(int))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult TSApply([FromBody] PayTSTimeSheet tsApply)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // The insert result is not sent back. Success returns 200 with an empty body, and only
            // a non-empty errMsg produces an error.
            _payrollAccessLayer.InsertTSApply(personnelId, tsApply, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }
            return Ok();
        }
        /// <summary>
        /// Returns TSIO records for the caller between from and to in work setting wsId. The
        /// arguments are passed in that order after the personnel id.
        /// </summary>
        [HttpGet("ts-io")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(TSIO[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSIO(DateTime from,DateTime to,int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            TSIO[] result = _payrollAccessLayer.GetTSIO(personnelId,from, to, wsId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }
            return new ObjectResult(result);

        }
        /// <summary>
        /// Seven query values are passed through in order after the caller's personnel id: from,
        /// to, reportStatus, roleType, rowOffset, pageSize and wsId. Missing numbers bind as 0 and
        /// missing dates as MinValue.
        /// </summary>
        [HttpGet("ts-confirm")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(TSDetails[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSConfirm(DateTime from,DateTime to,int reportStatus,int roleType,int rowOffset,int pageSize,int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            TSDetails[] result = _payrollAccessLayer.GetTSConfirm(personnelId, from, to, reportStatus, roleType,rowOffset,pageSize,wsId ,out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }
            return new ObjectResult(result);

        }
        /// <summary>
        /// Applies the confirmation described in the body. Unlike the GET on the same route, it
        /// returns Ok with no body on success.
        /// </summary>
        [HttpPut("ts-confirm")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(int))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult TSConfirm([FromBody] TSConfirmParams tsConfirmParams)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // The caller's personnel id goes with the confirm request, so the data layer can
            // decide whether this person may confirm. A "403" from it becomes status 403.
            _payrollAccessLayer.TSConfirm(tsConfirmParams, personnelId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }
            // The bool result is dropped. Only errMsg decides between 200 and an error.
            return Ok();

        }
        /// <summary>
        /// Returns TSDetails rows for the filters in the body. As in the timesheet POST, the body
        /// carries only filters, and whose data is read comes from the token.
        /// </summary>
        [HttpPost("ts-Details")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayMission[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSDetails([FromBody] PayTSDetailsParams tsDetailsparams)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            TSDetails[] result = _payrollAccessLayer.GetTSDetails(personnelId, tsDetailsparams , out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// Returns PayTSGroupReportPrjPrs rows for the filter object in the body. It runs the same
        /// session, active-check and error-mapping steps as every other timesheet action.
        /// </summary>
        [HttpPost("ts-GroupReport-prj")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayMission[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSGroupReportPrjPrs([FromBody] TSGroupReportPrjPrsParams tsGroupReportPrjPrsParams)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            PayTSGroupReportPrjPrs[] result = _payrollAccessLayer.GetTSGroupReportPrjPrs(personnelId, tsGroupReportPrjPrsParams, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            return new ObjectResult(result);
        }
        /// <summary>
        /// userId here is a query value, separate from the LanlafenUserId claim used for the
        /// session. It is passed to the data layer next to the caller's personnel id, and this
        /// method does not compare the two.
        /// </summary>
        [HttpGet("ts-io-report")]
        [Authorize]
        [ProducesResponseType(200, Type = typeof(PayMission[]))]
        [ProducesResponseType(401, Type = typeof(void))]
        [ProducesResponseType(403, Type = typeof(void))]
        public IActionResult GetTSIOReport(DateTime from,DateTime to,int userId,int roleType,int ioType,int rowOffset,int pageSize,int wsId)
        {
            int personnelId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "PersonnelId").Value);
            int lanlafenUserId = int.Parse(User.Claims.FirstOrDefault(c => c.Type == "LanlafenUserId").Value);
            Guid sessionId = new Guid(User.Claims.FirstOrDefault(c => c.Type == "SessionId").Value);

            string errMsg = null;
            TadbirUserSession session = _sysDataAccessLayer.GetUserSession2(lanlafenUserId, sessionId, out errMsg);
            if (!string.IsNullOrEmpty(errMsg) || session == null)
                return Unauthorized();

            if (!_payrollAccessLayer.IsPersonnelActive(personnelId))
                return Unauthorized();

            // ioType picks the kind of clock record. rowOffset and pageSize page the report and
            // pass through unchanged.
            TSIOReport[] result = _payrollAccessLayer.GetTSIOReport(personnelId, from,to,userId,roleType,ioType,rowOffset,pageSize,wsId,out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                if (errMsg == "403")
                    return StatusCode(403);
                return BadRequest(errMsg);
            }

            // A successful call returns the TSIOReport array as the 200 body, even when it is
            // empty or null.
            return new ObjectResult(result);
        }
    }
}
