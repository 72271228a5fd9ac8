namespace MinoTo
{
    /// <summary>
    /// One labelled series of chart values.
    /// </summary>
    public class ChartSeries
    {
        public string Label { get; set; }
        public double[] Data { get; set; }
    }
}
