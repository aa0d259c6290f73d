/*
 * Describes a language entry that can be filled from a CultureInfo, copying its LCID, culture
 * name, and English, native and display names; OwnerId is only set by callers.
 */
using System.Globalization;

namespace Garveno.Client.Models
{
    public class LanguageCompatibleItem
    {
        public LanguageCompatibleItem()
        {
        }

        public LanguageCompatibleItem(CultureInfo culture)
        {
            this.Lcid = culture.LCID;
            this.Code = culture.Name;
            this.Name = culture.EnglishName;
            this.NativeName = culture.NativeName;
            this.DisplayName = culture.DisplayName;
        }

        public int OwnerId { get; set; }

        public int Lcid { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string NativeName { get; set; }

        /// <summary>
        /// The LCID as four uppercase hexadecimal digits, e.g. 2052 gives "0804" and 1033 gives
        /// "0409".
        /// </summary>
        public string LcidHex { get { return this.Lcid.ToString("X4"); } }
    }
}
