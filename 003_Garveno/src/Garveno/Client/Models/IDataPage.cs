/*
 * The paging data of one page of rows, without the rows themselves.
 */
namespace Garveno.Client.Models
{
    public interface IDataPage
    {
        int PageIndex { get; set; }

        int PageSize { get; set; }

        int? PageCount { get; }

        int? TotalRecords { get; set; }

        bool NoTotal { get; set; }
    }
}
