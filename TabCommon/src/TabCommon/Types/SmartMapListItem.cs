/*
 * Maps one item of a SmartMap list. The confirmed and analysis entries use SmartMapEntryConverter,
 * so a non-object value becomes null. The file storage, parent and child ids are nullable.
 */
using Newtonsoft.Json;

namespace TabCommon.Types;

public class SmartMapListItem
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("file_storage_id")]
    public int? FileStorageId { get; set; }

    [JsonProperty("entity_parent_id")]
    public int? EntityParentId { get; set; }

    [JsonProperty("entity_child_id")]
    public int? EntityChildId { get; set; }

    [JsonProperty("json_confirmed")]
    [JsonConverter(typeof(SmartMapEntryConverter))]
    public SmartMapEntry? JsonConfirmed { get; set; }

    [JsonProperty("json_analysis")]
    [JsonConverter(typeof(SmartMapEntryConverter))]
    public SmartMapEntry? JsonAnalysis { get; set; }
    
}
