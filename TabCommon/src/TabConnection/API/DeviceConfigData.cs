using System.Collections.Generic;
using Newtonsoft.Json;
using TabCommon;
using TabCommon.Helper;

namespace TabConnection.API
{
    /// <summary>
    /// Root class for configuration of a <see cref="TabConnectionDisplayClient"/>.
    /// </summary>
    public class DeviceConfigRequest
    {
        /// <summary>
        /// Flag to determine if configuration client is allowed to set/change device configuration
        /// </summary>
        public bool AdminMode { get; set; }

        /// <summary>
        /// Default position for device within SyleLiaAnsichtsEditor
        /// </summary>
        public List<Standort> PosConf { get; set; }

        /// <summary>
        /// Determines if <see cref="DeviceConfigData.AllowedSections">Sections</see> can be switched without ending <see cref="TabConnectionDisplayClient"/>.
        /// </summary>
        public bool MultiSection { get; set; }

        /// <inheritdoc cref="TabCommon.TableuConf.LevelID"/>
        public List<string> LevelID { get; set; }

        /// <inheritdoc cref="TabCommon.TableuConf.ClearName"/>
        public string ClearName { get; set; }

        /// <inheritdoc cref="TabCommon.TableuConf.Section"/>
        public string Section { get; set; }

        /// <inheritdoc cref="TabCommon.TableuConf.Allowed"/>
        public bool Allowed { get; set; }

        /// <summary>
        /// <inheritdoc cref="TabCommon.TableuConf.Data"/>
        /// <remarks>As <see cref="string"/> stored for compatibility.</remarks>
        /// </summary>
        [JsonProperty("Data")]
        public string Datastr { get; set; }

        /// <inheritdoc cref="TabCommon.TableuConf.Data"/>
        /// <remarks>As <see cref="DeviceConfigData"/>.</remarks>
        [JsonIgnore]
        public DeviceConfigData Data
        {
            // Datastr holds the nested configuration as a JSON string, not as an object.
            get => JsonHelper.ConvertAndValidate<DeviceConfigData>(Datastr);
            set => Datastr = JsonConvert.SerializeObject(value);
        }
    }

    /// <inheritdoc cref="TabCommon.TableuConf.Data"/>
    public class DeviceConfigData
    {
        /// <summary>
        /// Operating mode of <see cref="TabConnectionDisplayClient"/>.
        /// </summary>
        public DisplayOperatingMode OperatingMode { get; set; }

        /// <summary>
        /// Standard floorplan view for PureFda/FDA2.0 operating mode
        /// </summary>
        /// <remarks>
        /// When set to null the first selectable section is used
        /// <br />
        /// Ignored if <see cref="OperatingMode"/> is <see cref="DisplayOperatingMode.Standard"/>
        /// </remarks>
        public string StandardSection { get; set; }

        /// <summary>
        /// Availability of exploring-panel
        /// </summary>
        public bool ErkundenPanel { get; set; }

        /// <summary>
        /// Always Show <see cref="MultiSectionPanelMode"/>
        /// </summary>
        public bool MultiSectionAlways { get; set; }

        /// <summary>
        /// Form of panel for switching between multiple <see cref="TabCommon.Bereich"/> in one view.
        /// </summary>
        public MultiSectionPanelMode? MultiSectionPanelMode { get; set; }

        /// <inheritdoc cref="Enums.TileLayoutMode"/>
        public TileLayoutMode TileLayout { get; set; }

        /// <inheritdoc cref="MultiSectionPanelMode"/>
        public MultiSectionPanelMode GetMultiSectionPanelMode()
        {
            // An explicit MultiSectionPanelMode always wins. MultiSectionAlways only matters while
            // that value is null.
            return MultiSectionPanelMode ?? (MultiSectionAlways ? TabConnection.API.MultiSectionPanelMode.Always : TabConnection.API.MultiSectionPanelMode.WhenAdditionalViewsAvailable);
        }

        /// <summary>
        /// Configuration for request-energy-things feature (IMOS).
        /// </summary>
        public EnergySettings EnergySettings { get; set; } = new EnergySettings();

        /// <summary>
        /// Defines if exploring panel overlaps multi-section panel (if enabled)
        /// </summary>
        public bool OverlapErkunden { get; set; } = true;

        /// <summary>
        /// Collection of configurations for floor plans provided by FDA server.
        /// </summary>
        public List<string> AllowedSections { get; set; } = new List<string>();

        /// <summary>
        /// Collection of configurations for requests with usage of regexp filters.
        /// </summary>
        public List<string> AllowedTags { get; set; } = new List<string>();

        /// <summary>
        /// Count of Display Tile rows which are managed by <see cref="TileLayoutMode.Normal">normal tile layout mode</see>.
        /// </summary>
        public int TileRows { get; set; } = 1;

        /// <summary>
        /// Count of Display Tile columns which are managed by <see cref="TileLayoutMode.Normal">normal tile layout mode</see>.
        /// </summary>
        public int TileColumns { get; set; } = 1;

        /// <summary>
        /// Collection of Display Tile configurations which are managed with <see cref="TileLayoutMode.Normal">normal tile layout mode</see>.
        /// </summary>
        public List<DisplayTileConfig> Tiles { get; set; } = new List<DisplayTileConfig>();
    }

    /// <summary>
    /// Configuration for request-energy-things feature (IMOS).
    /// </summary>
    public class EnergySettings
    {
        /// <summary>
        /// Activate idle recognition
        /// </summary>
        public bool TurnOff { get; set; } = false;

        /// <summary>
        /// Idle-time-out in minutes.
        /// </summary>
        public int TurnOffTime { get; set; } = 60;

        /// <summary>
        /// Configuration for energy saving as week.
        /// </summary>
        public WeekEnergySettings WeekEnergySettings { get; set; } = new WeekEnergySettings();
    }

    /// <summary>
    /// Configuration for energy saving as week.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugDisplay}")]
    public class WeekEnergySettings
    {
        /// <summary>
        /// Reads every weekday, so it expects none of them to have been set to null.
        /// </summary>
        [JsonIgnore]
        public string DebugDisplay => $"Mon: {Montag.DebugDisplay}\r\nDie: {Dienstag.DebugDisplay}\r\nMit: {Mittwoch.DebugDisplay}\r\nDon: {Donnerstag.DebugDisplay}\r\nFre: {Freitag.DebugDisplay}\r\nSam: {Samstag.DebugDisplay}\r\nSon: {Sonntag.DebugDisplay}";

        /// <summary>
        /// Monday settings
        /// </summary>
        public DayEnergySetting Montag { get; set; } = new DayEnergySetting();

        /// <summary>
        /// Tuesday settings
        /// </summary>
        public DayEnergySetting Dienstag { get; set; } = new DayEnergySetting();

        /// <summary>
        /// Wednesday settings
        /// </summary>
        public DayEnergySetting Mittwoch { get; set; } = new DayEnergySetting();

        /// <summary>
        /// Thursday settings
        /// </summary>
        public DayEnergySetting Donnerstag { get; set; } = new DayEnergySetting();

        /// <summary>
        /// Friday settings
        /// </summary>
        public DayEnergySetting Freitag { get; set; } = new DayEnergySetting();

        /// <summary>
        /// Saturday settings
        /// </summary>
        public DayEnergySetting Samstag { get; set; } = new DayEnergySetting();

        /// <summary>
        /// Sunday settings
        /// </summary>
        public DayEnergySetting Sonntag { get; set; } = new DayEnergySetting();
    }

    /// <summary>
    /// Configuration for energy saving for one day.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugDisplay}")]
    public class DayEnergySetting
    {
        public bool Use { get; set; }

        /// <summary>
        /// Shows the values unpadded, e.g. 6:0-17:30 for the defaults.
        /// </summary>
        [JsonIgnore]
        public string DebugDisplay => Use ? $"{StundeVon}:{MinuteVon}-{StundeBis}:{MinuteBis}" : "-";

        /// <summary>
        /// Hour of beginning of the time range
        /// </summary>
        public int StundeVon { get; set; } = 6;

        /// <summary>
        /// Minute of beginning of the time range
        /// </summary>
        public int MinuteVon { get; set; } = 0;

        /// <summary>
        /// Hour of ending of the time range
        /// </summary>
        public int StundeBis { get; set; } = 17;

        /// <summary>
        /// Minute of ending of the time range
        /// </summary>
        public int MinuteBis { get; set; } = 30;
    }
}
