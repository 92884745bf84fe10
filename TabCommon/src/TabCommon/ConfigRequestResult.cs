/*
 * Result of a configuration request. The constructor makes the lists and the device name empty
 * rather than null. IsIrasSecure is true just when SystemOptions is present, and Tconf mirrors
 * config.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace TabCommon
{
    public class ConfigRequestResult
    {
        public int ConfID { get; set; }

        public string DeviceName { get; set; }

        public string Section { get; set; }

        public List<int> UsedCodes { get; set; }

        public List<string> LevelName { get; set; }

        public TableuConf config { get; set; }

        public JObject SystemOptions { get; set; }



        [Newtonsoft.Json.JsonIgnore]
        public bool IsIrasSecure => SystemOptions != null;

        [Newtonsoft.Json.JsonIgnore]
        public TableuConf Tconf => config;

        public ConfigRequestResult()
        {
            UsedCodes = new List<int>();
            LevelName = new List<string>();
            DeviceName = string.Empty;
        }
    }
}
