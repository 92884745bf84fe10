/*
 * Sets up a DesignView in edit mode over a 1000 by 500 display and adds two RectObjects. It then
 * replays mouse input, printing draws, object callbacks and where A snaps: a hover and drag of A
 * toward B, and a click on empty space. Last it switches the target format to 4:3 and redraws.
 * RectObject keeps its rectangle as fractions of the view's DisplayRect and turns them into pixels
 * in ScreenRect. RectRenderer and RectHitDetector both use ScreenRect, so drawing and hit testing
 * agree. ConsoleDrawing only prints.
 */
using DView;
using DView.Drawing;
using DView.View;

namespace DViewExample;

/// <summary>
/// Does the caller's part for DView: a drawing surface that prints, rectangle objects with
/// renderers and snap edges, a hit detector, and a DesignView worked with the mouse in edit mode.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        var hits = new RectHitDetector();
        var view = new DesignView(hits, new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false);
        // With a DisplayRect of 0,0,1000,500, A's fractions 0.10 to 0.30 become pixels 100 to 300
        // across and 50 to 150 down.
        view.Initialize(new DRect(0, 0, 1000, 500), true);
        // The arguments are left, top, right and bottom as fractions of the display rectangle.
        var a = new RectObject("A", 0.10f, 0.10f, 0.30f, 0.30f);
        var b = new RectObject("B", 0.50f, 0.40f, 0.70f, 0.60f);
        view.Add(a);
        view.Add(b);
        // A null selection, or one that is not a RectObject, prints "keines".
        view.ObjectSelected += (s, o) => Console.WriteLine("ObjectSelected: " + ((o as RectObject)?.Name ?? "keines"));
        var drawing = new ConsoleDrawing();
        Console.WriteLine("DisplayRect " + view.DisplayRect);
        view.DrawView(drawing, true);

        DateTime time = DateTime.Now;
        // Each call moves the shared time on by one second, so no two events share a timestamp.
        MouseEventInfo Mouse(float x, float y, bool pressed) => new() { MousePoint = new DPoint(x, y), LeftButtonPressed = pressed, IsInEditMode = true, MouseTime = time = time.AddSeconds(1) };

        Console.WriteLine("-- A drücken und an die linke und untere Kante von B ziehen");
        // 150,100 lies inside A's screen rectangle, 100..300 by 50..150, so the hit detector
        // reports A there.
        view.MouseMove(Mouse(150, 100, false));
        view.MouseDown(Mouse(150, 100, true));
        view.MouseMove(Mouse(300, 150, true));
        // Summed from the press, the mouse moved 397 by 248 pixels, which is 0.397 and 0.496 of
        // the display. That puts A's corner near (0.497, 0.596), just short of B's left edge 0.50
        // and bottom edge 0.60, which B offers as snap edges.
        view.MouseMove(Mouse(547, 348, true));
        Console.WriteLine($"A steht bei ({a.Rect.Left:0.000}, {a.Rect.Top:0.000})");
        view.DrawView(drawing, true);
        view.MouseUp(Mouse(547, 348, false));
        Console.WriteLine("-- Klick daneben");
        // 950,480 lies in neither rectangle (B spans 500..700 by 200..300), so the press hits no
        // object.
        view.MouseMove(Mouse(950, 480, false));
        view.MouseDown(Mouse(950, 480, true));
        view.MouseUp(Mouse(950, 480, false));

        Console.WriteLine("-- Zielformat 4:3");
        // ScreenRect reads DisplayRect on every call, so after the format change the same
        // fractions are mapped onto the new rectangle.
        view.SetTargetMonitorFormat(TargetMonitorFormat.Ratio4_3);
        Console.WriteLine("DisplayRect " + view.DisplayRect);
        view.DrawView(drawing, true);
    }
}

/// <summary>
/// A rectangle in units relative to the view's display rectangle.
/// </summary>
internal class RectObject : IViewObject
{
    public string Name { get; }
    public RelativeRect Rect { get; } = new();
    public string DrawStyle => "Editmode";
    public List<IViewObject> SubOjects { get; set; } = new();

    public RectObject(string _name, float _left, float _top, float _right, float _bottom)
    {
        Name = _name;
        Rect.Left = _left;
        Rect.Top = _top;
        Rect.Right = _right;
        Rect.Bottom = _bottom;
    }

    /// <summary>
    /// Scales each fraction by the display size and adds the display's left and top. For example, B
    /// on 0,0,1000,500 gives 500,200,700,300.
    /// </summary>
    public DRect ScreenRect(IView _view)
    {
        DRect d = _view.DisplayRect;
        return new DRect(d.Left + Rect.Left * d.Width, d.Top + Rect.Top * d.Height, d.Left + Rect.Right * d.Width, d.Top + Rect.Bottom * d.Height);
    }

    public IRenderer GetRenderer() => new RectRenderer(this);

    public void Enter(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": Enter");
    public void Leave(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": Leave");
    public void Hover(MouseEventInfo info, IView view) { }
    public void Select(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": Select");
    public void Drop(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": Drop");
    public void Click(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": Click");
    public void DoubleClick(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": DoubleClick");
    public void OutsideClick(MouseEventInfo info, IView view) => Console.WriteLine(Name + ": OutsideClick");

    /// <summary>
    /// Moves by the mouse's way and lets the view snap the top left corner.
    /// </summary>
    public void Drag(MouseEventInfo dragFrom, MouseEventInfo dragTo, IView view)
    {
        // Width and height are saved so the object keeps its size once its corner is snapped.
        float width = Rect.Right - Rect.Left, height = Rect.Bottom - Rect.Top;
        // A pixel delta divided by the display size gives the relative delta: 100 pixels across a
        // 1000 wide display is 0.1.
        var moved = new RelativeCords(Rect.Left + (dragTo.MousePoint.X - dragFrom.MousePoint.X) / view.DisplayRect.Width,
            Rect.Top + (dragTo.MousePoint.Y - dragFrom.MousePoint.Y) / view.DisplayRect.Height);
        // Only the top left corner is snapped; right and bottom are rebuilt from the saved size.
        SnapResult snap = view.SnapCoords(moved);
        Rect.Left = snap.SnappedCoords.X;
        Rect.Top = snap.SnappedCoords.Y;
        Rect.Right = Rect.Left + width;
        Rect.Bottom = Rect.Top + height;
        Console.WriteLine($"{Name}: Drag nach ({Rect.Left:0.000}, {Rect.Top:0.000}), eingerastet X {snap.SnappedX}, Y {snap.SnappedY}");
    }

    /// <summary>
    /// The two corners carry all four edge coordinates: left and top, right and bottom.
    /// </summary>
    public void AddSnapEdges(SnapLineGuide snapGuide, DRect displayRect) =>
        snapGuide.AddObjectEdges(new List<RelativeCords> { Rect.TopLeft, Rect.BottomRight }, 0, displayRect);

    public void AddOwnSnapEdges(SnapLineGuide snapGuide, DRect displayRect) { }
}

internal class RectRenderer : IRenderer
{
    private readonly RectObject m_object;

    public RectRenderer(RectObject _object) => m_object = _object;

    public IView Render(IDrawing drawing, IView view)
    {
        drawing.DrawRect(m_object.ScreenRect(view), DColors.DarkBlue);
        return view;
    }
}

/// <summary>
/// Hit regions are the objects' screen rectangles; the last drawn wins.
/// </summary>
internal class RectHitDetector : IHitRegionDetector
{
    /// <summary>
    /// Filled in drawing order, so the last match is the object drawn last.
    /// </summary>
    private readonly List<(IViewObject Object, DRect Rect)> m_regions = new();

    /// <summary>
    /// Reset drops all regions, so every render pass rebuilds them.
    /// </summary>
    public void Reset(DRect dimensions) => m_regions.Clear();

    /// <summary>
    /// When no region contains the point, LastOrDefault gives a default tuple whose Object is null.
    /// </summary>
    public IViewObject GetHitObject(DPoint point) => m_regions.LastOrDefault(r => r.Rect.Contains(point)).Object;

    /// <summary>
    /// Uses the same ScreenRect as the renderer, and the cast requires every object rendered here
    /// to be a RectObject.
    /// </summary>
    public void RenderHitRegion(IViewObject displayObject, IRenderer renderer, IView view) =>
        m_regions.Add((displayObject, ((RectObject)displayObject).ScreenRect(view)));
}

/// <summary>
/// Prints what it is asked to draw.
/// </summary>
internal class ConsoleDrawing : IDrawing
{
    public DColor DefaultPathColor => DColors.Black;
    public DPaint DefaultPathStroke => new() { Color = DColors.Black };
    public DPaint BorderPaint => new() { Color = DColors.Black };
    public DFont DefaultTextFont => new() { Size = 12 };
    public DFont SectionTextFont => new() { Size = 12 };
    public float Zoom => 1;
    public float TextScaleFactor => 1;

    private static void Print(string _text) => Console.WriteLine("  zeichne " + _text);

    /// <summary>
    /// Save, Restore and ClipRect do nothing, so any clipping the view asks for has no effect.
    /// </summary>
    public void Save() { }
    public void Restore() { }
    public void ClipRect(DRect rect) { }
    public void Clear(DColor color) => Print("Clear " + color);
    public void DrawCircle(DPoint _point, float _radius, DColor _color) => Print($"Circle {_point} r {_radius}");
    public void DrawCircle(DPoint _point, float _radius, DPaint _paint) => Print($"Circle {_point} r {_radius}");
    public void DrawRect(DRect _rect, DColor _color) => Print($"Rect {_rect} {_color}");
    public void DrawRect(DRect _rect, DPaint _paint) => Print($"Rect {_rect} {_paint.Color} {_paint.Style}");
    public void DrawText(string _text, DPoint p, DFont _font) => Print($"Text \"{_text}\" {p}");
    public void DrawTextInRectangleTruncated(string _text, DRect _rectangle, DFont _font) => Print($"Text \"{_text}\" in {_rectangle}");
    /// <summary>
    /// No measuring is done: the result is a zero-size rectangle at p.
    /// </summary>
    public DRect DrawTextWithMeassure(string _text, DPoint p, DFont _font) { DrawText(_text, p, _font); return new DRect(p.X, p.Y, p.X, p.Y); }
    public void DrawPath(DPath _path, DPaint _paint, bool _close) => Print("Path");
    public void DrawLine(DPoint point1, DPoint point2, DPaint paint) => Print($"Line {point1} - {point2}");
    public void DrawBitmap(DBitmap _bitmap, DRect _rect, DColor _color, DPaint? _paint = null) => Print($"Bitmap {_rect}");
    public void DrawRoundRect(float x, float y, float w, float h, float rx, float ry, DPaint paint) => Print("RoundRect");
    public void DrawRoundRect(DRect rect, float radius, DPaint paint) => Print($"RoundRect {rect}");
    public void DrawRoundRect(DRect rect, float radiusTopLeft, float radiusTopRight, float radiusBottomRight, float radiusBottomLeft, DPaint paint) => Print($"RoundRect {rect}");
    /// <summary>
    /// A rough measure of 7 pixels per character and 12 high, so "Hallo" gives 35 by 12.
    /// </summary>
    public void MeasureText(string _text, DFont _font, out DRect _bounds) => _bounds = new DRect(0, 0, _text.Length * 7, 12);
    public DPaint GetCircleStroke(DColor color, float strokeWidth) => new() { Color = color, StrokeWidth = strokeWidth };
}
