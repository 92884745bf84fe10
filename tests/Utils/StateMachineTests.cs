/*
 * These tests exercise StateMachine<S, E> using small private enums, and each builds a fresh
 * machine that starts in S.A. They cover transitions registered through the Create/Add builder and
 * through Build, entry actions set with OnInit, events raised from inside actions, the
 * fault-sensible mode, and the Debugging reports and their filters.
 */
using Utils;

namespace Tests.Utils;

/// <summary>
/// U1: Utils' table-driven StateMachine.
/// </summary>
public class StateMachineTests
{
    private enum S { A, B, C, D }

    private enum E { Go, Back, Fail }

    [Fact]
    public void TransitionsRunTheirActionsWithTheEventsData()
    {
        var machine = new StateMachine<S, E>(S.A);
        var seen = new List<object>();
        // The builder chain and the direct Build call below both add transitions to the same
        // table.
        machine.Create().Add(S.A, E.Go, S.B, d => seen.Add(d)).Add(S.B, E.Back, S.A, null).Build();
        machine.Build(S.B, E.Go, S.C, d => seen.Add("B->C"));

        // Go carries 42 to the A to B action. Fail has no transition in B, so it changes nothing,
        // and the second Go moves B to C.
        machine.Event(E.Go, 42);
        machine.Event(E.Fail);
        machine.Event(E.Go);

        Assert.Equal(S.C, machine.CurrentState);
        Assert.Equal(new object[] { 42, "B->C" }, seen);
    }

    [Fact]
    public void EntryChainsRunUntilAStateStays()
    {
        var machine = new StateMachine<S, E>(S.A);
        var entered = new List<S>();
        machine.Build(S.A, E.Go, S.B, null);
        // Entering B runs this action and then moves on to C. C's entry keeps C, which ends the
        // chain. The Back raised there has no transition from C, so C stays.
        machine.OnInit(S.B, S.C, d => entered.Add(S.B));
        machine.OnInit(S.C, S.C, d => { entered.Add(S.C); machine.Event(E.Back); });

        machine.Event(E.Go);

        Assert.Equal("B,C", string.Join(",", entered));
        Assert.Equal(S.C, machine.CurrentState);
    }

    [Fact]
    public void AnEntryActionThatThrowsLeavesTheMachineWorking()
    {
        var machine = new StateMachine<S, E>(S.A);
        machine.Build(S.A, E.Go, S.B, null);
        machine.OnInit(S.B, S.B, d => throw new InvalidOperationException("kaputt"));
        machine.Build(S.B, E.Go, S.C, null);

        // The exception from B's entry action escapes Event, yet the machine is left in B: the
        // next Go still reaches C.
        Assert.Throws<InvalidOperationException>(() => machine.Event(E.Go));
        machine.Event(E.Go);

        Assert.Equal(S.C, machine.CurrentState);
    }

    [Fact]
    public void AnEventRaisedInAnActionIsProcessedAfterIt()
    {
        var machine = new StateMachine<S, E>(S.A);
        var order = new List<string>();
        // The nested Go is only processed after this action returns, so "go done" is recorded
        // before "second".
        machine.Build(S.A, E.Go, S.B, d => { order.Add("go"); machine.Event(E.Go); order.Add("go done"); });
        machine.Build(S.B, E.Go, S.C, d => order.Add("second"));

        machine.Event(E.Go);

        Assert.Equal(new[] { "go", "go done", "second" }, order);
        Assert.Equal(S.C, machine.CurrentState);
    }

    [Fact]
    public void FaultSensibleModeReportsUnexpectedEventsAndExceptionsAreReported()
    {
        var machine = new StateMachine<S, E>(S.A);
        var faults = new List<S>();
        var exceptions = new List<Exception>();
        // The fault callback records the state in which an unexpected event arrived: Back in A,
        // then Fail in B.
        machine.InitAsEventFaultSensible(d => faults.Add(machine.CurrentState));
        machine.Build(S.A, E.Go, S.B, d => throw new InvalidOperationException("kaputt"));
        machine.Debugging.DiagException += exceptions.Add;

        machine.Event(E.Back);
        // Go still moves the machine to B. Its action's exception reaches DiagException and does
        // not escape Event, since the test goes on.
        machine.Event(E.Go);
        machine.Event(E.Fail);

        Assert.Equal("A,B", string.Join(",", faults));
        Assert.Equal("kaputt", exceptions.Single().Message);
    }

    [Fact]
    public void DebuggingReportsEventsStatesAndActionsWithItsFilters()
    {
        var machine = new StateMachine<S, E>(S.A);
        var log = new List<string>();
        machine.Build(S.A, E.Go, S.B, Moved);
        machine.Debugging.DiagEvent += (e, s) => log.Add($"{e} in {s}");
        machine.Debugging.DiagState += (f, t) => log.Add($"{f}->{t}");
        machine.Debugging.DiagAction += a => log.Add(a);
        // Fail is ignored completely, and PrintEventChangesOnly hides the repeated Back, which
        // leaves the four expected entries.
        machine.Debugging.EventsToIgnore.Add(E.Fail);
        machine.Debugging.PrintEventChangesOnly = true;

        machine.Event(E.Fail);
        machine.Event(E.Back);
        machine.Event(E.Back);
        machine.Event(E.Go);

        Assert.Equal(new[] { "Back in A", "Go in A", "A->B", "Moved" }, log);
    }

    /// <summary>
    /// This is a named method, so DiagAction reports it as "Moved".
    /// </summary>
    private static void Moved(object _data) { }
}
