/*
 * Holds one user session keyed by SessionId: the user and personnel ids, client IP and app name, a
 * checksum, token and language, the login, last-renewal and valid-until times, the access type,
 * and the current workspace and fiscal period.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// A login session of a user (kept in __UserSession__).
    /// </summary>
    public class TadbirUserSession
    {
        public Guid SessionId { get; set; }
        public int UserId { get; set; }
        public int PersonnelId { get; set; }
        public string IpAddress { get; set; }
        public string AppName { get; set; }
        public string UserLoginMCheckSum { get; set; }
        public string Token { get; set; }
        public string Language { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LastRenewal { get; set; }
        public DateTime ValidUntil { get; set; }
        public LanlafenServiceAccesType ServiceAccessType { get; set; }
        /// <summary>
        /// SelectWorkspaceModel carries the same workspace and fiscal-period pair alongside a
        /// SessionId.
        /// </summary>
        public int CurrentWorkspaceId { get; set; }
        public int CurrentFPId { get; set; }
    }
}
