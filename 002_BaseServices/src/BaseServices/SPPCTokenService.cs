using System;
using MinoTo;

namespace BaseServices
{
    public class SPPCTokenService : ISPPCTokenService
    {
        public string GenerateToken(int personnelId, UserServiceLogin userInfo, Guid sessionId, int serviceAccessType) => throw new NotImplementedException();

        public string RegenerateToken(string token, out string exceptionStr) => throw new NotImplementedException();

        public UserServiceLogin GetUserServiceLoginFromToken(string token) => throw new NotImplementedException();
    }
}
