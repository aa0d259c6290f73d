/*
 * Defines the exception raised for a failed API result, which carries that ApiResult and its error
 * code. Also defines the abstract formatter type that ApiResult asks to turn a recognised error
 * code into a message for a given Language.
 */
using System;
using System.Threading.Tasks;

namespace Garveno.Client.Models
{
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {

        }

        public ApiException(ApiResult result, string errorCode, string message) : this(message)
        {
            this.Result = result;
            this.ErrorCode = errorCode;
        }

        public ApiResult Result { get; }

        public string ErrorCode { get; }
    }

    public abstract class ApiResultErrorFormater
    {
        public abstract bool IsSupport(string errorCode);

        public abstract string Format(ApiResult apiResult, Language language);

        public abstract Task<string> FormatAsync(ApiResult apiResult, Language language);
    }
}
