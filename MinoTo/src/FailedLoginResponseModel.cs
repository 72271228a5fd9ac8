namespace MinoTo
{
    /// <summary>
    /// Answer to a failed login.
    /// </summary>
    public class FailedLoginResponseModel
    {
        public LanlafenAuthenticationResultCode code { get; set; }
        public string lanlafenAuthenticationResult { get; set; }
        public string additionalInformation { get; set; }
    }
}
