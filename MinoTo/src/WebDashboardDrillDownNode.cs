/*
 * Holds one step of a widget's drill-down: the chosen value id and name, the date grouping used,
 * and the start and end dates it covers.
 */
using System;

namespace MinoTo
{
    public class WebDashboardDrillDownNode
    {
        public int WidgetId { get; set; }
        public int Id { get; set; }
        public int DrillDownId { get; set; }
        public string ValueId { get; set; }
        public string ValueName { get; set; }
        public ChartDateGroupingMethod DateType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

    }
}
