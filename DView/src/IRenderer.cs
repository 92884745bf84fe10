/*
 * Declares one render step that takes a drawing surface and a view and returns a view.
 */
using DView.Drawing;
using DView.View;

namespace DView;

public interface IRenderer
{
    IView Render(IDrawing drawing, IView view);
}
