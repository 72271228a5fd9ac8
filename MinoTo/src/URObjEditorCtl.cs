/*
 * Describes one control on a user-object editor form: the editor and object field it binds to, its
 * caption and display order, its layout values, its search type and lookup, and a set of
 * account-related settings. Every member is a plain settable property with no checks. Any
 * agreement between the numeric ids and the Lookup or LanlafenFieldType objects is left to the
 * code that fills them.
 */
namespace MinoTo
{
    public class URObjEditorCtl
    {
        #region Properties
        public int EditorId { get; set; }
        public int Id { get; set; }
        public int ObjId { get; set; }
        public int FldId { get; set; }
        public string Caption { get; set; }
        public int DisplayOrder { get; set; }
        public URParamType SearchType { get; set; }
        public int LookupId { get; set; }
        public bool AutoInc { get; set; }
        public bool ReadOnly { get; set; }
        public int UniqueGroupIndex { get; set; }
        public TLSControlType ControlType { get; set; }
        public int ActionType { get; set; }
        public int ControlAdjust { get; set; }
        public int RowIndex { get; set; }
        public int XPos { get; set; }
        public int YPos { get; set; }
        public int ControlWidth { get; set; }
        public int ControlHeight { get; set; }
        public int SecondControlWidth { get; set; }
        public int RelCtlId { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// FldId2, FldId3 and FldId4 are separate ints beside FldId, and each defaults to 0 until
        /// set.
        /// </summary>
        public int FldId2 { get; set; }
        public int FldId3 { get; set; }
        public int FldId4 { get; set; }
        public bool UsableAccs { get; set; }
        public bool EnforceRelations { get; set; }
        public int SpecialAccountId { get; set; }
        public int SPCostAccType { get; set; }
        public int SysGrpAccId { get; set; }
        #endregion
        #region ReadOnlyProps
        /// <summary>
        /// These two sit apart from the stored settings. Lookup is a reference that stays null
        /// until assigned, even when LookupId is nonzero.
        /// </summary>
        public DbFarType LanlafenFieldType { get; set; }
        public URParamLookup Lookup { get; set; }
        #endregion


    }
}
