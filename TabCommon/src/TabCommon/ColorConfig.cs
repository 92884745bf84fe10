using TabConnection.API;

namespace TabCommon
{
    /// <summary>
    /// UIColors extention
    /// </summary>
    public class ColorConfig
    {
        /// <summary>
        /// HEX color
        /// </summary>
        public uint Color { get; set; }
        /// <summary>
        /// state code
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// whether the color should flash or not
        /// </summary>
        public bool Flash { get; set; }

        /// <summary>
        /// Alpha value for color
        /// </summary>
        public byte? Alpha { get; set; }
    }
}
