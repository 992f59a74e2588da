/*
 * Replaces the installed app with a setup program embedded in this assembly, then relaunches it.
 * Run waits for the process named by --parent-pid to exit and copies the embedded setup into a new
 * temp folder. It runs the setup with administrator rights against a fixed Program Files folder,
 * and starts the installed app only if the setup exits with code zero. The temp folder is deleted
 * whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyneRen;

internal static class SilentUpdate
{
    internal static void Run(string[] args)
    {
        var pidIndex = Array.IndexOf(args, "--parent-pid");
        // Needs a positive integer right after --parent-pid, so "--parent-pid 0" or a missing
        // value fails before anything on disk is touched.
        if (pidIndex < 0
            || pidIndex + 1 >= args.Length
            || !int.TryParse(args[pidIndex + 1], out var parentPid)
            || parentPid <= 0)
            throw new InvalidOperationException("Ungültiger Update-Aufruf.");
        // GetProcessById throws ArgumentException when no process has that id, which counts as the
        // parent having already exited.
        try
        {
            using var parent = Process.GetProcessById(parentPid);
            if (!parent.WaitForExit(90000))
                throw new InvalidOperationException("Die alte App konnte nicht geschlossen werden.");
        }
        catch (ArgumentException) { }

        var target = Path.GetFullPath(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "NORNETRA Apps"));
        // Rejects a target that resolves to a drive root or is longer than 200 characters.
        if (target == Path.GetPathRoot(target) || target.Length > 200)
            throw new InvalidOperationException("Ungültiges Installationsziel.");
        var temp = Path.Combine(Path.GetTempPath(),
            "NORNETRA-Update-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        try
        {
            // CreateNew makes the copy fail rather than overwrite an existing file.
            var setup = Path.Combine(temp, "NORNETRA-Update-Intern.exe");
            using (var payload = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("CyneRen.Payload.Setup.exe")
                ?? throw new InvalidOperationException("Das eingebettete Updatepaket fehlt."))
            using (var output = new FileStream(setup, FileMode.CreateNew, FileAccess.Write))
                payload.CopyTo(output);
            // The runas verb with shell execute makes Windows ask for administrator confirmation.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = setup,
                Arguments = "/S /D=" + target,
                WorkingDirectory = temp,
                UseShellExecute = true,
                Verb = "runas"
            }) ?? throw new InvalidOperationException("Die Installation konnte nicht gestartet werden.");
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException("Update fehlgeschlagen (Code " + process.ExitCode + ").");
            var app = Path.Combine(target,
                "NORNETRA FINANCE CONTROL PRO Demo.exe");
            if (!File.Exists(app))
                throw new FileNotFoundException("Die aktualisierte App fehlt.", app);
            Process.Start(new ProcessStartInfo { FileName = app, UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception exception)
            when (exception.NativeErrorCode == 1223)
        {
            throw new InvalidOperationException(
                "Die Windows-Administratorbestätigung wurde abgebrochen.", exception);
        }
        finally
        {
            // Errors during cleanup are ignored so they cannot replace an exception already
            // thrown.
            try { Directory.Delete(temp, true); } catch { }
        }
    }
}
