/*
 * Reads and strips the canvas background tag in a section's comma separated FileTags. TryParse
 * takes the first tag with the prefix and splits it into a mode and an optional hex colour.
 * GetUserTags rejoins all other tags, trimmed and without empty ones.
 */
using System.Globalization;

namespace TabCommon
{
    /// <summary>
    /// A section's FileTags are comma separated. One tag "canvas-bg=MODE" or
    /// "canvas-bg=MODE:AARRGGBB" carries the canvas background beside the user's own tags.
    /// </summary>
    public static class AnsichtBackgroundMetadata
    {
        private const string Prefix = "canvas-bg=";

        public static bool TryParse(string fileTags, out AnsichtBackgroundMode mode, out uint? colour)
        {
            mode = AnsichtBackgroundMode.Standard;
            colour = null;
            // Only the first matching tag is parsed; GetUserTags still drops every one.
            string tag = SplitTags(fileTags).FirstOrDefault(t => t.StartsWith(Prefix, StringComparison.Ordinal));
            if (tag == null)
                return false;

            string[] parts = tag.Substring(Prefix.Length).Split(':');
            // Enum.TryParse also accepts numbers, so IsDefined rejects a value such as
            // "canvas-bg=99". On that false return, mode can hold the parsed value instead of
            // Standard.
            if (!Enum.TryParse(parts[0], out mode) || !Enum.IsDefined(typeof(AnsichtBackgroundMode), mode))
                return false;
            if (parts.Length > 1)
            {
                // For "canvas-bg=Standard:FF102030" the colour is 0xFF102030. HexNumber accepts no
                // "0x" prefix.
                if (!uint.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                    return false;
                colour = value;
            }
            return true;
        }

        public static string GetUserTags(string fileTags)
        {
            return string.Join(",", SplitTags(fileTags).Where(t => !t.StartsWith(Prefix, StringComparison.Ordinal)));
        }

        private static IEnumerable<string> SplitTags(string fileTags)
        {
            return (fileTags ?? "").Split(',').Select(t => t.Trim()).Where(t => t != "");
        }
    }
}
