/*
 * Declares a single method that returns an IRenderer.
 */
namespace DView;

public interface IRenderable
{
    IRenderer GetRenderer();
}
