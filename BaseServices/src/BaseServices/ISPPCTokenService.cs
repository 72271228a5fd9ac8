/*
 * Declares issuing, regenerating and reading back tokens built from a personnel id, a service
 * login, a session id and an access type.
 */
using System;
using MinoTo;

namespace BaseServices
{
    public interface ISPPCTokenService
    {
        string GenerateToken(int personnelId, UserServiceLogin userInfo, Guid sessionId, int serviceAccessType);

        string RegenerateToken(string token, out string exceptionStr);

        UserServiceLogin GetUserServiceLoginFromToken(string token);
    }
}
