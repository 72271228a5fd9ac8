/*
 * Describes one login session: whose it is, the IP address, the app, when it started and was last
 * renewed, and whether it is the current session.
 */
using System;

namespace MinoTo
{
    public class UserSessionItem
    {
        public string UserRealName { get; set; }
        public string IpAddress { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LastRenewal { get; set; }
        public string AppName { get; set; }
        public Guid SessionId { get; set; }
        public bool CurrentSession { get; set; }
    }
}
