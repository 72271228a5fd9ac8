using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using PayrollServices.Services;

namespace PayrollServices.Controllers
{
    /// <summary>
    /// Controller through which the service version is gathered.
    /// </summary>
    [Route("api/version")]
    [Produces("application/json")]
    public class PayrollVersionController : Controller
    {
        /// <summary>
        /// Supplied through the constructor; both actions read from it, so it must be set before
        /// any request is served.
        /// </summary>
        private IVersioningService _versioningService;

        /// <summary>
        /// This api returns the service version number.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(int))]
        [ProducesResponseType(400, Type = typeof(string))]
        [SwaggerOperation(Tags = new[] { "Version API" })]
        public IActionResult ServiceVersionNumber()
        {
            // Answers GET api/version; the 200 response is documented as an int.
            return new ObjectResult(_versioningService.ServiceVersionNumber);
        }

        /// <summary>
        /// This api returns assembly file version.
        /// </summary>
        [HttpGet]
        [Route("assembly/version")]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(400, Type = typeof(string))]
        [SwaggerOperation(Tags = new[] { "Version API" })]
        public IActionResult ServiceVersion()
        {
            // The action route is appended to the controller route, so this answers GET
            // api/version/assembly/version.
            return new ObjectResult(_versioningService.AssemblyVersion);
        }

        public PayrollVersionController(IVersioningService versioningService)
        {
            _versioningService = versioningService;
        }
    }
}
