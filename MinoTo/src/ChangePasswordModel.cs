namespace MinoTo
{
    /// <summary>
    /// Request body with the new password.
    /// </summary>
    public class ChangePasswordModel
    {
        public string Password { get; set; }
    }
}
