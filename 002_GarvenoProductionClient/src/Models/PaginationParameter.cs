using Garveno.Client.Models;

namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// The parameter of the GoToPage command that PageBar raises: the page source and the wanted
    /// zero-based page index.
    /// </summary>
    public class PaginationParameter
    {
        public PaginationParameter(IDataPage dataSource, int pageIndex)
        {
            DataSource = dataSource;
            PageIndex = pageIndex;
        }

        public object DataSource { get; }

        public int PageIndex { get; }
    }
}
