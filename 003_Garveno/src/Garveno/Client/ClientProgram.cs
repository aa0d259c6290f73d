/*
 * Holds process-wide client state through one shared instance: entry-assembly paths and version,
 * administrator and folder-permission checks, a single-instance mutex, and a list of service
 * descriptors used as a registry. Static values are set once on first use of the type, while
 * ApplicationName comes from the private constructor run for Current. Registration methods skip
 * duplicates, and lookups return the first matching descriptor's instance.
 */
namespace Garveno.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using Garveno.Client.DependencyInjection;

    public class ClientProgram : IServiceContainer, IEnumerable<ServiceDescriptor>
    {
        /// <summary>
        /// Kept in insertion order, so GetService returns the earliest registration for a type.
        /// </summary>
        private readonly List<ServiceDescriptor> InjectedServices = new List<ServiceDescriptor>();

        private Boolean? _IsOsAdministrator;

        private ClientProgram()
        {
            this.ApplicationName = Assembly.GetEntryAssembly().GetName().Name;
        }

        static ClientProgram()
        {
            // Pointer size is 8 bytes only in a 64-bit process, so this reflects the process, not
            // the operating system.
            Is64Bit = IntPtr.Size == 8;

            var asm = Assembly.GetEntryAssembly();
            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, leaving these paths and the version null.
            if (asm != null)
            {
                ExecutablePath = asm.Location;
                StartupPath = Path.GetDirectoryName(asm.Location);
                ExecutingAssemblyVersion = asm.GetName().Version.ToString();
            }
        }

        public static ClientProgram Current { get; private set; } = new ClientProgram();

        public Mutex Mutex { get; private set; }

        public Boolean IsOsAdministrator
        {
            get
            {
                // The role check runs once per instance, so later changes to group membership are
                // not seen.
                if (!this._IsOsAdministrator.HasValue)
                {
                    var identity = WindowsIdentity.GetCurrent();
                    var principal = new WindowsPrincipal(identity);
                    this._IsOsAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                return this._IsOsAdministrator.Value;
            }
        }


        public static String StartupPath { get; private set; }

        public static String ExecutablePath { get; private set; }

        public static String ExecutingAssemblyVersion { get; set; }

        public String ApplicationName { get; set; }

        public static bool Is64Bit { get; }

        public String AppDataDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            this.ApplicationName);

        public String Version { get; set; }

        public Boolean HasAccessRights(String path, FileSystemRights accessRights)
        {
            bool hasRights = false;
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                // Rules include inherited ones and are resolved to account names, so the role
                // check below can compare by name.
                AuthorizationRuleCollection rules = di.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));

                var currentUser = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                foreach (System.Security.AccessControl.AuthorizationRule rule in rules)
                {
                    // A rule matches when it shares any right with the request; asking for Write
                    // matches a rule granting Modify, which includes the write bits.
                    if (rule is FileSystemAccessRule fsAccessRule && (fsAccessRule.FileSystemRights & accessRights) > 0)
                    {
                        NTAccount ntAccount = rule.IdentityReference as NTAccount;
                        if (ntAccount == null)
                        {
                            continue;
                        }

                        if (currentUser.IsInRole(ntAccount.Value))
                        {
                            // A matching deny ends the check at once, even if an allow rule was
                            // already found.
                            if (fsAccessRule.AccessControlType == AccessControlType.Deny)
                            {
                                return false;
                            }

                            hasRights = true;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is PlatformNotSupportedException)
            {
                // A refused read of the ACL, or a platform without ACLs (Mono), becomes false; other
                // exceptions reach the caller.
                return false;
            }

            return hasRights;
        }

        public String GetVersion()
        {
            // A Version set by the caller takes precedence over the entry assembly's version.
            return this.Version ?? ExecutingAssemblyVersion;
        }

        public Boolean TryGetMutex(String name = null)
        {
            try
            {
                Boolean createdNew;
                // Requests initial ownership; createdNew is true only when this call created the
                // named mutex, meaning no other handle to that name existed.
                this.Mutex = new Mutex(true, name ?? this.ApplicationName, out createdNew);
                return createdNew;
            }
            catch
            {
                return false;
            }
        }

        #region DI

        public TService GetService<TService>()
            where TService : class
        {
            // The as cast yields null when no descriptor matches or the instance is not a
            // TService.
            return this.InjectedServices
                .FirstOrDefault(s => s.ServiceType == typeof(TService))?
                .GetInstance() as TService;
        }

        public IEnumerable<TService> GetServices<TService>()
            where TService : class
        {
            return this.InjectedServices
                .Where(s => s.ServiceType == typeof(TService))
                .Select(s => s.GetInstance())
                .OfType<TService>();
        }

        /// <summary>
        /// Registers the type only when nothing is registered for it yet; later calls are ignored.
        /// </summary>
        public void AddService<TService>()
            where TService : class
        {
            // no implementation
            if (!this.InjectedServices.Any(s => s.ServiceType == typeof(TService)))
                this.InjectedServices.Add(new ServiceDescriptor(typeof(TService)));
        }

        /// <summary>
        /// Ignored when the type already has any descriptor, so it cannot replace an earlier
        /// instance unless RemoveService runs first.
        /// </summary>
        public void AddService<TService>(TService service)
            where TService : class
        {
            // instance
            if (!this.InjectedServices.Any(s => s.ServiceType == typeof(TService)))
                this.InjectedServices.Add(new ServiceDescriptor(typeof(TService), service));

        }

        /// <summary>
        /// Duplicates are checked on the type pair, so one service type can have several
        /// implementations, all returned by GetServices.
        /// </summary>
        public void AddService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            if (!this.InjectedServices.Any(s =>
                s.ServiceType == typeof(TService)
                && s.ImplementationType == typeof(TImplementation)))
                this.InjectedServices.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation)));

        }

        /// <summary>
        /// Unlike the parameterless overload, this checks only the service type, so it adds nothing
        /// once any implementation is registered.
        /// </summary>
        public void AddService<TService, TImplementation>(TImplementation implementation)
            where TService : class
            where TImplementation : class, TService
        {
            if (!this.InjectedServices.Any(s => s.ServiceType == typeof(TService)))
                this.InjectedServices.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), implementation));
        }

        public void RemoveService<TService>()
            where TService : class
        {
            this.InjectedServices.RemoveAll(s => s.ServiceType == typeof(TService));
        }

        public void RemoveService<TService>(TService service)
            where TService : class
        {
            this.InjectedServices.RemoveAll(s => s.ServiceType == typeof(TService) && s.Instance == service);
        }

        public void RemoveService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            this.InjectedServices.RemoveAll(s => s.ServiceType == typeof(TService) && s.ImplementationType == typeof(TImplementation));
        }

        public void RemoveService<TService, TImplementation>(TImplementation implementation)
            where TService : class
            where TImplementation : class, TService
        {
            this.InjectedServices.RemoveAll(s => s.ServiceType == typeof(TService) && s.ImplementationType == typeof(TImplementation) && s.Instance == implementation);
        }


        /// <summary>
        /// Exposes the live list, so registering or removing services while enumerating makes the
        /// enumerator throw.
        /// </summary>
        public IEnumerator<ServiceDescriptor> GetEnumerator()
        {
            return this.InjectedServices.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.InjectedServices.GetEnumerator();
        }
        #endregion
    }
}
