/*
 * Carries paging and sort options for a search; PageSize defaults to 20 and PageIndex defaults to
 * 0, the first page in DataPage's skip arithmetic.
 */
namespace Garveno.Client.Models
{
    public class SearchArgs
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; } = 20;

        public string OrderByColumn { get; set; }

        public ColumnOrderDirection OrderDirection { get; set; }
    }
}
