/*
 * A table-driven state machine that maps each (state, event) pair to a next state and an optional
 * action. Create returns a builder whose Add writes straight into this machine's table, and Build
 * hands back the same instance. Event looks up the pair, switches state, runs the action with the
 * given parameter, and reports each step through DebuggingInfo.
 */
using System;
using System.Collections.Generic;

namespace DView.View
{
    public class StateMachine<TState, TEvent>
        where TState : Enum
        where TEvent : Enum
    {
        /// <summary>
        /// Keyed by the pair, so a later Add for the same state and event replaces the earlier
        /// entry.
        /// </summary>
        private readonly Dictionary<(TState State, TEvent Event), (TState State, Action<object> Action)> _transitions;
        private TState _currentState;

        public StateMachine(TState initialState)
        {
            _currentState = initialState;
            _transitions = [];
            Debugging = new DebuggingInfo();
        }

        public DebuggingInfo Debugging { get; }

        public StateMachineBuilder Create()
        {
            return new StateMachineBuilder(this);
        }

        /// <summary>
        /// The state changes before the action runs, so the action, and any Event call it makes,
        /// sees the new state. An unknown pair leaves the state unchanged. An exception from the
        /// action keeps the new state and reaches only DiagException subscribers.
        /// </summary>
        public void Event(TEvent ev, object parameter = null)
        {
            try
            {
                Debugging.OnDiagEvent(ev, _currentState);
                if (_transitions.TryGetValue((_currentState, ev), out var transition))
                {
                    var oldState = _currentState;
                    _currentState = transition.State;

                    Debugging.OnDiagState(oldState, _currentState);

                    if (transition.Action != null)
                    {
                        Debugging.OnDiagAction(transition.Action.Method.Name);
                        transition.Action.Invoke(parameter);

                    }
                }

            }
            catch (Exception ex)
            {
                Debugging.OnDiagException(ex);
            }
        }

        /// <summary>
        /// Hooks for tracing events, state changes, action names and exceptions. Each On method
        /// raises its event only when someone has subscribed.
        /// </summary>
        public class DebuggingInfo
        {
            public event Action<TState, TState> DiagState;
            public event Action<TEvent, TState> DiagEvent;
            public event Action<string> DiagAction;
            public event Action<Exception> DiagException;

            public void OnDiagState(TState from, TState to)
            {
                DiagState?.Invoke(from, to);
            }

            public void OnDiagEvent(TEvent ev, TState state)
            {
                DiagEvent?.Invoke(ev, state);
            }

            public void OnDiagAction(string action)
            {
                DiagAction?.Invoke(action);
            }

            public void OnDiagException(Exception ex)
            {
                DiagException?.Invoke(ex);
            }
        }

        /// <summary>
        /// Returns itself from Add so that transitions can be chained, and needs no Build call,
        /// since Add already writes into the machine.
        /// </summary>
        public class StateMachineBuilder(StateMachine<TState, TEvent> stateMachine)
        {
            private readonly StateMachine<TState, TEvent> _stateMachine = stateMachine;

            public StateMachineBuilder Add(TState state, TEvent ev, TState nextState, Action<object> action = null)
            {
                _stateMachine._transitions[(state, ev)] = (nextState, action);
                return this;
            }

            public StateMachine<TState, TEvent> Build()
            {
                return _stateMachine;
            }

        }
    }
}
