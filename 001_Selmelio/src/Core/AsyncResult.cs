namespace Selmelio.Core
{
    /// <summary>
    /// Outcome of an operation: successful, or failed with an error message. Converts to bool.
    /// </summary>
    public class AsyncResult
    {
        public static AsyncResult Success => new AsyncResult(true);

        public AsyncResult(bool isSuccessful)
        {
            IsSuccessful = isSuccessful;
        }

        public AsyncResult(string errorMessage)
        {
            IsSuccessful = false;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccessful { get; protected set; }

        public string ErrorMessage { get; protected set; }

        public static implicit operator bool(AsyncResult result)
        {
            return result != null && result.IsSuccessful;
        }

        public override string ToString()
        {
            return IsSuccessful ? "Successful" : "Failed: " + ErrorMessage;
        }
    } // AsyncResult

    /// <summary>
    /// Outcome that carries Data when successful. A string argument is the error message.
    /// </summary>
    public class AsyncResult<T> : AsyncResult
    {
        public AsyncResult(T data) : base(true)
        {
            Data = data;
        }

        public AsyncResult(string errorMessage) : base(errorMessage)
        {
        }

        public T Data { get; internal set; }

        /// <summary>
        /// Returns a successful result carrying data.
        /// </summary>
        public AsyncResult<T> AsSuccessful(T data)
        {
            IsSuccessful = true;
            ErrorMessage = null;
            Data = data;
            return this;
        }
    } // AsyncResult<T>
} // Selmelio.Core
