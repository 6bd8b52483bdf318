/*
 * Checks that a missing or invalid project name makes the tool exit with code one and leave the
 * output folder empty. The invalid-name case starts the built tool as a separate dotnet process,
 * so its printed message and real exit code can be read.
 */
using System.Diagnostics;
using Xunit;

namespace Melrinix.X.R2D2.Tests;

public class NameTests
{
    [Fact]
    public void MissingNameReturnsOneAndWritesNothing()
    {
        var output = Directory.CreateTempSubdirectory().FullName;

        Assert.Equal(1, Program.Main(["-o", output]));
        Assert.Empty(Directory.EnumerateFileSystemEntries(output));
    }

    [Fact]
    public void NameStartingWithDigitEndsProcessWithOne()
    {
        var output = Directory.CreateTempSubdirectory().FullName;
        var tool = typeof(Program).Assembly.Location;
        using var process = Process.Start(new ProcessStartInfo("dotnet", ["exec", tool, "-n", "1Shop", "-o", output])
        {
            RedirectStandardOutput = true
        })!;
        var printed = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Equal(1, process.ExitCode);
        Assert.Contains("Project name cannot start with a number", printed);
        Assert.Empty(Directory.EnumerateFileSystemEntries(output));
    }
}
