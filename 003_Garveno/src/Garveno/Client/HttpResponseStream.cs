/*
 * Holds a response stream with its file name and size; disposing closes the stream and clears it,
 * so a second Dispose does nothing.
 */
namespace Garveno.Client
{
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;

    public class HttpResponseStream : IDisposable
    {
        public Stream Stream { get; set; }
        public String FileName { get; set; }
        public long Size { get; set; }

        public void Dispose()
        {
            if (this.Stream != null)
            {
                this.Stream.Dispose();
                this.Stream = null;
            }
        }
    }
}
