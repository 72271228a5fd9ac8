/*
 * Describes one field of a user object's table: its name, type, length, decimals, and key, index,
 * null and default settings. It is tied to its object by ObjId.
 */
namespace MinoTo
{
    public class UserTblFld
    {
        #region Properties
        public int Id { get; set; }
        public int ObjId { get; set; }
        public string Name { get; set; }
        public DbFarType FldType { get; set; }
        public int Length { get; set; }
        public int Decimal1 { get; set; }
        /// <summary>
        /// PKey, IndexType, NullType and ZStr are plain ints, not bools or enums.
        /// </summary>
        public int PKey { get; set; }
        public int IndexType { get; set; }
        public int NullType { get; set; }
        public int ZStr { get; set; }
        public string DefVal { get; set; }
        #endregion

    }
}
