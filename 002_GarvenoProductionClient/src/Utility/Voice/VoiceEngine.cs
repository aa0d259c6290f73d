/*
 * Speaks text aloud: it is synthesised to WAV in memory, optionally preceded by a prelude sound
 * from the application resources, repeated, and handed to WavePlayer at a volume drawn from
 * settings and options. Every public PlayVoiceText overload ends in PlayVoiceProc and writes any
 * exception to the console instead of throwing. The shared instance keeps the output device index
 * that RefreshDeviceId sets.
 */
using NAudio.Wave;
using Garveno.Client;
using System;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Resources;

namespace Garveno.ProductionClient.Utility.Voice
{
    public class VoiceEngine : IDisposable
    {
        public static readonly VoiceEngine Default = new VoiceEngine();

        private VoiceEngine()
        { }
        public int SoundDeviceId { get; private set; } = -1;
        public void Dispose()
        {
        }
        public void PlayVoiceText(string text)
        {
            // Only the prelude flag comes from settings; repeat count and volume keep their
            // defaults of 1 and 100.
            this.PlayVoiceText(text, new VoiceOptions()
            {
                PlayPrelude = Setting.Bools["VoiceOptions"]
            });
        }
        public void PlayVoiceText(string text, string options)
        {
            try
            {
                this.PlayVoiceProc(text, VoiceOptions.Parse(options));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        public void PlayVoiceText(string text, VoiceOptions options)
        {
            try
            {
                this.PlayVoiceProc(text, options);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        private void PlayVoiceProc(string text, VoiceOptions options)
        {
            Console.WriteLine(text);
            var textvoice = this.GetTextVoiceStream(text, options);
            if (textvoice != null)
            {
                var volume = 1.0f;
                // A forced gain multiplier replaces the base volume only when it is above zero and
                // not 1, e.g. 3 gives 3.0; other values keep 1.0.
                if (Settings.Default.GetBoolDefault("EnableForcedGainVolume"))
                {
                    var multiplier = Settings.Default.GetIntDefault("ForcedGainVolumeMultiple");
                    if (multiplier > 0 && multiplier != 1)
                        volume = multiplier;
                }
                // The option volume is a percentage applied on top, e.g. gain 3 and volume 50 give
                // 1.5; 0 or 100 leave it unchanged.
                if (options.Volume > 0 && options.Volume != 100)
                    volume = volume * options.Volume / 100;
                var stream = new WaveStreamReader(textvoice) { Volume = volume };
                // The returned task is not awaited, so this returns without waiting for playback
                // to finish.
                WavePlayer.PlayAsync(this.SoundDeviceId, stream);
            }
        }
        private Stream GetTextVoiceStream(string text, VoiceOptions options)
        {
            // Created non-closable so that disposing the WaveFileWriter below, which finalises the
            // WAV header, does not close the buffer being returned.
            var stream = new ClosableStream(false);
            using (var speechStream = new MemoryStream())
            using (var voice = new SpeechSynthesizer())
            {
                try
                {
                    voice.SetOutputToWaveStream(speechStream);
                    // SpeechSynthesizer rejects rates outside -10 to 10, so such a setting
                    // surfaces as an exception in the caller's catch.
                    voice.Rate = Settings.Default.GetIntDefault("SpeakingRate");
                    voice.Speak(text);
                }
                catch (Exception)
                {
                    speechStream.Dispose();
                    throw;
                }
                speechStream.Position = 0;
                using (var reader = new WaveFileReader(speechStream))
                using (var writer = new WaveFileWriter(stream, reader.WaveFormat))
                {
                    var buffer = new byte[1024];
                    int count;
                    if (options.PlayPrelude)
                    {
                        using (var preludeReader = new WaveFileReader(System.Windows.Application.GetResourceStream(new Uri("Resources/Audios/dingdong.wav", UriKind.Relative)).Stream))
                        {
                            while ((count = preludeReader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                writer.Write(buffer, 0, count);
                            }
                        }
                    }
                    // Repeats are clamped to 1 through 10, e.g. 0 plays once and 25 plays ten
                    // times.
                    var times = Math.Min(10, Math.Max(1, options.RepeatTimes));
                    for (var i = 0; i < times; i++)
                    {
                        // Resetting Position rereads the speech samples from the start of the data
                        // for each repeat.
                        reader.Position = 0;
                        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            writer.Write(buffer, 0, count);
                        }
                    }
                }
            }
            if (stream != null)
            {
                stream.Position = 0;
                // Rewound for playback and made closable so that a later close or dispose actually
                // releases the buffer.
                stream.Closable = true;
            }
            return stream;
        }
        public void RefreshDeviceId(int? deviceId)
        {
            // Null, and indices at or beyond the device count, fall back to -1, e.g. with two
            // devices 1 is kept and 2 becomes -1.
            if (deviceId.HasValue && deviceId.Value < WaveOut.DeviceCount)
                this.SoundDeviceId = deviceId.Value;
            else
                this.SoundDeviceId = -1;
        }

    }
}
