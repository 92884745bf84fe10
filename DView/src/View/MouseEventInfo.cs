/*
 * Snapshot of one mouse event: pointer, button states, edit mode and time.
 */
using DView.Drawing;
using System;

namespace DView.View
{
    public class MouseEventInfo
    {
        public DPoint MousePoint { get; set; }

        public bool LeftButtonChanged { get; set; }
        public bool LeftButtonPressed { get; set; }
        public bool RightButtonChanged { get; set; }
        public bool RightButtonPressed { get; set; }
        public bool IsInEditMode { get; set; }
        /// <summary>
        /// Compared against the double-click span by the state manager.
        /// </summary>
        public DateTime MouseTime { get; set; }
    }
}
