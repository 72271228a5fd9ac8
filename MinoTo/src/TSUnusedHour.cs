/*
 * Maps rows of the __TempTSUnUsedPrjHoursRep__ table through Dapper.Contrib, holding the hour
 * figures and a comment for each DDate text.
 */
using Dapper.Contrib.Extensions;

namespace MinoTo
{
    [Table("__TempTSUnUsedPrjHoursRep__")]
    public class TSUnusedHour
    {
        public string DDate { get; set; }
        public double AllHours { get; set; }
        public double UsedHours { get; set; }
        public double UnUsedHours { get; set; }
        public double LunchMin { get; set; }
        public double TSHours { get; set; }
        public string Comment { get; set; }
        public int UgId { get; set; }
        /// <summary>
        /// Dapper.Contrib treats a [Key] property as generated by the database: Insert leaves id
        /// out, while Update and Delete match rows on it.
        /// </summary>
        [Key]
        public int id { get; set; }
    }
}
