/*
 * Treats codes 200 to 299 inclusive as success, so 204 is true and 304 false.
 */
namespace Garveno.Client
{
    using System;
    using System.Net;

    public static class HttpStatusCodeExtensions
    {
        public static Boolean IsSuccessStatusCode(this HttpStatusCode statusCode)
        {
            return ((int)statusCode >= 200) && ((int)statusCode <= 299);
        }
    }
}
