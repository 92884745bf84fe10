using System.Collections.Generic;

namespace TabConnection.API
{
    /// <summary>
    /// Provides all needed informations for Display-Tile configuration
    /// <br />
    /// This is provided for each Display from Display-Server
    /// <br />
    /// All Displays defined at Display-Server will also be managed at <seealso cref="TabConnection.API.DisplayConfigManager"/>
    /// </summary>
    public class DisplayTileConfig
    {
        /// <summary>
        /// Row of Display cell
        /// <br />
        /// Used at Display with multiple displays joined together
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Column of Display cell
        /// <br />
        /// Used at Display with multiple displays joined together
        /// </summary>
        public int Column { get; set; }

        /// <inheritdoc cref="DeviceConfigData.TileRows"/>
        public int RowSpan { get; set; } = 1;

        /// <inheritdoc cref="DeviceConfigData.TileColumns"/>
        public int ColumnSpan { get; set; } = 1;

        /// <summary>
        /// Set operating mode of tile
        /// </summary>
        public DisplayOperatingMode OperatingMode { get; set; }

        /// <summary>
        /// Main section or view for tile
        /// </summary>
        public string MainSection { get; set; }

        /// <summary>
        /// Standard floorplan view for PureFda/FDA2.0 view panel.
        /// </summary>
        public string StandardSection { get; set; }

        /// <inheritdoc cref="TableuConf.MultiSection"/>
        public bool MultiSection { get; set; }

        /// <inheritdoc cref="DeviceConfigData.MultiSectionPanelMode"/>
        public MultiSectionPanelMode? MultiSectionPanelMode { get; set; }

        /// <inheritdoc cref="MultiSectionPanelMode"/>
        public MultiSectionPanelMode GetMultiSectionPanelMode() => MultiSectionPanelMode ?? TabConnection.API.MultiSectionPanelMode.WhenAdditionalViewsAvailable;

        /// <inheritdoc cref="DeviceConfigData.AllowedSections"/>
        public List<string> AllowedSections { get; set; } = new List<string>();

        /// <inheritdoc cref="DeviceConfigData.AllowedTags"/>
        public List<string> AllowedTags { get; set; } = new List<string>();

        /// <inheritdoc cref="DeviceConfigData.ErkundenPanel"/>
        public bool ErkundenPanel { get; set; }

        /// <inheritdoc cref="DeviceConfigData.OverlapErkunden"/>
        public bool OverlapErkunden { get; set; } = true;

        /// <summary>
        /// List of <see cref="string"/> representing a list of LevelIDs.
        /// </summary>
        public List<string> LevelID { get; set; } = new List<string>();
    }
}
