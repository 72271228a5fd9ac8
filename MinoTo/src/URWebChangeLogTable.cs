/*
 * Holds the same fields as URWebChangeLog, but ItemDate is typed as DateTime, which is
 * DateTime.MinValue when never set.
 */
using System;

namespace MinoTo
{
    public class URWebChangeLogTable
    {
        #region Properties
        public int Id { get; set; }
        public DateTime ItemDate { get; set; }
        public int WebVersion { get; set; }
        public string Description { get; set; }
        public string System { get; set; }
        public string XMLFileName { get; set; }
        public string Author { get; set; }
        #endregion

    }
}
