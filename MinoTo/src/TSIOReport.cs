/*
 * Shapes an IO record for a report by adding the user code and names. It holds IODate and IOTime
 * as strings instead of the DateTime values that TSIO holds.
 */
using System;

namespace MinoTo
{
    public class TSIOReport
    {
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string UserFamilyName { get; set; }
        public string CardNo { get; set; }
        public string IODate { get; set; }
        public string IOTime { get; set; }
        public int IOType { get; set; }
        public string IODesc { get; set; }
        public int Id { get; set; }
        public string Almosana { get; set; }
        public int Flags { get; set; }
    }
}
