namespace MinoTo
{
    /// <summary>
    /// A cost center offered on the timesheet form.
    /// </summary>
    public class CostCenter
    {
        public int Id { get; set; }
        public int CCCode { get; set; }
        public string Name { get; set; }
    }
}
