/*
 * Holds one filter expression string for a dashboard widget.
 */
namespace MinoTo
{
    public class WebDashboardURChartFilterExp
    {
        public int WidgetId { get; set; }
        public int Id { get; set; }
        public string Expression { get; set; }

    }
}
