namespace MinoTo
{
    /// <summary>
    /// An item of a workspace menu. A normal item opens ReportId and is shown when the user holds
    /// the AccessType right on the form (SysId, FormId); popups and separators group the items under ParentId.
    /// </summary>
    public class URMenuItem
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Title { get; set; }
        public MenuItemType ItemType { get; set; }
        public int ReportId { get; set; }
        public int SysId { get; set; }
        public int FormId { get; set; }
        public URAccessType AccessType { get; set; }
    }
}
