/*
 * Marks a registry of services (ClientProgram is one; its members are called on it directly).
 */
namespace Garveno.Client.DependencyInjection
{
    public interface IServiceContainer
    {
    }
}
