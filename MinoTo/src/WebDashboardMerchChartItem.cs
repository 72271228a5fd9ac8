/*
 * Holds one item plotted on a dashboard widget, with its id, name, code and a color stored as a
 * long.
 */
namespace MinoTo
{
    public class WebDashboardMerchChartItem
    {
        public int WidgetId { get; set; }
        public int Id { get; set; }
        public int MerchId { get; set; }
        public long Color { get; set; }
        public string MerchName { get; set; }
        public string MerchCode { get; set; }

    }
}
