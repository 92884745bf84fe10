/*
 * Maps a SmartMap detail response. Both entry fields go through SmartMapEntryConverter, so a value
 * that is not a JSON object becomes null instead of failing. The nullable ids stay null when a
 * field is missing.
 */
using Newtonsoft.Json;

namespace TabCommon.Types;

public class SmartMapDetailResponse
{
    [JsonProperty("analysis_json")]
    [JsonConverter(typeof(SmartMapEntryConverter))]
    public SmartMapEntry? AnalysisJson { get; set; }

    [JsonProperty("manual_correction_json")]
    [JsonConverter(typeof(SmartMapEntryConverter))]
    public SmartMapEntry? ManualCorrectionJson { get; set; }
    
    [JsonProperty("image")]
    public SmartMapImage? Image { get; set; }

    [JsonProperty("smartmap_id")]
    public int? SmartMapId { get; set; }

    [JsonProperty("file_storage_id")]
    public int? FileStorageId { get; set; }

    [JsonProperty("mapkey")]
    public string? MapKey { get; set; }
}
