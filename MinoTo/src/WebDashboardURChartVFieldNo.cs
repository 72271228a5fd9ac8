/*
 * Holds one field of a widget's chart, by number and name, with its color stored as a long.
 */
namespace MinoTo
{
    public class WebDashboardURChartVFieldNo
    {
        public int WidgetId { get; set; }
        public int Id { get; set; }
        public int FieldNo { get; set; }
        public string FieldName { get; set; }
        public long Color { get; set; }
    }
}
