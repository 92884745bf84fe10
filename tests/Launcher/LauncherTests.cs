/*
 * Runs the launcher's whole window through LauncherDriver against an in-process Box. The tests
 * check search and licensing, saved and typed direct connections, downloading or keeping the
 * client, the tray menu, and settings that survive a restart. Each test starts from
 * LauncherDriver.Reset, so no settings file or installed client is left from the test before.
 * Dispose restores the ID provider read at construction and kills any process whose command line
 * contains the client path; those processes are found through /proc, so a Linux process table is
 * required. Most tests write the settings file before creating the driver, so the launcher meets
 * those settings when it starts.
 */
using System.Diagnostics;
using System.Windows.Forms;
using BoxStub;
using IrasDisplayLauncher;
using TabCommon;
using TabCommon.Settings;

namespace Tests.Launcher;

/// <summary>
/// Tests in this collection run one at a time because they share the data folder and its settings
/// file, and the search test uses the fixed ports 80 and 8513.
/// </summary>
[CollectionDefinition(nameof(LauncherTests), DisableParallelization = true)]
public class LauncherCollection
{
}

/// <summary>
/// The launcher's jobs, through LauncherWindow as Program creates it, against the box stand-in.
/// </summary>
[Collection(nameof(LauncherTests))]
public class LauncherTests : IDisposable
{
    /// <summary>
    /// Where the launcher installs the client; also the string searched for in process command
    /// lines.
    /// </summary>
    private static readonly string ClientPath = Path.Combine(LauncherDriver.AppFolder, "DigitalTab.exe");
    /// <summary>
    /// Read once per test from ID's private static field so that Dispose can put it back.
    /// </summary>
    private readonly IIDProvider m_testId = (IIDProvider)typeof(ID).GetField("m_idProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

    public LauncherTests()
    {
        LauncherDriver.Reset();
    }

    public void Dispose()
    {
        ID.SetIDProvider(m_testId);
        foreach (int pid in ClientProcesses())
            Process.GetProcessById(pid).Kill();
    }

    /// <summary>
    /// Every numeric /proc entry is a process id; other names parse to 0 and are dropped.
    /// </summary>
    private static List<int> ClientProcesses() => Directory.GetDirectories("/proc")
        .Select(d => int.TryParse(Path.GetFileName(d), out int pid) ? pid : 0)
        .Where(pid => pid > 0 && CommandLine(pid).Contains(ClientPath)).ToList();

    private static string CommandLine(int _pid)
    {
        try
        {
            return File.ReadAllText($"/proc/{_pid}/cmdline");
        }
        catch (Exception)
        {
            // A process that ends between listing and reading, or that cannot be read, counts as
            // no match.
            return "";
        }
    }

    private static bool ClientRuns => ClientProcesses().Count > 0;

    private static Box StartBox(int _licences, int _port = 0)
    {
        // Only the search test passes a port, and it then also gets announce port 8513. All other
        // tests take a fresh port from TestPorts and announce port 0.
        var box = new Box(_port == 0 ? TestPorts.Next() : _port, _announcePort: _port == 0 ? 0 : 8513);
        box.Start();
        // Licences are set after Start, so a box can begin unlicensed and gain a licence mid-test.
        box.SetLicences(_licences);
        return box;
    }

    private static void TypeAddress(LauncherDriver _launcher, string _address, DialogResult _direct)
    {
        _launcher.Ui(() => _launcher.Control<TextBox>("textBoxAddress").Text = _address);
        // Posted rather than run through Ui, because the click opens the modal Direktverbindung
        // dialog and waiting would block. Answer then closes that dialog with the given result.
        _launcher.Post(() => _launcher.Control<Button>("btnauswählen").PerformClick());
        _launcher.Answer("Direktverbindung", _direct);
    }

    private static void WaitForClient(LauncherDriver _launcher)
    {
        // First the launcher's own message, then a live process with the client path within 15 s.
        _launcher.WaitForOutput("Starte Anwendung.");
        TestEnvironment.WaitFor(() => ClientRuns, 15);
    }

    [Fact]
    public void SearchListsOnlyLicensedBoxesAndConnectsToTheOnlyOne()
    {
        using var box = StartBox(0, 80);
        using var launcher = new LauncherDriver();
        launcher.WaitForOutput("Suchen nach IRAS-Plus");
        // Gives the search time to meet the unlicensed box, which must not be listed.
        Thread.Sleep(2500);
        Assert.Empty(launcher.Listed);

        // With a licence the box is found and, being the only one, is connected to without the
        // user having to choose.
        box.SetLicences(1);

        launcher.WaitForOutput("Boxen gefunden: 1", 20);
        Assert.Equal(new[] { "127.0.0.1" }, launcher.Listed);
        WaitForClient(launcher);
    }

    [Theory]
    [InlineData(1, "erreicht!")]
    [InlineData(0, "Suchen nach IRAS-Plus")]
    [InlineData(1, "Ungültige Adresse für die Direktverbindung")]
    public void SavedDirectConnectionIsAskedFirst(int licences, string expected)
    {
        using var box = StartBox(licences);
        // A path after the port makes the saved address invalid.
        string address = expected.StartsWith("Ungültig") ? $"127.0.0.1:{box.Port}/pfad" : $"127.0.0.1:{box.Port}";
        // Settings hold booleans as the strings True and False.
        LauncherDriver.WriteSettings(new { UniCast = "True", BoxIP = address });
        using var launcher = new LauncherDriver();

        // With a licence the saved box is reached, without one the launcher falls back to
        // searching, and an invalid address is reported.
        launcher.WaitForOutput(expected);
        if (expected == "erreicht!")
            WaitForClient(launcher);
        else
            Assert.DoesNotContain("Starte Anwendung.", launcher.Output);
    }

    [Fact]
    public void TypedAddressIsSavedAsDirectConnectionAndInstallsTheClient()
    {
        using var box = StartBox(0);
        using var launcher = new LauncherDriver();
        string address = "127.0.0.1:" + box.Port;

        // Yes saves the typed address as the direct connection. The client is still downloaded and
        // started even though the box has no licence.
        TypeAddress(launcher, address, DialogResult.Yes);

        WaitForClient(launcher);
        Assert.Contains("Installierte Version: n/a", launcher.Output);
        Assert.Contains("Box Client Version: 1.4.2.0", launcher.Output);
        Assert.Contains("Lade Client von: " + address, launcher.Output);
        // The downloaded file's product version must match the version the box serves.
        Assert.Equal(box.ClientVersion, FileVersionInfo.GetVersionInfo(ClientPath).ProductVersion);
        // Once the client is started, the window leaves the screen.
        TestEnvironment.WaitFor(() => !LauncherDriver.OnScreen, 10);
        Assert.Equal(address, (string)LauncherDriver.ReadSettings()["BoxIP"]);
        Assert.Equal("True", (string)LauncherDriver.ReadSettings()["UniCast"]);
    }

    [Fact]
    public void KeepClientVersionStartsTheInstalledClientWithoutDownload()
    {
        using var box = StartBox(1);
        // A client already in the app folder, together with KeepClientVersion, means no download.
        Directory.CreateDirectory(LauncherDriver.AppFolder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DigitalTab.exe"), ClientPath);
        LauncherDriver.WriteSettings(new { UniCast = "True", BoxIP = "127.0.0.1:" + box.Port, KeepClientVersion = "True" });
        using var launcher = new LauncherDriver();

        WaitForClient(launcher);
        Assert.Contains("Behalte Client!", launcher.Output);
        Assert.DoesNotContain("Lade Client", launcher.Output);
    }

    [Fact]
    public void WithoutAClientItRetriesAndReports()
    {
        using var box = StartBox(1);
        LauncherDriver.WriteSettings(new { UniCast = "True", BoxIP = "127.0.0.1:" + box.Port, KeepClientVersion = "True" });
        using var launcher = new LauncherDriver();

        // KeepClientVersion with no client installed leads to three failed start reports, then the
        // retry notice, with search enabled again and no client running.
        TestEnvironment.WaitFor(() => launcher.Ui(() => launcher.Control<Button>("buttonSearch").Enabled) && launcher.Output.Contains("versuche es in 5 Sekunden erneut"), 30);
        Assert.Equal(3, launcher.Output.Split('\n').Count(l => l.StartsWith("Die Applikation konnte nicht korrekt")));
        Assert.False(ClientRuns);
    }

    [Fact]
    public void TrayOpensTheWindowAndTrennenForgetsTheBox()
    {
        using var box = StartBox(0);
        using var launcher = new LauncherDriver();
        TypeAddress(launcher, "127.0.0.1:" + box.Port, DialogResult.Yes);
        WaitForClient(launcher);
        TestEnvironment.WaitFor(() => !LauncherDriver.OnScreen, 10);

        launcher.Tray("Öffnen");
        TestEnvironment.WaitFor(() => LauncherDriver.OnScreen, 10);
        LauncherDriver.Minimise();
        TestEnvironment.WaitFor(() => !LauncherDriver.OnScreen, 10);
        // The tray icon's double-click handler is invoked directly through reflection, with a null
        // sender.
        launcher.Ui(() => typeof(LauncherWindow).GetMethod("TrayIcon_DoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(launcher.Window, new object[] { null, EventArgs.Empty }));
        TestEnvironment.WaitFor(() => LauncherDriver.OnScreen, 10);

        // Trennen stops the client, clears the saved box, sets both flags to False and re-enables
        // address selection; searching works again afterwards.
        launcher.Tray("Trennen");

        TestEnvironment.WaitFor(() => !ClientRuns && launcher.Ui(() => launcher.Control<Button>("btnauswählen").Enabled), 15);
        var settings = LauncherDriver.ReadSettings();
        Assert.Equal("", (string)settings["BoxIP"]);
        Assert.Equal("False", (string)settings["UniCast"]);
        Assert.Equal("False", (string)settings["StartupWizardFinished"]);
        launcher.Ui(() => launcher.Control<Button>("buttonSearch").PerformClick());
        launcher.WaitForOutput("Suchen nach IRAS-Plus");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BeendenOrClosingStopsTheClient(bool beenden)
    {
        using var box = StartBox(0);
        // Not in a using block, because the test ends the launcher itself; Dispose would only send
        // Beenden again if it had not exited.
        var launcher = new LauncherDriver();
        TypeAddress(launcher, "127.0.0.1:" + box.Port, DialogResult.No);
        WaitForClient(launcher);

        if (beenden)
            launcher.Tray("Beenden");
        else
            launcher.Ui(() => launcher.Window.Close());

        TestEnvironment.WaitFor(() => launcher.Exited, 15);
        TestEnvironment.WaitFor(() => !ClientRuns, 15);
    }

    [Fact]
    public void LizenzenListsTheShippedLicences()
    {
        // No box is started; the settings only give the launcher a saved address to start with.
        LauncherDriver.WriteSettings(new { UniCast = "True", BoxIP = "127.0.0.1:1" });
        using var launcher = new LauncherDriver();

        launcher.Tray("Lizenzen");

        launcher.WaitForOutput("Lizenzen:");
        Assert.All(LicenseManager.Licenses, l => Assert.Contains(l.Name, launcher.Output));
        Assert.Contains("Apache License", launcher.Output);
        Assert.Contains("Copyright (c) 2007 James Newton-King", launcher.Output);
    }

    [Fact]
    public void SettingsMadeInTheWindowAreReadAfterARestart()
    {
        using var box = StartBox(0);
        string address = "127.0.0.1:" + box.Port;
        // Disposed before the restart so that the two launchers never run together. No leaves
        // UniCast off, but the address is still saved.
        using (var launcher = new LauncherDriver())
        {
            TypeAddress(launcher, address, DialogResult.No);
            WaitForClient(launcher);
        }

        using var restarted = new LauncherDriver();
        // Read from the restarted window's private settings object, as loaded from the file.
        var settings = restarted.Control<AppSettings>("m_appSettings");
        Assert.Equal(address, settings.BoxIP);
        Assert.False(settings.UniCast);
    }
}
