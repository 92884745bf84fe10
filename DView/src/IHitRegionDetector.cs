/*
 * Declares a detector that is reset with dimensions, renders objects' hit regions, and returns the
 * object, if any, at a point.
 */
using DView.Drawing;
using DView.View;

namespace DView;

public interface IHitRegionDetector
{
    void Reset(DRect dimensions);

    IViewObject? GetHitObject(DPoint point);

    void RenderHitRegion(IViewObject displayObject, IRenderer renderer, IView view);
}
