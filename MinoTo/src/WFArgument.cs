/*
 * Holds one named argument of an attachment, with its data type and value both kept as strings.
 */
namespace MinoTo
{
    public class WFArgument
    {
        #region Properties
        public int ActivityId { get; set; }
        public int AttachmentId { get; set; }
        public int Id { get; set; }
        public string AName { get; set; }
        public string ADataType { get; set; }
        public string AValue { get; set; }
        #endregion
    }
}
