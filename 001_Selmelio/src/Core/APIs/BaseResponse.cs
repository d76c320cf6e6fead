/*
 * Turns JSON response text into typed results and applies each type's own validity check,
 * reporting problems through an error message instead of throwing. A result is accepted only when
 * it deserializes to a non-null object whose IsValid returns true.
 */
using System;






using Newtonsoft.Json;

namespace Selmelio.Core.APIs
{
    public class Response : BaseResponse
    {
    } // Response

    public abstract class BaseResponse : IResult
    {
        #region "Static"
        internal static bool Deserialize<T>(string json, out T result, out string errorMessage) where T : class, IResult
        {
            return _Deserialize(json, out result, out errorMessage);
        } // Deserialize()

        /// <summary>
        /// Input such as the JSON literal null yields a null object and fails with a fixed message;
        /// a parser exception is caught, result is set to null and the exception message is
        /// returned.
        /// </summary>
        private static bool _Deserialize<T>(string json, out T result, out string errorMessage) where T : class, IResult
        {
            try
            {
                result = JsonConvert.DeserializeObject<T>(json);
                if (result == null)
                {
                    errorMessage = "result is null after deserialization";
                    return false;
                }
                else if (!result.IsValid(out errorMessage))
                {
                    errorMessage = "result is not valid because " + errorMessage;
                    return false;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                result = null;
                errorMessage = e.Message;
                return false;
            }
        } // _Deserialize
        #endregion

        #region "Virtual Methods"
        /// <summary>
        /// Accepts every response by default; subclasses override it to reject bad content, and
        /// their message is then prefixed by _Deserialize.
        /// </summary>
        public virtual bool IsValid(out string errorMessage)
        {
            errorMessage = null;
            return true;
        } // IsValid()
        #endregion
    } // BaseResponse
} // Selmelio.Core.APIs
