/*
 * Writes, checks and removes a custom URL protocol handler under HKEY_CLASSES_ROOT, so that links
 * using the scheme start the client executable with the full URI as its argument. Register and
 * Unregister both need the current process to be running as administrator, and throw otherwise.
 * HasRegistered compares the stored open command with the exact quoted command string that
 * Register writes. TryRegisterProtocol ties them together: when elevated it registers directly;
 * otherwise it relaunches the executable elevated with "--reg-protocol", waits up to five minutes
 * and checks the registry again. Failure paths end the process with exit code 1 or 3.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Garveno.Client.Utility
{
    public static class ProtocolRegister
    {
        /// <summary>
        /// Creates or opens the protocol key with read-write access to its whole subtree. It then
        /// writes the display name, the empty "URL Protocol" marker value that makes the key a URL
        /// scheme, the optional icon and the open command, overwriting any values already there.
        /// </summary>
        public static void Register(string protocol, string executable, string icon)
        {
            if (string.IsNullOrEmpty(protocol))
                throw new ArgumentException(nameof(protocol));

            if (string.IsNullOrEmpty(executable))
                throw new ArgumentException(nameof(executable));

            if (!ClientProgram.Current.IsOsAdministrator)
                throw new Exception("This operation requires administrator privileges.");

            // Key: "mystupid" as an example
            using (RegistryKey protocolKey = Registry.ClassesRoot.CreateSubKey(protocol, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // The default value becomes e.g. "URL:myapp Protocol" for protocol "myapp";
                // Unregister checks this exact text, ignoring case, before it deletes anything.
                protocolKey.SetValue("", "URL:" + protocol + " Protocol");
                protocolKey.SetValue("URL Protocol", "");

                if (!string.IsNullOrEmpty(icon))
                {
                    // Sub key for the default icon: "mystupid\DefaultIcon" with value "file.exe,1"
                    // The ",1" represents the icon index in the file. If you have / want to use more than one icon, other index numbers are valid too
                    using (RegistryKey subKey = protocolKey.CreateSubKey("DefaultIcon", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        subKey.SetValue("", icon);
                    }
                }

                // Sub key for the application to execute when "mystupid:" is called: "mystupid\shell\open\command" with value "file.exe "%1""
                // The %1 parameter represents the full URI call in plain text, e.g. "mystupid://SomeThing"
                using (RegistryKey subKey = protocolKey.CreateSubKey(@"shell\open\command", RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // The command is the quoted executable path followed by a quoted %1, so paths
                    // and URIs with spaces each stay one argument. HasRegistered and Unregister
                    // rebuild this same string to compare, so the format must stay identical in
                    // all three places.
                    subKey.SetValue("", "\"" + executable + "\" \"%1\"");
                }
            }
        }

        /// <summary>
        /// Returns true only when the protocol's shell\open\command default value equals the exact
        /// quoted command for this executable. An empty protocol, a missing key or a command for
        /// another executable all give false. The comparison is ordinal and case-sensitive, so the
        /// same path in different casing counts as not registered.
        /// </summary>
        public static bool HasRegistered(string protocol, string executable)
        {
            if (string.IsNullOrEmpty(protocol))
                return false;            

            bool isReg = false;
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(protocol);
            if (key != null)
            {
                RegistryKey subKey = key.OpenSubKey(@"shell\open\command");
                if (subKey != null)
                {
                    // The "as string" cast yields null for a missing or non-string value, and null
                    // compares unequal to the expected command.
                    isReg = string.Equals(subKey.GetValue("") as string, "\"" + executable + "\" \"%1\"");
                    subKey.Close();
                }
                key.Close();
            }
            return isReg;
        }

        /// <summary>
        /// Deletes the whole protocol key only when both its display name and its open command
        /// match what Register would write for this executable, so a scheme pointing at another
        /// program is left in place. A missing key or a mismatch returns without error.
        /// </summary>
        public static void Unregister(string protocol, string executable)
        {
            if (string.IsNullOrEmpty(protocol))
                throw new ArgumentException(nameof(protocol));

            if (string.IsNullOrEmpty(executable))
                throw new ArgumentException(nameof(executable));

            if (!ClientProgram.Current.IsOsAdministrator)
                throw new Exception("This operation requires administrator privileges.");

            RegistryKey protocolKey = Registry.ClassesRoot.OpenSubKey(protocol, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (protocolKey != null && string.Equals(protocolKey.GetValue("") as string, "URL:" + protocol + " Protocol", StringComparison.OrdinalIgnoreCase))
            {
                RegistryKey subKey = protocolKey.OpenSubKey(@"shell\open\command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null && string.Equals(subKey.GetValue("") as string, "\"" + executable + "\" \"%1\""))
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(protocol);
                }
                subKey?.Close();
            }
            protocolKey?.Close();
        }

        /// <summary>
        /// The executable path comes from ClientProgram, and the icon string is that path plus
        /// ",1". Returns true when the protocol is already registered or direct
        /// registration succeeds. When not elevated and outProcessIsNeed is true, the result is
        /// whether the registry matches after the elevated child exits or the wait runs out.
        /// </summary>
        public static bool TryRegisterProtocol(string protocol, bool outProcessIsNeed)
        {
            string executable = ClientProgram.ExecutablePath;
            string icon = ClientProgram.ExecutablePath + ",1";
            if (!HasRegistered(protocol, executable))
            {
                if (ClientProgram.Current.IsOsAdministrator)
                {
                    try
                    {
                        Register(protocol, executable, icon);
                        return true;
                    }
                    catch(Exception exp)
                    {
                        Environment.Exit(1);
                        throw exp;
                    }
                }
                else
                {
                    if(outProcessIsNeed)
                    {
                        // The "runas" verb makes Windows ask for elevation before the same
                        // executable starts with the "--reg-protocol" argument.
                        ProcessStartInfo startInfo = new ProcessStartInfo()
                        {
                            FileName = ClientProgram.ExecutablePath,
                            WorkingDirectory = ClientProgram.StartupPath,
                            Arguments = "--reg-protocol",
                            Verb = "runas",
                        };
                        using (var process = Process.Start(startInfo))
                        {
                            // Waits at most 5 * 60 * 1000 = 300000 ms, that is five minutes; after
                            // that the registry is checked whether or not the child has finished.
                            process.WaitForExit(5 * 60 * 1000);
                        }
                        return HasRegistered(protocol, executable);
                    }
                    else
                    {
                        // Without elevation and without leave to relaunch, the user is told that
                        // registration failed and the process ends with exit code 3.
                        Notification.Default.Error("Register protocol failed. This operation requires administrator privileges.", null);
                        Environment.Exit(3);
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
