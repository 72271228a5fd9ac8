namespace MinoTo
{
    /// <summary>
    /// An event-calendar alert.
    /// </summary>
    public class CalendarEventFunctionOutput
    {
    }
}
