/*
 * One print request: PrintSettings options plus the page to render, its token and caching inputs,
 * output type, print time and status.
 */
using System;

namespace Garveno.DesktopAssistant
{
	public class PrintTask : PrintSettings
	{
        public string Name { get; set; }

        public string Title { get; set; }

        public string SourceUrl { get; set; }

        public string OutputType { get; set; }

        public string AuthenticationToken { get; set; }

        public string Timestamp { get; set; }

        public TimeSpan? CacheExpirationTime { get; set; }

        public bool AllowCache { get; set; }

        public DateTime PrintTime { get; set; }

        public PrintTaskStatus Status { get; set; }
    }
}
