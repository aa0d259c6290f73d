/*
 * A memory stream that ignores Close, and therefore Dispose, until Closable is true, so a writer
 * disposing its target leaves the data readable.
 */
using System.IO;

namespace Garveno.ProductionClient.Utility.Voice
{
    class ClosableStream : MemoryStream
    {
        public ClosableStream()
            : base()
        { }
        public ClosableStream(bool closable)
            : base()
        {
            this.Closable = closable;
        }
        public bool Closable { get; set; }
        public override void Close()
        {
            if (this.Closable)
                base.Close();
        }
    }
}
