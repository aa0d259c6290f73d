/*
 * Reads and writes version package manifests as XML. The manifest has a "package" root with
 * version, revision and releaseTime attributes and an "items" tree of nested "folder" and "file"
 * elements. Loading goes from file name to stream to XmlDocument, with each overload checking its
 * input and passing it on; a root with another name yields null. Saving rebuilds the document from
 * scratch and writes folders before files at each level, the same order in which LoadItems reads
 * them back. VersionPackage is the data entity that holds the top-level items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Garveno.Client.Models
{
    public static class VersionFile
    {
        /// <summary>
        /// Reads only the root's version attribute, e.g. &lt;package version="2.1"&gt; gives "2.1".
        /// Returns null for another root name and an empty string when the attribute is missing. An
        /// empty name or a missing file throws ArgumentException.
        /// </summary>
        public static string LoadVersion(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                throw new ArgumentException(nameof(filename));
            }

            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                XmlDocument document = new XmlDocument();
                // With XmlResolver set to null, the parser does not fetch external entities or
                // DTDs while loading.
                document.XmlResolver = null;
                document.Load(stream);
                if (document.DocumentElement?.Name == "package")
                {
                    return document.DocumentElement.GetAttribute("version");
                }
            }

            return null;
        }
        public static VersionPackage Load(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                throw new ArgumentException(nameof(filename));
            }

            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return Load(stream);
            }
        }
        /// <summary>
        /// Reads from the stream's current position and does not close the stream; the caller keeps
        /// ownership.
        /// </summary>
        public static VersionPackage Load(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException();
            }

            if (!stream.CanRead)
            {
                throw new Exception("Stream Can't Read");
            }

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(stream);
            return Load(document);
        }
        public static VersionPackage Load(XmlDocument dom)
        {
            if (dom == null)
            {
                throw new ArgumentNullException();
            }

            if (dom.DocumentElement == null || dom.DocumentElement.Name != "package")
            {
                return null;
            }

            // Revision passes the attribute text to StringHelper.GetIntDefault; a missing
            // attribute arrives there as an empty string.
            VersionPackage package = new VersionPackage()
            {
                Version = dom.DocumentElement.GetAttribute("version"),
                Revision = StringHelper.GetIntDefault(dom.DocumentElement.GetAttribute("revision")),
            };
            // releaseTime is parsed with the current culture; a missing or unparsable value leaves
            // ReleaseTime at DateTime.MinValue.
            if (dom.DocumentElement.HasAttribute("releaseTime")
                && DateTime.TryParse(dom.DocumentElement.GetAttribute("releaseTime"), out DateTime releaseTime))
            {
                package.ReleaseTime = releaseTime;
            }

            // Without an "items" element, Items stays null.
            if (dom.DocumentElement.SelectSingleNode("items") is XmlElement element)
            {
                package.Items = new List<VersionPackageItem>(LoadItems(element));
            }

            return package;
        }
        /// <summary>
        /// Recursive: at each level, child "folder" elements become folder items whose children
        /// load the same way, and then "file" elements become leaf items. SelectNodes matches
        /// direct children only, and all folders come before all files, so the XML order between
        /// folders and files is not kept. A folder with no child nodes gets null Items.
        /// </summary>
        private static VersionPackageItem[] LoadItems(XmlElement element)
        {
            List<VersionPackageItem> items = new List<VersionPackageItem>();
            foreach (XmlElement e in element.SelectNodes("folder"))
            {
                VersionPackageItem item = new VersionPackageItem()
                {
                    Name = e.GetAttribute("name"),
                    IsFolder = true,
                };
                if (e.HasChildNodes)
                {
                    item.Items = LoadItems(e);
                }

                items.Add(item);
            }

            foreach (XmlElement ele in element.SelectNodes("file"))
            {
                // Unknown or missing updatePrinciple text falls back to
                // FileUpdatePrinciple.Default; Enum.TryParse here is case-sensitive and also
                // accepts numeric text.
                VersionPackageItem item = new VersionPackageItem()
                {
                    Name = ele.GetAttribute("name"),
                    Path = ele.GetAttribute("path"),
                    UpdatePrinciple = GetEnumValue(ele.GetAttribute("updatePrinciple"), FileUpdatePrinciple.Default),
                    HashCode = ele.GetAttribute("hash")
                };
                items.Add(item);
            }

            return items.ToArray();
        }
        private static T GetEnumValue<T>(string text, T defaultValue) where T : struct
        {
            if (Enum.TryParse(text, out T value))
                return value;
            else
                return defaultValue;
        }
        /// <summary>
        /// The whole document is built before the file is opened, so an exception while building
        /// leaves any existing file unchanged; FileMode.Create then overwrites it.
        /// </summary>
        public static void Save(string fileName, VersionPackage package)
        {
            if (fileName == null || package == null)
            {
                throw new ArgumentNullException();
            }

            if (fileName == string.Empty)
            {
                throw new Exception("Invalid File Name");
            }

            XmlDocument document = new XmlDocument();
            Save(document, package);
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                document.Save(stream);
            }
        }
        public static void Save(XmlDocument dom, VersionPackage package)
        {
            if (dom == null || package == null)
            {
                throw new ArgumentNullException();
            }

            // LoadXml throws away any content already in dom, so the document is reset to an empty
            // package root before attributes are set.
            dom.LoadXml("<?xml version='1.0' encoding='utf-8'?><package/>");
            var packageElement = dom.DocumentElement;
            packageElement.SetAttribute("version", package.Version);
            packageElement.SetAttribute("revision", package.Revision.ToString());
            // In this custom format "/" is replaced by the current culture's date separator and
            // ":" by its time separator; Load reads the value back with DateTime.TryParse in the
            // current culture.
            packageElement.SetAttribute("releaseTime", package.ReleaseTime.ToString("yyyy/MM/dd HH:mm:ss"));
            XmlElement items = dom.CreateElement("items");
            Save(dom, items, package.Items);
            packageElement.AppendChild(items);
        }
        /// <summary>
        /// Mirrors LoadItems: folders first, recursing into their Items, then files. Path and hash
        /// are always written, but updatePrinciple is left out when it is Default, which Load
        /// restores as its fallback.
        /// </summary>
        private static void Save(XmlDocument dom, XmlElement parentElement, IEnumerable<VersionPackageItem> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (VersionPackageItem item in items.Where(it => it.IsFolder))
            {
                XmlElement element = dom.CreateElement("folder");
                element.SetAttribute("name", item.Name);
                parentElement.AppendChild(element);
                Save(dom, element, item.Items);
            }

            foreach (VersionPackageItem item in items.Where(it => !it.IsFolder))
            {
                XmlElement element = dom.CreateElement("file");
                element.SetAttribute("name", item.Name);
                element.SetAttribute("path", item.Path);
                element.SetAttribute("hash", item.HashCode);
                if (item.UpdatePrinciple != FileUpdatePrinciple.Default)
                {
                    element.SetAttribute("updatePrinciple", item.UpdatePrinciple.ToString());
                }

                parentElement.AppendChild(element);
            }
        }
    }

    /// <summary>
    /// 版本包
    /// </summary>
    public class VersionPackage : IEntity, IEntity<int>
    {
        /// <summary>
        /// 唯一编码
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 客户端程序Id
        /// </summary>
        public int ProgramId { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 修订号
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// 全局唯一标识
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime ReleaseTime { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 是否是当前发布版本
        /// </summary>
        public bool IsCurrentVersion { get; set; }

        /// <summary>
        /// The top-level item tree of the package; Load leaves it null when the XML has no "items"
        /// element.
        /// </summary>
        public virtual List<VersionPackageItem> Items { get; set; }
    }
}
