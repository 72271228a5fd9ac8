namespace MinoTo
{
    /// <summary>
    /// One named amount of a pay stub or decree. UnitName is "1" for a line counted in the totals.
    /// </summary>
    public class NameDoubleValueModel
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }
        public double Kosoor { get; set; }
        public string UnitName { get; set; }
    }
}
