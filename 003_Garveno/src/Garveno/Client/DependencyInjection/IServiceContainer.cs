/*
 * A registry of services: registration by type, by instance or by implementation type, and look-up
 * of the first or of all services of a type.
 */
namespace Garveno.Client.DependencyInjection
{
    using System.Collections.Generic;

    public interface IServiceContainer
    {
        TService GetService<TService>() where TService : class;

        IEnumerable<TService> GetServices<TService>() where TService : class;

        void AddService<TService>() where TService : class;

        void AddService<TService>(TService service) where TService : class;

        void AddService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService;

        void AddService<TService, TImplementation>(TImplementation implementation)
            where TService : class
            where TImplementation : class, TService;

        void RemoveService<TService>() where TService : class;
    }
}
