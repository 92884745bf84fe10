using Utils;

namespace UtilsExample;

/// <summary>
/// A small door controller on Utils' StateMachine: transitions, an entry chain and an event
/// raised from inside an action, printed through Debugging.
/// </summary>
internal static class Program
{
    private enum States { Closed, Opening, Open, Locked }

    private enum Events { Open, Opened, Close, Lock }

    private static readonly StateMachine<States, Events> machine = new(States.Closed);

    private static void Main()
    {
        machine.Debugging.DiagEvent += (ev, state) => Console.WriteLine($"Ereignis {ev} in {state}");
        machine.Debugging.DiagState += (from, to) => Console.WriteLine($"Zustand {from} -> {to}");
        machine.Debugging.DiagAction += action => Console.WriteLine($"Aktion {action}");

        machine.Create()
            .Add(States.Closed, Events.Open, States.Opening, StartMotor)
            .Add(States.Opening, Events.Opened, States.Open, null)
            .Add(States.Open, Events.Close, States.Closed, null)
            .Add(States.Closed, Events.Lock, States.Locked, null)
            .Build();
        // Entering Opening runs its entry action and stays; the motor's action then reports Opened.
        machine.OnInit(States.Opening, States.Opening, DoorMoves);
        // Entering Locked chains on at once, back to Closed.
        machine.OnInit(States.Locked, States.Closed, LockAndRelease);

        machine.Event(Events.Open, "Besucher");
        machine.Event(Events.Close);
        machine.Event(Events.Lock);
        Console.WriteLine("Ende in " + machine.CurrentState);
    }

    private static void StartMotor(object data)
    {
        Console.WriteLine("Motor läuft für " + data);
        machine.Event(Events.Opened);
    }

    private static void DoorMoves(object data) => Console.WriteLine("Tür fährt auf");

    private static void LockAndRelease(object data) => Console.WriteLine("Verriegelt und wieder frei");
}
