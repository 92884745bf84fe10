/*
 * Runs a table-driven state machine over two enum types. Each state has one slot per event plus an
 * extra entry slot, and each slot holds a next state and an optional action. The constructor
 * defaults every slot to stay in place with no action, and Build and OnInit then fill in slots.
 * InitAsEventFaultSensible overwrites every slot, so it must be called before them. Event looks up
 * the slot, runs the entry slots of each newly reached state, then runs the event's action, all
 * under one lock, raising diagnostics along the way.
 */
using System;
using System.Linq;

namespace TabCommon.Helper
{
    public class StateMachine<TStates, TEvents>
        where TStates : struct, IConvertible, IComparable
        where TEvents : struct, IConvertible, IComparable
    {
        //Extensive State Machine. Generics, Enum's only.

        #region ctor and related code

        static StateMachine()
        {
            // Runs once per closed generic type; a non-enum argument surfaces as a
            // TypeInitializationException wrapping this ArgumentException.
            if (!(default(TStates) is Enum)) throw new ArgumentException("TStates must be an enumerated type!");
            if (!(default(TEvents) is Enum)) throw new ArgumentException("TEvents must be an enumerated type!");
        }

        private readonly int _nStates = Enum.GetValues(typeof(TStates)).Length;
        private readonly int _nEvents = Enum.GetValues(typeof(TEvents)).Length;
        /// <summary>
        /// Column of the entry slot: index _nEvents, one past the last event.
        /// </summary>
        private readonly int EV_STATE_INIT;

        public StateMachine(TStates initialState)
        {
            _transitions = new TStates[_nStates * (_nEvents + 1)];
            _actions = new Action<object>[_nStates * (_nEvents + 1)];
            EV_STATE_INIT = _nEvents;
            _sync = new object();

            _currentEvent = 0;
            _currentState = initialState;
            _eventLoopActive = false;
            InitAsEventTolerant();
        }

        #endregion

        #region Public

        public TStates CurrentState => _currentState;

        #endregion

        #region IndexCalculations

        private int INDEX(int _state, int _event)
        {
            // Each row is _nEvents + 1 slots wide. Example: 3 states and 2 events give width 3 and
            // a 9-slot table; state 2 with event 1 is index 7, and the entry slot of state 1 is
            // index 5. Enum values must run from 0 to count-1, or indexes collide or fall outside
            // the table.
            return _state * (_nEvents + 1) + _event;
        }

        private int INDEX(TStates _state, int _event)
        {
            return INDEX(_state.ToInt32(null), _event);
        }

        private int INDEX(TStates _state, TEvents _event)
        {
            return INDEX(_state.ToInt32(null), _event.ToInt32(null));
        }

        #endregion

        #region Build state table

        private void InitAsEventTolerant()
        {
            //ForEach(State state){ State State(Event) -> State, Func} in Table
            var states = Enum.GetValues(typeof(TStates)).Cast<TStates>();
            foreach (var state in states)
            for (var j = 0; j <= _nEvents; j++)
            {
                var i = INDEX(state, j);
                _transitions[i] = state;
                _actions[i] = null;
            }
        }

        public void InitAsEventFaultSensible(Action<object> errorAction)
        {
            var states = Enum.GetValues(typeof(TStates)).Cast<TStates>();
            foreach (var state in states)
            {
                var i = INDEX(state, EV_STATE_INIT);
                _transitions[i] = state;
                _actions[i] = null;
                // Every real event calls errorAction and stays in the state; only the entry slot
                // keeps no action.
                for (var event_index = 0; event_index < _nEvents; event_index++)
                {
                    i = INDEX(state, event_index);
                    _transitions[i] = state;
                    _actions[i] = errorAction;
                }
            }
        }

        public void Build(TStates state, TEvents ev, TStates nextState, Action<object> action)
        {
            _transitions[INDEX(state, ev)] = nextState;
            _actions[INDEX(state, ev)] = action;
        }

        public void OnInit(TStates state, TStates nextState, Action<object> action)
        {
            _transitions[INDEX(state, EV_STATE_INIT)] = nextState;
            _actions[INDEX(state, EV_STATE_INIT)] = action;
        }

        #endregion

        #region EventLoop

        private TStates[] _transitions;
        private Action<object>[] _actions;
        private Action<object> _currentAction;
        private TStates _currentState;
        private int _currentEvent;
        private object _currentData;
        private bool _eventLoopActive;
        private bool _eventsTodo;
        private readonly object _sync;

        /// <summary>
        /// Implements the Event Queue, waits for (new) event, then process it, transitions to a new state, continue
        /// </summary>
        /// <param name="ev">waiting event</param>
        public void Event(TEvents ev)
        {
            Event(ev, null);
        }

        public void Event(TEvents ev, object data)
        {
            lock (_sync)
            {
                InternalEvent(ev, data);
                // Only the outermost call runs the loop. An action that calls Event on the same
                // thread re-enters the lock, records its transition and returns, and the loop then
                // runs that new action. The pending slot holds one action, so a later event raised
                // before the loop resumes replaces an earlier one.
                if (!_eventLoopActive)
                {
                    _eventLoopActive = true;
                    while (_eventsTodo)
                    {
                        var actiondata = _currentData;
                        _currentData = null;
                        _eventsTodo = false;
                        try
                        {
                            _currentAction?.Invoke(actiondata);
                        }
                        catch (Exception ex)
                        {
                            Log.Exception("Unhandled Exception in Statemachine: " + ex.ToString());
                            // Cleared before rethrowing so that later events can start the loop
                            // again.
                            _eventLoopActive = false;
                            throw;
                        }
                        //Do not stop new arriving events also do not block threads, which put in more then 1 event          
                    }

                    _eventLoopActive = false;
                }
            }
        }

        private void InternalEvent(TEvents ev, object data)
        {
            // Events raised from an entry action, while _currentEvent marks the entry slot, are
            // ignored.
            if (_currentEvent == EV_STATE_INIT) return;
            OnDiagEvent(ev, _currentState);
            var nextstate = _transitions[INDEX(_currentState, ev)];
            _currentAction = _actions[INDEX(_currentState, ev)];
            try
            {
                _currentState = ProcessNextState(nextstate);
            }
            finally
            {
                // Set in finally so that a throwing entry action does not leave the machine
                // ignoring all later events.
                _currentEvent = ev.ToInt32(null);
            }
            _currentData = data;
            _eventsTodo = true;
        }

        /// <summary>
        /// Follows entry slots until one points to its own state, running each reached state's
        /// entry action on the way, so entry actions run before the event's action. Example: A
        /// --ev--&gt; B with OnInit(B, C, enterB) runs enterB and moves to C. It then runs C's
        /// entry action and stops, because C's entry slot defaults to C. Entry slots that form a
        /// cycle never stop.
        /// </summary>
        private TStates ProcessNextState(TStates nextstate)
        {
            while (nextstate.CompareTo(_currentState) != 0)
            {
                OnDiagState(_currentState, nextstate);
                _currentState = nextstate;
                _currentEvent = EV_STATE_INIT;
                _actions[INDEX(_currentState, EV_STATE_INIT)]?.Invoke(null);
                nextstate = _transitions[INDEX(_currentState, EV_STATE_INIT)];
            }

            return nextstate;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Raised before the lookup, with the state in which the event arrives.
        /// </summary>
        public event Action<TEvents, TStates> DiagEvent;

        protected virtual void OnDiagEvent(TEvents ev, TStates state)
        {
            DiagEvent?.Invoke(ev, state);
        }

        public event Action<TStates, TStates> DiagState;

        protected virtual void OnDiagState(TStates currentState, TStates nextState)
        {
            DiagState?.Invoke(currentState, nextState);
        }

        #endregion
    }
}
