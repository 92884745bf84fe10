/*
 * Drives mouse input two ways: straight into ObjectStateManager and RunModeStateManager, and
 * through EditorView and DesignView built on a RectHitDetector. The tests check the order in which
 * events reach objects and handlers, where a dragged object lands after edge and grid snapping,
 * and how a target monitor format narrows the display. Every mouse event comes from the Mouse
 * helper, which stamps it with a shared clock, so the gaps between calls decide what falls inside
 * the 300 ms double-click window. The view tests share two squares, A and B, which Prepare lays
 * into a 1000 by 500 view and draws once before any input.
 */
using DView.Drawing;
using DView.View;

namespace Tests.Views;

/// <summary>
/// D2 and D3: the mouse through the state managers into the views and their objects.
/// </summary>
public class InteractionTests
{
    /// <summary>
    /// Shared clock for Mouse; only the gaps between its stamps matter, never its starting value.
    /// </summary>
    private DateTime m_time = new(2026, 1, 1);
    /// <summary>
    /// With the display filling the 1000 by 500 view, A spans 100..300 by 50..150 pixels, so the
    /// point (150, 100) hits it.
    /// </summary>
    private readonly RectObject m_a = new("A", 0.1f, 0.1f, 0.2f);
    /// <summary>
    /// B spans 500..700 by 200..300 pixels. Its left edge 0.5 and bottom edge 0.6 are what the drag
    /// tests snap to, and (950, 450) lies outside both squares.
    /// </summary>
    private readonly RectObject m_b = new("B", 0.5f, 0.4f, 0.2f);

    /// <summary>
    /// Each call advances m_time before stamping, by 1000 ms unless told otherwise, so consecutive
    /// events are a second apart and only calls given a shorter gap can form a double click.
    /// </summary>
    private MouseEventInfo Mouse(float x, float y, bool edit = true, int milliseconds = 1000) =>
        new() { MousePoint = new DPoint(x, y), IsInEditMode = edit, MouseTime = m_time = m_time.AddMilliseconds(milliseconds) };

    /// <summary>
    /// A is added before B, which matters because RectHitDetector lets the later region win where
    /// regions overlap. The single draw is done before any mouse input.
    /// </summary>
    private T Prepare<T>(T view) where T : InteractiveView
    {
        view.Initialize(new DRect(0, 0, 1000, 500), true);
        view.Add(m_a);
        view.Add(m_b);
        view.DrawView(new RecordingDrawing(), true);
        return view;
    }

    [Fact]
    public void ObjectStateManagerRaisesClicksDoubleClicksDragsAndOutsideClicks()
    {
        // 300 ms is the double-click window; the clicks below come 100 ms apart.
        var manager = new ObjectStateManager(TimeSpan.FromMilliseconds(300));
        var seen = new List<string>();
        var drags = new List<(float from, float to)>();
        manager.OnEnter += (s, e) => seen.Add("Enter");
        manager.OnLeave += (s, e) => seen.Add("Leave");
        manager.OnHover += (s, e) => seen.Add("Hover");
        manager.OnSelect += (s, e) => seen.Add("Select");
        manager.OnClick += (s, e) => seen.Add("Click");
        manager.OnDoubleClick += (s, e) => seen.Add("DoubleClick");
        manager.OnDrag += (s, e) => { seen.Add("Drag"); drags.Add((e.MouseDrag.MousePoint.X, e.MouseStop.MousePoint.X)); };
        manager.OnDrop += (s, e) => seen.Add("Drop " + e.MouseDrag.MousePoint.X);
        manager.OnOutsideClick += (s, e) => seen.Add("OutsideClick");

        // The first move onto A raises Enter and Hover, the second only Hover.
        manager.MouseMove(Mouse(1, 0), m_a);
        manager.MouseMove(Mouse(2, 0), m_a);
        // The press raises Select, and the release 100 ms later raises Click.
        manager.MouseDown(Mouse(2, 0), m_a);
        manager.MouseUp(Mouse(2, 0, milliseconds: 100), m_a);
        // This release comes 200 ms after the first one, inside the 300 ms window, so it raises
        // DoubleClick instead of Click; its press still raises Select.
        manager.MouseDown(Mouse(2, 0, milliseconds: 100), m_a);
        manager.MouseUp(Mouse(2, 0, milliseconds: 100), m_a);
        // A second later this press starts a fresh gesture. Moves while held raise Drag, carrying
        // the previous and the current X, (2, 5) then (5, 9), and raise no Hover. The release
        // raises Drop at the last drag point, 9, instead of Click.
        manager.MouseDown(Mouse(2, 0), m_a);
        manager.MouseMove(Mouse(5, 0), m_a);
        manager.MouseMove(Mouse(9, 0), m_a);
        manager.MouseUp(Mouse(9, 0), m_a);
        // Moving onto no object raises Leave, and a press and release there raise OutsideClick.
        manager.MouseMove(Mouse(50, 0), null);
        manager.MouseDown(Mouse(50, 0), null);
        manager.MouseUp(Mouse(50, 0), null);

        Assert.Equal(new[] { "Enter", "Hover", "Hover", "Select", "Click", "Select", "DoubleClick", "Select", "Drag", "Drag", "Drop 9", "Leave", "OutsideClick" }, seen);
        Assert.Equal(new[] { (2f, 5f), (5f, 9f) }, drags);
    }

    [Fact]
    public void RunModeClicksWhenReleasedOffThePressedObject()
    {
        var manager = new RunModeStateManager();
        var seen = new List<string>();
        manager.OnClick += (s, e) => seen.Add("Click " + ((RectObject)e.HitObject).Name + " " + e.MouseStop.MousePoint.X);
        manager.OnLeave += (s, e) => seen.Add("Leave");
        manager.OnOutsideClick += (s, e) => seen.Add("OutsideClick");

        // Leaving A while it is pressed raises nothing at once. The release off the object reports
        // a Click on A whose MouseStop carries X 1, the press position, and only after that comes
        // Leave.
        manager.MouseMove(Mouse(1, 0), m_a);
        manager.MouseDown(Mouse(1, 0), m_a);
        manager.MouseMove(Mouse(50, 0), null);
        manager.MouseUp(Mouse(50, 0), null);
        // A full click on empty space afterwards gives OutsideClick.
        manager.MouseDown(Mouse(60, 0), null);
        manager.MouseUp(Mouse(60, 0), null);

        Assert.Equal(new[] { "Click A 1", "Leave", "OutsideClick" }, seen);
    }

    [Fact]
    public void EditorViewForwardsToTheHitObjectsAndReportsTheSelection()
    {
        // The press on A selects it, the 10 px move drags it, and the release drops it, with no
        // Click in between.
        var view = Prepare(new EditorView(new RectHitDetector(), new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false));
        var selected = new List<string>();
        view.ObjectSelected += (s, o) => selected.Add((o as RectObject)?.Name ?? "null");

        view.MouseMove(Mouse(150, 100));
        view.MouseDown(Mouse(150, 100));
        view.MouseMove(Mouse(160, 100));
        view.MouseUp(Mouse(160, 100));
        // The press at (950, 450) hits nothing and reports a null selection, yet A's own events
        // end with Leave and receive no OutsideClick here.
        view.MouseMove(Mouse(950, 450));
        view.MouseDown(Mouse(950, 450));
        view.MouseUp(Mouse(950, 450));

        Assert.Equal(new[] { "Enter", "Hover", "Select", "Drag", "Drop", "Leave" }, m_a.Events);
        Assert.Equal(new[] { "A", "null" }, selected);
    }

    [Fact]
    public void DesignViewIgnoresEditingOutsideEditMode()
    {
        // Every event is built with IsInEditMode false, so only Enter, Hover and Leave reach A.
        // The 250 px move does not drag it, its left edge stays at 0.1, and no selection is
        // reported.
        var view = Prepare(new DesignView(new RectHitDetector(), new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false));
        int selections = 0;
        view.ObjectSelected += (s, o) => selections++;

        view.MouseMove(Mouse(150, 100, false));
        view.MouseDown(Mouse(150, 100, false));
        view.MouseMove(Mouse(400, 100, false));
        view.MouseUp(Mouse(400, 100, false));
        view.MouseMove(Mouse(950, 450, false));
        view.MouseDown(Mouse(950, 450, false));
        view.MouseUp(Mouse(950, 450, false));

        Assert.Equal(new[] { "Enter", "Hover", "Leave" }, m_a.Events);
        Assert.Equal(0.1f, m_a.Rect.Left);
        Assert.Equal(0, selections);
    }

    [Fact]
    public void PressingTheBackgroundKeepsTheSelection()
    {
        var hits = new RectHitDetector();
        var view = new DesignView(hits, new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false);
        view.Initialize(new DRect(0, 0, 1000, 500), true);
        // The background covers the whole display and is added before A. RectHitDetector picks the
        // last matching region, so it returns A at (150, 100) and the background only outside A.
        var background = new AnsichtObject("Hintergrund");
        view.Add(background);
        view.Add(m_a);
        view.DrawView(new RecordingDrawing(), true);
        var selected = new List<string>();
        view.ObjectSelected += (s, o) => selected.Add(((RectObject)o).Name);

        view.MouseMove(Mouse(150, 100));
        view.MouseDown(Mouse(150, 100));
        view.MouseUp(Mouse(150, 100));
        view.MouseMove(Mouse(900, 450));
        // Pressing the background at (900, 450) sends A an OutsideClick, but the background is
        // never sent Select and both selection reports name A.
        view.MouseDown(Mouse(900, 450));

        Assert.Equal(new[] { "A", "A" }, selected);
        Assert.Contains("OutsideClick", m_a.Events);
        Assert.DoesNotContain("Select", background.Events);
    }

    /// <summary>
    /// A is dragged by (397, 248.5) px, which is 0.397 and 0.497 of the display, taking its top
    /// left from 0.1, 0.1 to 0.497, 0.597. B's edges (left 0.5, bottom 0.6) or the 0.02 grid each
    /// pull that to 0.5, 0.6; with both off it stays unsnapped.
    /// </summary>
    [Theory]
    [InlineData(true, false, 0.5f, 0.6f)]   // to B's left and bottom edges
    [InlineData(false, true, 0.5f, 0.6f)]   // to the grid, 0.02 apart
    [InlineData(true, true, 0.5f, 0.6f)]
    [InlineData(false, false, 0.497f, 0.597f)]
    public void DraggingSnapsToEdgesAndGrid(bool edges, bool grid, float left, float top)
    {
        var view = Prepare(new DesignView(new RectHitDetector(), new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false));
        view.SnapEnabled = edges;
        view.GridSnapEnabled = grid;
        var drawing = new RecordingDrawing();

        view.MouseMove(Mouse(150, 100));
        view.MouseDown(Mouse(150, 100));
        view.MouseMove(Mouse(547, 348.5f));
        view.DrawView(drawing, true);
        // Counted while the drag is held: 51 vertical and 51 horizontal grid lines when the grid
        // is on, plus two lines when the grid snaps and two more when edges snap.
        int linesWhileDragging = drawing.Calls.Count(c => c.StartsWith("Line"));
        view.MouseUp(Mouse(547, 348.5f));
        // After the release only the grid lines are drawn; no snap lines remain.
        drawing.Calls.Clear();
        view.DrawView(drawing, true);

        Assert.Equal(left, m_a.Rect.Left, 3);
        Assert.Equal(top, m_a.Rect.Top, 3);
        int gridLines = grid ? 2 * 51 : 0;
        Assert.Equal(gridLines + (grid ? 2 : 0) + (edges ? 2 : 0), linesWhileDragging);
        Assert.Equal(gridLines, drawing.Calls.Count(c => c.StartsWith("Line")));
    }

    [Fact]
    public void EdgesWinOverTheGridPerAxis()
    {
        // A standalone guide with one edge at x 0.505. The point 0.51 lies 5 px away on the 1000
        // px width and snaps; 0.52 lies 15 px away and does not. Together they bracket the snap
        // distance.
        var guide = new SnapLineGuide();
        guide.AddObjectEdges(new List<RelativeCords> { new(0.505f, 0.3f) }, 0, new DRect(0, 0, 1000, 500));
        var view = Prepare(new DesignView(new RectHitDetector(), new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false));
        view.GridSnapEnabled = true;
        // Moving B's left edge to 0.505 makes the drag's x fall between that edge and the grid
        // line at 0.5.
        m_b.Rect.Left = 0.505f;

        view.MouseMove(Mouse(150, 100));
        view.MouseDown(Mouse(150, 100));
        // The drag gives left 0.502 and top 0.597. For x, B's edge at 0.505 wins over the nearer
        // grid line at 0.5; y still becomes 0.6.
        view.MouseMove(Mouse(552, 348.5f));

        Assert.Equal(0.505f, m_a.Rect.Left, 3);
        Assert.Equal(0.6f, m_a.Rect.Top, 3);
        Assert.True(guide.Snap(new RelativeCords(0.51f, 0.5f)).SnappedX);
        Assert.False(guide.Snap(new RelativeCords(0.52f, 0.5f)).SnappedX);
    }

    [Fact]
    public void TargetMonitorFormatNarrowsTheDisplayAndDrawsTheOverlay()
    {
        var view = Prepare(new DesignView(new RectHitDetector(), new ObjectStateManager(TimeSpan.FromMilliseconds(300)), false));
        var drawing = new RecordingDrawing();

        // A 4:3 format in the 1000 by 500 view gives a frame centred on x 500 and 5 px in from the
        // top and bottom, and the display must sit inside that frame.
        view.SetTargetMonitorFormat(TargetMonitorFormat.Ratio4_3);
        view.DrawView(drawing, false);

        DRect format = view.TargetFormatEditor.FormatRect;
        Assert.Equal((171.67f, 5f, 828.33f, 495f), ((float)Math.Round(format.Left, 2), format.Top, (float)Math.Round(format.Right, 2), format.Bottom));
        Assert.True(view.DisplayRect.Left >= format.Left && view.DisplayRect.Right <= format.Right);
        // The first draw call clears with gray 180 rather than white, and the overlay labels both
        // the format and a status bar.
        Assert.Equal("Clear " + new DColor(180, 180, 180, 255), drawing.Calls[0]);
        Assert.Contains("Text 4:3", drawing.Calls);
        Assert.Contains("Text Statusleiste", drawing.Calls);

        // Removing the format restores the display to the whole view.
        view.SetTargetMonitorFormat(TargetMonitorFormat.None);
        Assert.Equal(new DRect(0, 0, 1000, 500), view.DisplayRect);
    }

    /// <summary>
    /// 10.8 is 1% of 1080. With forceNoStretch, a 16:9 frame on a 16:9 screen leaves that margin at
    /// the top and bottom. Without it, the screen comes back whole and FormatRect stays empty.
    /// </summary>
    [Theory]
    [InlineData(TargetMonitorFormat.Ratio16_9, true, 1920, 1080, 10.8f, 1069.2f)]
    [InlineData(TargetMonitorFormat.Ratio9_16, true, 1920, 1080, 6.075f, 1073.925f)]
    [InlineData(TargetMonitorFormat.Ratio16_9, false, 1920, 1080, 0, 1080)]
    public void TargetMonitorFormatEditorFitsTheFormat(TargetMonitorFormat format, bool forceNoStretch, float width, float height, float top, float bottom)
    {
        // A StatusBarHeight of 0 keeps the status bar out of the heights compared.
        var editor = new TargetMonitorFormatEditor { Format = format, StatusBarHeight = 0 };

        DRect screen = editor.AdjustScreen(new DRect(0, 0, width, height), new DRect(0, 0, width, height), forceNoStretch);

        Assert.Equal(top, screen.Top, 2);
        Assert.Equal(bottom, screen.Bottom, 2);
        Assert.Equal(forceNoStretch, !editor.FormatRect.IsEmpty);
    }
}
