using System;

namespace MinoTo
{
    /// <summary>
    /// Request body naming a user's session.
    /// </summary>
    public class LanlafenUserSessionModel
    {
        public int UserId { get; set; }
        public Guid SessionId { get; set; }
    }
}
