/*
 * Records one import of a web version, with its date and time held in two separate DateTime
 * properties, WDate and WTime.
 */
using System;

namespace MinoTo
{
    public class URWebImportHistory
    {
        #region Properties
        public int Id { get; set; }
        public int WebVersion { get; set; }
        public string LanlafenVersion { get; set; }
        public DateTime WDate { get; set; }
        public DateTime WTime { get; set; }
        #endregion

    }
}
