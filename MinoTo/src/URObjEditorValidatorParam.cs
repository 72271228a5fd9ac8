/*
 * Describes one argument passed to an editor validator. It is keyed by editor, validator and its
 * own id, and carries a system name, data type and size.
 */
namespace MinoTo
{
    public class URObjEditorValidatorParam
    {
        public int EditorId { get; set; }
        public int ValidatorId { get; set; }
        public int Id { get; set; }

        #region Properties
        public string SysName { get; set; }
        public string SysDataType { get; set; }
        public int SysDataSize { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SrcFldIndex and ConstValue are separate inputs for the argument's value and default to 0
        /// and null.
        /// </summary>
        public int SrcFldIndex { get; set; }
        public string ConstValue { get; set; }
        public int SearchType { get; set; }
        #endregion

    }
}
