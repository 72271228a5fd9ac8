namespace MinoTo
{
    /// <summary>
    /// A result, or the text of the exception that prevented it.
    /// </summary>
    public class TadbirServiceResult<T>
    {
        public TadbirServiceResult(T result)
        {
            Result = result;
        }

        public TadbirServiceResult(T result, string exceptionString)
        {
            Result = result;
            ExceptionString = exceptionString;
        }

        public T Result { get; set; }
        public string ExceptionString { get; set; }
    }
}
