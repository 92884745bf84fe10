/*
 * Declares a handler that receives mouse down, move and up events along with the hit object, which
 * may be null. It reports state changes through nine events, covering enter, leave, hover, select,
 * drag, drop, click, double click and outside click.
 */
namespace DView.View;

public interface IObjectStateManager
{
    void MouseMove(MouseEventInfo info, IViewObject? hitObject);

    void MouseUp(MouseEventInfo info, IViewObject? hitObject);

    void MouseDown(MouseEventInfo info, IViewObject? hitObject);

    event EventHandler<ObjectStateInfo> OnEnter;

    event EventHandler<ObjectStateInfo> OnLeave;

    event EventHandler<ObjectStateInfo> OnHover;

    event EventHandler<ObjectStateInfo> OnSelect;

    event EventHandler<ObjectStateInfo> OnDrag;

    event EventHandler<ObjectStateInfo> OnDrop;

    event EventHandler<ObjectStateInfo> OnClick;

    event EventHandler<ObjectStateInfo> OnDoubleClick;

    event EventHandler<ObjectStateInfo> OnOutsideClick;

}
