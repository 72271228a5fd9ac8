/*
 * Holds one service user's login record: logon and real names, the SvcPassword and MCheckSum
 * strings, e-mail, last workspace and LastFPId, profile image ids, web skin and the service access
 * types.
 */
using System;

namespace MinoTo
{
    public class UserServiceLogin
    {
        #region Properties
        public int ugId { get; set; }
        public string LogonName { get; set; }
        public string RealName { get; set; }
        public string SvcPassword { get; set; }
        public string EMail { get; set; }
        public string MCheckSum { get; set; }
        public int IsPayroll { get; set; }
        /// <summary>
        /// LastWokspace is a string and LastWorkspaceId an int. They are separate properties and
        /// nothing here keeps them in step.
        /// </summary>
        public string LastWokspace { get; set; }
        public int LastFPId { get; set; }
        public int ImageId { get; set; }
        public Guid ImageGuid { get; set; }
        public string WebSkin { get; set; }
        public int LastWorkspaceId { get; set; }
        #endregion
        #region ReadOnlyProps
        public LanlafenServiceAccesType[] ServiceAccessTypes { get; set; }
        #endregion
    }
}
