/*
 * Marks the paging data of one page of rows; the page bar binds its members by name.
 */
namespace Garveno.Client.Models
{
    public interface IDataPage
    {
    }
}
