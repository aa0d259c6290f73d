/*
 * Defines an exception that carries the URL, HTTP method and status code of a failed web request,
 * plus a plain holder for a message and its detail.
 */
using System;
using System.Net;

namespace System.Net
{
    public class HttpRestException : Exception
    {
        public HttpRestException(string url, string method, HttpStatusCode statusCode, string message)
            : base(message)
        {
            this.Url = url;
            this.Method = method;
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// Same as the other constructor but keeps the underlying exception, so GetFullMessage can
        /// include its text.
        /// </summary>
        public HttpRestException(string url, string method, HttpStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Url = url;
            this.Method = method;
            this.StatusCode = statusCode;
        }

        public string Url { get; private set; }

        public string Method { get; private set; }


        public HttpStatusCode StatusCode { get; private set; }
    }


    public class RestExeptionMessage
    {
        public string Message { get; set; }
        public string MessageDetail { get; set; }
    }
}
