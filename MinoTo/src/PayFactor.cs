namespace MinoTo
{
    /// <summary>
    /// A pay factor offered on the timesheet form.
    /// </summary>
    public class PayFactor
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
    }
}
