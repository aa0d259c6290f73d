/*
 * Marks a data entity, and one with a typed key.
 */
namespace Garveno.Client.Models
{
    public interface IEntity
    {
    }

    public interface IEntity<T>
    {
    }
}
