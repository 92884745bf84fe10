/*
 * Data classes that Newtonsoft.Json maps to and from the JSON keys named in their JsonProperty
 * attributes. They cover an image record and per-image map results with name tags, assignments and
 * candidate points. They also cover undo records that pair a Darstellung with a DisplayConfig, and
 * a virtual area response offered both as a nested tree and as a flat list. List properties start
 * as empty lists, so a JSON object that lacks the key still yields an empty list rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TabCommon.Helper;

namespace TabCommon.Types {

    /// <summary>
    /// ContentBase64 holds file content as base64 text. FileStorageId is nullable, so a missing or
    /// null id stays null instead of becoming 0.
    /// </summary>
    public class SmartMapImage {
        [JsonProperty("available")] public bool Available { get; set; }
        [JsonProperty("mime_type")] public string MimeType { get; set; }
        [JsonProperty("file_name")] public string FileName { get; set; }
        [JsonProperty("file_storage_id")] public int? FileStorageId { get; set; }
        [JsonProperty("source")] public string Source { get; set; }
        [JsonProperty("content_base64")] public string ContentBase64 { get; set; }
    }

    /// <summary>
    /// Keys must match the JSON exactly, including the ü in fragwürdige_name_tags. RenderWidth and
    /// RenderHeight stay 0 when absent.
    /// </summary>
    public class SmartMapEntry {
        [JsonProperty("bild")] public string Bild { get; set; }
        [JsonProperty("hat_probleme")] public bool HatProbleme { get; set; }
        [JsonProperty("render_width")] public int RenderWidth { get; set; }
        [JsonProperty("render_height")] public int RenderHeight { get; set; }
        [JsonProperty("infos")] public List<SmartMapInfo> Infos { get; set; } = new List<SmartMapInfo>();
        [JsonProperty("fragwürdige_name_tags")] public List<SmartMapNametag> FragwürdigeNameTags { get; set; } = new List<SmartMapNametag>();
        [JsonProperty("zuordnungen")] public List<SmartMapZuordnung> Zuordnungen { get; set; } = new List<SmartMapZuordnung>();
        [JsonProperty("kandidaten")] public List<SmartMapKandidat> Kandidaten { get; set; } = new List<SmartMapKandidat>();
        /// <summary>
        /// Entries of Korrekturen have no declared type, so Newtonsoft keeps each as a generic
        /// token object that callers must inspect themselves.
        /// </summary>
        [JsonProperty("korrekturen")] public List<object> Korrekturen { get; set; } = new List<object>();
    }

    public class SmartMapInfo {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("text")] public string Text { get; set; }
    }

    /// <summary>
    /// Pairs one name tag with one point, while SmartMapKandidat below holds a name tag with a list
    /// of points.
    /// </summary>
    public class SmartMapZuordnung {
        [JsonProperty("nametag")] public SmartMapNametag Nametag { get; set; }
        [JsonProperty("punkt")] public SmartMapPunkt Punkt { get; set; }
    }

    public class SmartMapKandidat {
        [JsonProperty("nametag")] public SmartMapNametag Nametag { get; set; }
        [JsonProperty("punkte")] public List<SmartMapPunkt> Punkte { get; set; } = new List<SmartMapPunkt>();
    }

    public class SmartMapNametag {
        [JsonProperty("ocr")] public string Ocr { get; set; }
        /// <summary>
        /// Bbox is a plain number list; its length and order are not checked here.
        /// </summary>
        [JsonProperty("bbox")] public List<double> Bbox { get; set; } = new List<double>();
    }

    public class SmartMapPunkt {
        [JsonProperty("confidence")] public double Confidence { get; set; }
        [JsonProperty("distanz")] public double Distanz { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("bbox")] public List<double> Bbox { get; set; } = new List<double>();
    }

    /// <summary>
    /// Description is never null after construction, because null becomes the empty string. The two
    /// objects are kept as the references passed in.
    /// </summary>
    public class UndoEntry {
        public Darstellung Darstellung { get; set; }
        public DisplayConfig Config { get; set; }
        public string Description { get; set; }
        public UndoEntry(Darstellung darstellung, DisplayConfig config, string description) {
            Darstellung = darstellung;
            Config = config;
            Description = description ?? "";
        }
    }

    /// <summary>
    /// Read-only counterpart of UndoEntry: both values are fixed by the constructor.
    /// </summary>
    public class UndoResult {
        public Darstellung Darstellung { get; }
        public DisplayConfig Config { get; }
        public UndoResult(Darstellung darstellung, DisplayConfig config) {
            Darstellung = darstellung;
            Config = config;
        }
    }

    /// <summary>
    /// Tree and Flat both use VirtualArea. In Tree, nesting is carried by each area's Children
    /// list.
    /// </summary>
    public class VirtualAreasResponse {
        [JsonProperty("tree")] public List<VirtualArea> Tree { get; set; } = new List<VirtualArea>();
        [JsonProperty("flat")] public List<VirtualArea> Flat { get; set; } = new List<VirtualArea>();
    }

    public class VirtualArea {
        [JsonProperty("id")] public int Id { get; set; }
        /// <summary>
        /// Nullable, so an absent or null parent_area_id stays null rather than 0.
        /// </summary>
        [JsonProperty("parent_area_id")] public int? ParentAreaId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sort_order")] public int SortOrder { get; set; }
        /// <summary>
        /// Computed from IsActiveRaw and left out of JSON. Any nonzero value counts as active: 0
        /// gives false, and 1 or 2 give true.
        /// </summary>
        [JsonIgnore] public bool IsActive => IsActiveRaw != 0;
        [JsonProperty("tag_value")] public string TagValue { get; set; }
        /// <summary>
        /// Defaults to 1, so an area whose JSON lacks is_active is treated as active.
        /// </summary>
        [JsonProperty("is_active")] public int IsActiveRaw { get; set; } = 1;
        [JsonProperty("children")] public List<VirtualArea> Children { get; set; } = new List<VirtualArea>();
        [JsonProperty("groups")] public List<VirtualAreaGroup> Groups { get; set; } = new List<VirtualAreaGroup>();
    }

    /// <summary>
    /// One entry of an area's Groups list, with German and English entity texts side by side.
    /// DeviceType here is a plain int, not the DeviceType enum.
    /// </summary>
    public class VirtualAreaGroup {
        [JsonProperty("group_id")] public int GroupId { get; set; }
        [JsonProperty("bmz")] public int Bmz { get; set; }
        [JsonProperty("gruppe")] public int Gruppe { get; set; }
        [JsonProperty("device_type")] public int DeviceType { get; set; }
        [JsonProperty("map_key")] public string MapKey { get; set; }
        [JsonProperty("link")] public string Link { get; set; }
        [JsonProperty("entity_text_de")] public string EntityTextDe { get; set; }
        [JsonProperty("entity_text_en")] public string EntityTextEn { get; set; }
        [JsonProperty("additional_text")] public string AdditionalText { get; set; }
    }
}
