using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Each test runs the built program as its own process against the stand-in desktop
// (stubs/user32.c) and reads the moves that it printed. The tests share one named mutex and one
// class, so they run one at a time.
public class ProgramTests
{
    const string OneMonitor = "monitor 0 0 1920 1080 0 0 1920 1040\n";
    const string WindowAndMaximized =
        "window 1 1 1 0 0 100 100 1800 900\n" +
        "window 2 1 1 0 1 0 0 1920 1040\n";

    static string Run(string desktop, string args)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, desktop);
        var start = new ProcessStartInfo("dotnet", "Program.dll " + args)
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["USER32_DESKTOP"] = file;
        using var run = Process.Start(start)!;
        var output = run.StandardOutput.ReadToEnd();
        var errors = run.StandardError.ReadToEnd();
        run.WaitForExit();
        File.Delete(file);
        Assert.True(run.ExitCode == 0, errors);
        return output.Replace("\r", "");
    }

    [Fact]
    public void RightDockFromArgumentsNarrowsWindowsUpToTheDock()
    {
        Assert.Equal(
            "SetWindowPos 1 100 100 1580 800\nShowWindow 2 9\nSetWindowPos 2 0 0 1680 1040\n",
            Run(OneMonitor + WindowAndMaximized, "1680 240 right"));
    }

    [Fact]
    public void LeftDockFromArgumentsMovesWindowsPastTheDock()
    {
        Assert.Equal(
            "SetWindowPos 1 240 100 1560 800\nShowWindow 2 9\nSetWindowPos 2 240 0 1680 1040\n",
            Run(OneMonitor + WindowAndMaximized, "0 240 left"));
    }

    [Fact]
    public void FewerThanThreeArgumentsUseA240WideLeftDockAtZero()
    {
        Assert.Equal("SetWindowPos 1 240 100 1560 800\n",
            Run(OneMonitor + "window 1 1 1 0 0 100 100 1800 900\n", "1680 240"));
    }

    [Fact]
    public void ASecondCopyMovesNothing()
    {
        using var held = new Mutex(true, "WindowMonitor_SingleInstance", out bool createdNew);
        Assert.True(createdNew);
        Assert.Equal("", Run(OneMonitor + WindowAndMaximized, "1680 240 right"));
        held.ReleaseMutex();
    }

    [Fact]
    public void WindowsThatMustNotBeTouchedAreLeftAlone()
    {
        // A copy of a harmless program, running under the name of the dock's own process.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var nw = Path.Combine(folder, "nw");
        File.Copy("/bin/sleep", nw);
        using var dockProcess = Process.Start(nw, "60");
        try
        {
            var desktop = OneMonitor + "monitor 0 1080 1920 2160 0 1080 1920 2120\n" +
                "window 1 1 1 0 0 100 100 1800 900\n" +           // moved: the only line printed
                "window 2 1 0 0 0 100 100 1800 900\n" +           // hidden
                "window 3 1 1 0x00200000 0 100 100 1800 900\n" +  // style bit 0x00200000
                "window 4 1 1 0 0 100 1200 1800 2000\n" +         // on the second monitor
                "window 5 1 1 0 0 100 100 1800 149\n" +           // under 50 pixels high
                $"window 6 {dockProcess.Id} 1 0 0 100 100 1800 900\n" + // the nw process's
                "window 7 1 1 0 0 1480 100 1900 900\n" +          // would end 200 pixels wide
                "window 8 1 1 0 0 100 100 1680 900\n";            // does not reach the dock
            Assert.Equal("SetWindowPos 1 100 100 1580 800\n", Run(desktop, "1680 240 right"));
        }
        finally
        {
            dockProcess.Kill();
            Directory.Delete(folder, true);
        }
    }
}
