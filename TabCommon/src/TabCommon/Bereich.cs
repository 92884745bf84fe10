/*
 * Describes one section or view record exchanged as JSON. Assigning FileTags also fills
 * CanvasBackgroundMode and CanvasBackgroundColor when the tag string parses, so those two
 * properties follow the tags that were last assigned.
 */
using Newtonsoft.Json;
using TabCommon.Helper;

namespace TabCommon
{
    /// <summary>
    /// Bereich
    /// </summary>
    public class Bereich
    {
        private string fileTags = string.Empty;

        [JsonProperty("file_id")]
        public int Id { get; set; }

        /// <summary>
        /// DocGroup/Ansichtsname
        /// </summary>
        public string DocGroup { get; set; } = string.Empty;

        [JsonProperty("FileTags")]
        public string FileTags
        {
            get => fileTags;
            set
            {
                // Null becomes empty, so FileTags and UserFileTags never hand null to the helper.
                // If parsing fails, the previous background mode and colour are kept rather than
                // reset.
                fileTags = value ?? string.Empty;
                if (AnsichtBackgroundMetadata.TryParse(fileTags,
                        out var canvasBackgroundMode,
                        out var canvasBackgroundColor))
                {
                    CanvasBackgroundMode = canvasBackgroundMode;
                    CanvasBackgroundColor = canvasBackgroundColor;
                }
            }
        }

        [JsonIgnore]
        public string UserFileTags => AnsichtBackgroundMetadata.GetUserTags(FileTags);

        [JsonProperty("CanvasBackgroundMode")]
        public AnsichtBackgroundMode CanvasBackgroundMode { get; set; }

        [JsonProperty("CanvasBackgroundColor")]
        public uint? CanvasBackgroundColor { get; set; }

        public string sha256 { get; set; } = string.Empty;

        [JsonProperty("Description")]
        public string Description { get; set; } = string.Empty;

        public override string ToString() => DocGroup;
    }
}
