/*
 * Each test drives a BoxSession through login and then checks what came out: events raised by its
 * Login object, files written under the Files folders, and how often the box received requests
 * containing a given query fragment. Every test builds its own session in a using declaration, so
 * it is disposed when the test ends. Asynchronous outcomes are awaited by polling with
 * TestEnvironment.WaitFor, and tick timing is measured with fixed sleeps.
 */
using Newtonsoft.Json.Linq;
using TabCommon;
using TabCommon.Types;

namespace Tests.TabCommon;

/// <summary>
/// Login, data sync and the encrypted transport against the box stand-in.
/// </summary>
[Collection(nameof(SessionTests))]
public class SessionTests
{
    [Fact]
    public void LoginSyncsEverythingFromTheBox()
    {
        using var session = new BoxSession();
        // Each handler stores one count under its own key, so the single dictionary comparison
        // below checks every sync at once, and an event that never fires leaves its key missing.
        var synced = new Dictionary<string, int>();
        List<MeldePunkt> meldepunkte = null;
        CustomButtonConfig buttons = null;
        session.Login.LevelsChanged += (s, e) => synced["levels"] = e.Levels.Count;
        session.Login.WebcamChanged += (s, e) => synced["webcams"] = e.Webcams.Count;
        session.Login.BereicheChanged += (s, e) => synced["sections"] = e.Bereiche.Count;
        session.Login.MeldepunkteChanged += (s, e) => meldepunkte = e.MeldePunkte;
        // Only representations with a non-null Config are counted.
        session.Login.DarstellungenChanged += (s, e) => synced["representations"] = e.Darstellungen.Count(d => d.Config != null);
        session.Login.ConnectionsChanged += (s, e) => synced["connections"] = e.Connections.Count;
        session.Login.SectionConnectionsChanged += (s, e) => synced["sectionConnections"] = e.SectionConnections.Count;
        session.Login.ConfigChanged += (s, e) => synced["eventPort"] = e.Config.Tconf.EventPort;
        session.Login.CustomButtonConfigChanged += (s, e) => buttons = e.ButtonConfig;

        // The handlers are attached before LogIn so that the events raised during login are
        // captured.
        session.LogIn();

        Assert.Equal(new Dictionary<string, int>
        {
            ["levels"] = 2, ["webcams"] = 1, ["sections"] = 2, ["representations"] = 2, ["connections"] = 2, ["sectionConnections"] = 1, ["eventPort"] = 8514
        }, synced);
        // The detectors get the elements of their groups (melder 0).
        Assert.Equal(new[] { "1-1M0", "1-1M1", "1-1M2", "1-2M0", "1-2M1", "1-3A0" }, meldepunkte.Select(m => m.mapKey).OrderBy(k => k));
        // Single throws unless exactly one button in the first group has this title.
        Assert.True(buttons.Groups[0].Buttons.Single(b => b.Title == "Scharfschalten").PinRequired);
        Assert.Equal("Sammelplatz: Parkplatz Nord", File.ReadAllText(Path.Combine(Files.TextFolder, "hinweis.txt")));
        Assert.True(File.Exists(Path.Combine(Files.ImageFolder, "logo.png")));
        // The file written for "EG" must hold exactly the bytes that the first section's base64
        // Data decodes to.
        Assert.Equal((string)session.Box.Data["Sections"][0]["Data"], Convert.ToBase64String(File.ReadAllBytes(Files.SectionsFilePath("EG"))));
    }

    [Theory]
    [InlineData(false, "PIN")]
    [InlineData(true, "Ihre Lizenz erlaubt keine weiteren Geräte")]
    public void UnregisteredDeviceGetsAPinRequestAndNoLicenceARefusal(bool registered, string expected)
    {
        using var session = new BoxSession(0, registered);
        string pin = null;
        session.Login.PINRequest += (s, e) => pin = e.Pin;

        session.Login.Login(session.Address);

        // The wait ends on whichever comes first, a PIN or the expected message, and times out
        // after 20 seconds.
        TestEnvironment.WaitFor(() => pin != null || session.Messages.Contains(expected), 20);
        // An unregistered device is expected to get ID.LoginCode as its PIN, and a registered one
        // no PIN at all.
        Assert.Equal(registered ? null : ID.LoginCode, pin);
        // In neither case may any recorded login state be true.
        Assert.DoesNotContain(true, session.LoginStates);
    }

    [Fact]
    public void ALaterLoginFetchesOnlyWhatChangedAndDropsStaleFiles()
    {
        using var session = new BoxSession();
        session.LogIn();
        string stale = Path.Combine(Files.ImageFolder, "alt.png");
        File.WriteAllText(stale, "alt");
        ((JArray)session.Box.Data["Files"]).Add(new JObject { ["Name"] = "../boese", ["Extension"] = "png", ["Type"] = 0, ["Data"] = "AAAA" });
        // The counts are taken before the second login, so equal counts afterwards show that it
        // issued no file or section downloads.
        int fileGets = session.RequestCount("file=1&instruction=get");
        int sectionGets = session.RequestCount("ViewFile=1");

        session.Login.Close();
        session.LogIn();

        Assert.False(File.Exists(stale));
        Assert.False(File.Exists(Path.Combine(Files.DataFolder, "boese.png")));
        Assert.Equal(fileGets, session.RequestCount("file=1&instruction=get"));
        Assert.Equal(sectionGets, session.RequestCount("ViewFile=1"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ALoginAfterAnErrorOrACloseWhileLoggedOutProgresses(bool error)
    {
        using var session = new BoxSession();
        bool failed = false;
        session.Login.Error += (s, e) => failed = true;
        if (error)
        {
            // The request goes to port 1 on loopback with a nonexistent path, and the wait below
            // confirms that Error was raised.
            session.Login.Login("http://127.0.0.1:1/kein/pfad");
            TestEnvironment.WaitFor(() => failed, 20);
        }
        else
        {
            session.Login.Close();
        }
        Thread.Sleep(3000); // the tick loop has ended by now

        // There is no assertion here: the test passes if this login completes after the earlier
        // failure or close.
        session.LogIn();
    }

    [Fact]
    public void ALoginRightAfterCloseTicksAsOften()
    {
        using var session = new BoxSession(0, false);
        session.Login.Login(session.Address);
        // This waits until the first login has sent at least one Handshake request.
        TestEnvironment.WaitFor(() => session.RequestCount("Handshake=1") > 0, 20);

        session.Login.Close();
        session.Login.Login(session.Address);
        TestEnvironment.WaitFor(() => session.RequestCount("Handshake=1") > 1, 20);
        // The baseline is taken after the second login's first Handshake, so only the ticks that
        // follow are counted.
        int tokenRequests = session.RequestCount("Handshake=1");
        Thread.Sleep(7500); // three ticks of the PIN wait

        // The range of 2 to 4 allows one tick of slack either way around the three ticks expected
        // in 7.5 seconds.
        Assert.InRange(session.RequestCount("Handshake=1") - tokenRequests, 2, 4);
    }

    [Fact]
    public async Task EncryptedCallsFindTheNewApiPathAndReportTheWaitTime()
    {
        using var session = new BoxSession();
        session.LogIn();
        long reported = -1;
        session.Quality.WaitTimeChanged += (s, e) => reported = e.Time;

        var levels = await session.Api.GetLevels(session.Address);

        Assert.Equal("Alarm", levels.Levels[1].Name);
        Assert.True(session.Api.IsNewGeneration);
        // Exactly one request may reach this path.
        Assert.Equal(1, session.RequestCount("/websites/WebServer/"));
        // The value passed to WaitTimeChanged must match what getLastWaitTime reports.
        Assert.Equal(reported, session.Quality.getLastWaitTime());
        Assert.True(reported >= 0);
    }
}
