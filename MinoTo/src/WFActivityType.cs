/*
 * Describes an activity type with a system flag, name, description and user default flag.
 */
namespace MinoTo
{
    public class WFActivityType
    {
        public int Id { get; set; }
        public bool IsSys { get; set; }
        public string Name { get; set; }
        public string TDesc { get; set; }
        public bool UserDefault { get; set; }

    }
}
