/*
 * Runs the launcher as a single instance, guarded by a named mutex. When another instance holds
 * it, the user is asked whether to replace that instance. On yes, other processes with the same
 * name are closed or killed, and the mutex is then awaited for up to ten seconds. The window's
 * message loop runs only once the mutex is owned, and the mutex is released when that loop ends.
 */
using System.ComponentModel;
using System.Diagnostics;
using IrasDisplayLauncher;

namespace DTabApp;

internal static class Program
{
    /// <summary>
    /// Instances that open this same name share the lock, so changing it lets two launchers run
    /// side by side.
    /// </summary>
    private const string MutexName = "{B1AFC9A1-5B6A-4D3A-8B1A-9A1B6A4D3A8B}";

    [STAThread]
    static void Main()
    {
        using var mutex = new Mutex(false, MutexName);
        // A zero timeout makes this a non-blocking check.
        var shouldRun = TryAcquireMutex(mutex, TimeSpan.Zero);
        if (!shouldRun)
        {
            var action = MessageBox.Show(
                "Der IRAS Display Launcher wird bereits ausgeführt. Möchten Sie die vorhandene Instanz beenden und den Launcher neu starten?",
                "Launcher bereits gestartet",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            // Choosing No, or failing to stop the old instance, exits without showing another
            // message.
            if (action != DialogResult.Yes || !StopExistingInstances())
            {
                return;
            }

            // Wait for the old launcher to shut down before creating a new UI.
            shouldRun = TryAcquireMutex(mutex, TimeSpan.FromSeconds(10));
        }

        if (!shouldRun)
        {
            MessageBox.Show(
                "Die vorhandene Launcher-Instanz konnte nicht beendet werden.",
                "Launcher konnte nicht gestartet werden",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        try
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new LauncherWindow());
        }
        finally
        {
            // This is reached only after ownership was granted, on the same thread that acquired
            // the mutex, as ReleaseMutex requires.
            mutex.ReleaseMutex();
        }
    }

    private static bool TryAcquireMutex(Mutex mutex, TimeSpan timeout)
    {
        try
        {
            return mutex.WaitOne(timeout);
        }
        catch (AbandonedMutexException)
        {
            // The previous owner crashed, but this instance can now take its place.
            return true;
        }
    }

    private static bool StopExistingInstances()
    {
        using var currentProcess = Process.GetCurrentProcess();
        // Matching is by process name only, so every other process with this executable name is
        // targeted.
        var instances = Process.GetProcessesByName(currentProcess.ProcessName);
        try
        {
            foreach (var process in instances)
            {
                if (process.Id == currentProcess.Id)
                {
                    continue;
                }

                // Try an orderly close first.
                try
                {
                    // A false result, meaning no main window or no exit within three seconds,
                    // falls through to a forced kill.
                    if (process.CloseMainWindow() && process.WaitForExit(3000))
                    {
                        continue;
                    }

                    process.Kill(entireProcessTree: true);
                    process.WaitForExit(5000);
                }
                catch (InvalidOperationException) { }
                catch (Win32Exception)
                {
                    // This process may not have permission to stop the instance.
                    return false;
                }
            }

            // This still returns true if the five-second wait after a kill timed out; the
            // ten-second mutex wait in Main covers that case.
            return true;
        }
        finally
        {
            // Every fetched Process is disposed, even when the loop returns false early.
            foreach (var process in instances)
            {
                process.Dispose();
            }
        }
    }
}
