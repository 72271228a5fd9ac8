/*
 * Answers the home index action with a redirect to the Swagger UI page.
 */
using Microsoft.AspNetCore.Mvc;

namespace PayrollServices.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return Redirect("swagger/index.html");
        }
    }
}
