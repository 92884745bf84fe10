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
            // The getter decodes the stored string from Base64 before parsing, but the setter
            // stores plain JSON, so a value written here does not read back the same way.
            get => JsonHelper.ConvertAndValidate<TableuConf>(DeviceConString.FromBase64());
            set => DeviceConString = JsonConvert.SerializeObject(value);
        }
    }
}
