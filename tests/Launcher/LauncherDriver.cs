using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using IrasDisplayLauncher;
using Newtonsoft.Json.Linq;
using TabCommon;
using TabCommon.Settings;

namespace Tests.Launcher;

/// <summary>
/// Runs a LauncherWindow as Program.Main does, on its own UI thread, and reads and works its
/// controls the way a person does.
/// </summary>
internal sealed class LauncherDriver : IDisposable
{
    /// <summary>
    /// Mono posts every WinForms continuation to the thread that first made a
    /// WindowsFormsSynchronizationContext, so all launchers run on this one thread, one after
    /// the other.
    /// </summary>
    private static readonly BlockingCollection<Action> UiThreadWork = new();
    private readonly TaskCompletionSource<bool> m_exited = new();
    public LauncherWindow Window { get; }
    public bool Exited => m_exited.Task.IsCompleted;

    static LauncherDriver()
    {
        var thread = new Thread(() =>
        {
            foreach (Action work in UiThreadWork.GetConsumingEnumerable())
                work();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public LauncherDriver()
    {
        var started = new TaskCompletionSource<LauncherWindow>();
        UiThreadWork.Add(() =>
        {
            try
            {
                var window = new LauncherWindow();
                window.Load += (s, e) => started.TrySetResult(window);
                Application.Run(window);
                // One launcher a process in real use: the ended one's settings stop watching the
                // file, else their reads of it can meet the next launcher's write (under Mono a
                // write that meets a read leaves the file empty).
                Control<AppSettings>("m_appSettings")?.Dispose();
                // Drains what the ended loop left queued (such as Exit's quit), before the next.
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                started.TrySetException(ex);
            }
            m_exited.TrySetResult(true);
        });
        if (!started.Task.Wait(20000))
            throw new TimeoutException("Das Fenster wurde nicht geladen.");
        Window = started.Task.Result;
    }

    public static string AppFolder => Path.Combine(Files.DataFolder, "App");

    public static string SettingsFile => Path.Combine(Files.DataFolder, "appsettings.json");

    public T Ui<T>(Func<T> _func)
    {
        IAsyncResult result = Window.BeginInvoke(_func);
        if (!result.AsyncWaitHandle.WaitOne(20000))
            throw new TimeoutException("Der UI-Thread antwortet nicht.");
        return (T)Window.EndInvoke(result);
    }

    public void Ui(Action _action) => Ui(() => { _action(); return true; });

    /// <summary>
    /// Runs on the UI thread without waiting, for what opens a modal dialog.
    /// </summary>
    public void Post(Action _action) => Window.BeginInvoke(_action);

    public T Control<T>(string _name) => (T)typeof(LauncherWindow).GetField(_name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);

    public string Output => Ui(() => Control<RichTextBox>("richTextBox1").Text);

    public List<string> Listed => Ui(() => Control<ListBox>("listBoxAddressen").Items.Cast<object>().Select(i => i.ToString()).ToList());

    private const string WindowTitle = "\"^IRAS-Display Launcher$\"";

    /// <summary>
    /// Whether the launcher's window is viewable on the X screen, as a person sees it (under Mono
    /// Form.Visible does not always follow the screen).
    /// </summary>
    public static bool OnScreen => Xdotool("search --onlyvisible --name " + WindowTitle) == 0;

    /// <summary>
    /// Minimises the window through the window manager, as its minimise button does.
    /// </summary>
    public static void Minimise() => Xdotool("search --name " + WindowTitle + " windowminimize");

    private static int Xdotool(string _arguments)
    {
        using var xdotool = Process.Start(new ProcessStartInfo("xdotool", _arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        xdotool.StandardOutput.ReadToEnd();
        xdotool.WaitForExit();
        return xdotool.ExitCode;
    }

    /// <summary>
    /// Clicks a menu entry of the tray icon.
    /// </summary>
    public void Tray(string _entry) => Ui(() => Control<NotifyIcon>("trayIcon").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == _entry).PerformClick());

    public void WaitForOutput(string _text, int _seconds = 30) =>
        TestEnvironment.WaitFor(() => Output.Contains(_text), _seconds, () => $"\"{_text}\" not in:\n{Output}");

    /// <summary>
    /// Answers the message box with this title, once it shows.
    /// </summary>
    public void Answer(string _title, DialogResult _result)
    {
        Form box = null;
        TestEnvironment.WaitFor(() => (box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == _title))) != null, 10);
        Ui(() => box.DialogResult = _result);
    }

    public static void WriteSettings(object _settings) => File.WriteAllText(SettingsFile, Newtonsoft.Json.JsonConvert.SerializeObject(_settings));

    public static JObject ReadSettings() => JObject.Parse(File.ReadAllText(SettingsFile));

    public void Dispose()
    {
        if (!Exited)
        {
            Tray("Beenden");
            m_exited.Task.Wait(20000);
        }
    }

    /// <summary>
    /// A fresh data folder state: no settings, no installed client.
    /// </summary>
    public static void Reset()
    {
        if (Directory.Exists(AppFolder))
            Directory.Delete(AppFolder, true);
        File.Delete(SettingsFile);
    }
}
