using System.Drawing;
using System.IO;

namespace Garveno.DesktopAssistant.Properties
{
    /// <summary>
    /// The program's resources, embedded from src/Resources under the names the csproj gives them.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Language XML of Simplified Chinese.</summary>
        internal static string zh_CHS => ReadText("zh_CHS.xml");

        /// <summary>Language XML of English.</summary>
        internal static string en_US => ReadText("en_US.xml");

        /// <summary>The program's (tray) icon.</summary>
        internal static Icon app
        {
            get
            {
                using (var stream = Open("app.ico"))
                {
                    return new Icon(stream);
                }
            }
        }

        /// <summary>The image of the Settings menu item.</summary>
        internal static Bitmap setting
        {
            get
            {
                using (var stream = Open("setting.png"))
                {
                    return new Bitmap(Image.FromStream(stream));
                }
            }
        }

        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("Garveno.DesktopAssistant.Resources." + name);
        }

        private static string ReadText(string name)
        {
            using (var reader = new StreamReader(Open(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
