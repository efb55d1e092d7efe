/*
 * Carries the outcome of an operation as a success flag, a typed payload, and on failure a
 * message, an exception and a status code. The factories set StatusCode to 200 on success and to
 * 500 on failure unless a code is given. The constructor starts in a failed state with an empty
 * message and an empty ErrorDetails dictionary, which the factories keep.
 */
using System;
using System.Collections.Generic;

namespace WhisperUI
{
    public class ServiceResponse<T>
    {
        public bool Success { get; set; }
        /// <summary>
        /// Holds default(T) unless CreateSuccess or a caller sets it.
        /// </summary>
        public T? Data { get; set; }
        public string ErrorMessage { get; set; }
        public Exception? Exception { get; set; }
        public Dictionary<string, string>? ErrorDetails { get; set; }
        /// <summary>
        /// Null when the object is built directly. Each factory sets a value.
        /// </summary>
        public int? StatusCode { get; set; }

        public ServiceResponse()
        {
            Success = false;
            Data = default;
            ErrorMessage = string.Empty;
            ErrorDetails = new Dictionary<string, string>();
        }

        public static ServiceResponse<T> CreateSuccess(T data)
        {
            return new ServiceResponse<T>
            {
                Success = true,
                Data = data,
                StatusCode = 200
            };
        }

        /// <summary>
        /// A missing status code becomes 500; for example CreateFailure("x", null, 404) gives 404,
        /// and CreateFailure("x") gives 500.
        /// </summary>
        public static ServiceResponse<T> CreateFailure(string errorMessage, Exception? exception = null, int? statusCode = null)
        {
            return new ServiceResponse<T>
            {
                Success = false,
                ErrorMessage = errorMessage,
                Exception = exception,
                StatusCode = statusCode ?? 500
            };
        }

        /// <summary>
        /// The exception must be non-null, because its Message is read right away.
        /// </summary>
        public static ServiceResponse<T> CreateFailure(Exception exception)
        {
            return new ServiceResponse<T>
            {
                Success = false,
                ErrorMessage = exception.Message,
                Exception = exception,
                StatusCode = 500
            };
        }
    }
}
