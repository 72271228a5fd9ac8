/*
 * Declares issuing, regenerating and reading back tokens that carry personnel information and a
 * session id.
 */
using System;
using MinoTo;

namespace BaseServices
{
    public interface IPayStubTokenService
    {
        string GenerateToken(PersonnelInfo personnelInfo, Guid sessionId);

        string RegenerateToken(string token, out string exceptionStr);

        PersonnelInfo GetPersonnelInfoFromToken(string token);
    }
}
