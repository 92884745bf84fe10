/*
 * Turns raw mouse down, move and up calls into object-level events through a state machine: the
 * hit object drives Enter and Leave, presses select, and releases give a click, double click, drop
 * or outside click depending on the state reached. Each public method reconciles the hovered
 * object with the hit object and classifies presses and releases as short or long by time and
 * object relative to the last press. HoverObject, LastClickInfo, LastClickObject and MouseDragInfo
 * are shared by the transition callbacks and carry the press and drag progress from one event to
 * the next.
 */
using System;

namespace DView.View
{
    public class ObjectStateManager : IObjectStateManager
    {
        enum States
        {
            Free,
            Hover,
            Hold,
            Drag,
            Hold2,
            Outside,
            Selection
        }

        enum Events
        {
            Enter,
            Leave,
            MouseDown,
            MouseUpLong,
            MouseUpShort,
            MouseMove,
            MouseDownShort
        }

        private StateMachine<States, Events> StateMachine { get; }
        private TimeSpan DoubleClickTimespan { get; }

        /// <summary>
        /// Object currently hovered, set on Enter and cleared on Leave; click, drag and drop events
        /// report it as their hit object.
        /// </summary>
        private IViewObject HoverObject { get; set; }

        
        /// <summary>
        /// Object and snapshot of the latest press; a press outside any object stores a null
        /// object.
        /// </summary>
        private IViewObject LastClickObject { get; set; }
        private MouseEventInfo LastClickInfo { get; set; }

        /// <summary>
        /// Pointer snapshot from the previous drag step; null until the first drag event and again
        /// after a drop.
        /// </summary>
        private MouseEventInfo MouseDragInfo { get; set; }

        public ObjectStateManager(TimeSpan doubleClickTimespan)
        {
            DoubleClickTimespan = doubleClickTimespan;
            StateMachine = new StateMachine<States, Events>(States.Free);
            BuildStateMachine();
        }

        private void BuildStateMachine()
        {
            // Free is the idle state; a press there goes to Outside and its release raises an
            // outside click. A press on a hovered object selects it into Hold, or into Hold2 when
            // it follows the previous press on that object within the span; moving while held
            // starts a drag, and from Hold2 a short release is the double click while a long one
            // raises nothing.
            StateMachine.Create()
            .Add(States.Free, Events.Enter, States.Hover, Enter)
            .Add(States.Free, Events.MouseDown, States.Outside, Outside)
            .Add(States.Free, Events.MouseDownShort, States.Outside, Outside)

            .Add(States.Hover, Events.Leave, States.Free, Leave)
            .Add(States.Hover, Events.Enter, States.Hover, LeaveEnter)
            .Add(States.Hover, Events.MouseMove, States.Hover, Hover)
            .Add(States.Hover, Events.MouseDown, States.Hold, Select)
            .Add(States.Hover, Events.MouseDownShort, States.Hold2, Select)

            .Add(States.Hold, Events.MouseUpLong, States.Hover, Click)
            .Add(States.Hold, Events.MouseUpShort, States.Hover, Click)
            .Add(States.Hold, Events.MouseMove, States.Drag, Drag)

            .Add(States.Drag, Events.MouseUpLong, States.Hover, Drop)
            .Add(States.Drag, Events.MouseUpShort, States.Hover, Drop)
            .Add(States.Drag, Events.MouseMove, States.Drag, Drag)

            .Add(States.Hold2, Events.MouseUpLong, States.Hover, null)
            .Add(States.Hold2, Events.MouseUpShort, States.Hover, DoubleClick)
            .Add(States.Hold2, Events.MouseMove, States.Drag, Drag)

            .Add(States.Outside, Events.MouseUpShort, States.Free, OutsideClick)
            .Add(States.Outside, Events.MouseUpLong, States.Free, OutsideClick)
            .Build();
        }


        public event EventHandler<ObjectStateInfo> OnEnter;
        public event EventHandler<ObjectStateInfo> OnLeave;
        public event EventHandler<ObjectStateInfo> OnHover;
        public event EventHandler<ObjectStateInfo> OnSelect;

        public event EventHandler<ObjectStateInfo> OnDrag;
        public event EventHandler<ObjectStateInfo> OnDrop;

        public event EventHandler<ObjectStateInfo> OnClick;
        public event EventHandler<ObjectStateInfo> OnDoubleClick;

        public event EventHandler<ObjectStateInfo> OnOutsideClick;

        public void MouseDown(MouseEventInfo info, IViewObject hitObject)
        {
            // Reconciling hover first lets a press land in the right state: a press on a newly
            // reached object from Free fires Enter into Hover, then MouseDown into Hold.
            CheckHitObject(info, hitObject);

            // Example with a 500 ms span: a first press on A at 0 ms goes to Hold, a release at
            // 100 ms is short and gives Click; a press on A at 300 ms is short, giving Hold2 and a
            // new press time; a release at 350 ms gives DoubleClick, while one at 900 ms would
            // raise nothing.
            if (IsInDoubleClickTimespan(info, hitObject))
            {
                StateMachine.Event(Events.MouseDownShort, new ObjectStateInfo(info, hitObject));
            }
            else
            {
                StateMachine.Event(Events.MouseDown, new ObjectStateInfo(info, hitObject));
            }
        }

        public void MouseMove(MouseEventInfo info, IViewObject hitObject)
        {
            CheckHitObject(info, hitObject);
            
            StateMachine.Event(Events.MouseMove, new ObjectStateInfo(info, hitObject));
        }



        public void MouseUp(MouseEventInfo info, IViewObject hitObject)
        {
            // A release over another object, or more than the span after the press, counts as
            // long.
            if (IsInDoubleClickTimespan(info, hitObject))
            {
                StateMachine.Event(Events.MouseUpShort, new ObjectStateInfo(info, hitObject));
            }
            else
            {
                StateMachine.Event(Events.MouseUpLong, new ObjectStateInfo(info, hitObject));
            }

            // Hover is reconciled only after the release is handled, so a drag released over
            // another object gives Drop for the dragged one before any Enter.
            CheckHitObject(info, hitObject);
        }

        #region States
        private void Enter(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                if (info.HitObject != null)
                {
                    OnEnter?.Invoke(this, info);
                }

                HoverObject = info.HitObject;
            }
        }

        private void Leave(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                HoverObject = null;

                if (info.HitObject != null)
                {
                    OnLeave?.Invoke(this, info);
                }
            }
        }

        private void LeaveEnter(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                // Moving straight from one object to another stays in Hover; the old HoverObject
                // gets Leave with the current pointer before the new one gets Enter.
                ObjectStateInfo leaveInfo = new ObjectStateInfo(info.MouseStop, HoverObject);
                Leave(leaveInfo);

                Enter(info);
            }
        }

        private void Select(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                // The press snapshot becomes the start of any following click, drag or drop, and
                // the reference time for the double-click check.
                LastClickInfo = info.MouseStop;
                LastClickObject = info.HitObject;

                OnSelect?.Invoke(this, info);
            }
        }

        private void Hover(object obj)
        {
            if (obj is ObjectStateInfo info && info.HitObject != null)
            {
                OnHover?.Invoke(this, info);
            }
        }

        private void Click(object obj)
        {
            if (obj is ObjectStateInfo)
            {
                // Reports the press snapshot and the hovered object, not the release position.
                ObjectStateInfo info = new ObjectStateInfo(LastClickInfo, HoverObject);

                OnClick?.Invoke(this, info);
            }
        }

        private void DoubleClick(object obj)
        {
            if (obj is ObjectStateInfo)
            {
                ObjectStateInfo info = new ObjectStateInfo(LastClickInfo, HoverObject);

                OnDoubleClick?.Invoke(this, info);
            }
        }

        private void Outside(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                // Clearing the click object means a following press on an object is never taken as
                // a double click with this one.
                LastClickInfo = info.MouseStart;
                LastClickObject = null;
            }
        }

        private void OutsideClick(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                ObjectStateInfo newInfo= new ObjectStateInfo()
                {
                    MouseStart = LastClickInfo,
                    MouseDrag = LastClickInfo,
                    MouseStop = info.MouseStop,
                    HitObject = null,
                };
                OnOutsideClick?.Invoke(this, newInfo);
            }
        }


        private void Drag(object obj)
        {
            if (obj is ObjectStateInfo info)
            {
                // MouseDrag is the previous step, or the press on the first move, so handlers get
                // each step's movement. Example: a press at P0, then moves to P1 and P2, give (P0,
                // P0, P1) and then (P0, P1, P2).
                ObjectStateInfo dragInfo = new ObjectStateInfo()
                {
                    MouseStart = LastClickInfo,
                    MouseDrag = MouseDragInfo ?? LastClickInfo,
                    MouseStop = info.MouseStop,
                    HitObject = HoverObject,
                };

                OnDrag?.Invoke(this, dragInfo);

                MouseDragInfo = info.MouseStop;
            }
        }

        private void Drop(object obj)
        {
            if  (obj is ObjectStateInfo info)
            {
                ObjectStateInfo dropInfo = new ObjectStateInfo()
                {
                    MouseStart = LastClickInfo,
                    MouseDrag = MouseDragInfo ?? LastClickInfo,
                    MouseStop = info.MouseStop,
                    HitObject = HoverObject,
                };

                OnDrop?.Invoke(this, dropInfo);

                // Reset so the next drag starts again from its press.
                MouseDragInfo = null;
            }
        }

        #endregion States


        private void CheckHitObject(MouseEventInfo info, IViewObject hitObject)
        {
            // A change to a new object fires Enter for it; losing every object fires Leave for the
            // old one. A switch between two objects is a single Enter, which Hover turns into
            // Leave then Enter.
            if (hitObject != HoverObject)
            {
                if (hitObject != null)
                {
                    ObjectStateInfo objectInfo = new ObjectStateInfo(info, hitObject);
                    StateMachine.Event(Events.Enter, objectInfo);
                }
                else if (HoverObject != null)
                {
                    ObjectStateInfo objectInfo = new ObjectStateInfo(info, HoverObject);
                    StateMachine.Event(Events.Leave, objectInfo);
                }
            }
        }

        private bool IsInDoubleClickTimespan(MouseEventInfo info, IViewObject hitObject)
        {
            // False when there is no earlier press or the earlier press was on a different object.
            if (LastClickInfo == null) return false;

            if (LastClickObject != hitObject) return false;

            // An elapsed time equal to the span still counts as inside it.
            if (info.MouseTime - LastClickInfo.MouseTime > DoubleClickTimespan)
            {
                return false;
            }

            return true;
        }
    }
}
