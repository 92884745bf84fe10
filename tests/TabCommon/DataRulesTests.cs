/*
 * Checks, with no box, how the data types read base64 JSON configuration strings.
 * Cache.getDisplayConfig decodes a DisplayConfig and keeps it per string. EventData, Darstellung
 * and DeviceInfo expose their configuration from such strings, and Bereich splits background
 * settings out of its comma-separated file tags.
 */
using Newtonsoft.Json;
using TabCommon;
using TabCommon.Helper;
using TabConnection;

namespace Tests.TabCommon;

public class DataRulesTests
{
    [Fact]
    public void CacheReadsABase64ConfigAndKeepsIt()
    {
        string configStr = JsonConvert.SerializeObject(new DisplayConfig { Text = "Halle 1", ID = 4 }).ToBase64();

        DisplayConfig config = Cache.getDisplayConfig(configStr);

        Assert.Equal("Halle 1", config.Text);
        // The same string yields the same instance, so cached configs are shared objects.
        Assert.Same(config, Cache.getDisplayConfig(configStr));
        Assert.Equal(4, new EventData { Configuration = configStr }.Config.ID);
    }

    [Theory]
    [InlineData("")]
    [InlineData("kein base64!")]
    [InlineData("W10=")] // "[]"
    public void CacheGivesNullForAnUnreadableString(string configStr)
    {
        Assert.Null(Cache.getDisplayConfig(configStr));
        // An unreadable string gives null, both from the cache and from EventData.Config, rather
        // than throwing.
        Assert.Null(new EventData { Configuration = configStr }.Config);
    }

    [Fact]
    public void DarstellungConfigComesFromItsConfigStrAsACopy()
    {
        string configStr = JsonConvert.SerializeObject(new DisplayConfig { Text = "Treppe" }).ToBase64();
        // Built through JSON, so ConfigStr is set the way a load from the box sets it.
        var darstellung = JsonConvert.DeserializeObject<Darstellung>(JsonConvert.SerializeObject(new { IDKey = 3, Alias = "T", ConfigStr = configStr }));

        darstellung.Config.Text = "geändert";

        Assert.Equal(3, darstellung.IDKey);
        // The edit above did not reach the cached object, so Config hands out a copy, and editing
        // it cannot change what other holders of the string see.
        Assert.Equal("Treppe", Cache.getDisplayConfig(configStr).Text);
    }

    [Fact]
    public void BereichReadsTheBackgroundFromItsFileTags()
    {
        // The tags are trimmed, and the canvas-bg tag is taken out of UserFileTags; the rest is
        // joined with a comma and no spaces.
        var bereich = JsonConvert.DeserializeObject<Bereich>("{\"FileTags\":\"lager, canvas-bg=Custom:FF102030 ,nord\"}");

        Assert.Equal(AnsichtBackgroundMode.Custom, bereich.CanvasBackgroundMode);
        Assert.Equal(0xFF102030u, bereich.CanvasBackgroundColor);
        Assert.Equal("lager,nord", bereich.UserFileTags);

        // Tags without (or with unreadable) background data keep the earlier values.
        bereich.FileTags = "lager,canvas-bg=Irgendwas";
        Assert.Equal(AnsichtBackgroundMode.Custom, bereich.CanvasBackgroundMode);
        bereich.FileTags = "canvas-bg=ImageColor";
        Assert.Equal(AnsichtBackgroundMode.ImageColor, bereich.CanvasBackgroundMode);
        // ImageColor mode clears the colour to null, and with no other tags UserFileTags is an
        // empty string.
        Assert.Null(bereich.CanvasBackgroundColor);
        Assert.Equal("", bereich.UserFileTags);
    }

    [Fact]
    public void DeviceConfIsReadAndWrittenAsBase64()
    {
        var device = new DeviceInfo { DeviceConString = JsonConvert.SerializeObject(new TableuConf { EventPort = 8514 }).ToBase64() };

        Assert.Equal(8514, device.DeviceConf.EventPort);
        // The setter encodes back into the connection string, so the next read gives 8600.
        device.DeviceConf = new TableuConf { EventPort = 8600 };
        Assert.Equal(8600, device.DeviceConf.EventPort);
    }
}
