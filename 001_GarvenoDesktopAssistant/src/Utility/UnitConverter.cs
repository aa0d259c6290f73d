using System;
using System.Text.RegularExpressions;

namespace Garveno.DesktopAssistant.Utility
{
    public static class UnitConverter
    {
        private static readonly Regex LengthRegex = new Regex(@"(\d+(?:\.\d+)?)(cm|mm|px|in)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        #region Methods

        public static int ToHundredthsOfInch(string length)
        {
            var inches = ToInch(length) ?? 0;
            return (int)(inches * 100);
        }

        public static float ToInch(string length, float defaultValue)
        {
            var inch = ToInch(length);
            return inch ?? defaultValue;
        }

        public static float? ToInch(string length)
        {
            if (string.IsNullOrWhiteSpace(length))
                return null;

            var match = LengthRegex.Match(length.Trim().ToLower());
            if (match is object && match.Success
                && float.TryParse(match.Groups[1].Value, out float value))
            {
                switch (match.Groups[2].Value)
                {
                    case "in": return value;
                    case "mm": return value / 25.4f;
                    case "cm": return value / 2.54f;
                    case "px": default: return value / 96f;
                }
            }

            return null;
        }

        public static string ToGhostscriptLength(string length, int pixelsPerInch)
        {
            if (string.IsNullOrWhiteSpace(length))
                return length;

            var match = LengthRegex.Match(length.ToLower());
            if (match is object && match.Success
                && float.TryParse(match.Groups[1].Value, out float value))
            {
                switch (match.Groups[2].Value)
                {
                    case "in": return ((int)(value * pixelsPerInch)).ToString();
                    case "mm": return ((int)(value * pixelsPerInch / 25.4)).ToString();
                    case "cm": return ((int)(value * pixelsPerInch / 2.54)).ToString();
                    case "px": default: return ((int)(value * pixelsPerInch / 96f)).ToString();
                }
            }

            throw new InvalidCastException(length);
        }

        public static bool TryParseGhostscriptLength(string length, int pixelsPerInch, out string ghostscriptLength)
        {
            ghostscriptLength = null;
            if (string.IsNullOrWhiteSpace(length))
                return false;

            var match = LengthRegex.Match(length.ToLower());
            if (match is object && match.Success
                && float.TryParse(match.Groups[1].Value, out float value))
            {
                switch (match.Groups[2].Value)
                {
                    case "in": ghostscriptLength = ((int)(value * pixelsPerInch)).ToString(); return true;
                    case "mm": ghostscriptLength = ((int)(value * pixelsPerInch / 25.4)).ToString(); return true;
                    case "cm": ghostscriptLength = ((int)(value * pixelsPerInch / 2.54)).ToString(); return true;
                    case "px": default: ghostscriptLength = ((int)(value * pixelsPerInch / 96f)).ToString(); return true;
                }
            }

            return false;
        }

        #endregion
    }
}
