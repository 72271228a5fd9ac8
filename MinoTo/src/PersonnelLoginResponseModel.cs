/*
 * Carries a login result with the session id, times, token, names, a password change flag, the
 * PayStubPersonnelAccessRights set and a Version number. It matches
 * PayTSPersonnelLoginResponseModel except for the Rights type and the two current ids.
 */
using System;

namespace MinoTo
{
    public class PersonnelLoginResponseModel
    {
        public int PersonnelId { get; set; }
        public Guid SessionId { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LastRenewal { get; set; }
        public DateTime ValidUntil { get; set; }
        public string Token { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public string Family { get; set; }
        public string Gender { get; set; }
        public bool ShouldChangePassword { get; set; }
        public PayStubPersonnelAccessRights Rights { get; set; }
        public int Version { get; set; }
    }
}
