namespace MinoTo
{
    /// <summary>
    /// Base of the answers to a successful login.
    /// </summary>
    public class SuccessfulLoginResponseModel
    {
    }
}
