/*
 * Holds one shared, in-memory list of server entries that is read from and written to XML. Load
 * first reads the file found in the working directory or else the program folder; a copy in the
 * user data folder, which Save writes from the whole list, then replaces those entries. Each root
 * child named host becomes one entry through GetHost, and Save writes the same attributes and text
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows;
using Garveno.Client;

namespace Garveno.ProductionClient
{
    public class WebServerManage
    {
        /// <summary>
        /// The constructor is private, so this is the only instance and every caller shares its
        /// list.
        /// </summary>
        public readonly static WebServerManage Default = new WebServerManage("ServerList.xml");

        private WebServerManage(string filename = "ServerList.xml")
        {
            this.FileName = filename;
        }

        public List<WebServerAddress> Servers { get; private set; } = new List<WebServerAddress>();
        readonly string FileName;
        public WebServerAddress DefaultHost { get; set; } 
        /// <summary>
        /// Returns false when host is null or the default has no name; otherwise a different object
        /// with the same name, ignoring case, still counts as the default.
        /// </summary>
        public bool IsDefault(WebServerAddress host)
        {
            if (host == null || string.IsNullOrEmpty(this.DefaultHost?.Name)) return false;
            return this.DefaultHost.Name.Equals(host.Name, StringComparison.OrdinalIgnoreCase);
        } 
        /// <summary>
        /// Returns the first entry whose name matches ignoring case, or null when none does.
        /// </summary>
        public WebServerAddress GetHostByName(string name)
        {
            return this.Servers.Find(h => h.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); 
        }

        public void Refresh()
        {
            // Load only appends, so clearing first keeps a reload from listing each host twice.
            this.Servers.Clear(); 
            this.Load(); 
            // The list raises no change events; refreshing its view updates the lists bound to it.
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.Servers).Refresh();
        } 

        public void Load()
        {
            if (!string.IsNullOrEmpty(this.FileName) && File.Exists(this.FileName))
            {
                this.Load(this.FileName);
            }
            else
            {
                var filename = Path.Combine(ClientProgram.StartupPath, this.FileName);
                if (File.Exists(filename))
                {
                    this.Load(filename);
                }
            }

            var localFileName = Path.Combine(ClientProgram.Current.AppDataDirectory, this.FileName);
            if (File.Exists(localFileName)) {
                // The copy was saved from the whole list, so it already holds the entries read above.
                this.Servers.Clear();
                this.Load(localFileName); 
            }
        }

        public void Load(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return;
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                this.Load(stream); 
            }
        }

        public void Load(FileStream stream)
        {
            var dom = new XmlDocument();
            dom.Load(stream);
            this.Load(dom);
        }
        public void Load(XmlDocument dom)
        {
            // Only direct children of the root element that are named host are read.
            var els = dom.DocumentElement.SelectNodes("host").OfType<XmlElement>();
            foreach (var node in els)
            {
                WebServerAddress host = this.GetHost(node);
                if (host != null) this.Servers.Add(host);
            }
        }

        public void Save()
        {
            // When the program folder is not writable, the file goes to the user data folder,
            // which Load reads last.
            if (ClientProgram.Current.HasAccessRights(ClientProgram.StartupPath, System.Security.AccessControl.FileSystemRights.Write))
            {
                // 有写入权限
                var filename = Path.Combine(ClientProgram.StartupPath, this.FileName);
                this.Save(filename);
            }
            else
            {
                var filename = Path.Combine(ClientProgram.Current.AppDataDirectory, this.FileName);
                this.Save(filename);
            }
        }

        public void Save(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;
            // FileMode.Create replaces any existing file, so the saved file holds only the current
            // list.
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                this.Save(stream);
            }
        }

        public void Save(Stream stream)
        {
            var dom = new XmlDocument();
            // DefaultHost is not written, so the chosen default is kept only while the program
            // runs.
            dom.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><hosts/>");
            foreach (var host in this.Servers)
            {
                var el = dom.CreateElement("host");
                el.SetAttribute("name", host.Name);
                el.SetAttribute("url", host.Url);
                el.SetAttribute("lastUserName", host.LastUserName);
                // An element with no text is read back by GetHost as an empty description.
                if (!string.IsNullOrEmpty(host.Description))
                {
                    el.InnerText = host.Description;
                }
                dom.DocumentElement.AppendChild(el);
            }
            dom.Save(stream);
        }

        WebServerAddress GetHost(XmlElement node)
        {
            if (node == null) throw new ArgumentNullException();
            // GetAttribute returns an empty string for a missing attribute, so loaded names and
            // urls are never null.
            return new WebServerAddress
            {
                Name = node.GetAttribute("name"),
                Url = node.GetAttribute("url"),
                LastUserName = node.GetAttribute("lastUserName"),
                Description = node.InnerText
            };
        } 
    }

}
