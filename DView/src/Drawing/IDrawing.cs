/*
 * Declares a drawing surface whose methods take this namespace's points, rectangles, colors,
 * paints, fonts, paths and bitmaps. It also exposes default paints and fonts, a zoom and a text
 * scale factor.
 */
namespace DView.Drawing;

public interface IDrawing
{
    DColor DefaultPathColor { get; }

    DPaint DefaultPathStroke { get; }

    DPaint BorderPaint { get; }

    DFont DefaultTextFont { get; }

    DFont SectionTextFont { get; }

    float Zoom { get; }

    float TextScaleFactor { get; }

    void Save();

    void Restore();

    void ClipRect(DRect rect);

    void Clear(DColor color);

    void DrawCircle(DPoint _point, float _radius, DColor _color);

    void DrawCircle(DPoint _point, float _radius, DPaint _paint);

    void DrawRect(DRect _rect, DColor _color);

    void DrawRect(DRect _rect, DPaint _paint);

    void DrawText(string _text, DPoint p, DFont _font);

    void DrawTextInRectangleTruncated(string _text, DRect _rectangle, DFont _font);

    /// <summary>
    /// Returns a rectangle, whereas MeasureText passes its bounds back through an out parameter.
    /// </summary>
    DRect DrawTextWithMeassure(string _text, DPoint p, DFont _font);

    void DrawPath(DPath _path, DPaint _paint, bool _close);

    void DrawLine(DPoint point1, DPoint point2, DPaint paint);

    /// <summary>
    /// The paint argument is optional and defaults to null.
    /// </summary>
    void DrawBitmap(DBitmap _bitmap, DRect _rect, DColor _color, DPaint? _paint = null);

    void DrawRoundRect(float x, float y, float w, float h, float rx, float ry, DPaint paint);

    void DrawRoundRect(DRect rect, float radius, DPaint paint);

    void DrawRoundRect(DRect rect, float radiusTopLeft, float radiusTopRight, float radiusBottomRight, float radiusBottomLeft, DPaint paint);

    void MeasureText(string _text, DFont _font, out DRect _bounds);

    DPaint GetCircleStroke(DColor color, float strokeWidth);
}
