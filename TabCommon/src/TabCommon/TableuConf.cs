/*
 * Device configuration whose detailed settings live in Datastr as a JSON string; Data parses that
 * string on every read and serializes on every write. GetOperatingMode, GetStandardSection and
 * GetTileConfigs derive per-section values from it. GetTileConfigs returns the configured tiles or
 * builds one tile from the top-level settings. Because each Data access reparses, changes to the
 * returned object are lost unless it is assigned back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using TabCommon.Helper;
using TabConnection.API;

namespace TabCommon
{
    public class TableuConf
    {
        /// <summary>
        /// Section name standing for the PureFda operating mode.
        /// </summary>
        public const string PureFdaSection = "__PURE_FDA__";

        public int MainPort { get; set; } = 0;
        public int EventPort { get; set; } = 0;
        public List<ColorConfig> ColorConfig { get; set; } = new List<ColorConfig>();
        public List<Standort> Standorte { get; set; } = new List<Standort>();
        public List<string> LevelID { get; set; } = new List<string>();
        public bool AdminMode { get; set; } = false;
        public bool MultiSection { get; set; } = false;

        /// <summary>
        /// <inheritdoc cref="TabCommon.TableuConf.Data"/>
        /// <remarks>As <see cref="string"/> stored for compatibility.</remarks>
        /// </summary>
        [JsonProperty("Data")]
        public string Datastr { get; set; }

        /// <remarks>As <see cref="DeviceConfigData"/>.</remarks>
        [JsonIgnore]
        public DeviceConfigData Data
        {
            // A null Datastr yields a default DeviceConfigData instead of parsing.
            get => Datastr == null ? new DeviceConfigData() : JsonHelper.ConvertAndValidate<DeviceConfigData>(Datastr);
            set => Datastr = JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Returns corresponding operating mode for a section.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public DisplayOperatingMode GetOperatingMode(string section)
        {
            // PureFda wins if Data says so, or if section is null, blank or PureFdaSection; for
            // example, section "A" with Standard in Data gives Standard.
            return Data.OperatingMode == DisplayOperatingMode.PureFda || string.IsNullOrWhiteSpace(section) || section == PureFdaSection ? DisplayOperatingMode.PureFda : DisplayOperatingMode.Standard;
        }

        /// <summary>
        /// Returns corresponding standard section for a section.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public string GetStandardSection(string section)
        {
            // In Standard mode the section comes back unchanged. In PureFda mode a configured
            // StandardSection wins; otherwise the section itself is returned, except that
            // PureFdaSection maps to null. For example, with StandardSection "Lobby" the result is
            // "Lobby", and with none set and section "__PURE_FDA__" the result is null.
            return GetOperatingMode(section) != DisplayOperatingMode.PureFda ? section : (string.IsNullOrWhiteSpace(Data.StandardSection) ? (section == PureFdaSection ? null : section) : Data.StandardSection);
        }

        /// <summary>
        /// Returns tile configurations (represents basic setting if multi tiling is not configured).
        /// </summary>
        /// <param name="section"></param>
        /// <param name="levelIds"></param>
        /// <returns></returns>
        public IReadOnlyList<DisplayTileConfig> GetTileConfigs(string section, IEnumerable<string> levelIds = null)
        {
            // Data is read once into a local, so every field below comes from the same parse.
            DeviceConfigData data = Data;
            if (data.Tiles != null && data.Tiles.Count > 0)
            {
                return data.Tiles;
            }
            var list = new List<DisplayTileConfig>();
            list.Add(new DisplayTileConfig
            {
                OperatingMode = GetOperatingMode(section),
                MainSection = GetStandardSection(section),
                StandardSection = data.StandardSection,
                MultiSection = MultiSection,
                MultiSectionPanelMode = data.GetMultiSectionPanelMode(),
                AllowedSections = data.AllowedSections?.ToList() ?? new List<string>(),
                AllowedTags = data.AllowedTags?.ToList() ?? new List<string>(),
                ErkundenPanel = data.ErkundenPanel,
                OverlapErkunden = data.OverlapErkunden,
                LevelID = levelIds?.ToList() ?? LevelID?.ToList() ?? new List<string>()
            });

            return list;
        }
    }
}
