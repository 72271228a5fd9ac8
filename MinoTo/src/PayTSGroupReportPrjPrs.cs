/*
 * Holds one report row with project and person codes and names, time counts, and the three Taeed
 * values with their descriptions.
 */
namespace MinoTo
{
    public class PayTSGroupReportPrjPrs
    {
        public string PrjCode { get; set; }
        public string PrjName { get; set; }
        public string PrsCode { get; set; }
        public string PrsName { get; set; }
        public string PrsFamilyName { get; set; }
        public string PayOrgName { get; set; }
        public string TRooz { get; set; }
        public int ModdatHour { get; set; }
        public int ModdatMinute { get; set; }
        /// <summary>
        /// SUMHourMin is an int, while PrjSUMHourMin and PrjPercentHourMin are stored as text, and
        /// nothing here computes them from ModdatHour and ModdatMinute.
        /// </summary>
        public int SUMHourMin { get; set; }
        public string PrjSUMHourMin { get; set; }
        public string PrjPercentHourMin { get; set; }
        public string PrjEngCode { get; set; }
        public string PrjEngName { get; set; }
        /// <summary>
        /// PrsId and TSPrjId are strings here, while other models hold these ids as ints.
        /// </summary>
        public string PrsId { get; set; }
        public string TSPrjId { get; set; }
        public int Taeed1 { get; set; }
        public int Taeed2 { get; set; }
        public int Taeed3 { get; set; }
        public string DescT1 { get; set; }
        public string DescT2 { get; set; }
        public string DescT3 { get; set; }
    }
}
