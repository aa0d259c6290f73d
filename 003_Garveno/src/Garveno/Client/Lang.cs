/*
 * The loaded interface languages and the current one. A language file is XML:
 *   <language code="en-US" name="English" revision="1">
 *     <word name="Check Update">Check for updates</word>
 *   </language>
 * Initialize picks the language whose code is kept in the "Language" setting, else the one of the
 * system's interface culture, else the first loaded. Before that, Current has no words and so
 * answers every name with itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Garveno.Client.Models;

namespace Garveno.Client
{
    public static class Lang
    {
        public const string SettingName = "Language";

        public static List<Language> Languages { get; } = new List<Language>();

        public static Language Current { get; set; } = new Language();

        public static void Initialize()
        {
            string code = Settings.Default.Get(SettingName);
            var culture = CultureInfo.CurrentUICulture;
            Current = Find(code)
                ?? Find(culture.Name)
                ?? Languages.FirstOrDefault(l => l.Code != null && l.Code.StartsWith(culture.TwoLetterISOLanguageName + "-", StringComparison.OrdinalIgnoreCase))
                ?? Languages.FirstOrDefault()
                ?? Current;
        }

        private static Language Find(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            return Languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads a language file and adds it, replacing a loaded language of the same code.
        /// </summary>
        public static void AddXmlString(string xml)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml.TrimStart('\uFEFF')); // a byte order mark read as text is no XML
            var language = LoadXml(document);
            if (language != null)
            {
                Languages.RemoveAll(l => string.Equals(l.Code, language.Code, StringComparison.OrdinalIgnoreCase));
                Languages.Add(language);
            }
        }

        /// <summary>
        /// Reads a language file without adding it; another root element gives null.
        /// </summary>
        public static Language LoadXml(Stream stream)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.Load(stream);
            return LoadXml(document);
        }

        private static Language LoadXml(XmlDocument document)
        {
            var root = document.DocumentElement;
            if (root == null || root.Name != "language")
            {
                return null;
            }
            return new Language
            {
                Code = root.GetAttribute("code"),
                Name = root.GetAttribute("name"),
                Revision = StringHelper.GetIntDefault(root.GetAttribute("revision")),
                Words = root.SelectNodes("word").OfType<XmlElement>()
                    .Select(e => new LanguageWord { Name = e.GetAttribute("name"), Text = e.InnerText })
                    .ToList(),
            };
        }
    }
}
