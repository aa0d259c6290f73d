/*
 * Wraps the employee endpoints of the REST API: login, checking an employee against a production
 * line, and looking up an employee by number. Each method unwraps an ApiResult envelope by calling
 * ThrowIfError and then returning Value. Methods that take a RestClient and a CancellationToken
 * use that client. The others use the shared AppStatus.Default.Rest client and cannot be
 * cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote
{
    public static class EmployeeHelper
    {
        public static async Task<SessionSummary> LoginAsync(RestClient restClient, string employeeNumber, CancellationToken cancellationToken)
        {
            // The employee number goes in the posted body rather than the query string, so it
            // needs no escaping here.
            ApiResult<SessionSummary> result = await restClient.PostAsync<ApiResult<SessionSummary>>(
                "api/EmployeeLogin", new { EmployeeNumber = employeeNumber },
                cancellationToken, traceEnabled: true);

            // A null result skips ThrowIfError and makes the method return null.
            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<bool> AuthenticateAsync(string employeeNumber, int productionLineId)
        {
            // The number is escaped so that, for example, "A&B" becomes "A%26B" and cannot split
            // the query string.
            string method = $"api/EmployeeLogin/AuthenticateProductionLine?employeeNumber={System.Uri.EscapeDataString(employeeNumber)}&productionLineId={productionLineId}";

            ApiResult<bool> result = await AppStatus.Default.Rest.GetAsync<ApiResult<bool>>(method, traceEnabled: true);

            result?.ThrowIfError();
            // Value is a bool here, so a null result becomes false rather than null.
            return result?.Value ?? false;
        }

        public static async Task<Employee> GetEmployeeAsync(RestClient restClient, string employeeNumber, CancellationToken cancellationToken)
        {
            string method = "api/Employees/EntitySummary?number=" + System.Uri.EscapeDataString(employeeNumber);

            ApiResult<Employee> result = await restClient.GetAsync<ApiResult<Employee>>(method, cancellationToken, traceEnabled: true);

            result?.ThrowIfError();
            return result?.Value;
        }

        /// <summary>
        /// Sends the same request as the overload above, but without a cancellation token.
        /// </summary>
        public static async Task<Employee> GetEmployeeAsync(string employeeNumber)
        {
            string method = "api/Employees/EntitySummary?number=" + System.Uri.EscapeDataString(employeeNumber);

            ApiResult<Employee> result = await AppStatus.Default.Rest.GetAsync<ApiResult<Employee>>(method, traceEnabled: true);

            result?.ThrowIfError();
            return result?.Value;
        }
    }
}
