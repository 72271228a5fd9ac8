/*
 * Holds one employee's physical record, tied to the employee by PrsId and named by its own Id.
 * Height and Weight are numbers, while the colours, blood group, sizes, body type and note are
 * free text.
 */
namespace MinoTo
{
    /// <summary>
    /// Physical details of one employee.
    /// </summary>
    public class PrsBody
    {
        public int Id { get; set; }
        public int PrsId { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public string SkinColor { get; set; }
        public string EyeColor { get; set; }
        public string HairColor { get; set; }
        public string BloodGroup { get; set; }
        public string ClothSize { get; set; }
        public string ShoeSize { get; set; }
        public string BodyType { get; set; }
        public string PrsBodyDesc { get; set; }
    }
}
