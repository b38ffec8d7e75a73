/*
 * Runs the built program as a separate dotnet process whose loopback source is a WAV of random 8
 * kHz 16-bit mono bytes, then checks the recorded.wav it leaves in its working folder. The tests
 * expect -time 1 to record a prefix of the source longer than one second, and expect -maxTime 3 to
 * end a -time 5 run with the whole one-second source recorded.
 */
using NAudio.Wave;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ProgramTests
{
    // Runs the program in a new folder, playing a source of the given seconds of 8 kHz 16-bit mono.
    static (string folder, byte[] source, bool exited) Run(int seconds, string args)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // 8000 samples a second at two bytes each is 16000 bytes a second, so three seconds gives
        // 48000 bytes.
        var source = new byte[16000 * seconds];
        new Random(1).NextBytes(source);
        var sourcePath = Path.Combine(folder, "source.wav");
        using (var writer = new WaveFileWriter(sourcePath, new WaveFormat(8000, 16, 1)))
            writer.Write(source, 0, source.Length);
        var program = Path.Combine(AppContext.BaseDirectory, "ConsoleApp2.dll");
        var info = new ProcessStartInfo("dotnet", $"\"{program}\" {args}") { WorkingDirectory = folder };
        info.Environment["LOOPBACK_SOURCE"] = sourcePath;
        using var process = Process.Start(info);
        // Kill(true) also ends any child processes, and exited reports whether the program ended
        // by itself within 60 seconds.
        var exited = process.WaitForExit(60000);
        if (!exited) process.Kill(true);
        return (folder, source, exited);
    }

    [Fact]
    public void RecordsTheFirstSecondsOfWhatPlays()
    {
        var (folder, source, exited) = Run(3, "-time 1");
        Assert.True(exited);
        using var reader = new WaveFileReader(Path.Combine(folder, "recorded.wav"));
        // For the three-second source this means more than 16000 bytes and fewer than 48000.
        Assert.InRange(reader.Length, 16001, source.Length - 1);
        var recorded = new byte[reader.Length];
        Assert.Equal(recorded.Length, reader.Read(recorded, 0, recorded.Length));
        Assert.Equal(source[..recorded.Length], recorded);
    }

    [Fact]
    public void EndsWhenMaxTimeRunsOut()
    {
        var (folder, source, exited) = Run(1, "-time 5 -maxTime 3");
        Assert.True(exited);
        using var reader = new WaveFileReader(Path.Combine(folder, "recorded.wav"));
        // Two spare bytes let a recording longer than the source read more than source.Length
        // bytes and fail the count check.
        var recorded = new byte[source.Length + 2];
        Assert.Equal(source.Length, reader.Read(recorded, 0, recorded.Length));
        Assert.Equal(source, recorded[..source.Length]);
    }
}
