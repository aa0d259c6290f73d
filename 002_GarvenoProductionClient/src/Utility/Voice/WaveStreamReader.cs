using NAudio.Wave;
using System;
using System.IO;

namespace Garveno.ProductionClient.Utility.Voice
{
    /// <summary>
    /// Reads a WAV stream for playback and scales its 8 or 16 bit PCM samples by Volume (1.0 keeps
    /// them; louder samples are clipped). Disposing it also disposes the source stream.
    /// </summary>
    public class WaveStreamReader : WaveStream
    {
        private readonly Stream source;
        private readonly WaveFileReader reader;

        public WaveStreamReader(Stream wavStream)
        {
            this.source = wavStream;
            this.reader = new WaveFileReader(wavStream);
        }

        public float Volume { get; set; } = 1.0f;

        public override WaveFormat WaveFormat => this.reader.WaveFormat;

        public override long Length => this.reader.Length;

        public override long Position
        {
            get => this.reader.Position;
            set => this.reader.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = this.reader.Read(buffer, offset, count);
            if (this.Volume == 1.0f)
                return read;

            if (this.WaveFormat.BitsPerSample == 16)
            {
                for (var i = offset; i + 1 < offset + read; i += 2)
                {
                    var sample = (short)(buffer[i] | (buffer[i + 1] << 8)) * this.Volume;
                    var value = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, sample));
                    buffer[i] = (byte)value;
                    buffer[i + 1] = (byte)(value >> 8);
                }
            }
            else if (this.WaveFormat.BitsPerSample == 8)
            {
                for (var i = offset; i < offset + read; i++)
                {
                    var sample = (buffer[i] - 128) * this.Volume;
                    buffer[i] = (byte)(Math.Max(-128, Math.Min(127, sample)) + 128);
                }
            }
            return read;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.reader.Dispose();
                this.source.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
