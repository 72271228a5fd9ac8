namespace MinoTo
{
    /// <summary>
    /// Outcome of a login check: a result code and, on failure, an extra message.
    /// </summary>
    public class TadbirAuthenticationResult
    {
        public TadbirAuthenticationResult(LanlafenAuthenticationResultCode code)
        {
            Code = code;
        }

        public TadbirAuthenticationResult(LanlafenAuthenticationResultCode code, string message)
        {
            Code = code;
            AdditionalErrorMessage = message;
        }

        public LanlafenAuthenticationResultCode Code { get; set; }
        public string AdditionalErrorMessage { get; set; }
    }
}
