// Stand-in for the Windows loopback capture of the default sound output, a device these machines
// lack: "what the machine plays" is the WAV file named by the LOOPBACK_SOURCE setting.
using NAudio.CoreAudioApi;
using System;
using System.Threading;

namespace NAudio.Wave
{
    /// <summary>
    /// Implements neither IWaveIn nor IDisposable, unlike NAudio's class, which implements both.
    /// </summary>
    public class WasapiLoopbackCapture
    {
        private readonly WaveFileReader reader;
        private volatile bool stopping;

        public WasapiLoopbackCapture()
        {
            var path = Environment.GetEnvironmentVariable("LOOPBACK_SOURCE")
                ?? throw new InvalidOperationException("No sound output: LOOPBACK_SOURCE is not set");
            reader = new WaveFileReader(path);
        }

        public WaveFormat WaveFormat => reader.WaveFormat;
        public CaptureState CaptureState { get; private set; }
        public event EventHandler<WaveInEventArgs> DataAvailable;
        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            CaptureState = CaptureState.Capturing;
            new Thread(Capture) { IsBackground = true }.Start();
        }

        public void StopRecording() => stopping = true;

        private void Capture()
        {
            var align = WaveFormat.BlockAlign;
            var buffer = new byte[WaveFormat.AverageBytesPerSecond / 10 / align * align];
            while (!stopping)
            {
                Thread.Sleep(100);
                var read = reader.Read(buffer, 0, buffer.Length);
                if (read > 0) DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, read));
            }
            RecordingStopped?.Invoke(this, new StoppedEventArgs());
            CaptureState = CaptureState.Stopped;
        }

        /// <summary>
        /// Only closes the source file, without stopping recording as NAudio's Dispose does.
        /// </summary>
        public void Dispose() => reader.Dispose();
    }
}
