/*
 * Box status carried inside a broadcast JSON message; BoxBroadcastFinder accepts a box only when
 * Display is positive.
 */
using Newtonsoft.Json;

namespace TabCommon
{
    public class BoxInfo
    {
        public string Mac { get; set; }
        public int Count { get; set; }
        public string Hostname { get; set; }
        public string Firmware { get; set; }
        public string Webware { get; set; }
        public string SyleliaID { get; set; }
        public int Events { get; set; }
        public int Display { get; set; }
    }
}
