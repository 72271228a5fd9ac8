using System;

namespace MinoTo
{
    /// <summary>
    /// Request body choosing a workspace and fiscal period for a session.
    /// </summary>
    public class SelectWorkspaceModel
    {
        public Guid SessionId { get; set; }
        public int WorkspaceId { get; set; }
        public int FpId { get; set; }
    }
}
