/*
 * Runs a console client against a box. It sets an ID provider, builds the security, quality, API,
 * login and communication objects, subscribes to the change events to print summaries, connects,
 * and waits for Enter before closing. Received Meldepunkte and Darstellungen are kept in static
 * fields because Prepare needs them when connections arrive. Prepared connections go back through
 * UpdateConnections.
 */
using TabCommon;
using TabCommon.API;
using TabCommon.Types;
using TabConnection.API;

namespace TabCommonExample;

/// <summary>
/// Does the display client's part: creates the classes, hands in what TabCommon asks for and
/// prints what it reports. Usage: TabCommonExample.exe ADDRESS (for example 127.0.0.1:8080).
/// </summary>
internal static class Program
{
    /// <summary>
    /// Each change event replaces these lists whole. Prepare reads them, so connections are matched
    /// only against what has arrived so far.
    /// </summary>
    private static List<MeldePunkt> s_meldepunkte = new();
    private static List<Darstellung> s_darstellungen = new();

    private static void Main(string[] args)
    {
        string address = args.Length > 0 ? args[0] : "127.0.0.1:8080";
        // ID.TabID stays null until a provider is set, so this comes before anything that could
        // ask for it.
        ID.SetIDProvider(new ExampleIDProvider());
        var security = new SecurityProvider();
        var quality = new ConnectionQualityProvider();
        var api = new ApiCalls(security, quality);
        var login = new LoginStateMachine(security, api);
        var communication = new CommunicationStateMachine(api, login, address, true, new ButtonStates());

        communication.StatusMessage += (s, e) => Print(e.GeneralMessage + e.DetailMessage);
        communication.PINRequest += (s, e) => Print($"PIN-Anfrage: Code {e.Pin} an der Box registrieren");
        communication.LoginStateChanged += (s, e) => Print("Angemeldet: " + e.LoggedIn);
        communication.LevelsChanged += (s, e) => Print($"{e.Levels.Count} Ebenen");
        communication.WebcamChanged += (s, e) => Print($"{e.Webcams.Count} Webcams");
        communication.BereicheChanged += (s, e) => Print($"{e.Bereiche.Count} Bereiche");
        communication.MeldepunkteChanged += (s, e) => { s_meldepunkte = e.MeldePunkte; Print($"{e.MeldePunkte.Count} Meldepunkte"); };
        communication.DarstellungenChanged += (s, e) => { s_darstellungen = e.Darstellungen; Print($"{e.Darstellungen.Count} Darstellungen"); };
        // Prepare runs first, so the list passed back already carries events, Darstellung and
        // flags.
        communication.ConnectionsChanged += (s, e) => { Prepare(e.Connections); communication.UpdateConnections(e.Connections); Print($"{e.Connections.Count} Verbindungen"); };
        communication.SectionConnectionsChanged += (s, e) => Print($"{e.SectionConnections.Count} Bereichsverbindungen");
        // ButtonConfig may be null, and the count then prints 0.
        communication.CustomButtonConfigChanged += (s, e) => Print($"{e.ButtonConfig?.Groups.Sum(g => g.Buttons.Count) ?? 0} Bedienungen");
        communication.EventsReceived += (s, e) =>
        {
            foreach (EventData data in e.Events)
                Print($"Ereignis: {data.Alias} ({data.SectionName}): " + string.Join(", ", data.BaseEvents.Select(b => b.DebugDisplay)));
        };
        // Only answers slower than 1000 ms are printed.
        quality.WaitTimeChanged += (s, e) => { if (e.Time > 1000) Print($"Langsame Antwort: {e.Time} ms"); };

        communication.Connect();
        Print("Verbinde mit " + address + " (Enter beendet)...");
        Console.ReadLine();
        communication.Close();
    }

    /// <summary>
    /// The caller prepares the connections: events from their map keys ("KEY" or
    /// "KEY.LEVELSUFFIX"), their Darstellung and their flags.
    /// </summary>
    private static void Prepare(List<Connection> _connections)
    {
        foreach (Connection connection in _connections)
        {
            // Each key is split at its first dot only: "12.A.B" gives point key "12" and suffix
            // "A.B", and a key without a dot gets suffix "". A point missing from the list comes
            // from CreateFromMapKey, and events whose point is still null are dropped.
            connection.Events = connection.MapKeys.Select(key => key.Split(new[] { '.' }, 2))
                .Select(parts => new Ereignis { MeldePunkt = s_meldepunkte.FirstOrDefault(m => m.mapKey == parts[0]) ?? MeldePunkt.CreateFromMapKey(parts[0]), EbenenSuffix = parts.Length > 1 ? parts[1] : "" })
                .Where(ereignis => ereignis.MeldePunkt != null).ToList();
            // Null when no Darstellung has the connection's PointConfID.
            connection.Darstellung = s_darstellungen.FirstOrDefault(d => d.IDKey == connection.PointConfID);
            connection.UpdateFlags(s_meldepunkte);
        }
    }

    private static void Print(string _text) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + _text);

    private class ExampleIDProvider : IIDProvider
    {
        /// <summary>
        /// Fixed per machine, so the LoginCode derived from it stays the same across runs.
        /// </summary>
        public string GetID() => "example-" + Environment.MachineName;

        public string GetName() => Environment.MachineName;
    }

    private class ButtonStates : ICustomButtonDataManager
    {
        private List<CustomButtonState> m_states = new();

        public CustomButtonState GetState(int buttonId) => m_states.FirstOrDefault(s => s.Index == buttonId);

        public void UpdateStates(List<CustomButtonState> states)
        {
            // Prints only when some incoming button differs from its stored state. A button not
            // stored yet counts as changed, because its lookup gives null.
            if (states != null && states.Any(s => GetState(s.Index)?.ButtonState != s.ButtonState))
                Print("Bedienungen: " + string.Join(", ", states.Select(s => $"{s.Title}={(s.ButtonState ? "an" : "aus")}")));
            // A null list clears the stored states.
            m_states = states ?? new();
        }
    }
}
