/*
 * Holds a HashedPassword string together with an int IsChangedPassword marker rather than a bool.
 */
namespace MinoTo
{
    public class PayStubPassword
    {
        public string HashedPassword { get; set; }
        public int IsChangedPassword { get; set; }
    }
}
