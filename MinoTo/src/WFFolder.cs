/*
 * Names a folder owned by one user, with a description.
 */
namespace MinoTo
{
    public class WFFolder
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int UserId { get; set; }
        public string FDesc { get; set; }

    }
}
