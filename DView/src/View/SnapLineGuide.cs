using DView.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DView.View
{
    /// <summary>
    /// Position is relative to the display rectangle, from 0 to 1.
    /// </summary>
    public struct SnapLine
    {
        public float Position { get; set; }
        public bool IsHorizontal { get; set; }
    }

    public struct SnapResult
    {
        public RelativeCords SnappedCoords { get; set; }
        public List<SnapLine> ActiveLines { get; set; }
        public bool SnappedX { get; set; }
        public bool SnappedY { get; set; }
    }

    public class SnapLineGuide
    {
        private readonly List<float> horizontalLines = new();
        private readonly List<float> verticalLines = new();

        /// <summary>
        /// Relative units. With a 1000 px wide display this is 8 px.
        /// </summary>
        public float SnapThreshold { get; set; } = 0.008f;
        public List<SnapLine> ActiveSnapLines { get; private set; } = new();

        /// <summary>
        /// Adds grid lines on both axes. Calling it again adds the lines a second time. The 1.0001
        /// bound keeps the last line at 1 despite float drift: with a step of 0.02 that gives 51
        /// lines. Rounding to 4 places removes the drift that accumulates from repeated float
        /// addition.
        /// </summary>
        public void PopulateGrid(float step = 0.02f)
        {
            for (float v = 0; v <= 1.0001f; v += step)
            {
                var val = (float)Math.Round(v, 4);
                verticalLines.Add(val);
                horizontalLines.Add(val);
            }
        }

        public void Clear()
        {
            horizontalLines.Clear();
            verticalLines.Clear();
            ActiveSnapLines.Clear();
        }

        /// <summary>
        /// Adds snap lines from an existing object's coordinates.
        /// For a single point: snaps to the point itself and, if a size is given,
        /// to the point ± that size in relative units.
        /// For several points: snaps to each vertex and to the centre of their bounding box.
        /// </summary>
        public void AddObjectEdges(List<RelativeCords> coords,
                                     float imgSize,
                                     DRect displayRect)
        {
            if (coords == null || coords.Count == 0) return;

            if (coords.Count == 1)
            {
                var c = coords[0];
                // Snap lines at the entity position
                verticalLines.Add(c.X);
                horizontalLines.Add(c.Y);

                // Also snap at position ± size in relative units
                if (imgSize > 0 && displayRect.Width > 0)
                {
                    verticalLines.Add(c.X - imgSize);
                    verticalLines.Add(c.X + imgSize);
                    float imgH = imgSize;
                    if (displayRect.Height > 0)
                        imgH = imgSize * displayRect.Width / displayRect.Height;
                    horizontalLines.Add(c.Y - imgH);
                    horizontalLines.Add(c.Y + imgH);
                }
            }
            else
            {
                // Snap lines at each vertex
                foreach (var c in coords)
                {
                    verticalLines.Add(c.X);
                    horizontalLines.Add(c.Y);
                }

                // Snap lines at the centre of the bounding box
                float minX = coords.Min(c => c.X);
                float maxX = coords.Max(c => c.X);
                float minY = coords.Min(c => c.Y);
                float maxY = coords.Max(c => c.Y);

                float midX = (minX + maxX) / 2;
                float midY = (minY + maxY) / 2;
                verticalLines.Add(midX);
                horizontalLines.Add(midY);
            }
        }

        /// <summary>
        /// Snaps a set of proposed coordinates against the registered snap lines.
        /// Returns the snapped coordinates and active snap lines for drawing.
        /// </summary>
        public SnapResult Snap(RelativeCords coords)
        {
            var result = new SnapResult
            {
                SnappedCoords = new RelativeCords { X = coords.X, Y = coords.Y },
                ActiveLines = new List<SnapLine>(),
                SnappedX = false,
                SnappedY = false
            };

            // Find best vertical snap (X)
            float bestX = float.MaxValue;
            float snappedX = coords.X;
            foreach (var v in verticalLines)
            {
                float dist = Math.Abs(coords.X - v);
                if (dist < SnapThreshold && dist < bestX)
                {
                    bestX = dist;
                    snappedX = v;
                }
            }
            if (bestX < float.MaxValue)
            {
                result.SnappedCoords.X = snappedX;
                result.SnappedX = true;
                result.ActiveLines.Add(new SnapLine { Position = snappedX, IsHorizontal = false });
            }

            // Find best horizontal snap (Y)
            float bestY = float.MaxValue;
            float snappedY = coords.Y;
            foreach (var h in horizontalLines)
            {
                float dist = Math.Abs(coords.Y - h);
                if (dist < SnapThreshold && dist < bestY)
                {
                    bestY = dist;
                    snappedY = h;
                }
            }
            if (bestY < float.MaxValue)
            {
                result.SnappedCoords.Y = snappedY;
                result.SnappedY = true;
                result.ActiveLines.Add(new SnapLine { Position = snappedY, IsHorizontal = true });
            }

            // Store all active lines for drawing
            ActiveSnapLines = result.ActiveLines;

            return result;
        }

        /// <summary>
        /// Draws guide lines at all currently active snap positions.
        /// </summary>
        public void DrawSnapLines(IDrawing drawing, DRect displayRect)
        {
            if (ActiveSnapLines == null || ActiveSnapLines.Count == 0) return;

            var paint = new DPaint
            {
                Color = new DColor(255, 50, 50, 180),
                Style = DPaintStyle.Stroke,
                StrokeWidth = 1,
                PathEffect = new DPathEffect { Intervals = new float[] { 6f, 4f }, Phase = 0 }

            };

            foreach (var line in ActiveSnapLines)
            {
                if (line.IsHorizontal)
                {
                    float y = displayRect.Top + line.Position * displayRect.Height;
                    drawing.DrawLine(new DPoint(displayRect.Left, y), new DPoint(displayRect.Right, y), paint);
                }
                else
                {
                    float x = displayRect.Left + line.Position * displayRect.Width;
                    drawing.DrawLine(new DPoint(x, displayRect.Top), new DPoint(x, displayRect.Bottom), paint);
                }
            }
        }

        /// <summary>
        /// Draws all grid lines (faint) across the entire view for alignment reference.
        /// </summary>
        public static void DrawGrid(IDrawing drawing, DRect displayRect, float step = 0.02f)
        {
            var paint = new DPaint
            {
                Color = new DColor(100, 100, 100, 60),
                Style = DPaintStyle.Stroke,
                StrokeWidth = 0.5f
            }

            ;

            for (float v = 0; v <= 1.0001f; v += step)
            {
                var val = (float)Math.Round(v, 4);
                float x = displayRect.Left + val * displayRect.Width;
                drawing.DrawLine(new DPoint(x, displayRect.Top),
                                new DPoint(x, displayRect.Bottom), paint);
                float y = displayRect.Top + val * displayRect.Height;
                drawing.DrawLine(new DPoint(displayRect.Left, y),
                                new DPoint(displayRect.Right, y), paint);
            }
        }
    }


}
