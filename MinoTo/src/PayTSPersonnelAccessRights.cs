/*
 * Holds a personnel member's timesheet settings and rights: many int switches and limits, a
 * FromTime to ToTime window, and bool flags for which views are allowed.
 */
using System;

namespace MinoTo
{
    public class PayTSPersonnelAccessRights
    {
        /// <summary>
        /// The int settings have no meaning in the code here, so any value, including the default
        /// of 0, passes through unchanged.
        /// </summary>
        public int TSRoozTik { get; set; }
        public int TSRooz { get; set; }
        public int PrjDateControl { get; set; }
        public int PrjTimeControl { get; set; }
        public int TSTaeedMArshad { get; set; }
        public int TSTaeedMProject { get; set; }
        public int TSTaeedSBakhsh { get; set; }
        public int TSElzamProject { get; set; }
        public int TSElzamCCenter { get; set; }
        public int TSElzamVahed { get; set; }
        public int TSElzamFactor { get; set; }
        public int TSElzamEmpLoc { get; set; }
        public int TSElzamEmTask { get; set; }
        public int TSElzamEmActivity { get; set; }
        public int TSTime { get; set; }
        public int CardSaat { get; set; }
        public int Nahar { get; set; }
        public int NaharMin { get; set; }
        /// <summary>
        /// Both are full DateTime values. Nothing here strips the date part or checks that FromTime
        /// comes before ToTime.
        /// </summary>
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public int IOLimitation { get; set; }
        public int NONaharTik { get; set; }
        public int NONaharRooz { get; set; }
        /// <summary>
        /// These bool flags use lower camel case names, unlike the rest, which matters to any
        /// name-sensitive mapping.
        /// </summary>
        public bool canViewTimeSheet { get; set; }
        public bool canApplyTimeSheet { get; set; }
        public bool canViewUnUsedHours { get; set; }
        public bool canViewTaeedReport { get; set; }
        public bool canViewTSDetailsAndPrsProjectReport { get; set; }
        public bool canViewPrsIO { get; set; }
        public bool canViewManagemantItems { get; set; }
    }
}
