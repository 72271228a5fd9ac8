/*
 * Holds one dashboard page of a user, with its title, its place in PageOrder and its layout type
 * string.
 */
namespace MinoTo
{
    public class WebDashboardPage
    {
        #region Properties
        public int UserId { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
        public int PageOrder { get; set; }
        public string LayoutType { get; set; }
        #endregion
    }
}
