/*
 * Turns plain mouse down, move and up calls, each with the object under the pointer, into enter,
 * leave, hover, click and outside-click notifications by driving a four-state StateMachine. Each
 * public mouse method pairs the mouse event with CheckHitObject, which compares the hit object
 * with the remembered HoverObject and feeds Enter or Leave into the machine. MouseDown and
 * MouseMove run that check before the mouse event, and MouseUp runs it after. The transition
 * actions share two fields: HoverObject, set on enter and cleared on leave, and PressInfo, stored
 * on a press and read and reset when the button is released.
 */
using System;
using System.Linq;
using DView.View;

namespace DView.View {
    public class RunModeStateManager : IObjectStateManager
    {
        /// <summary>
        /// Free means the pointer is over no object, Hover means over one, Pressed means the button
        /// went down on an object, and Outside means it went down over nothing.
        /// </summary>
        enum States
        {
            Free,
            Hover,
            Pressed,
            Outside
        }
        /// <summary>
        /// Enter and Leave are produced by CheckHitObject, while the three mouse events come from
        /// the public methods of the same name.
        /// </summary>
        enum Events
        {
            Enter,
            Leave,
            MouseDown,
            MouseUp,
            MouseMove
        }

        /// <summary>
        /// Starts in Free, so nothing counts as hovered until the first Enter arrives.
        /// </summary>
        private StateMachine<States, Events> StateMachine { get; }

        /// <summary>
        /// The object last reported through OnEnter, and the value CheckHitObject compares each new
        /// hit object against.
        /// </summary>
        private IViewObject HoverObject { get; set; }
        /// <summary>
        /// Position of the last press, held from MouseDown until Click or OutsideClick uses it and
        /// sets it back to null.
        /// </summary>
        private MouseEventInfo PressInfo { get; set; }

        public RunModeStateManager()
        {
            StateMachine = new StateMachine<States, Events>(States.Free);
            BuildStateMachine();
        }

        private void BuildStateMachine()
        {
            // Any (state, event) pair not listed is ignored, so MouseUp in Free or Hover does
            // nothing. In Pressed, Leave keeps the state without running Leave, which leaves
            // HoverObject set so Click can still name the pressed object. Enter is not listed for
            // Pressed or Outside, so crossing objects while the button is held changes nothing.
            StateMachine.Create()
                .Add(States.Free, Events.Enter, States.Hover, Enter)
                .Add(States.Free, Events.MouseDown, States.Outside, PressOutside)
                .Add(States.Free, Events.MouseMove, States.Free)

                .Add(States.Hover, Events.Leave, States.Free, Leave)
                .Add(States.Hover, Events.Enter, States.Hover, LeaveEnter) // allow Enter from any hover state
                .Add(States.Hover, Events.MouseMove, States.Hover, Hover)
                .Add(States.Hover, Events.MouseDown, States.Pressed, Press)

                .Add(States.Pressed, Events.MouseUp, States.Hover, Click)
                .Add(States.Pressed, Events.MouseMove, States.Pressed)
                .Add(States.Pressed, Events.Leave, States.Pressed)

                .Add(States.Outside, Events.MouseUp, States.Free, OutsideClick)
                .Add(States.Outside, Events.MouseMove, States.Outside)

                .Build();
        }

        public event EventHandler<ObjectStateInfo> OnEnter;
        public event EventHandler<ObjectStateInfo> OnLeave;
        public event EventHandler<ObjectStateInfo> OnHover;
        public event EventHandler<ObjectStateInfo> OnSelect;
        public event EventHandler<ObjectStateInfo> OnDrag;
        public event EventHandler<ObjectStateInfo> OnDrop;
        public event EventHandler<ObjectStateInfo> OnDoubleClick;
        public event EventHandler<ObjectStateInfo> OnClick;
        public event EventHandler<ObjectStateInfo> OnOutsideClick;

        /// <summary>
        /// The hover check runs first, so a press on an object reached without a prior move still
        /// goes Free to Hover to Pressed, not Free to Outside.
        /// </summary>
        public void MouseDown(MouseEventInfo info, IViewObject hitObject)
        {
            CheckHitObject(info, hitObject);
            StateMachine.Event(Events.MouseDown, new ObjectStateInfo(info, hitObject));
        }

        public void MouseMove(MouseEventInfo info, IViewObject hitObject)
        {
            CheckHitObject(info, hitObject);
            StateMachine.Event(Events.MouseMove, new ObjectStateInfo(info, hitObject));
        }

        /// <summary>
        /// The release goes to the machine before the hover check, so Click or OutsideClick
        /// resolves first. The Leave or Enter held back during the drag is applied only once the
        /// state is back to Hover or Free.
        /// </summary>
        public void MouseUp(MouseEventInfo info, IViewObject hitObject)
        {
            StateMachine.Event(Events.MouseUp, new ObjectStateInfo(info, hitObject));
            CheckHitObject(info, hitObject);
        }

        /// <summary>
        /// Only a non-null hit object becomes HoverObject and is announced.
        /// </summary>
        private void Enter(object obj)
        {
            if (obj is ObjectStateInfo stateInfo && stateInfo.HitObject != null)
            {
                HoverObject = stateInfo.HitObject;
                OnEnter?.Invoke(this, stateInfo);
            }
        }

        /// <summary>
        /// Reports the remembered HoverObject rather than the argument's object, using the
        /// argument's MouseStop as the position, and clears the field before raising OnLeave.
        /// </summary>
        private void Leave(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                var leave = HoverObject;
                HoverObject = null;
                if (leave != null)
                {
                    OnLeave?.Invoke(this, new ObjectStateInfo(stateInfo.MouseStop, leave));
                }
            }
        }

        /// <summary>
        /// Used when the pointer passes straight from one object to another while hovering: it
        /// first reports the old HoverObject as left, then enters the new one.
        /// </summary>
        private void LeaveEnter(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                var hoverObject = new ObjectStateInfo(stateInfo.MouseStop, HoverObject);
                Leave(hoverObject);
                Enter(stateInfo);
            }
        }

        private void Hover(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                if (stateInfo.HitObject != null)
                {
                    OnHover?.Invoke(this, stateInfo);
                }
            }
        }

        private void Press(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                PressInfo = stateInfo.MouseStop;
            }
        }

        /// <summary>
        /// The event carries the press position, not the release position. If the release happens
        /// over nothing, the object falls back to HoverObject, which Pressed has kept set.
        /// </summary>
        private void Click(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                var info = new ObjectStateInfo(PressInfo, stateInfo.HitObject ?? HoverObject);
                OnClick?.Invoke(this, info);
                PressInfo = null;
            }
        }

        private void PressOutside(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                PressInfo = stateInfo.MouseStop;
            }
        }

        /// <summary>
        /// Start and drag both come from the press position and stop comes from the release, with
        /// no hit object, because the press began over nothing.
        /// </summary>
        private void OutsideClick(object obj)
        {
            if (obj is ObjectStateInfo stateInfo)
            {
                var info = new ObjectStateInfo
                {
                    MouseStart = PressInfo,
                    MouseDrag = PressInfo,
                    MouseStop = stateInfo.MouseStop,
                    HitObject = null
                };

                OnOutsideClick?.Invoke(this, info);
                PressInfo = null;
            }
        }

        /// <summary>
        /// A different non-null object raises Enter, and no object after a hovered one raises
        /// Leave. The same object, or null with nothing hovered, raises nothing.
        /// </summary>
        private void CheckHitObject(MouseEventInfo info, IViewObject hitObject)
        {
            if (hitObject != HoverObject)
            {
                if (hitObject != null)
                {
                    StateMachine.Event(Events.Enter, new ObjectStateInfo(info, hitObject));
                }
                else if (HoverObject != null)
                {
                    StateMachine.Event(Events.Leave, new ObjectStateInfo(info, HoverObject));
                }
            }
        }
    }


}
