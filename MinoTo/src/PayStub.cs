/*
 * Holds one pay stub: its code, PayStubType, date and totals, plus two arrays of
 * NameDoubleValueModel name and value pairs.
 */
using System;

namespace MinoTo
{
    public class PayStub
    {
        public int Code { get; set; }
        public PayStubType Type { get; set; }
        public DateTime PayDate { get; set; }
        public double Amount { get; set; }
        public double JameMazaya { get; set; }
        public double JameKosoor { get; set; }
        /// <summary>
        /// Both arrays are null, not empty, when they are left unset.
        /// </summary>
        public NameDoubleValueModel[] Details { get; set; }
        public NameDoubleValueModel[] Performance { get; set; }
    }
}
