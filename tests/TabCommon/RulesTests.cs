/*
 * Checks the rules of TabCommon's types without a box. Most tests build their objects in memory
 * and assert conversions, matching and choices directly. Only the settings test touches disk, in a
 * fresh folder under TestEnvironment.Home. Only the broadcast test opens a socket, on a port from
 * TestPorts, and the settings, finder and counter tests rely on timing through sleeps and polling.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using TabCommon;
using TabCommon.API;
using TabCommon.Helper;
using TabCommon.Settings;
using TabCommon.Types;
using TabConnection;
using TabConnection.API;

namespace Tests.TabCommon;

/// <summary>
/// The rules of TabCommon's types that the sync and the editing calls rest on.
/// </summary>
public class RulesTests
{
    [Theory]
    [InlineData(199, 2, 1, 3, "2-1M3", "Melder 2-1/3")]
    [InlineData(199, 0, 5, 0, "0-5M0", "Gruppe 5")]
    [InlineData(243, 1, 4, 0, "1-4A0", "Ausgang 1-4")]
    [InlineData(300, 1, 1, 1, "1-1TCJJ1", "Typ 300 1-1/1")]
    public void MeldePunktKeysAndTexts(int typ, int bmz, int gruppe, int melder, string key, string text)
    {
        // The type picks the letter in the key. CreateFromMapKey turns the key back into the same
        // panel, group and melder.
        Assert.Equal(key, MeldePunkt.GetMapKey(typ, bmz, gruppe, melder));
        var point = new MeldePunkt { typ = typ, bmz = bmz, gruppe = gruppe, melder = melder };
        Assert.Equal(text, point.ToString());
        MeldePunkt parsed = MeldePunkt.CreateFromMapKey(key);
        Assert.Equal((bmz, gruppe, melder), (parsed.bmz, parsed.gruppe, parsed.melder));
    }

    [Fact]
    public void MeldePunktMatchingRules()
    {
        var anyPanel = new MeldePunkt { typ = 199, bmz = 0, gruppe = 1, melder = 3 };
        // Panel 0 matches any panel. The HashSet lookup shows that GetHashCode agrees with Equals
        // on that.
        Assert.True(anyPanel.Equals(new MeldePunkt { typ = 199, bmz = 2, gruppe = 1, melder = 3 }));
        Assert.Contains(new MeldePunkt { typ = 199, bmz = 2, gruppe = 1, melder = 3 }, new HashSet<MeldePunkt> { anyPanel });
        Assert.False(anyPanel.Equals(new MeldePunkt { typ = 242, bmz = 2, gruppe = 1, melder = 3 }));
        // Melder 0 is the parent of a melder in its group, but not the other way round.
        Assert.True(new MeldePunkt { typ = 199, bmz = 2, gruppe = 1 }.isParentElement(new MeldePunkt { typ = 199, bmz = 2, gruppe = 1, melder = 3 }));
        Assert.False(new MeldePunkt { typ = 199, bmz = 2, gruppe = 1, melder = 3 }.isParentElement(new MeldePunkt { typ = 199, bmz = 2, gruppe = 1 }));
        // A key without a # part matches any # part, and two different # parts do not match.
        Assert.True(MeldePunkt.MapKeyMatches("2-1A3", "2-1A3#0.7"));
        Assert.False(MeldePunkt.MapKeyMatches("2-1A3#0.6", "2-1A3#0.7"));
        // CreateFromMapKey gives null for a key with a # part.
        Assert.Null(MeldePunkt.CreateFromMapKey("2-1A3#0.7"));
        Assert.Equal(65535, MeldePunkt.GetTypeFromChar("X"));
        // Ereignis equality looks at point and suffix but ignores EbenenName.
        Assert.Equal(new Ereignis { MeldePunkt = anyPanel, EbenenSuffix = "1", EbenenName = "a" }, new Ereignis { MeldePunkt = anyPanel, EbenenSuffix = "1", EbenenName = "b" });
        Assert.NotEqual(new Ereignis { MeldePunkt = anyPanel, EbenenSuffix = "1" }, new Ereignis { MeldePunkt = anyPanel, EbenenSuffix = "2" });
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DetectorTextsReadJsonAndTheLegacyForm(bool sectionConnection)
    {
        string legacy = "#1-1M1##1-1M2";
        List<string> keys;
        if (sectionConnection)
        {
            var connection = new SectionConnection { Detectors = legacy };
            keys = connection.MapKeys;
            // Writing Detectors back and reading it again gives the same keys.
            Assert.Equal(keys, new SectionConnection { Detectors = connection.Detectors }.MapKeys);
        }
        else
        {
            var connection = new Connection { Detectors = legacy, Tags = { "terminal" } };
            keys = connection.MapKeys;
            var copy = new Connection { Detectors = connection.Detectors };
            Assert.Equal(keys, copy.MapKeys);
            Assert.Equal(connection.Tags, copy.Tags);
            // A connection with keys is to be saved; an empty one is not.
            Assert.True(copy.ShouldBeSaved());
            Assert.False(new Connection().ShouldBeSaved());
        }
        // The legacy form's double separator becomes an empty key in the middle.
        Assert.Equal(new List<string> { "1-1M1", "", "1-1M2" }, keys);
    }

    [Fact]
    public void DisplayConfigCloneKeepsItsListsApart()
    {
        var config = new DisplayConfig { Text = "A", TagMapKeys = new List<string> { "k" }, RelativeCords = { new DView.Drawing.RelativeCords(0.1f, 0.2f) } };
        DisplayConfig clone = config.Clone();

        // The clone is equal and hashes alike, so the HashSet finds it.
        Assert.Equal(config, clone);
        Assert.Contains(clone, new HashSet<DisplayConfig> { config });
        clone.RelativeCords[0].X = 0.9f;
        clone.TagMapKeys.Add("x");
        // Changing the clone's list item and list leaves the original untouched, so the lists and
        // the RelativeCords in them are copied.
        Assert.Equal((0.1f, 1), (config.RelativeCords[0].X, config.TagMapKeys.Count));
        Assert.NotEqual(config, clone);
    }

    /// <summary>
    /// Rows: a section keeps Standard mode; an empty section or PureFdaSection switches to PureFda;
    /// a configured PureFda keeps its mode and its own standard section "OG" over the given one.
    /// </summary>
    [Theory]
    [InlineData(DisplayOperatingMode.Standard, null, "EG", DisplayOperatingMode.Standard, "EG")]
    [InlineData(DisplayOperatingMode.Standard, null, "", DisplayOperatingMode.PureFda, "")]
    [InlineData(DisplayOperatingMode.Standard, null, TableuConf.PureFdaSection, DisplayOperatingMode.PureFda, null)]
    [InlineData(DisplayOperatingMode.PureFda, "OG", "EG", DisplayOperatingMode.PureFda, "OG")]
    public void TableuConfOperatingModeAndStandardSection(DisplayOperatingMode configured, string standard, string section, DisplayOperatingMode mode, string standardSection)
    {
        var conf = new TableuConf { MultiSection = true, LevelID = { "1" }, Data = new DeviceConfigData { OperatingMode = configured, StandardSection = standard } };

        Assert.Equal(mode, conf.GetOperatingMode(section));
        Assert.Equal(standardSection, conf.GetStandardSection(section));
        // Without configured tiles, one tile is built from these values, and MultiSection gives
        // WhenAdditionalViewsAvailable.
        DisplayTileConfig tile = conf.GetTileConfigs(section).Single();
        Assert.Equal((mode, standardSection, MultiSectionPanelMode.WhenAdditionalViewsAvailable), (tile.OperatingMode, tile.MainSection, tile.MultiSectionPanelMode));
        // Level IDs passed in replace the configured "1".
        Assert.Equal(new[] { "2" }, conf.GetTileConfigs(section, new[] { "2" }).Single().LevelID);
    }

    [Fact]
    public void ConfiguredTilesAndPanelModeWin()
    {
        var tiles = new List<DisplayTileConfig> { new DisplayTileConfig { Row = 1 }, new DisplayTileConfig { Row = 2 } };
        // Configured tiles are returned as they are, whatever the section.
        Assert.Equal(2, new TableuConf { Data = new DeviceConfigData { Tiles = tiles } }.GetTileConfigs("EG").Count);
        Assert.Equal(MultiSectionPanelMode.Always, new DeviceConfigData { MultiSectionAlways = true }.GetMultiSectionPanelMode());
        // MultiSectionAlways gives Always only while no explicit panel mode is set.
        Assert.Equal(MultiSectionPanelMode.Never, new DeviceConfigData { MultiSectionAlways = true, MultiSectionPanelMode = MultiSectionPanelMode.Never }.GetMultiSectionPanelMode());
    }

    [Theory]
    [InlineData("{\"Index\":1,\"pin_required\":true}", true)]
    [InlineData("{\"Index\":1,\"pin_requiered\":true}", true)]
    [InlineData("{\"Index\":1}", false)]
    public void CustomButtonReadsTheLegacyPinField(string json, bool pinRequired)
    {
        // Both spellings of the pin field are read into PinRequired.
        Assert.Equal(pinRequired, JsonConvert.DeserializeObject<CustomButton>(json).PinRequired);
    }

    [Theory]
    [InlineData("", false, 0)]
    [InlineData(null, false, 0)]
    [InlineData("[]", false, 0)]
    [InlineData("[1,2]", true, 2)]
    [InlineData("[1,", false, 0)]
    public void JsonHelperReportsWhatItCouldRead(string json, bool success, int count)
    {
        // Count is read in every row, so the result is a list even for null, empty and broken
        // input; an empty list still counts as not valid.
        List<int> result = JsonHelper.ConvertAndValidate<List<int>>(json, out bool valid);

        Assert.Equal((success, count), (valid, result.Count));
    }

    [Fact]
    public void AppSettingsDefaultsSaveLoadAndReload()
    {
        var folder = new TestFolder();
        using var settings = new AppSettings(folder);
        // Without a file nothing is set, not even the defaults.
        Assert.Equal((null, false), (settings.BoxIP, settings.ShowTimeBox));

        settings.BoxIP = "10.0.0.1";
        settings.UniCast = true;
        settings.SaveSettings();
        using (var loaded = new AppSettings(folder))
            Assert.Equal(("10.0.0.1", true), (loaded.BoxIP, loaded.UniCast));

        bool changed = false;
        settings.SettingsChanged += (s, e) => changed = true;
        Thread.Sleep(1100);
        File.WriteAllText(Path.Combine(folder.DataFolder, "appsettings.json"), "{\"BoxIP\":\"extern\"}");
        // The outside write comes over a second after the save; the watcher must both raise
        // SettingsChanged and reload BoxIP.
        TestEnvironment.WaitFor(() => changed && settings.BoxIP == "extern", 10, () => settings.BoxIP);

        File.WriteAllText(Path.Combine(folder.DataFolder, "appsettings.json"), "kein json");
        using var malformed = new AppSettings(folder);
        // An unreadable file gives an empty BoxIP and ShowTimeBox true, unlike the missing file
        // above.
        Assert.Equal(("", true), (malformed.BoxIP, malformed.ShowTimeBox));
    }

    [Fact]
    public void BoxBroadcastFinderReadsWholeAndFramedAnnouncements()
    {
        int port = TestPorts.Next();
        var finder = new BoxBroadcastFinder();
        finder.Start(port);
        using var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        void Send(string text) { byte[] data = Encoding.UTF8.GetBytes(text); sender.Send(data, data.Length, "127.0.0.1", port); Thread.Sleep(50); }
        // Polls up to 40 times at 25 ms, so an announcement has about a second to show up.
        IPEndPoint Find() { for (int i = 0; i < 40; i++) { var found = finder.Find(); if (found != null) return found; Thread.Sleep(25); } return null; }
        string licensed = JsonConvert.SerializeObject(new { BoxInfo = new { Display = 2 } });
        string framed = Convert.ToBase64String(Encoding.UTF8.GetBytes(licensed));

        Send(JsonConvert.SerializeObject(new { BoxInfo = new { Display = 0 } }));
        // An announcement with Display 0 is not reported; one with Display 2 is.
        Assert.Null(Find());
        Send(licensed);
        Assert.Equal(IPAddress.Loopback, Find().Address);
        Send($"<?{framed.Length}[{framed.Substring(0, 10)}");
        // Half a frame gives nothing; the rest in the next datagram completes it.
        Assert.Null(Find());
        Send($"{framed.Substring(10)}]?>");
        Assert.Equal(IPAddress.Loopback, Find().Address);
        Send("<?4[@@@@]?>");
        // A frame whose content is not base64 is ignored.
        Assert.Null(Find());
        finder.Stop();
    }

    /// <summary>
    /// The declared length must equal the content length, a leading zero is refused, and an
    /// unclosed frame is incomplete; data is empty whenever the result is false.
    /// </summary>
    [Theory]
    [InlineData("<?4[QUJD]?>", true, "QUJD")]
    [InlineData("<?5[QUJD]?>", false, "")]
    [InlineData("<?04[QUJD]?>", false, "")]
    [InlineData("<?4[QUJD", false, "")]
    public void ReceiveBufferChecksTheFrameLength(string frame, bool complete, string content)
    {
        Assert.True(new ReceiveBuffer().Receive(frame, out string data) == complete && data == content);
    }

    [Fact]
    public void TickCounterExpiresAfterItsTimeout()
    {
        var counter = new TickCounter(50);
        // Not expired before Continue; after Continue and 80 ms past the 50 ms timeout it is, and
        // Stop makes it report not expired again.
        Assert.False(counter.Expired());
        counter.Continue();
        Thread.Sleep(80);
        Assert.True(counter.Expired());
        counter.Stop();
        Assert.False(counter.Expired());
    }

    private enum Phase { A, B, C }

    private enum Step { Go }

    [Fact]
    public void StateMachineGoesOnAfterAnActionOrAnEntryActionThrows()
    {
        var machine = new StateMachine<Phase, Step>(Phase.A);
        int runs = 0;
        machine.Build(Phase.A, Step.Go, Phase.B, o => throw new InvalidOperationException("Aktion"));
        machine.Build(Phase.B, Step.Go, Phase.C, null);
        machine.OnInit(Phase.C, Phase.C, o => throw new InvalidOperationException("Eintritt"));
        machine.Build(Phase.C, Step.Go, Phase.A, o => runs++);

        // Each throw reaches the caller, yet the state still moves: the second Go runs from B and
        // the third from C, ending in A with one run.
        Assert.Throws<InvalidOperationException>(() => machine.Event(Step.Go));
        Assert.Throws<InvalidOperationException>(() => machine.Event(Step.Go));
        machine.Event(Step.Go);

        Assert.Equal((Phase.A, 1), (machine.CurrentState, runs));
    }

    [Fact]
    public void SecurityIvAndPasswordRules()
    {
        var security = new SecurityProvider();
        byte[] first = security.GetIV(1);
        // The IV for 1 is the salt's decimal text padded to 16 with '0', and another number gives
        // another IV.
        Assert.Equal(security.GetSalt().ToString().PadRight(16, '0'), Encoding.ASCII.GetString(first));
        Assert.NotEqual(first, security.GetIV(2));
        Assert.Equal(16, security.GetPassword().Length);
        // Generate(12, 3) has at least three characters that are not letters or digits.
        Assert.True(Password.Generate(12, 3).Count(c => !char.IsLetterOrDigit(c)) >= 3);
        Assert.Throws<ArgumentException>(() => Password.Generate(0, 0));
        // A zero length, or more special characters than the length, throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Password.Generate(4, 5));
    }

    /// <summary>
    /// Each instance creates its own folder, and every folder kind points to it, so AppSettings
    /// instances sharing one instance share one file.
    /// </summary>
    private class TestFolder : IFolderProvider
    {
        public string DataFolder { get; } = Directory.CreateDirectory(Path.Combine(TestEnvironment.Home, "settings-" + Guid.NewGuid().ToString("N"))).FullName;
        public string ImageFolder => DataFolder;
        public string TextFolder => DataFolder;
        public string SectionsFolder => DataFolder;
        public string SectionsFilePath(string alias) => Path.Combine(DataFolder, alias);
    }
}
