/*
 * Stores one session: the personnel and session ids, the IpAddress and AppName, the login, renewal
 * and ValidUntil times, the token and the language, with no logic.
 */
using System;

namespace MinoTo
{
    public class PayrollSession
    {
        public int PersonnelId { get; set; }
        public Guid SessionId { get; set; }
        public string IpAddress { get; set; }
        public string AppName { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LastRenewal { get; set; }
        public DateTime ValidUntil { get; set; }
        public string Token { get; set; }
        public string Language { get; set; }
    }
}
