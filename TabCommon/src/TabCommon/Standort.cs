using DView.Drawing;

namespace TabCommon
{
    /// <summary>
    /// Displays start position
    /// </summary>
    public class Standort
    {
        /// <summary>
        /// the section when the display starts
        /// </summary>
        public string Ansicht { get; set; }
        /// <summary>
        /// the start position
        /// </summary>
        public RelativeCords Position { get; set; }
    }
}
