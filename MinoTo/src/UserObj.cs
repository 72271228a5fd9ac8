/*
 * Describes a user-defined object with its type, system code, owner and user. Its table fields are
 * in Fields, an array that stays null until assigned.
 */
namespace MinoTo
{
    public class UserObj
    {
        #region Properties
        public int Id { get; set; }
        public string Name { get; set; }
        public int ObjType { get; set; }
        public int SysCode { get; set; }
        public int OwnerId { get; set; }
        public int UserId { get; set; }
        #endregion
        #region ReadOnlyProps
        public UserTblFld[] Fields { get; set; }
        #endregion

    }
}
