/*
 * Links a widget to a page of a user's dashboard by three ids.
 */
namespace MinoTo
{
    public class WebDashboardPageWidget
    {
        #region Properties
        public int UserId { get; set; }
        public int PageId { get; set; }
        public int WidgetId { get; set; }
        #endregion

    }
}
