/*
 * Holds per-message speech settings and parses them from text such as "@rpt=3;@vol=50;@pre=0".
 * Each @key=value entry sets one option, keys ignore case, and unknown keys are skipped.
 */
using System;
using System.Text.RegularExpressions;

namespace Garveno.ProductionClient.Utility.Voice
{
    public class VoiceOptions
    {
        static readonly Regex ExpressionRegex = new Regex(@"@(\w+)(?:\s*=\s*([^;]+))?(?:;)?", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// Returns a fresh instance on each access, so changing it doesn't affect later callers.
        /// </summary>
        public static VoiceOptions Empty { get { return new VoiceOptions(); } }
        public static VoiceOptions Parse(string expression)
        {
            var options = new VoiceOptions();
            if (!string.IsNullOrEmpty(expression))
            {
                var matches = ExpressionRegex.Matches(expression);
                foreach (Match m in matches)
                {
                    var key = m.Groups[1].Value;
                    var val = m.Groups[2].Value;
                    switch (key.ToUpper())
                    {
                        case "RPT":
                            {
                                // Zero, negative or non-numeric values leave the default in place,
                                // as for VOL.
                                if (int.TryParse(val, out int i) && i > 0)
                                    options.RepeatTimes = i;
                            }
                            break;
                        case "VOL":
                            {
                                if (int.TryParse(val, out int i) && i > 0)
                                    options.Volume = i;
                            }
                            break;
                        case "PRE":
                            {
                                // Any integer is accepted here: a positive value turns the prelude
                                // on, and zero or a negative value turns it off.
                                if (int.TryParse(val, out int i))
                                    options.PlayPrelude = i > 0;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            return options;
        }
        public int RepeatTimes { get; set; } = 1;
        public int Volume { get; set; } = 100;
        public bool PlayPrelude { get; set; } = true;
    }
}
