/*
 * Declares a view that holds display objects, exposes display and view rectangles and a settable
 * background color, snaps coordinates, and raises a change event.
 */
using DView.Drawing;

namespace DView.View;

public interface IView
{
    DRect DisplayRect { get; }

    DRect ViewDimensions { get; }

    DColor BackgroundColor { get; set; }

    void Add(IViewObject displayObject);

    void Replace(IViewObject existingObj, IViewObject newObj);

    void Clear();

    void RefreshView();

    SnapResult SnapCoords(RelativeCords coords);

    event EventHandler ViewChanged;

}
