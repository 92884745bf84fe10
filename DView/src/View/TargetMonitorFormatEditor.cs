/*
 * Letterboxes the screen to a chosen aspect ratio. AdjustScreen finds the largest centred
 * rectangle of Format's ratio, insets it by a small margin, stores it in FormatRect and returns
 * the part above a scaled status bar. DrawOverlay reads that stored FormatRect to shade the area
 * around it, frame it, draw the status bar and label the format. AdjustScreen has to run first,
 * and when it returns the screen unchanged, FormatRect is empty and DrawOverlay draws nothing.
 */
using DView.Drawing;
using System;
using System.Linq;

namespace DView.View
{
    public class TargetMonitorFormatEditor
    {
        public TargetMonitorFormat Format { get; set; } = TargetMonitorFormat.None;

        /// <summary>
        /// Given in screen units at full height and scaled down in proportion to the format height.
        /// </summary>
        public float StatusBarHeight { get; set; } = 36f;

        public DRect FormatRect { get; private set; } = DRect.Empty;

        /// <summary>
        /// When set, it receives the status-bar rectangle in place of the default bar and text. The
        /// format label is still drawn.
        /// </summary>
        public Action<IDrawing, DRect> DrawStatusBarOverride { get; set; }

        public DRect AdjustScreen(DRect screen, DRect viewDimensions, bool forceNoStretch)
        {
            var ratio = TargetMonitorFormatHelper.GetAspectRatio(Format);
            // No ratio (None) or stretching allowed leaves the screen as it is and clears
            // FormatRect.
            if (ratio <= 0f || !forceNoStretch)
            {
                FormatRect = DRect.Empty;
                return screen;
            }

            var statusBarH = StatusBarHeight;
            var vw = screen.Width;
            var vh = screen.Height;
            float formatW, formatH;
            // A wider screen is bounded by its height, a taller one by its width. For example,
            // 1920x1080 with Ratio4_3 gives 1.78 > 1.33, so formatH = 1080 and formatW = 1440,
            // centred from x 240 to 1680.
            if (vw / vh > ratio)
            {
                formatH = vh;
                formatW = formatH * ratio;
            }
            else
            {
                formatW = vw;
                formatH = formatW / ratio;
            }

            var cx = screen.Left + vw / 2f;
            var cy = screen.Top + vh / 2f;
            var formatRect = new DRect(cx - formatW / 2f, cy - formatH / 2f,
                                          cx + formatW / 2f, cy + formatH / 2f);

            // One percent of the shorter side, applied on all four sides. In the example that is
            // 10.8, giving 250.8 to 1669.2 by 10.8 to 1069.2.
            var marginX = Math.Min(formatW, formatH) * 0.01f;
            formatRect = new DRect(
                formatRect.Left + marginX,
                formatRect.Top + marginX,
                formatRect.Right - marginX,
                formatRect.Bottom - marginX);

            FormatRect = formatRect;

            // Uses the pre-margin format height. In the example 36 * 1080 / 1080 = 36, so the
            // returned area ends at 1069.2 - 36 = 1033.2.
            var scaledStatusBarH = statusBarH * (formatH / vh);
            var displayBottom = formatRect.Bottom - scaledStatusBarH;

            return new DRect(formatRect.Left, formatRect.Top, formatRect.Right, displayBottom);
        }

        public void DrawOverlay(IDrawing drawing, DRect viewDimensions)
        {
            if (FormatRect == null || FormatRect.IsEmpty || drawing == null)
                return;

            var formatRect = FormatRect;
            var vdim = viewDimensions;

            var overlayColor = new DColor(180, 180, 180, 255);
            var overlayPaint = new DPaint { Color = overlayColor, Style = DPaintStyle.Fill };

            // The top and bottom bands span the full width, while the left and right bands cover
            // only the height of the format, so the corners are filled once.
            if (formatRect.Top > vdim.Top)
                drawing.DrawRect(new DRect(vdim.Left, vdim.Top, vdim.Right, formatRect.Top), overlayPaint);
            if (formatRect.Bottom < vdim.Bottom)
                drawing.DrawRect(new DRect(vdim.Left, formatRect.Bottom, vdim.Right, vdim.Bottom), overlayPaint);
            if (formatRect.Left > vdim.Left)
                drawing.DrawRect(new DRect(vdim.Left, formatRect.Top, formatRect.Left, formatRect.Bottom), overlayPaint);
            if (formatRect.Right < vdim.Right)
                drawing.DrawRect(new DRect(formatRect.Right, formatRect.Top, vdim.Right, formatRect.Bottom), overlayPaint);

            var frameColor = new DColor(0, 120, 215, 200);
            var framePaint = new DPaint { Color = frameColor, Style = DPaintStyle.Stroke, StrokeWidth = 2f };
            drawing.DrawRect(formatRect, framePaint);

            // Here the scale uses the inset frame height over viewDimensions. For the example on a
            // 1080-high view that gives 36 * 1058.4 / 1080, about 35.3.
            var scaledStatusBarH = StatusBarHeight * (formatRect.Height / vdim.Height);
            var statusBarRect = new DRect(
                formatRect.Left,
                formatRect.Bottom - scaledStatusBarH,
                formatRect.Right,
                formatRect.Bottom);

            if (DrawStatusBarOverride != null)
            {
                DrawStatusBarOverride(drawing, statusBarRect);
            }
            else
            {
                var barBgColor = new DColor(27, 24, 24, 200);
                var barBgPaint = new DPaint { Color = barBgColor, Style = DPaintStyle.Fill };
                drawing.DrawRect(statusBarRect, barBgPaint);

                // The text is 45% of the bar height, but never smaller than 8.
                var textFont = new DFont
                {
                    Color = new DColor(255, 255, 255, 150),
                    Name = "Segoe UI",
                    Size = Math.Max(8f, scaledStatusBarH * 0.45f),
                    TextAlign = DTextAlign.Left,
                    VerticalAlign = DVerticalAlign.Center
                };
                var textPadding = 6f;
                drawing.DrawTextInRectangleTruncated("Statusleiste", new DRect(statusBarRect.Left + textPadding, statusBarRect.Top, statusBarRect.Right, statusBarRect.Bottom), textFont);
            }

            var formatName = TargetMonitorFormatHelper.GetDisplayName(Format);
            var formatFont = new DFont
            {
                Color = new DColor(0, 120, 215, 200),
                Name = "Segoe UI",
                Size = 14f,
                TextAlign = DTextAlign.Left,
                VerticalAlign = DVerticalAlign.Normal
            };
            // The format name, such as "16:9", sits just inside the top-left corner of the frame.
            drawing.DrawText(formatName, new DPoint(formatRect.Left + 6, formatRect.Top + 4), formatFont);
        }
    }
}
