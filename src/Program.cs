/*
 * Records what the default output device plays into a WAV file in the current directory, using
 * WASAPI loopback capture. Command-line flags set the target length and an upper bound, both in
 * seconds. DataAvailable appends each buffer and stops capture once the target is passed, and
 * RecordingStopped then disposes the writer and the capture. Main polls once a second until
 * capture stops or maxTime runs out.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.IO;
using System.Threading;

namespace ConsoleApp2
{
    class Program
    {
        static void Main(string[] args)
        {
            var maxTime = 200;
            var time = 20;

            var outputFilePath = "recorded.wav";

            if (args != null)
            {
                for (int n = 0; n < args.Length; n++)
                {
                    // A flag such as "-time 30" takes the next argument as its value. An unknown
                    // flag, or a flag given last, is ignored, and a non-numeric value makes
                    // int.Parse throw.
                    if (args[n].StartsWith("-"))
                    {
                        var arg = args[n].Substring(1);
                        if (n < args.Length - 1)
                        {
                            switch (arg)
                            {
                                case "time":
                                    time = int.Parse(args[n + 1]);
                                    break;
                                case "maxTime":
                                    maxTime = int.Parse(args[n + 1]);
                                    break;
                            }
                        }
                    }
                }
            }

            Console.WriteLine(Directory.GetCurrentDirectory());
            Thread.Sleep(20000);
            string folderPath = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, outputFilePath);
            var capture = new WasapiLoopbackCapture();
            var writer = new WaveFileWriter(filePath, capture.WaveFormat);

            capture.DataAvailable += (s, a) => {
                writer.Write(a.Buffer, 0, a.BytesRecorded);
                // The stop point is the format's bytes per second times time; for example, 384000
                // bytes/s with time 20 stops past 7680000 bytes.
                if (writer.Position > capture.WaveFormat.AverageBytesPerSecond * time)
                {
                    capture.StopRecording();
                }
            };

            capture.RecordingStopped += (s, a) => {
                writer.Dispose();
                writer = null;
                capture.Dispose();
            };

            capture.StartRecording();
            // Because maxTime is decremented after the test, a value of 200 allows at most 200
            // one-second waits.
            while (capture.CaptureState != CaptureState.Stopped && maxTime-- > 0)
            {
                Thread.Sleep(1000);
            }
            // If maxTime ran out, stops the recording so that the file is finished.
            if (capture.CaptureState != CaptureState.Stopped)
            {
                capture.StopRecording();
                while (capture.CaptureState != CaptureState.Stopped)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
