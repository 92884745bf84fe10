/*
 * Runs a table-driven state machine over two enum types, with a per-state entry column used for
 * entry actions and automatic transitions. Event looks up the next state and action for the
 * current state, InternalEvent and ProcessNextState move through any chain of entry transitions,
 * and then the stored transition action runs with the event's data. Events raised from inside an
 * action are picked up by the same loop instead of recursing. Builder collects rows and writes
 * them into the tables with Build. DebugInterface reports events, state changes, actions and
 * caught exceptions through .NET events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public class StateMachine<TStates,TEvents> 
        where TStates : struct, IConvertible , IComparable
        where TEvents : struct, IConvertible , IComparable
    {
        /// <summary>
        /// Runs once per closed generic type; a non-enum argument makes first use of that type
        /// fail, with the ArgumentException wrapped in a TypeInitializationException.
        /// </summary>
        static StateMachine()
        {
            if (!(typeof(TStates).IsEnum))
            {
                throw new ArgumentException("TStates must be an enumerated type!");
            }
            if (!(typeof(TEvents).IsEnum))
            {
                throw new ArgumentException("TEvents must be an enumerated type!");
            }
        }
        

        /// <summary>
        /// Column index of the entry column, one past the last event; with 3 events it is 3.
        /// </summary>
        private readonly int
            EV_STATE_INIT;

        private readonly int _nStates = Enum.GetValues(typeof(TStates)).Length;
        private readonly int _nEvents = Enum.GetValues(typeof(TEvents)).Length;

        public DebugInterface Debugging { get; } = new DebugInterface();
        

        /// <summary>
        /// Flat tables of _nStates rows by _nEvents+1 columns, addressed through INDEX.
        /// </summary>
        private TStates[] _transitions;
        private Action<object>[] _actions;

        private Action<object> _currentAction;
        private TStates _currentState;
        /// <summary>
        /// Holds EV_STATE_INIT while entry actions run, which makes InternalEvent drop incoming
        /// events.
        /// </summary>
        private int _currentEvent;
        private object _currentData;


        /// <summary>
        /// Guards against nested loops when an action raises an event on the same thread; the lock
        /// is reentrant, so the inner call only records its work.
        /// </summary>
        private bool _eventLoopActive;
        private bool _eventsTodo;
        private object _sync;
        
        public TStates CurrentState => _currentState;


        public StateMachine(TStates initialState)
        {
            _transitions = new TStates[_nStates * (_nEvents+1)];
            _actions = new Action<object>[_nStates * (_nEvents+1)];
            EV_STATE_INIT = _nEvents;
            _sync = new object();
            _currentEvent = 0;
            _currentState = initialState;
            _eventLoopActive = false;
            
            InitAsEventTolerant();
        }

        /// <summary>
        /// Row-major layout: with 3 events, state 2 and event 1 give 2*4+1 = 9. Indexes stay in
        /// range only when enum values run from 0 to count-1.
        /// </summary>
        private int INDEX(int _state, int _event)
        {
            return (_state * (_nEvents+1)) + _event;
        }

        private int INDEX(TStates _state, int _event)
        {
            return INDEX(_state.ToInt32(null), _event);
        }

        private int INDEX(TStates _state, TEvents _event)
        {
            return INDEX(_state.ToInt32(null), _event.ToInt32(null));
        }

        /// <summary>
        /// Default setup: every event, and the entry column, leaves the state unchanged and runs
        /// nothing.
        /// </summary>
        private void InitAsEventTolerant()
        {
            foreach (var state in Enum.GetValues(typeof(TStates)).Cast<TStates>())
            {
                for (var ev = 0; ev <= _nEvents; ev++)
                {
                    var index = INDEX(state, ev);
                    _transitions[index] = state;
                    _actions[index] = null;
                }
            }
        }


        /// <summary>
        /// Unconfigured events keep the state but run errorAction. This overwrites every cell, so
        /// it must come before Build and OnInit calls.
        /// </summary>
        public void InitAsEventFaultSensible(Action<object> errorAction)
        {
            foreach (var state in Enum.GetValues(typeof(TStates)).Cast<TStates>())
            {
                var index = INDEX(state, EV_STATE_INIT);
                _transitions[index] = state;
                _actions[index] = null;
                for (var ev = 0; ev < _nEvents; ev++)
                {
                    index = INDEX(state, ev);
                    _transitions[index] = state;
                    _actions[index] = errorAction;
                }
            }
        }

        /// <summary>
        /// A later call for the same state and event replaces the earlier one.
        /// </summary>
        public void Build(TStates state, TEvents ev, TStates nextState, Action<object> action)
        {
            _transitions[INDEX(state, ev)] = nextState;
            _actions[INDEX(state, ev)] = action;
        }

        public Builder Create()
        {
            return new Builder(this);
        }
        
        public class Builder
        {
            private StateMachine<TStates, TEvents> StateMachine {get;}   
            
            private List<BuilderItem> builderItems = new List<BuilderItem>();

            public Builder(StateMachine<TStates, TEvents> stateMachine)
            {
                this.StateMachine = stateMachine;
            }

            public Builder Add(TStates state, TEvents events, TStates nextState, Action<object> action)
            {
                builderItems.Add(new BuilderItem()
                {
                    State = state,
                    Event = events,
                    NextState = nextState,
                    Action = action
                });

                return this;
            }
            
            /// <summary>
            /// Applies queued rows in insertion order, so duplicates resolve to the last one added.
            /// </summary>
            public void Build()
            {
                foreach (var builderItem in builderItems)
                {
                    StateMachine.Build(builderItem.State, builderItem.Event, builderItem.NextState, builderItem.Action);
                }
            }
            
            private class BuilderItem
            {
                public TStates State { get; set; }
                public TEvents Event { get; set; }
                public TStates NextState { get; set; }
                public Action<object> Action { get; set; }
            }
        }
        
        
        /// <summary>
        /// Sets the entry action run on arrival in state, and a follow-up state; a nextState
        /// different from state chains a further automatic transition.
        /// </summary>
        public void OnInit(TStates state, TStates nextState, Action<object> action)
        {
            int index = INDEX(state, EV_STATE_INIT);
            _transitions[index] = nextState;
            _actions[index] = action;
        }

        public void Event(TEvents ev)
        {
            Event(ev, null);
        }


        /// <summary>
        /// The transition action runs after the state change and all entry actions. If an action
        /// raises more events, each changes state at once, but only the action and data of the last
        /// one raised before it returns are run next.
        /// </summary>
        public void Event(TEvents ev, object data)
        {
            lock (_sync)
            {
                InternalEvent(ev, data);
                if (!_eventLoopActive)
                {
                    _eventLoopActive = true;
                    while (_eventsTodo)
                    {
                        object tmpdata = _currentData;
                        _currentData = null;
                        // Cleared before invoking so an event raised inside the action sets it
                        // again and keeps the loop going.
                        _eventsTodo = false;
                        try
                        {
                            Debugging.OnDiagAction(_currentAction);
                            _currentAction?.Invoke(tmpdata);
                        }
                        catch (Exception e)
                        {
                            Debugging.OnDiagException(e);
                        }
                    }

                    _eventLoopActive = false;
                }
            }
        }

        private void InternalEvent(TEvents ev, object data)
        {
            // Events raised while an entry action runs are discarded, not queued; _currentEvent is
            // reset once the transition is done, or an entry action has thrown.
            if (_currentEvent == EV_STATE_INIT)
            {
                return;
            }

            Debugging.OnDiagEvent(ev, _currentState);
            // Both lookups use the state before the transition.
            var nextstate = _transitions[INDEX(_currentState, ev)];
            _currentAction = _actions[INDEX(_currentState, ev)];

            // If an entry action throws, the finally still resets _currentEvent so later events
            // are not dropped, and the exception leaves Event.
            try
            {
                _currentState = ProcessNextState(nextstate);
            }
            finally
            {
                _currentEvent = ev.ToInt32(null);
            }

            _currentData = data;
            _eventsTodo = true;
        }

        /// <summary>
        /// Example: A goes to B on E; OnInit(B, C, g) and C's entry column left as C. Arrival at B
        /// runs g and yields C, arrival at C runs C's entry action and yields C again, so the loop
        /// stops at C. An entry column that cycles never stops.
        /// </summary>
        private TStates ProcessNextState(TStates nextstate)
        {
            while (nextstate.CompareTo(_currentState) != 0)
            {
                Debugging.OnDiagState(_currentState, nextstate);
                _currentState = nextstate;
                // Marks entry processing so events raised by the entry action are discarded.
                _currentEvent = EV_STATE_INIT;
                var stateAction = _actions[INDEX(_currentState, EV_STATE_INIT)];
                Debugging.OnDiagAction(stateAction);
                stateAction?.Invoke(null);
                nextstate = _transitions[INDEX(_currentState, EV_STATE_INIT)];
            }

            return nextstate;
        }


        /// <summary>
        /// Virtual methods let a subclass replace the filtering; without subscribers nothing is
        /// reported.
        /// </summary>
        public class DebugInterface
        {
            private TEvents _lastEvent;
            private TStates _lastState;

            public event Action<TEvents, TStates> DiagEvent;
            public bool PrintEventChangesOnly { get; set; }
            public List<TEvents> EventsToIgnore { get; set; } = new List<TEvents>();

            public virtual void OnDiagEvent(TEvents ev, TStates state)
            {
                if (EventsToIgnore.Contains(ev)) return;
                // Suppresses only an immediate repeat of the same event in the same state; ignored
                // events do not update the last pair.
                if (PrintEventChangesOnly && state.Equals(_lastState) && ev.Equals(_lastEvent)) return;
                DiagEvent?.Invoke(ev, state);
                _lastEvent = ev;
                _lastState = state;
            }

            public event Action<TStates, TStates> DiagState;

            public virtual void OnDiagState(TStates currentState, TStates nextState)
            {
                if (currentState.Equals(nextState)) return;
                DiagState?.Invoke(currentState, nextState);
            }

            public event Action<string> DiagAction;

            /// <summary>
            /// Reports the target method's name, so lambdas show a compiler-generated name; a null
            /// action reports nothing.
            /// </summary>
            public virtual void OnDiagAction<T>(Action<T> action)
            {
                string connectedFunctionName = action?.Method?.Name;
                if (connectedFunctionName != null)
                    DiagAction?.Invoke(connectedFunctionName);
            }

            public event Action<Exception> DiagException;

            public virtual void OnDiagException(Exception exception)
            {
                DiagException?.Invoke(exception);
            }
        }
    }
}
