/*
 * Carries the login fields. WorkspacesId and FPId are strings, so any numeric workspace or
 * fiscal-period id has to be parsed from text by whoever reads them.
 */
namespace MinoTo
{
    /// <summary>
    /// Login request body.
    /// </summary>
    public class LoginViewModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public LanlafenServiceAccesType ServiceAccessType { get; set; }
        public string ClientAppName { get; set; }
        public string WorkspacesId { get; set; }
        public string FPId { get; set; }
        public string Language { get; set; }
    }
}
