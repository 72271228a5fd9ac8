/*
 * Holds one web change log entry. ItemDate is a string here, while URWebChangeLogTable keeps the
 * same fields with ItemDate as a DateTime.
 */
namespace MinoTo
{
    public class URWebChangeLog
    {
        #region Properties
        public int Id { get; set; }
        public string ItemDate { get; set; }
        public int WebVersion { get; set; }
        public string Description { get; set; }
        public string System { get; set; }
        public string XMLFileName { get; set; }
        public string Author { get; set; }
        #endregion
    }
}
