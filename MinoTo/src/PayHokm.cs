/*
 * Holds one decree of the employee named by PrsId, with its code, its several date fields, the
 * HType and GCode integers, the LRes and TRes pairs, the integer flags TaeedKarfarma,
 * TaeedPersonel and Active, and the Name and PDesc texts.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One decree (hokm) of an employee with its detail lines.
    /// </summary>
    public class PayHokm
    {
        public int Code { get; set; }
        public int PrsId { get; set; }
        public DateTime SodoorDate { get; set; }
        public DateTime EjraDate { get; set; }
        public int HType { get; set; }
        public int GCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int LRes1 { get; set; }
        public int LRes2 { get; set; }
        public string TRes1 { get; set; }
        public string TRes2 { get; set; }
        public DateTime BackPayDate { get; set; }
        public int TaeedKarfarma { get; set; }
        public int TaeedPersonel { get; set; }
        public int Active { get; set; }
        public string Name { get; set; }
        public string PDesc { get; set; }
        /// <summary>
        /// Each detail line is a NameDoubleValueModel, and its UnitName decides whether the line
        /// counts toward totals.
        /// </summary>
        public NameDoubleValueModel[] Details { get; set; }
    }
}
