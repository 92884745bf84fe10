/*
 * Runs the ApiCalls calls that change the box against one logged-in BoxSession, and reads each
 * write back through the matching load call. LoggedInBox is the class fixture, so all tests here
 * share one session and box. Each test therefore uses its own names and IDs and deletes what it
 * creates. The collection attribute puts these tests with the other session tests, which xUnit
 * runs one after another rather than in parallel.
 */
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TabCommon;
using TabCommon.API;
using TabCommon.Helper;
using TabCommon.Types;
using TabConnection;
using TabConnection.API;
using DView.Drawing;

namespace Tests.TabCommon;

/// <summary>
/// A logged-in session, shared by the editing tests.
/// </summary>
public sealed class LoggedInBox : IDisposable
{
    /// <summary>
    /// Created with the fixture; the constructor's LogIn blocks until the login state reports true.
    /// </summary>
    internal BoxSession Session { get; } = new();

    public LoggedInBox() => Session.LogIn();

    public void Dispose() => Session.Dispose();
}

/// <summary>
/// The calls that change what is on the box, each read back through the matching load call.
/// </summary>
[Collection(nameof(SessionTests))]
public class EditingTests : IClassFixture<LoggedInBox>
{
    private readonly BoxSession m_session;
    private readonly ApiCalls m_api;
    private readonly string m_ip;

    public EditingTests(LoggedInBox _box)
    {
        m_session = _box.Session;
        m_api = m_session.Api;
        m_ip = m_session.Address;
    }

    [Fact]
    public async Task SectionsAreCreatedEditedAndDeleted()
    {
        byte[] image = { 1, 2, 3 };
        // The new section's Id from the response identifies it in every later call; "UG" is the
        // doc group used to fetch its image.
        SectionCreateResponse created = await m_api.CreateSection(m_ip, "Keller", "png", image, "UG", "Untergeschoss");

        Assert.True(await m_api.EditSection(m_ip, created.Id, "Keller neu", "lager", new byte[] { 4, 5 }, AnsichtBackgroundMode.Custom, 0xFF112233));
        Bereich section = (await m_api.LoadBereiche(m_ip)).Single(b => b.Id == created.Id);
        // The cast to uint? makes the tuple types match the nullable CanvasBackgroundColor, so all
        // five fields compare at once.
        Assert.Equal(("UG", "Keller neu", "lager", AnsichtBackgroundMode.Custom, (uint?)0xFF112233), (section.DocGroup, section.Description, section.UserFileTags, section.CanvasBackgroundMode, section.CanvasBackgroundColor));
        // The edited image is returned both by doc group and by Id; GetFile returns it
        // base64-encoded.
        Assert.Equal(new byte[] { 4, 5 }, await m_api.GetSectionImage(m_ip, "UG"));
        Assert.Equal(Convert.ToBase64String(new byte[] { 4, 5 }), (await m_api.GetFile(m_ip, created.Id)).Data);

        Assert.True(await m_api.DeleteSection(m_ip, created.Id));
        Assert.DoesNotContain(await m_api.LoadBereiche(m_ip), b => b.Id == created.Id);
        // After the delete, the image call gives an empty array, not null.
        Assert.Empty(await m_api.GetSectionImage(m_ip, "UG"));
    }

    [Fact]
    public async Task RepresentationsAreSavedLoadedAndDeleted()
    {
        var darstellung = new Darstellung { Alias = "Neu", Config = new DisplayConfig { Text = "Neu" } };

        int id = await m_api.SaveDarstellung(m_ip, darstellung);

        Assert.True(id > 0);
        // SaveDarstellung writes the new id into both IDKey and Config.ID.
        Assert.Equal((id, id), (darstellung.IDKey, darstellung.Config.ID));
        // SmartMapGenerated of the stored config is kept when the edited copy lost it.
        darstellung.ConfigStr = JsonConvert.SerializeObject(new DisplayConfig { SmartMapGenerated = true }).ToBase64();
        darstellung.Config.Text = "Geändert";
        // Saving with an IDKey already set updates and returns the same id instead of creating
        // another.
        Assert.Equal(id, await m_api.SaveDarstellung(m_ip, darstellung));
        Darstellung loaded = (await m_api.LoadDarstellungen(m_ip)).Single(d => d.IDKey == id);
        Assert.Equal(("Geändert", true, id), (loaded.Config.Text, loaded.Config.SmartMapGenerated, loaded.Config.ID));

        await m_api.DeleteDarstellung(m_ip, loaded);
        Assert.DoesNotContain(await m_api.LoadDarstellungen(m_ip), d => d.IDKey == id);
    }

    [Fact]
    public async Task ConnectionsAreSavedWithRebuiltKeysAndDeleted()
    {
        var point = new MeldePunkt { typ = 199, bmz = 1, gruppe = 2, melder = 1, mapKey = "1-2M1" };
        // MapKeys starts with a stale entry so the test shows that the save rebuilds the keys from
        // Events.
        var connection = new Connection { SectionName = "OG", PointConfID = 2, MapKeys = { "veraltet" }, Events = { new Ereignis { MeldePunkt = point, EbenenSuffix = "1" } } };
        var sectionConnection = new SectionConnection { SectionName = "OG", MapKeys = { "veraltet" }, Meldepunkte = { point } };

        await m_api.SaveConnection(m_ip, connection);
        await m_api.SaveSectionConnection(m_ip, sectionConnection);

        Assert.True(connection.IDKey > 0 && sectionConnection.IDKey > 0);
        Connection loaded = (await m_api.LoadConnections(m_ip)).Single(c => c.IDKey == connection.IDKey);
        Assert.Equal(("OG", 2), (loaded.SectionName, loaded.PointConfID));
        // The connection's key gets its event's level suffix after a dot, while a section
        // connection's keys come from its points with no suffix.
        Assert.Equal(new List<string> { "1-2M1.1" }, loaded.MapKeys);
        Assert.Equal(new List<string> { "1-2M1" }, (await m_api.LoadSectionConnections(m_ip)).Single(c => c.IDKey == sectionConnection.IDKey).MapKeys);

        connection.Events.Clear();
        // With events cleared and logic ALLWAYS, the second save updates the stored connection in
        // place.
        connection.MeldepunkteLogic = ConnectionLogic_e.ALLWAYS;
        await m_api.SaveConnection(m_ip, connection);
        Assert.Equal(ConnectionLogic_e.ALLWAYS, (await m_api.LoadConnections(m_ip)).Single(c => c.IDKey == connection.IDKey).MeldepunkteLogic);

        await m_api.DeleteConnection(m_ip, connection);
        await m_api.DeleteSectionConnection(m_ip, sectionConnection);
        Assert.DoesNotContain(await m_api.LoadConnections(m_ip), c => c.IDKey == connection.IDKey);
        Assert.DoesNotContain(await m_api.LoadSectionConnections(m_ip), c => c.IDKey == sectionConnection.IDKey);
    }

    [Fact]
    public async Task FilesAreListedCreatedAndDeleted()
    {
        string path = Path.Combine(TestEnvironment.Home, "plan.txt");
        File.WriteAllText(path, "Plan");
        var file = new ApiCalls.FileData(path, ApiCalls.FileData.Type_e.Text, true);

        Assert.True(await m_api.CreateFileData(m_ip, file));

        // The listing names the file without its extension and carries no content.
        ApiCalls.FileData listed = (await m_api.GetFileDataList(m_ip)).Single(f => f.Name == "plan");
        // Size_B is the four bytes of "Plan", and Hash is the SHA1 of the file's bytes.
        Assert.Equal((null, 4, File.ReadAllBytes(path).GetHashSHA1()), (listed.Data, listed.Size_B, listed.Hash));
        Assert.Equal("Plan", (await m_api.GetFileData(m_ip, listed)).Data.FromBase64());
        Assert.True(await m_api.DeleteFileData(m_ip, listed));
        // A second delete of the same file reports false, and a read of it gives null.
        Assert.False(await m_api.DeleteFileData(m_ip, listed));
        Assert.Null(await m_api.GetFileData(m_ip, listed));
    }

    [Fact]
    public async Task DeviceConfigurationReachesTheDeviceList()
    {
        var request = new DeviceConfigRequest { ClearName = "Empfang", Section = "OG", Allowed = true, MultiSection = true, LevelID = new List<string> { "1" }, PosConf = new List<Standort>(), Data = new DeviceConfigData { StandardSection = "EG" } };

        Assert.True(await m_api.SetDeviceConfig(m_ip, request));
        await m_api.SetPositions(m_ip, new List<Standort> { new Standort { Ansicht = "OG", Position = new RelativeCords(0.5f, 0.25f) } });

        // ID.TabID picks this client's own device out of the list.
        DeviceInfo device = (await m_api.GetDeviceList(m_ip)).Single(d => d.Gerät == ID.TabID);
        Assert.Equal(("Empfang", "OG", true, "EG"), (device.Beschreibung, device.MainSection, device.DeviceConf.MultiSection, device.DeviceConf.Data.StandardSection));
        // The position set through SetPositions comes back in DeviceConf.Standorte with its Y of
        // 0.25.
        Assert.Equal(0.25f, device.DeviceConf.Standorte.Single().Position.Y);

        await m_api.SetDisplaySection(m_ip, "EG");
        Assert.True(await m_api.SetAdminDeviceConfig(m_ip, device.ID, new DeviceConfigRequest { ClearName = "Admin", Section = "EG", PosConf = new List<Standort>() }));
        Assert.Equal("Admin", (await m_api.GetDeviceList(m_ip)).Single(d => d.ID == device.ID).Beschreibung);
        // An unknown device id gives false rather than an exception.
        Assert.False(await m_api.SetAdminDeviceConfig(m_ip, 99999, request));

        int confId = (await m_api.GetConfig(m_ip)).ConfID;
        Assert.True(await m_api.ActivateConfig(m_ip));
        // ActivateConfig raises ConfID by exactly one.
        Assert.Equal(confId + 1, (await m_api.GetConfig(m_ip)).ConfID);
        Assert.True(await m_api.ResetDevConfig(m_ip));
        // ResetDevConfig clears the device's configuration string to null.
        Assert.Null((await m_api.GetDeviceList(m_ip)).Single(d => d.ID == device.ID).DeviceConString);
    }

    [Fact]
    public async Task InfoButtonsSmartMapsAndAreasAreRead()
    {
        MapKeyInfo info = await m_api.LoadMapKeyInfo(m_ip, "1-1M2", 0);
        Assert.Equal("Melder 2 Flur", info.GetInfoBoxText());
        // A map key the box does not know gives null.
        Assert.Null(await m_api.LoadMapKeyInfo(m_ip, "9-9M9", 0));

        Assert.Equal(200, await m_api.CustomButtonAction(m_ip, 1, "1"));
        Assert.True((await m_api.LoadCustomButtonStates(m_ip)).Single(s => s.Index == 1).ButtonState);
        // The action result is a status code, so button 2's refusal comes back as 403, not as an
        // exception.
        Assert.Equal(403, await m_api.CustomButtonAction(m_ip, 2, "1"));

        SmartMapListItem smartMap = (await m_api.GetSmartMapList(m_ip)).Single();
        Assert.Equal(("EG", null), (smartMap.JsonConfirmed.Bild, smartMap.JsonAnalysis));
        SmartMapDetailResponse detail = await m_api.GetSmartMapDetail(m_ip, "1-1M0", false);
        // The detail carries its SmartMapId but no image content, as the box holds none for it.
        Assert.Equal((1, null), (detail.SmartMapId, detail.Image.ContentBase64));

        VirtualAreasResponse areas = await m_api.GetVirtualAreas(m_ip);
        Assert.Equal("1-1M0", areas.Tree.Single().Children.Single().Groups.Single().MapKey);
        Assert.Equal(2, areas.Flat.Count);
    }

    [Fact]
    public async Task PrintCallsReachTheBox()
    {
        m_session.Box.AddEvent(0, 1, 1, 1, 199, "Feuer");

        Assert.True(await m_api.PrintEvent(m_ip, 1, 1, 1, 199));
        Assert.True(await m_api.PrintAllEvents(m_ip));
        Assert.True(await m_api.PrintTest(m_ip));

        // The last three printouts follow the order of the calls; only the print of all events
        // adds the event text.
        Assert.Equal(new[] { "Ereignis 1-1/1 Typ 199", "Ereignis 1-1/1 Typ 199 Feuer", "Testdruck" }, m_session.Box.Printouts.TakeLast(3));
    }

    [Fact]
    public async Task TheApplicationIsDownloadedWholeOrStreamedWithinALimit()
    {
        byte[] whole = await m_api.GetApplication(m_ip);
        using (var archive = new ZipArchive(new MemoryStream(whole)))
            Assert.Equal("DigitalTab.exe", archive.Entries.Single().FullName);

        var stream = new MemoryStream();
        await m_api.DownloadApplicationAsync(m_ip, stream, whole.Length);
        Assert.Equal(whole, stream.ToArray());

        // A limit one byte below the real size throws InvalidDataException, a limit of zero throws
        // ArgumentOutOfRangeException, and a read-only target stream throws ArgumentException.
        await Assert.ThrowsAsync<InvalidDataException>(() => m_api.DownloadApplicationAsync(m_ip, new MemoryStream(), whole.Length - 1));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => m_api.DownloadApplicationAsync(m_ip, new MemoryStream(), 0));
        await Assert.ThrowsAsync<ArgumentException>(() => m_api.DownloadApplicationAsync(m_ip, new MemoryStream(new byte[1], false), 10));
    }

    [Fact]
    public async Task CallsToAMissingBoxOrAMalformedAddressFail()
    {
        // A fresh port has nothing listening, so GetLevels gives null and the button action a code
        // other than 200.
        Assert.Null(await m_api.GetLevels("127.0.0.1:" + TestPorts.Next()));
        Assert.NotEqual(200, await m_api.CustomButtonAction("127.0.0.1:" + TestPorts.Next(), 1, "1"));
        // An address with a scheme and path, or one that is blank, is rejected with
        // ArgumentException before any request.
        await Assert.ThrowsAsync<ArgumentException>(() => m_api.GetLevels("http://127.0.0.1/pfad"));
        await Assert.ThrowsAsync<ArgumentException>(() => m_api.GetDisplayInfo(" "));
    }
}
