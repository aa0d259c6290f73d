/*
 * One registration: the service type, the type that implements it and, once made, its instance.
 * Without an instance, GetInstance creates one of the implementation type (the service type when
 * none is given) on first use and keeps it.
 */
namespace Garveno.Client.DependencyInjection
{
    using System;

    public class ServiceDescriptor
    {
        public ServiceDescriptor(Type serviceType)
            : this(serviceType, serviceType, null)
        {
        }

        public ServiceDescriptor(Type serviceType, object instance)
            : this(serviceType, instance?.GetType() ?? serviceType, instance)
        {
        }

        public ServiceDescriptor(Type serviceType, Type implementationType)
            : this(serviceType, implementationType, null)
        {
        }

        public ServiceDescriptor(Type serviceType, Type implementationType, object instance)
        {
            this.ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
            this.ImplementationType = implementationType ?? serviceType;
            this.Instance = instance;
        }

        public Type ServiceType { get; }

        public Type ImplementationType { get; }

        public object Instance { get; private set; }

        public object GetInstance()
        {
            if (this.Instance == null)
            {
                this.Instance = Activator.CreateInstance(this.ImplementationType, true);
            }
            return this.Instance;
        }
    }
}
