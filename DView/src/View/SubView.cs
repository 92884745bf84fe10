/*
 * Holds the display rectangle, view dimensions and background colour an IView exposes, defaulting
 * to new empty DRects and white, and answers SnapCoords without snapping.
 */
using DView.Drawing;
using DView.Helper;
using System;
using System.Collections.Generic;

namespace DView.View
{
    public class SubView : IView
    {
        public DRect DisplayRect { get; set; } = new DRect();
        public DRect ViewDimensions { get; set; } = new DRect();
        public DColor BackgroundColor { get; set; } = DColors.White;
        public event EventHandler ViewChanged;
        public void Add(IViewObject displayObject)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public void RefreshView()
        {
            throw new NotImplementedException();
        }

        public void Replace(IViewObject existingObj, IViewObject newObj)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns the coordinates unchanged with an empty line list and both snap flags false, so
        /// a caller drawing snap lines from this result draws nothing.
        /// </summary>
        public SnapResult SnapCoords(RelativeCords coords)
        {
            return new SnapResult { SnappedCoords = coords, ActiveLines = new System.Collections.Generic.List<SnapLine>(), SnappedX = false, SnappedY = false };
        }
    }
}
