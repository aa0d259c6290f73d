/*
 * Carries the outcome of an API call: a success flag, an error code and message, and optional
 * per-member validation errors; a generic subclass adds a typed value. Static factories build the
 * common success and failure shapes, including paged results through DataPage. ThrowIfError and
 * ThrowIfErrorAsync turn a failed result into an ApiException. They first ask the shared
 * ErrorFormaters list for a formatter that supports the error code. Otherwise they compose a
 * message from the member errors or the error message, translated through Lang.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Garveno.Client.Models
{
    public class ApiResult
    {
        /// <summary>
        /// The parameterless constructor starts as a success, so an instance built by an object
        /// initializer or by deserialization counts as successful unless IsSuccess is set to false.
        /// </summary>
        public ApiResult()
        {
            this.IsSuccess = true;
        }

        public ApiResult(bool isSuccess, string errorMessage = null)
        {
            this.IsSuccess = isSuccess;
            this.ErrorMessage = errorMessage;
        }

        public bool IsSuccess { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsModelError { get; set; }

        public MemberError[] Errors { get; set; }

        /// <summary>
        /// Success is a property, not a cached field, so each read returns a new instance that
        /// callers may change without affecting others.
        /// </summary>
        public static ApiResult Success => new ApiResult(true, null);

        public static ApiResult Error()
        {
            return new ApiResult() { IsSuccess = false };
        }

        public static ApiResult Error(string errorMessage)
        {
            return new ApiResult() { IsSuccess = false, ErrorMessage = errorMessage };
        }

        /// <summary>
        /// errorMessage is a composite format string, e.g. Error("Id {0} not found", 5) gives "Id 5
        /// not found"; braces that are not valid placeholders make string.Format throw
        /// FormatException.
        /// </summary>
        public static ApiResult Error(string errorMessage, params object[] args)
        {
            return new ApiResult() { IsSuccess = false, ErrorMessage = string.Format(errorMessage, args) };
        }

        public static ApiResult<T> Error<T>(string errorMessage)
        {
            return new ApiResult<T>() { IsSuccess = false, ErrorMessage = errorMessage };
        }

        public static ApiResult<T> Error<T>(string errorMessage, params object[] args)
        {
            return new ApiResult<T>() { IsSuccess = false, ErrorMessage = string.Format(errorMessage, args) };
        }

        /// <summary>
        /// The message is the enum name, e.g. HttpStatusCode.NotFound gives "NotFound", which
        /// ThrowIfError later passes through Lang.Current.GetText.
        /// </summary>
        public static ApiResult HttpError(HttpStatusCode httpStatusCode)
        {
            return Error(httpStatusCode.ToString());
        }

        public static ApiResult ErrorDeleteReferenced()
        {
            return Error("This object is being referenced by another object and cannot be deleted.");
        }

        /// <summary>
        /// ErrorCode is the short type name of the exception, e.g. "InvalidOperationException", so
        /// an ApiResultErrorFormater can match on it in ThrowIfError.
        /// </summary>
        public static ApiResult Exception(Exception ex)
        {
            return new ApiResult()
            {
                IsSuccess = false,
                ErrorCode = ex.GetType().Name,
                ErrorMessage = ex?.GetFullMessage()
            };
        }

        public static ApiResult<T> Exception<T>(Exception ex)
        {
            return new ApiResult<T>()
            {
                IsSuccess = false,
                ErrorCode = ex.GetType().Name,
                ErrorMessage = ex?.GetFullMessage()
            };
        }

        /// <summary>
        /// The ApiResult&lt;T&gt;(data) constructor sets IsSuccess to true, and the object
        /// initializer then runs after it, so false is the final value.
        /// </summary>
        public static ApiResult<T> Fail<T>(T data)
        {
            return new ApiResult<T>(data) { IsSuccess = false };
        }

        public static ApiResult<T> Fail<T>(T data, string errorMessage)
        {
            return new ApiResult<T>(data) { IsSuccess = false, ErrorMessage = errorMessage };
        }

        public static ApiResult<T> Pack<T>(T data)
        {
            return new ApiResult<T>(data);
        }

        /// <summary>
        /// IsSuccess stays true from the base constructor. Each source item goes through packager
        /// and is put into an array at once, so the source is enumerated only here.
        /// </summary>
        public static ApiResult<T[]> PackList<TSource, T>(IEnumerable<TSource> data, Func<TSource, T> packager)
        {
            return new ApiResult<T[]>
            {
                Value = data.Select(d => packager(d)).ToArray()
            };
        }

        public static ApiResult InvalidId()
        {
            return new ApiResult() { IsSuccess = false, ErrorMessage = "Invalid Id." };
        }

        /// <summary>
        /// Sets IsModelError with a single MemberError, so ThrowIfError reports "member-message"
        /// instead of ErrorMessage.
        /// </summary>
        public static ApiResult InvalidValue(string member)
        {
            return new ApiResult(false)
            {
                IsModelError = true,
                Errors = new MemberError[] { new MemberError(member, "Invalid Value.") }
            };
        }

        public static ApiResult PostedDataIsNull()
        {
            return new ApiResult() { IsSuccess = false, ErrorMessage = "The Posted data is NULL." };
        }

        public static ApiResult ModelError(string member, string errorMessage)
        {
            return new ApiResult(false)
            {
                IsModelError = true,
                Errors = new MemberError[] { new MemberError(member, errorMessage) }
            };
        }

        /// <summary>
        /// The errors are copied into an array. An empty sequence leaves IsModelError true but
        /// Errors empty, so ThrowIfError falls back to the ErrorMessage branch, and ErrorMessage is
        /// null here.
        /// </summary>
        public static ApiResult ModelErrors(IEnumerable<MemberError> errors)
        {
            return new ApiResult(false)
            {
                IsModelError = true,
                Errors = errors.ToArray()
            };
        }

        public static ApiResult BadRequest() => Error(HttpStatusCode.BadRequest.ToString());

        public static ApiResult NotFound() => Error(HttpStatusCode.NotFound.ToString());

        public static ApiResult Forbidden() => Error(HttpStatusCode.Forbidden.ToString());

        public static ApiResult Unauthorized() => Error(HttpStatusCode.Unauthorized.ToString());

        /// <summary>
        /// Delegates to DataPage.Build, which counts the whole source as TotalRecords and keeps
        /// only the requested page as rows.
        /// </summary>
        public static ApiResult<DataPage<T>> PackDataPage<T>(IEnumerable<T> data, int pageSize, int pageIndex)
        {
            return new ApiResult<DataPage<T>>(DataPage.Build(data, pageSize, pageIndex));
        }

        public static ApiResult<DataPage<T>> PackDataPage<TSource, T>(IEnumerable<TSource> data, int pageSize, int pageIndex, Func<TSource, T> packager)
        {
            return new ApiResult<DataPage<T>>(DataPage.Build(data, pageSize, pageIndex, packager));
        }

        /// <summary>
        /// A single list shared by all results. Order matters, because ThrowIfError uses the first
        /// formatter whose IsSupport accepts the code.
        /// </summary>
        public static List<ApiResultErrorFormater> ErrorFormaters { get; } = new List<ApiResultErrorFormater>();

        /// <summary>
        /// Does nothing on success. On failure, a formatter that matches ErrorCode wins, and its
        /// message is thrown as it is. Otherwise the message is built: several member errors become
        /// numbered lines such as "1. Name-..." and "2. Email-...", a single error becomes
        /// "Name-..." with no number, and with no model errors the translated ErrorMessage plus a
        /// newline is used. When memberErrorFormater is given, it replaces the "Key-translated
        /// value" text for each error.
        /// </summary>
        public void ThrowIfError(Func<MemberError, string> memberErrorFormater = null)
        {
            if (!IsSuccess)
            {
                if (!string.IsNullOrEmpty(this.ErrorCode))
                {
                    var formater = ErrorFormaters.FirstOrDefault(ef => ef.IsSupport(this.ErrorCode));
                    if (formater != null)
                    {
                        var msg = formater.Format(this, Lang.Current);
                        throw new ApiException(this, ErrorCode, msg);
                    }
                }

                var errors = new StringBuilder();
                if (IsModelError && Errors != null && Errors.Any())
                {
                    if (Errors.Length > 1)
                    {
                        int i = 0;
                        foreach (var error in Errors)
                        {
                            errors.AppendFormat("{0}. ", i + 1);
                            i++;
                            if (memberErrorFormater != null)
                            {
                                errors.Append(memberErrorFormater(error));
                            }
                            else
                            {
                                errors.AppendFormat("{0}-{1}", error.Key, Lang.Current.GetText(error.Value));
                            }
                            errors.AppendLine();
                        }
                    }
                    else
                    {
                        if (memberErrorFormater != null)
                        {
                            errors.Append(memberErrorFormater(Errors[0]));
                        }
                        else
                        {
                            errors.AppendFormat("{0}-{1}", Errors[0].Key, Lang.Current.GetText(Errors[0].Value));
                        }
                    }
                }
                else
                {

                    errors.AppendLine(Lang.Current.GetText(ErrorMessage));
                }

                // The buffer is empty only when a single member error is formatted by
                // memberErrorFormater to an empty string, because the other branches always append
                // a number, a dash or a newline. In that case nothing is thrown, even though the
                // result failed.
                if (errors.Length > 0)
                {
                    throw new ApiException(this, ErrorCode, errors.ToString());
                }
            }
        }

        /// <summary>
        /// Follows the same rules as ThrowIfError but awaits the formatter's FormatAsync; member
        /// error handling is the same and runs synchronously. Change both methods together when
        /// changing the message format.
        /// </summary>
        public async Task ThrowIfErrorAsync(Func<MemberError, string> memberErrorFormater = null)
        {
            if (!IsSuccess)
            {
                if (!string.IsNullOrEmpty(this.ErrorCode))
                {
                    var formater = ErrorFormaters.FirstOrDefault(ef => ef.IsSupport(this.ErrorCode));
                    if (formater != null)
                    {
                        var msg = await formater.FormatAsync(this, Lang.Current);
                        throw new ApiException(this, ErrorCode, msg);
                    }
                }

                var errors = new StringBuilder();
                if (IsModelError && Errors != null && Errors.Any())
                {
                    if (Errors.Length > 1)
                    {
                        int i = 0;
                        foreach (var error in Errors)
                        {
                            errors.AppendFormat("{0}. ", i + 1);
                            i++;
                            if (memberErrorFormater != null)
                            {
                                errors.Append(memberErrorFormater(error));
                            }
                            else
                            {
                                errors.AppendFormat("{0}-{1}", error.Key, Lang.Current.GetText(error.Value));
                            }
                            errors.AppendLine();
                        }
                    }
                    else
                    {
                        if (memberErrorFormater != null)
                        {
                            errors.Append(memberErrorFormater(Errors[0]));
                        }
                        else
                        {
                            errors.AppendFormat("{0}-{1}", Errors[0].Key, Lang.Current.GetText(Errors[0].Value));
                        }
                    }
                }
                else
                {

                    errors.AppendLine(Lang.Current.GetText(ErrorMessage));
                }

                if (errors.Length > 0)
                {
                    throw new ApiException(this, ErrorCode, errors.ToString());
                }
            }
        }
    }
}
