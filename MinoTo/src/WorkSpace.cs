/*
 * Describes one workspace: its name, five separate Mdb path strings and a type number.
 */
namespace MinoTo
{
    public class WorkSpace
    {
        #region Properties
        public int Id { get; set; }
        public string Name { get; set; }
        public string MdbPath { get; set; }
        public string MdbPath1 { get; set; }
        public string MdbPath2 { get; set; }
        public string MdbPath3 { get; set; }
        public string MdbPath4 { get; set; }
        public int WSType { get; set; }
        #endregion
        /// <summary>
        /// Lists and string formatting show the workspace by Name, and if Name is null, ToString
        /// returns null.
        /// </summary>
        public override string ToString() => Name;
    }
}
