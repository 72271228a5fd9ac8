/*
 * Holds an event description and its DateTime, along with separate EventDateShamsi and EventTime
 * strings.
 */
using System;

namespace MinoTo
{
    public class PaystubEventModel
    {
        public string EventDesc { get; set; }
        public DateTime EventDate { get; set; }
        public string EventDateShamsi { get; set; }
        public string EventTime { get; set; }
    }
}
