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
        /// The data; the default of T when the result is null or failed.
        /// </summary>
        public static implicit operator T(AsyncResult<T> result)
        {
            return result == null ? default : result.Data;
        }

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

        /// <summary>
        /// Splits the result into its outcome, its error message and its data.
        /// </summary>
        public void Deconstruct(out bool isSuccessful, out string errorMessage, out T data)
        {
            isSuccessful = IsSuccessful;
            errorMessage = ErrorMessage;
            data = Data;
        }
    } // AsyncResult<T>
} // Selmelio.Core
