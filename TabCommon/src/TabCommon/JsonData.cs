/*
 * Broadcast payload; ExploreTime stays -1 unless the JSON supplies it.
 */
using Newtonsoft.Json;

namespace TabCommon
{
    public class JsonData
    {
        public BoxInfo BoxInfo;
        public BoxEvents EventInfo;
        public int ExploreTime = -1;
    }
}
