/*
 * Holds one sort expression string for a dashboard widget.
 */
namespace MinoTo
{
    public class WebDashboardURChartSortExp
    {
        public int WidgetId { get; set; }
        public int Id { get; set; }
        public string Expression { get; set; }
    }
}
