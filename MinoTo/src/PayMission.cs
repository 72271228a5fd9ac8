/*
 * Holds one mission record with its dates as DateTime values but its start and end times as
 * separate strings, plus day and hour counts stored as doubles.
 */
using System;

namespace MinoTo
{
    public class PayMission
    {
        public string MissionType { get; set; }
        public string MamooriatReason { get; set; }
        public DateTime EblaghDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double TedadRooz { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public double TedadSaat { get; set; }
        public string MamooriatDesc { get; set; }
    }
}
