/*
 * Bundles a store's attachment, title, column metadata and one page of string data, plus a count
 * of write-only fields.
 */
namespace MinoTo
{
    public class WFKeyValueStoreData
    {
        #region ReadOnlyProps
        public WFAttachment Attachment { get; set; }
        public string Title { get; set; }
        public int WriteOnlyFldCount { get; set; }
        public LanlafenColumnMetaInfo[] Columns { get; set; }
        public PaginatedStringArrayData Data { get; set; }
        #endregion
    }
}
