/*
 * Holds the AutoMail and AutoSMS int settings for the entry with WSId.
 */
namespace MinoTo
{
    public class WSWebMessaging
    {
        #region Properties
        public int WSId { get; set; }
        public int AutoMail { get; set; }
        public int AutoSMS { get; set; }
        #endregion
    }
}
