namespace System.Web
{
    /// <summary>
    /// The error of an HTTP request that cannot be carried on, such as a client that went away
    /// while its response was written.
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException()
        {
        }

        public HttpException(string message) : base(message)
        {
        }

        public HttpException(string message, Exception innerException) : base(message, innerException)
        {
        }
    } // HttpException
} // System.Web
