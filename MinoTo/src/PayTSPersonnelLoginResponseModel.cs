/*
 * Carries a timesheet login result: session id, times and token, personnel names, the
 * PayTSPersonnelAccessRights set, and the current workspace and FPId.
 */
using System;

namespace MinoTo
{
    public class PayTSPersonnelLoginResponseModel
    {

        public int PersonnelId { get; set; }
        /// <summary>
        /// This is Guid.Empty until set. LoginTime, LastRenewal and ValidUntil are stored as given
        /// and are not checked against each other.
        /// </summary>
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
        public PayTSPersonnelAccessRights Rights { get; set; }
        public int Version { get; set; }
        public int CurrentWorkspaceId { get; set; }
        public int CurrentFPId { get; set; }
    }
}
