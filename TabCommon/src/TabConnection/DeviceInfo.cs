/*
 * Device record from the server whose properties map to upper-case JSON keys. DeviceConf decodes
 * DeviceConString and parses it as a TableuConf on each read, and assigning to it serializes and
 * re-encodes the value. Edits to a returned object therefore need to be assigned back to persist.
 */
using System;
using Newtonsoft.Json;
using TabCommon;
using TabCommon.Helper;

namespace TabConnection
{
    public class DeviceInfo
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("APUN")]
        public string? Gerät { get; set; }

        [JsonProperty("ALLOWED")]
        public bool Aktiv { get; set; }

        [JsonProperty("CLEARNAME")]
        public string? Beschreibung { get; set; }

        [JsonProperty("Monitored")]
        public bool Überwacht { get; set; }

        [JsonProperty("START")]
        public DateTime Hinzugefügt { get; set; }

        [JsonProperty("DEVCONF")]
        public string? DeviceConString { get; set; }

        [JsonProperty("DocGroup")]
        public string? MainSection { get; set; }

        [JsonIgnore]
        public TableuConf? DeviceConf
        {
            // The box keeps the configuration as Base64-encoded JSON.
            get => JsonHelper.ConvertAndValidate<TableuConf>(DeviceConString.FromBase64());
            set => DeviceConString = JsonConvert.SerializeObject(value).ToBase64();
        }
    }
}
