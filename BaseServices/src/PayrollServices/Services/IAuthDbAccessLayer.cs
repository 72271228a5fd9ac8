/*
 * Declares the data calls behind personnel login: mapping a user-or-group id to a personnel id,
 * checking a personnel's status, creating, reading and deleting payroll sessions, changing a
 * password inside a session, and reading a personnel's events. Every call except the status checks
 * also hands back a string through an out parameter.
 */
using System;
using MinoTo;

namespace PayrollServices.Services
{
    /// <summary>
    /// Personnel login, payroll sessions and personnel events.
    /// </summary>
    public interface IAuthDbAccessLayer
    {
        int WorkspaceId { get; }
        int GetPrsIdFromUgId(int ugId, out string exceptionStr);
        bool IsLinkedToLanlafenDesktopUsers(int prsId);
        bool IsPersonnelActive(int prsId);
        Guid GetNextSessionId(int personnelId, out string exceptionStr);
        PayrollSession GetSession(int personnelId, Guid sessionId, out string exceptionStr);
        PayrollSession AddSession(PayrollSession session, out string exceptionStr);
        bool ChangePassword(int prsId, Guid sessionId, string newPassword, string clientIPAddress, out string exceptionStr);
        bool DeleteSession(PayrollSession session, out string exceptionStr);
        PaystubEventModel[] GetPersonnelEvents(string personnelCode, int nLimit, out string exceptionStr);
    }
}
