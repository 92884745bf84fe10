/*
 * Checks View's layout and drawing and the value types beneath them. Covered are how content is
 * fitted or covered over the view, how a border and a screen transform shrink the usable space,
 * and what DrawView records on a RecordingDrawing. Further tests show that Update hides its
 * changes from drawing until it ends, and check the arithmetic of ViewHelper, DColor and DRect.
 */
using DView.Drawing;
using DView.Helper;
using DView.View;
using View = DView.View.View;

namespace Tests.Views;

/// <summary>
/// D1 and D4: layout, drawing and the drawing types it rests on.
/// </summary>
public class ViewTests
{
    /// <summary>
    /// 100 by 100 content in a 1000 by 500 view: fitting gives a 500 px square centred at x
    /// 250..750, and covering gives a 1000 px square running from y -250 to 750. ForceNoStretch
    /// then falls back to fitting even for a stretching view.
    /// </summary>
    [Theory]
    [InlineData(false, 250, 0, 750, 500)]
    [InlineData(true, 0, -250, 1000, 750)]
    public void DisplayRectFitsOrCoversTheView(bool stretch, float left, float top, float right, float bottom)
    {
        var view = new View(stretch);
        view.Initialize(new DRect(0, 0, 1000, 500), false);

        view.SetContentDimensions(new DRect(0, 0, 100, 100));

        Assert.Equal(new DRect(left, top, right, bottom), view.DisplayRect);
        view.ForceNoStretch = true;
        view.RecalculateLayout();
        Assert.Equal(new DRect(250, 0, 750, 500), view.DisplayRect);
    }

    [Fact]
    public void BorderAndScreenTransformNarrowTheDisplayRect()
    {
        // The border takes 100 px from left and right and the transform 50 px from the top,
        // leaving 100,50 to 900,500. Content the size of the view, 1000 by 500, fits there as 800
        // by 400, centred from y 75 to 475.
        var view = new View(false) { UpdateBorder = v => new DBorder(100, 0, 100, 0), ScreenTransform = r => new DRect(r.Left, r.Top + 50, r.Right, r.Bottom) };

        view.Initialize(new DRect(0, 0, 1000, 500), false);

        Assert.Equal(ViewHelper.GetFitRect(new DRect(0, 0, 1000, 500), new DRect(100, 50, 900, 500)), view.DisplayRect);
        Assert.Equal(new DRect(100, 75, 900, 475), view.DisplayRect);
    }

    [Fact]
    public void DrawViewDrawsBackgroundObjectsInOrderAndTheBorder()
    {
        var view = new View(false);
        view.Initialize(new DRect(0, 0, 1000, 500), false);
        view.Add(new RectObject("A", 0, 0, 0.1f));
        view.Add(new RectObject("B", 0.5f, 0, 0.1f));
        view.SetContentBorderWidth(2);
        var drawing = new RecordingDrawing();

        view.DrawView(drawing);

        // Clear in white first, then each object's text in the order added, then the border
        // stroked around DisplayRect because a border width is set.
        Assert.Equal(new[] { "Clear " + DColors.White, "Text A", "Text B", "Rect " + view.DisplayRect + " Stroke" }, drawing.Calls);
        // Without its own surface the view makes no clear; a rect over the whole view comes first
        // instead.
        view.OwnsSurface = false;
        drawing.Calls.Clear();
        view.DrawView(drawing);
        Assert.Equal("Rect " + view.ViewDimensions, drawing.Calls[0]);
    }

    [Fact]
    public async Task NothingIsDrawnWhileAnUpdateRuns()
    {
        var view = new View(false);
        view.Initialize(new DRect(0, 0, 1000, 500), false);
        var drawing = new RecordingDrawing();
        // Cleared so the test can see that Update sets it again.
        view.NeedsRedraw = false;

        await view.Update(v =>
        {
            v.Add(new RectObject("A", 0, 0, 0.1f));
            v.DrawView(drawing);
            // Inside Update the added object is not yet in the snapshot, and the draw made there
            // records nothing.
            Assert.Empty(v.GetDrawingObjectsSnapshot());
        });

        Assert.Empty(drawing.Calls);
        Assert.True(view.NeedsRedraw);
        Assert.Single(view.GetDrawingObjectsSnapshot());

        // An exception thrown inside the update reaches the caller, and drawing works again
        // afterwards instead of staying blocked.
        await Assert.ThrowsAsync<InvalidOperationException>(() => view.Update((Action<View>)(v => throw new InvalidOperationException("kaputt"))));
        view.DrawView(drawing);
        Assert.NotEmpty(drawing.Calls);
    }

    [Fact]
    public void ViewHelperCentersOnTheScreensOrigin()
    {
        // Fitting 10 by 10 into the 200 by 100 area at x 100 gives a centred 100 px square, x 150
        // to 250 and y 10 to 110. Covering gives a 200 px square whose y runs 50 past each side,
        // from -40 to 160.
        Assert.Equal(new DRect(150, 10, 250, 110), ViewHelper.GetFitRect(new DRect(0, 0, 10, 10), new DRect(100, 10, 300, 110)));
        Assert.Equal(new DRect(100, -40, 300, 160), ViewHelper.GetCoverRect(new DRect(0, 0, 10, 10), new DRect(100, 10, 300, 110)));
    }

    [Fact]
    public void ColorsAndRectangles()
    {
        // The uint holds alpha in its top byte, then red, green and blue, as the tuple check and
        // the ToARGB round trip show.
        var color = new DColor(0x80FF1020);
        Assert.Equal((255, 16, 32, 128), (color.Red, color.Green, color.Blue, color.Alpha));
        Assert.Equal(0x80FF1020u, color.ToARGB());
        Assert.Equal(new DColor(255, 16, 32, 255), color.WithAlpha(255));
        Assert.True(new DColor(0).IsEmpty);
        Assert.Equal(new DColor(153, 153, 153, 255), new DColor(255, 0, 0, 255).AsGrayScale());

        var rect = new DRect(10, 10, 20, 30);
        // Contains counts the right and bottom edges as inside.
        Assert.True(rect.Contains(new DPoint(20, 30)));
        Assert.False(rect.Contains(new DPoint(20.1f, 30)));
        Assert.Equal(new DRect(8, 8, 22, 32), rect.Inflate(2));
        Assert.Equal(rect, rect.Inflate(2).Deflate(2));
        // Zero width makes a rect empty.
        Assert.True(new DRect(5, 5, 5, 9).IsEmpty);
    }
}
