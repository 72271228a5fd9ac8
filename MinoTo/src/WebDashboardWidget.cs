/*
 * Holds one dashboard widget's settings: type, order, title, source report or diagram, chart type,
 * horizontal axis fields, date grouping and display switches. The region after the settings holds
 * a formula, report and generic chart data, items, a formula value and drill-down history. Each of
 * these stays null until assigned.
 */
namespace MinoTo
{
    public class WebDashboardWidget
    {
        #region Properties
        public int Id { get; set; }
        public WDWidgetType WidgetType { get; set; }
        public int WidgetOrder { get; set; }
        public string Title { get; set; }
        public int ReportId { get; set; }
        public string ChartType { get; set; }
        public int HorizColumnFieldNo { get; set; }
        public int HorizColumnFieldNo2 { get; set; }
        public ChartDateGroupingMethod ChartDateGroupingMethod { get; set; }
        public string HorizontalAxisText { get; set; }
        public int DiagramId { get; set; }
        /// <summary>
        /// Shamsi, YearInLegends, ShowCode, Comparison and NoPrice are bools, while OnlyCommitted
        /// is an int.
        /// </summary>
        public bool Shamsi { get; set; }
        public bool YearInLegends { get; set; }
        public int OnlyCommitted { get; set; }
        public bool ShowCode { get; set; }
        public bool Comparison { get; set; }
        public bool NoPrice { get; set; }
        public int FormulaId { get; set; }
        public int DrillDownId { get; set; }
        public bool BoundToPeriod { get; set; }
        public int FractionDigits { get; set; }
        /// <summary>
        /// ColorField is a long, like the colors held in the merch item and field types.
        /// </summary>
        public long ColorField { get; set; }
        public int FPId { get; set; }
        public string ReportName { get; set; }
        public string DiagramName { get; set; }

        #endregion
        #region ReadOnlyProps
        public FRFormula Formula { get; set; }
        public LanlafenDashboardChartData ReportChartData { get; set; }
        public LanlafenAccDashboardChartData GenericChartData { get; set; }
        public WebDashboardMerchChartItem[] Items { get; set; }
        public FRFormulaValue FormulaValue { get; set; }
        public DrillDownNode DrillDownHistory { get; set; }
        #endregion
    }
}
