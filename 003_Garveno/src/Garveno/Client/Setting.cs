/*
 * Keeps ungrouped settings and named groups of settings as case-insensitive name/value maps, and
 * writes them to or reads them from one XML file. The single Default instance picks the file path
 * when it is built: beside the program if that folder is writable, otherwise in a folder named
 * after the application under the user's application data. Save rebuilds the whole file from
 * memory, while Load merges the file's contents into the maps already in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;

namespace Garveno.Client
{
    public partial class SettingGroup : IPropertyProvider
    {
        /// <summary>
        /// Names ignore case, so "Width" and "width" are one setting and the later write replaces
        /// the earlier value.
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
    public class Settings : SettingGroup
    {
        public static readonly Settings Default = new();
        public string FileName { get; set; } = "Setting.xml";
        /// <summary>
        /// Group names also ignore case, so two groups whose names differ only in case share one
        /// entry.
        /// </summary>
        public Dictionary<string, SettingGroup> Groups { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The private constructor makes Default the only instance; it fixes the path here, but
        /// FileName can still be set afterwards.
        /// </summary>
        private Settings()
        {
            if (ClientProgram.Current.HasAccessRights(ClientProgram.StartupPath, FileSystemRights.Write))
            {
                this.FileName = Path.Combine(ClientProgram.StartupPath, this.FileName);
            }
            else
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The application's folder under application data may not exist yet; Save creates
                // it.
                this.FileName = Path.Combine(appData, ClientProgram.Current.ApplicationName, this.FileName);
            }
        }
        public void Save()
        {
            this.Save(this.FileName);
        }
        private void Save(string fileName)
        {
            var document = new XmlDocument();
            // Each save starts from an empty settings root, so entries removed from memory
            // disappear from the file.
            document.LoadXml("<?xml version='1.0' encoding='utf-8'?><settings/>");
            // Ungrouped settings go straight under the root; each group becomes a group element
            // with its own setting children.
            SaveProperties(document.DocumentElement, this.Properties);
            foreach (var group in this.Groups)
            {
                var parentNode = document.CreateElement("group");
                parentNode.SetAttribute("name", group.Key);
                SaveProperties(parentNode, group.Value.Properties);
                document.DocumentElement.AppendChild(parentNode);
            }
            try
            {
                string directoryPath = Path.GetDirectoryName(fileName);
                // An empty directory part means a bare file name, which is resolved against the
                // working directory, so there is nothing to create.
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                // FileMode.Create truncates any existing file. Failures such as a denied write go
                // to the notifiers instead of being thrown.
                using var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                document.Save(stream);
            }
            catch (Exception ex)
            {
                Garveno.Client.Notification.Default.Exception(ex);
            }
        }

        private void SaveProperties(XmlElement parentNode, IDictionary<string, string> properties)
        {
            foreach (var property in properties)
            {
                var setting = parentNode.OwnerDocument.CreateElement("setting");
                setting.SetAttribute("name", property.Key);
                setting.InnerText = property.Value;
                parentNode.AppendChild(setting);
            }
        }
        public void Load()
        {
            this.Load(this.FileName);
        }
        private void Load(string fileName)
        {
            // A missing file leaves the current settings untouched. Read and parse errors are not
            // caught here and reach the caller of Load.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                var document = new XmlDocument();
                document.Load(stream);
                // A file whose root element is not settings is ignored entirely.
                if (document.DocumentElement.Name == "settings")
                {
                    // Only the root's direct setting children are read here; those inside groups
                    // are read per group below. Matching keys are overwritten, and other keys in
                    // memory remain.
                    this.LoadProperties(this.Properties, document.DocumentElement);
                    foreach (XmlElement groupNode in document.DocumentElement.SelectNodes("group").OfType<XmlElement>())
                    {
                        var name = groupNode.GetAttribute("name");
                        if (!string.IsNullOrEmpty(name))
                        {
                            var group = new SettingGroup();
                            this.LoadProperties(group.Properties, groupNode);
                            // A group from the file replaces any group of the same name in memory,
                            // so that group's keys that are missing from the file are lost.
                            this.Groups[name] = group;
                        }
                    }
                }
            }
        }
        private void LoadProperties(IDictionary<string, string> properties, XmlElement parentNode)
        {
            foreach (XmlElement settingNode in parentNode.SelectNodes("setting").OfType<XmlElement>())
            {
                var name = settingNode.GetAttribute("name");
                // Settings without a name attribute are skipped, because GetAttribute returns an
                // empty string when the attribute is absent.
                if (!string.IsNullOrEmpty(name))
                {
                    properties[name] = settingNode.InnerText;
                }
            }
        }
        /// <summary>
        /// Returns the named group, creating and registering an empty one on first use so callers
        /// can write into it directly. A null or empty name throws.
        /// </summary>
        public SettingGroup GetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentException("Invalid Group Name.");
            }
            if (!Groups.TryGetValue(groupName, out var group))
            {
                group = new SettingGroup();
                Groups[groupName] = group;
            }
            return group;
        }
    }
}
