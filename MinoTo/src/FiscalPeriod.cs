using System;

namespace MinoTo
{
    /// <summary>
    /// A fiscal period of a workspace.
    /// </summary>
    public class FiscalPeriod
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
