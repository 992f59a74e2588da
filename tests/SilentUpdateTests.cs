/*
 * Checks how SilentUpdate.Run parses its arguments and waits for a parent process, using short
 * "sleep" processes as parents. No embedded package is present, so every valid call ends with the
 * missing-package error, which shows the parent wait already happened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace CyneRen.Tests;

public class SilentUpdateTests
{
    /// <summary>
    /// A missing, non-numeric, zero or negative pid all give the same error.
    /// </summary>
    [Theory]
    [InlineData("--silent-update")]
    [InlineData("--silent-update --parent-pid")]
    [InlineData("--silent-update --parent-pid abc")]
    [InlineData("--silent-update --parent-pid 0")]
    [InlineData("--silent-update --parent-pid -5")]
    public void RejectsInvalidCalls(string commandLine)
    {
        var error = Assert.Throws<InvalidOperationException>(() =>
            SilentUpdate.Run(commandLine.Split(' ')));
        Assert.Equal("Ungültiger Update-Aufruf.", error.Message);
    }

    [Fact]
    public void GoneParentCountsAsClosedAndRemovesTheUpdateFolder()
    {
        using var parent = Process.Start("sleep", "0");
        // The id now names no running process, and Run must treat it as closed.
        parent.WaitForExit();
        var before = UpdateFolders();

        var error = Assert.Throws<InvalidOperationException>(() =>
            SilentUpdate.Run(new[] { "--silent-update", "--parent-pid", parent.Id.ToString() }));

        Assert.Equal("Das eingebettete Updatepaket fehlt.", error.Message);
        // Equal sorted lists mean Run leaves no extra update folder behind.
        Assert.Equal(before, UpdateFolders());
    }

    [Fact]
    public void WaitsForRunningParentToEnd()
    {
        using var parent = Process.Start("sleep", "1");

        var error = Assert.Throws<InvalidOperationException>(() =>
            SilentUpdate.Run(new[] { "--silent-update", "--parent-pid", parent.Id.ToString() }));

        // The one-second sleep outlasts Run's start, so this proves Run blocked until it ended.
        Assert.True(parent.HasExited);
        Assert.Equal("Das eingebettete Updatepaket fehlt.", error.Message);
    }

    private static string[] UpdateFolders() =>
        Directory.GetDirectories(Path.GetTempPath(), "NORNETRA-Update-*").Order().ToArray();
}
