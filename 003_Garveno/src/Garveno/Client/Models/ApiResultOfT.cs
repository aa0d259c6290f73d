/*
 * Adds a typed Value to ApiResult; both constructors leave the result marked as successful.
 */
namespace Garveno.Client.Models
{
    public class ApiResult<T> : ApiResult
    {
        public ApiResult()
        {

        }

        public ApiResult(T value)
        {
            this.Value = value;
            this.IsSuccess = true;
        }

        public T Value { get; set; }
    }
}
