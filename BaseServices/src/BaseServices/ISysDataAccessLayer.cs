/*
 * Declares system-level data access: authentication, service logins, sessions, web options,
 * workspace listing and access checks, security rights, print and column-width preferences, backup
 * and event logging. Many members report failure through an out exceptionStr instead of throwing.
 * TadbirWorkspaceController treats a null or false result, or a non-empty message, as a failure.
 */
using System;
using MinoTo;
using System.Data.SqlClient;

namespace BaseServices
{
    public interface ISysDataAccessLayer
    {

        /// <summary>
        /// Both authentication calls take the login form and the client IP, and return the outcome
        /// paired with a UserServiceLogin.
        /// </summary>
        Tuple<TadbirAuthenticationResult, UserServiceLogin> AuthenticateUser(LoginViewModel loginModel, string clientIPAddress);

        Tuple<TadbirAuthenticationResult, UserServiceLogin> AuthenticateTSUser(LoginViewModel loginModel, string clientIPAddress);

        string GetAuthenticationResultMessage(LanlafenAuthenticationResultCode authResult, string langCode);

        UserServiceLogin GetUserServiceLogin(int userid);

        int[] WebUserIds { get; }

        bool UpdateUserServiceLoginLastWorkspaceInfo(int userid, WorkspaceType lastWokspaceType, string lastWokspace, int lastFPId);

        /// <summary>
        /// The weboption endpoint passes its codePageConvertionIsNeeded flag as samanString.
        /// </summary>
        string GetWebOptionValue(int userid, LanlafenWebOption tadbirWebOption, bool samanString);

        bool SetWebOptionValue(int userid, LanlafenWebOption tadbirWebOption, string webOptionValue, bool samanString);

        /// <summary>
        /// Sessions are keyed by user id and a Guid session id. AddUserSession, UpdateSession,
        /// UpdateSessionToken and the Remove members cover the rest of a session's life.
        /// </summary>
        TadbirUserSession GetUserSession(int userid, Guid sessionId , out string exceptionStr);

        TadbirUserSession[] GetUserSessions(int userid, out string exceptionStr);

        TadbirUserSession[] GetAllUsersSessions(out string exceptionStr);

        bool LogUserSessionRenewal(UserServiceLogin userServiceLogin, string clientIPAddress, out string exceptionStr);

        bool RemoveUserSession(TadbirUserSession tadbirUserSession, out string exceptionStr);

        bool RemoveUserSessions(int userid, out string exceptionStr);

        bool TadbirLogEvent(EventLog eventLog);

        bool IsAdmin(int nUserId);

        WorkSpace[] GetUserAccessibleWorkspaces(int nUserId, bool bPayroll, out string exceptionStr);

        WorkSpace GetWorkspaceInfo(int workspaceId, out string exceptionStr);

        bool IsWorkspaceAccessibleForUser(int workspaceId, int nUserId);

        int GetGroupIdHavingUser(int userId);

        /// <summary>
        /// Two overloads of one right check: the first takes the SubSystems, ACC_FORM and
        /// AccessRightPos enums, the second plain integers for system, form and position.
        /// </summary>
        bool SEC_GetRight(SubSystems sysId, ACC_FORM formId, AccessRightPos position, int userId);

        bool SEC_GetRight(int sysId, int formId, int position, int userId);

        /// <summary>
        /// Print defaults are kept in two ways: by a text report key name, and by report id with a
        /// print variant id.
        /// </summary>
        string GetPrintReportUserDefault(int userId, string keyReportName, out string exceptionStr);

        bool SetPrintReportUserDefault(int userId, string keyReportName, string defaultReportName, out string exceptionStr);

        bool SetDefaultPrintVariant(int userId, int reportId, int printId, out string exceptionStr);

        int GetDefaultPrintVariant(int userId, int reportId, out string exceptionStr);

        /// <summary>
        /// Column widths are stored per user and per combination of system, form and sub-form.
        /// </summary>
        int[] GetSavedColumnWidths(int userId, int sysId, int formId, int subFormId, out string exceptionStr );

        bool SaveColumnWidths(int userId, int sysId, int formId, int subFormId, int[] widths, out string exceptionStr);

        bool Backup(int workspaceId, int userId, string backPath, out string exceptionStr);
        bool IsAnyWorkspaceAccessibleForUser(int nUserId);

        TadbirUserSession AddUserSession(TadbirUserSession tadbirUserSession, out string exceptionStr);
        bool UpdateSessionToken(Guid sessionId, string token, out string exceptionStr);
        bool UpdateSession(TadbirUserSession tadbirUserSession, out string exceptionStr);

        TadbirUserSession GetUserSession2(int userid, Guid sessionId, out string exceptionStr);
        WorkSpace GetWorkspace(int workspaceId, bool payroll = false);

        WSWebMessaging[] WSWebMessagingInfo { get; }
    }
}
