using NAudio.Wave;
using System;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Utility.Voice
{
    /// <summary>
    /// Single WaveOut shared by all playback; a new sound stops the one playing.
    /// </summary>
    public static class WavePlayer
    {
        public static WaveOut Output { get; private set; }
        private static WaveStream LastStream;
        static WavePlayer()
        {
            // Built without the UI thread's synchronization context, so that Stop raises
            // PlaybackStopped at once and it disposes the stopped stream rather than the next one.
            Output = Task.Run(() => new WaveOut(WaveCallbackInfo.FunctionCallback())).Result;
            Output.PlaybackStopped += Output_PlaybackStopped;
        }
        /// <summary>
        /// Disposes the stream of the finished or stopped playback so its memory is freed.
        /// </summary>
        private static void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (LastStream != null)
            {
                LastStream.Dispose();
                LastStream = null;
            }
        }

        public static async Task PlayAsync(int deviceId, WaveStream stream)
        {
            // Stopping first is required before the output can be re-initialised with the new
            // stream.
            if (Output.PlaybackState != PlaybackState.Stopped)
                Output.Stop();
            Output.DeviceNumber = deviceId;
            Output.Init(stream);
            LastStream = stream;
            await Task.Factory.StartNew(() =>
            {
                Output.Play();
            });
        }
    }
}
