/*
 * Describes an update install and writes it as XML; the path and stream overloads each create what
 * the next one needs and hand it on, so all output comes from the XmlDocument overload.
 */
namespace System.ClientComponents
{
    using System.IO;
    using System.Xml;

    public class InstallConfig
    {
        public string ProgramName { get; set; }
        public string TargetDirectory { get; set; }
        public string Version { get; set; }
        public int Revision { get; set; }
        public DateTime ReleaseTime { get; set; }
        public FileUpdateInfo[] Files { get; set; }
        public string ExecutablePath { get; set; }
        public bool RemoveSourceFiles { get; set; } = true;

        public void Save(string filename)
        {
            // Null and empty names both raise ArgumentNullException, and FileMode.Create then
            // overwrites any existing file.
            if (string.IsNullOrEmpty(filename)) { throw new ArgumentNullException("FileName"); }

            using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                this.Save(stream);
            }
        }

        public void Save(FileStream stream)
        {
            XmlDocument dom = new XmlDocument();
            this.Save(dom);
            dom.Save(stream);
        }

        public void Save(XmlDocument dom)
        {
            // LoadXml replaces whatever the document held, so a reused XmlDocument always starts
            // from an empty update root.
            dom.LoadXml("<?xml version='1.0' encoding='utf-8'?><update/>");
            XmlElement root = dom.DocumentElement;
            root.SetAttribute("name", this.ProgramName);
            root.SetAttribute("executablePath", this.ExecutablePath);
            root.SetAttribute("targetDirectory", this.TargetDirectory);
            root.SetAttribute("version", this.Version);
            root.SetAttribute("revision", this.Revision.ToString());
            // The slashes in this custom format are replaced by the current culture's date
            // separator.
            root.SetAttribute("releaseTime", this.ReleaseTime.ToString(@"yyyy/MM/dd HH:mm:ss"));

            // A null Files array writes no files element, while an empty array writes an empty
            // one.
            if (this.Files != null)
            {
                XmlElement files = dom.CreateElement("files");

                foreach (FileUpdateInfo file in this.Files)
                {
                    XmlElement element = dom.CreateElement("file");
                    element.SetAttribute("target", file.TargetPath);
                    element.SetAttribute("source", file.SourcePath);
                    files.AppendChild(element);
                }

                root.AppendChild(files);
            }
        }
    }
}
