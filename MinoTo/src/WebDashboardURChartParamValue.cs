/*
 * Holds one parameter value string for a dashboard widget.
 */
namespace MinoTo
{
    public class WebDashboardURChartParamValue
    {
        public int WidgetId { get; set; }
        public int Id { get; set; }
        public string Value { get; set; }

    }
}
