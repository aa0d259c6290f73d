/*
 * Marks a data entity, and gives entities their typed key.
 */
namespace Garveno.Client.Models
{
    public interface IEntity
    {
    }

    public interface IEntity<T>
    {
        T Id { get; set; }
    }
}
