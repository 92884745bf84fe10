using DView.View;
using System.Collections.Generic;

namespace DView
{
    /// <summary>
    /// Contract for anything placed in a view: it supplies a renderer and receives the mouse-driven
    /// callbacks raised by the object state manager, each with the view it lives in.
    /// </summary>
    public interface IViewObject
    {
        IRenderer GetRenderer();

        void Enter(MouseEventInfo info, IView view);
        void Leave(MouseEventInfo info, IView view);
        void Hover(MouseEventInfo info, IView view);
        void Select(MouseEventInfo info, IView view);
        /// <summary>
        /// dragFrom is the previous drag position (or the press position on the first move) and
        /// dragTo the current one, so the step between them is the move since the last call.
        /// </summary>
        void Drag(MouseEventInfo dragFrom, MouseEventInfo dragTo, IView view);
        void Drop(MouseEventInfo info, IView view);
        void Click(MouseEventInfo info, IView view);
        void DoubleClick(MouseEventInfo info, IView view);
        void OutsideClick(MouseEventInfo info, IView view);

        List<IViewObject> SubOjects { get; set; }

        /// <summary>
        /// Add snap edges contributed by this object.
        /// Override this (or <see cref="AddOwnSnapEdges"/>) to control what each object snaps to.
        /// </summary>
        void AddSnapEdges(View.SnapLineGuide snapGuide, Drawing.DRect displayRect) { }

        /// <summary>
        /// Add snap edges contributed by the edges of this object's own element.
        /// Must be overridden in objects that have an own element.
        /// </summary>
        void AddOwnSnapEdges(View.SnapLineGuide snapGuide, Drawing.DRect displayRect) { }
    }
}
