using System.IO;
using System.Linq;
using System.Text;
using Garveno.ProductionClient.Utility.Voice;
using Xunit;

namespace Garveno.Tests.ProductionClient
{
    public class WavStreamTests
    {
        private static byte[] AdjustVolume(int sampleRate, short bitsPerSample, byte[] data, double multiplier)
        {
            using (var wav = new WavStream())
            {
                var writer = new BinaryWriter(wav.GetInputStream());
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + data.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                writer.Write(sampleRate * bitsPerSample / 8);
                writer.Write((short)(bitsPerSample / 8));
                writer.Write(bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();

                wav.AdjustVolume(multiplier);
                var output = new MemoryStream();
                wav.GetOutputStream().CopyTo(output);
                return output.ToArray();
            }
        }

        [Fact]
        public void SixteenBitSamplesAt44100HzAreScaled()
        {
            var result = AdjustVolume(44100, 16, new byte[] { 0x00, 0x10, 0x00, 0xF0 }, 0.5);
            Assert.Equal(new byte[] { 0x00, 0x08, 0x00, 0xF8 }, result.Skip(44));
        }

        [Fact]
        public void EightBitSamplesAreScaledAroundTheirSilence()
        {
            var result = AdjustVolume(8000, 8, new byte[] { 128, 128, 228, 28 }, 0.5);
            Assert.Equal(new byte[] { 128, 128, 178, 78 }, result.Skip(44));
        }
    }
}
