/*
 * Supplies DView's caller side in memory. RecordingDrawing logs clears, rectangles, texts and
 * lines as strings that the tests compare. RectObject keeps a square in 0..1 display fractions,
 * logs each mouse event it receives, and on Drag moves itself through the view's SnapCoords.
 * RectHitDetector collects the screen rectangles passed through RenderHitRegion and answers hit
 * tests from them, with the last one added winning.
 */
using DView;
using DView.Drawing;
using DView.View;

namespace Tests.Views;

/// <summary>
/// The caller's part for DView in the tests: a surface that records what it is asked to draw,
/// rectangle objects that record their events, and a hit detector over their rectangles.
/// </summary>
internal class RecordingDrawing : IDrawing
{
    /// <summary>
    /// Only Clear, DrawRect, the two text draws and DrawLine add entries; every other draw does
    /// nothing, so tests see only those calls.
    /// </summary>
    public List<string> Calls { get; } = new();
    public DColor DefaultPathColor => DColors.Black;
    public DPaint DefaultPathStroke => new();
    public DPaint BorderPaint => new();
    public DFont DefaultTextFont => new();
    public DFont SectionTextFont => new();
    public float Zoom => 1;
    public float TextScaleFactor => 1;
    public void Save() { }
    public void Restore() { }
    public void ClipRect(DRect rect) { }
    public void Clear(DColor color) => Calls.Add("Clear " + color);
    public void DrawCircle(DPoint _point, float _radius, DColor _color) { }
    public void DrawCircle(DPoint _point, float _radius, DPaint _paint) { }
    public void DrawRect(DRect _rect, DColor _color) => Calls.Add("Rect " + _rect);
    /// <summary>
    /// This overload appends the paint style, which is how ViewTests tells the stroked border apart
    /// from the color-only overload's entry.
    /// </summary>
    public void DrawRect(DRect _rect, DPaint _paint) => Calls.Add($"Rect {_rect} {_paint.Style}");
    public void DrawText(string _text, DPoint p, DFont _font) => Calls.Add("Text " + _text);
    /// <summary>
    /// Both text draws log the same string, so a test cannot tell truncated text from plain text.
    /// </summary>
    public void DrawTextInRectangleTruncated(string _text, DRect _rectangle, DFont _font) => Calls.Add("Text " + _text);
    public DRect DrawTextWithMeassure(string _text, DPoint p, DFont _font) => DRect.Empty;
    public void DrawPath(DPath _path, DPaint _paint, bool _close) { }
    /// <summary>
    /// Logs both end points; tests count grid and snap lines by the Line prefix.
    /// </summary>
    public void DrawLine(DPoint point1, DPoint point2, DPaint paint) => Calls.Add($"Line {point1} {point2}");
    public void DrawBitmap(DBitmap _bitmap, DRect _rect, DColor _color, DPaint? _paint = null) { }
    public void DrawRoundRect(float x, float y, float w, float h, float rx, float ry, DPaint paint) { }
    public void DrawRoundRect(DRect rect, float radius, DPaint paint) { }
    public void DrawRoundRect(DRect rect, float radiusTopLeft, float radiusTopRight, float radiusBottomRight, float radiusBottomLeft, DPaint paint) { }
    public void MeasureText(string _text, DFont _font, out DRect _bounds) => _bounds = DRect.Empty;
    public DPaint GetCircleStroke(DColor color, float strokeWidth) => new();
}

internal class RectObject : IViewObject
{
    public string Name { get; }
    /// <summary>
    /// Position in fractions of DisplayRect, 0..1 on each axis.
    /// </summary>
    public RelativeRect Rect { get; } = new();
    public List<string> Events { get; } = new();
    public string DrawStyle { get; set; } = "Editmode";
    public List<IViewObject> SubOjects { get; set; } = new();

    /// <summary>
    /// The single size sets both width and height in display fractions, so on a 1000 by 500 display
    /// the square shows as a 2:1 rectangle.
    /// </summary>
    public RectObject(string _name, float _left, float _top, float _size)
    {
        Name = _name;
        Rect.Left = _left;
        Rect.Top = _top;
        Rect.Right = _left + _size;
        Rect.Bottom = _top + _size;
    }

    /// <summary>
    /// Maps the fractions onto DisplayRect: A (0.1, 0.1, size 0.2) on a 0,0,1000,500 display gives
    /// 100,50 to 300,150.
    /// </summary>
    public DRect ScreenRect(IView _view)
    {
        DRect d = _view.DisplayRect;
        return new DRect(d.Left + Rect.Left * d.Width, d.Top + Rect.Top * d.Height, d.Left + Rect.Right * d.Width, d.Top + Rect.Bottom * d.Height);
    }

    public IRenderer GetRenderer() => new Renderer(this);
    public void Enter(MouseEventInfo info, IView view) => Events.Add("Enter");
    public void Leave(MouseEventInfo info, IView view) => Events.Add("Leave");
    public void Hover(MouseEventInfo info, IView view) => Events.Add("Hover");
    public void Select(MouseEventInfo info, IView view) => Events.Add("Select");
    public void Drop(MouseEventInfo info, IView view) => Events.Add("Drop");
    public void Click(MouseEventInfo info, IView view) => Events.Add("Click");
    public void DoubleClick(MouseEventInfo info, IView view) => Events.Add("DoubleClick");
    public void OutsideClick(MouseEventInfo info, IView view) => Events.Add("OutsideClick");

    /// <summary>
    /// Moves the top left corner by the mouse's way, snapped by the view.
    /// </summary>
    public void Drag(MouseEventInfo dragFrom, MouseEventInfo dragTo, IView view)
    {
        Events.Add("Drag");
        // Taken before Left changes; the width serves for both sides because the object is square.
        float size = Rect.Right - Rect.Left;
        // The mouse's pixel movement is divided by the display size to get fractions and added to
        // the top left. For example, 397 px on a 1000 px display adds 0.397 to Left before the
        // view's SnapCoords adjusts the point.
        SnapResult snap = view.SnapCoords(new RelativeCords(Rect.Left + (dragTo.MousePoint.X - dragFrom.MousePoint.X) / view.DisplayRect.Width,
            Rect.Top + (dragTo.MousePoint.Y - dragFrom.MousePoint.Y) / view.DisplayRect.Height));
        Rect.Left = snap.SnappedCoords.X;
        Rect.Top = snap.SnappedCoords.Y;
        // Right and Bottom follow the snapped top left, so snapping moves the object without
        // resizing it.
        Rect.Right = Rect.Left + size;
        Rect.Bottom = Rect.Top + size;
    }

    /// <summary>
    /// Offers the top-left and bottom-right corners as snap edges, so B contributes 0.5,0.4 and
    /// 0.7,0.6.
    /// </summary>
    public void AddSnapEdges(SnapLineGuide snapGuide, DRect displayRect) =>
        snapGuide.AddObjectEdges(new List<RelativeCords> { Rect.TopLeft, Rect.BottomRight }, 0, displayRect);

    public void AddOwnSnapEdges(SnapLineGuide snapGuide, DRect displayRect) { }

    private class Renderer(RectObject _object) : IRenderer
    {
        public IView Render(IDrawing drawing, IView view)
        {
            // Draws only the name at the display's top left, which appears as one Text entry per
            // object in draw order.
            drawing.DrawText(_object.Name, view.DisplayRect.TopLeft, null);
            return view;
        }
    }
}

/// <summary>
/// The background of a section: DesignView knows it by this type name.
/// </summary>
internal class AnsichtObject(string _name) : RectObject(_name, 0, 0, 1);

internal class RectHitDetector : IHitRegionDetector
{
    /// <summary>
    /// Regions kept in render order; later entries lie on top.
    /// </summary>
    private readonly List<(IViewObject Object, DRect Rect)> m_regions = new();

    /// <summary>
    /// Ignores the dimensions and forgets all regions.
    /// </summary>
    public void Reset(DRect dimensions) => m_regions.Clear();

    /// <summary>
    /// The last region containing the point wins. With no match, LastOrDefault yields the default
    /// tuple, whose Object is null. Points on an edge count as inside, as DRect.Contains includes
    /// edges.
    /// </summary>
    public IViewObject GetHitObject(DPoint point) => m_regions.LastOrDefault(r => r.Rect.Contains(point)).Object;

    /// <summary>
    /// Casts to RectObject, so only RectObject and its subclasses can be rendered through this
    /// detector.
    /// </summary>
    public void RenderHitRegion(IViewObject displayObject, IRenderer renderer, IView view) =>
        m_regions.Add((displayObject, ((RectObject)displayObject).ScreenRect(view)));
}
