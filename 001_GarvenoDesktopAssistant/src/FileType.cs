/*
 * Describes an export format by name, extensions and MIME type. HtmlRenderer appends the first
 * extension to generated file names.
 */
namespace Garveno.DesktopAssistant
{
	public class FileType
	{
        public string Name { get; private set; }
        public string[] Extensions { get; private set; }
        public string MimeType { get; private set; }

        public FileType(string name, string[] extensions, string mimeType)
        {
            this.Name = name;
            this.Extensions = extensions;
            this.MimeType = mimeType;
        }

        /// <summary>
        /// A null extension leaves Extensions null, not an empty array.
        /// </summary>
        public FileType(string name, string extension, string mimeType)
        {
            this.Name = name;
            if (extension != null)
            {
                this.Extensions = new string[] { extension };

            }
            this.MimeType = mimeType;
        }
    }
}
