/*
 * Carries eight double results, four named as Sum values and four others. It calculates none of
 * them, and each is 0 until set.
 */
namespace MinoTo
{
    public class VacationResult
    {
        #region Properties
        public double SumMojavvez { get; set; }
        public double SumEstelaji { get; set; }
        public double SumBazkharid { get; set; }
        public double SumEstehghaghi { get; set; }
        public double MandehCurYear { get; set; }
        public double MandehPerYears { get; set; }
        public double MandehMojaz { get; set; }
        public double MorMandeh { get; set; }
        #endregion

    }
}
