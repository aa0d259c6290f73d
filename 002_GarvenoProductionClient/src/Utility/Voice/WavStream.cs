/*
 * Scales the loudness of PCM WAV data held in memory. A caller fills the buffer from
 * GetInputStream and calls AdjustVolume, which reads sample rate, bit depth and data size from the
 * header and rewrites each sample in place. The caller then reads the result through
 * GetOutputStream. Only 8 and 16 bit data at a fixed list of sample rates is accepted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Garveno.ProductionClient.Utility.Voice
{
    public class WavStream : IDisposable
    {
        private MemoryStream InternalStream;
        public WavStream() { }
        public short BitsPerSample { get; private set; }
        public int DataSizeBytes { get; private set; }
        public int SamplesCount { get; private set; }
        public int SampleRateHz { get; private set; }

        public void Dispose()
        {
            if (this.InternalStream != null)
                this.InternalStream.Dispose();
        }
        /// <summary>
        /// Creates the buffer on first use; later calls rewind the same buffer, so new data is
        /// written over the old from the start.
        /// </summary>
        public Stream GetInputStream()
        {
            if (this.InternalStream == null)
                this.InternalStream = new MemoryStream();
            else
                this.InternalStream.Position = 0;
            return this.InternalStream;
        }
        /// <summary>
        /// Returns null if GetInputStream was never called.
        /// </summary>
        public Stream GetOutputStream()
        {
            if (this.InternalStream != null)
                this.InternalStream.Position = 0;
            return this.InternalStream;
        }
        public void AdjustVolume(double multiplier)
        {
            if (this.InternalStream == null || this.InternalStream.Length == 0)
                throw new Exception("Invalid Data Stream");
            this.PickInformation();
            if (this.BitsPerSample != 8 && this.BitsPerSample != 16)
                throw new Exception($"Unsupported Bits/Sample ({this.BitsPerSample})");
            if (!IsSupportedSampleRate(this.SampleRateHz))
                throw new Exception($"Unsupported Sample Rate(Hz) ({this.SampleRateHz})");
            // PickInformation leaves the position at the first sample byte, so both loops start
            // there and stop early if the data ends before SamplesCount samples.
            if (this.BitsPerSample == 8)
            {

                var buffer = new byte[1];
                // Each sample is read, then the position steps back so the scaled value overwrites
                // it. 8 bit samples are unsigned with silence at 128, so they are scaled around 128.
                for (var samplePos = 0; samplePos < this.SamplesCount; samplePos++)
                {
                    if (this.InternalStream.Read(buffer, 0, 1) < 1)
                        break;
                    // For example, 200 with multiplier 0.5 gives (72 * 0.5) + 128 = 164.
                    buffer[0] = (byte)((buffer[0] - 128) * multiplier + 128);
                    this.InternalStream.Seek(-1, SeekOrigin.Current);
                    this.InternalStream.WriteByte(buffer[0]);
                }
            }
            else if (this.BitsPerSample == 16)
            {
                var buffer = new byte[2];
                for (var samplePos = 0; samplePos < this.SamplesCount; samplePos++)
                {
                    if (this.InternalStream.Read(buffer, 0, 2) < 2)
                        break;
                    // 16 bit samples are signed and centered on zero, e.g. 1000 with multiplier
                    // 0.5 becomes 500; the step back lets the scaled bytes overwrite the original.
                    var sample = (short)(BitConverter.ToInt16(buffer, 0) * multiplier);
                    this.InternalStream.Seek(-2, SeekOrigin.Current);
                    buffer = BitConverter.GetBytes(sample);
                    // WAV samples are little-endian, so the bytes are reversed on big-endian hosts
                    // before writing.
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(buffer);
                    this.InternalStream.Write(buffer, 0, 2);
                }
            }
        }
        /// <summary>
        /// Reads the canonical RIFF layout at fixed offsets to fill the header properties, leaving
        /// the stream at the start of the sample data.
        /// </summary>
        private void PickInformation()
        {
            this.InternalStream.Position = 0;
            var buffer = new byte[4];
            this.InternalStream.Read(buffer, 0, 4);
            if (Encoding.ASCII.GetString(buffer) != "RIFF")
                throw new Exception("Invalid WAVEForm file");
            // Skips the RIFF size, the WAVE tag and the fmt chunk id to reach the fmt chunk size
            // at offset 16.
            this.InternalStream.Seek(12, SeekOrigin.Current);
            this.InternalStream.Read(buffer, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(buffer);
            var chunk1Size = BitConverter.ToInt32(buffer, 0);
            // Skips audio format and channel count to reach the sample rate at offset 24.
            this.InternalStream.Seek(4, SeekOrigin.Current);
            this.InternalStream.Read(buffer, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(buffer);
            this.SampleRateHz = BitConverter.ToInt32(buffer, 0);
            // Skips byte rate and block align to reach bits per sample at offset 34, read into the
            // upper half of the buffer.
            this.InternalStream.Seek(6, SeekOrigin.Current);
            this.InternalStream.Read(buffer, 2, 2);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(buffer, 2, 2);
            this.BitsPerSample = BitConverter.ToInt16(buffer, 2);
            // The data chunk header follows the 12 byte RIFF header, the 8 byte fmt header and the
            // fmt body, e.g. offset 36 for a 16 byte fmt chunk; its id is read and discarded, then
            // its size is read.
            this.InternalStream.Seek(20 + chunk1Size, SeekOrigin.Begin);
            this.InternalStream.Read(buffer, 0, 4);
            this.InternalStream.Read(buffer, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(buffer);
            this.DataSizeBytes = BitConverter.ToInt32(buffer, 0);
            // The declared size is kept unless it runs past the end of the stream, where the bytes
            // after the data chunk header are taken, e.g. 1044 bytes with a 16 byte fmt chunk give
            // at most 1000.
            var len = (int)(this.InternalStream.Length - this.InternalStream.Position);
            if (this.DataSizeBytes < 0 || this.DataSizeBytes > len)
                this.DataSizeBytes = len;
            // For example, 1000 data bytes at 16 bits give 500 samples.
            this.SamplesCount = this.DataSizeBytes / (this.BitsPerSample / 8);
        }
        private static bool IsSupportedSampleRate(int sampleRateHz)
        {
            switch (sampleRateHz)
            {
                case 8000:
                case 11025:
                case 16000:
                case 18900:
                case 22050:
                case 32000:
                case 37800:
                case 44100:
                case 48000:
                    return true;
                default:
                    return false;
            }
        }
    }
}
