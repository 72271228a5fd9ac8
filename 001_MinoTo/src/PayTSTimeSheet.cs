using Dapper.Contrib.Extensions;

namespace MinoTo
{
    /// <summary>
    /// Maps to the table named in the attribute through Dapper.Contrib.
    /// </summary>
    [Table("__TSTimeSheet__")]
    public class PayTSTimeSheet
    {
        /// <summary>
        /// Two Key attributes, so Id and FPId together form the key for Dapper.Contrib.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public int PrsId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// Dates and times are strings here, while duration parts are doubles.
        /// </summary>
        public double TRooz { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public double ModdatHour { get; set; }
        public double ModdatMinute { get; set; }
        public int TSPrjId { get; set; }
        public int TSTaskId { get; set; }
        public int TSActivityId { get; set; }
        public int CostCenterId { get; set; }
        public int VahedCode { get; set; }
        public int FactorId { get; set; }
        public string MDesc { get; set; }
        public int Taeed1 { get; set; }
        public int Taeed2 { get; set; }
        public int Taeed3 { get; set; }
        public string DescT1 { get; set; }
        public string DescT2 { get; set; }
        public string DescT3 { get; set; }
        [Key]
        public int FPId { get; set; }
        public int LocCode { get; set; }

        public string WorkspacesId { get; set; }
    }
}
