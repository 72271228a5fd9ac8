/*
 * Holds one timesheet row: the person, the dates and times as strings, the duration, the project,
 * task, activity, cost center and other names, the three Taeed values with their descriptions, and
 * the linked ids.
 */
using System.ComponentModel.DataAnnotations;

namespace MinoTo
{
    public class PayTSTimeSheetQuery
    {
        public string PrsCode { get; set; }
        public string PrsName { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string DayCount { get; set; }
        public string FromTime { get; set; }
        public string ToTime { get; set; }
        /// <summary>
        /// ModdatHour and ModdatMinute are separate ints, and nothing here turns 60 or more minutes
        /// into hours.
        /// </summary>
        public int ModdatHour { get; set; }
        public int ModdatMinute { get; set; }
        public int PrjCode { get; set; }
        public string PrjName { get; set; }
        public string PrjEngCode { get; set; }
        /// <summary>
        /// The value is named PrgEngName here. TSDetails stores the same value under PrjEngName and
        /// keeps PrgEngName only as a write-only alias.
        /// </summary>
        public string PrgEngName { get; set; }
        public string TaskName { get; set; }
        public string ActivityName { get; set; }
        public string CostCenterName { get; set; }
        public string OrgName { get; set; }
        public string EmpLocName { get; set; }
        public string FactorName { get; set; }
        public string MDesc { get; set; }
        public int Taeed1 { get; set; }
        public int Taeed2 { get; set; }
        public int Taeed3 { get; set; }
        public string DescT1 { get; set; }
        public string DescT2 { get; set; }
        public string DescT3 { get; set; }
        public int TSPrjId { get; set; }
        public int TSTaskId { get; set; }
        public int TSActivityId { get; set; }
        public int Id { get; set; }
        public int CostCenterId { get; set; }
        public int VahedCode { get; set; }
        public int FactorId { get; set; }
    }
}
