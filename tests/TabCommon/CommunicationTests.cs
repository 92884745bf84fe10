/*
 * Drives a CommunicationStateMachine in unicast mode against a BoxSession and records what its
 * events deliver in fields and concurrent queues, which the tests then poll. The constructor wires
 * every handler before Connect and blocks until a true login state is seen, so each test starts
 * logged in. Dispose closes the machine before the session, so the box is still up while the
 * client shuts down. The ConnectionsChanged handler does the display client's part: it fills each
 * connection from the last received point and Darstellung lists and hands them back through
 * UpdateConnections.
 */
using System.Collections.Concurrent;
using TabCommon;
using TabCommon.Types;

namespace Tests.TabCommon;

/// <summary>
/// CommunicationStateMachine in unicast mode against the box stand-in, with the caller's part
/// (prepared connections, custom button states) as a display client does it.
/// </summary>
[Collection(nameof(SessionTests))]
public class CommunicationTests : IDisposable
{
    private readonly BoxSession m_session = new();
    private readonly CommunicationStateMachine m_communication;
    private readonly ConcurrentQueue<EventsReceivedEventArgs> m_events = new();
    private readonly ConcurrentQueue<ConfigChangedEventArgs> m_configs = new();
    private readonly ConcurrentQueue<bool> m_loginStates = new();
    private readonly ButtonStates m_buttons = new();
    /// <summary>
    /// Set by MeldepunkteChanged and read by Prepare, so the point list must have arrived before
    /// any ConnectionsChanged, or First in Prepare fails on null.
    /// </summary>
    private List<MeldePunkt> m_meldepunkte;
    private List<Darstellung> m_darstellungen;
    /// <summary>
    /// Counts NewEventsComming raises; the event test only checks that it is above zero.
    /// </summary>
    private int m_newEvents;
    private DateTime? m_exploreTime;

    public CommunicationTests()
    {
        m_communication = new CommunicationStateMachine(m_session.Api, m_session.Login, m_session.Address, true, m_buttons);
        m_communication.MeldepunkteChanged += (s, e) => m_meldepunkte = e.MeldePunkte;
        m_communication.DarstellungenChanged += (s, e) => m_darstellungen = e.Darstellungen;
        m_communication.ConnectionsChanged += (s, e) => Prepare(e.Connections);
        m_communication.ConfigChanged += (s, e) => m_configs.Enqueue(e);
        m_communication.LoginStateChanged += (s, e) => m_loginStates.Enqueue(e.LoggedIn);
        m_communication.EventsReceived += (s, e) => m_events.Enqueue(e);
        m_communication.NewEventsComming += (s, e) => m_newEvents++;
        m_communication.ExploreTimeChanged += (s, e) => m_exploreTime = e.ExploreTime;
        m_communication.Connect();
        // The joined status messages go to WaitFor with the 30 limit, so a stuck login reports how
        // far it got.
        TestEnvironment.WaitFor(() => m_loginStates.Contains(true), 30, () => string.Join("\n", m_session.Messages));
    }

    public void Dispose()
    {
        m_communication.Close();
        m_session.Dispose();
    }

    private void Prepare(List<Connection> _connections)
    {
        foreach (Connection connection in _connections)
        {
            // Rebuilds the Ereignis list from the map keys rather than adding to it; First throws
            // if a key has no point in the last received list.
            connection.Events = connection.MapKeys.Select(key => new Ereignis { MeldePunkt = m_meldepunkte.First(m => m.mapKey == key) }).ToList();
            // FirstOrDefault leaves Darstellung null when no entry has the connection's
            // PointConfID.
            connection.Darstellung = m_darstellungen.FirstOrDefault(d => d.IDKey == connection.PointConfID);
            // UpdateFlags builds the flags that IsTriggered needs; a connection without them never
            // triggers (see EventMatchingTests).
            connection.UpdateFlags(m_meldepunkte);
        }
        m_communication.UpdateConnections(_connections);
    }

    private EventsReceivedEventArgs WaitForEvents(Func<EventsReceivedEventArgs, bool> _match)
    {
        EventsReceivedEventArgs found = null;
        // found is reassigned on every poll, so only the newest batch is tested and returned; an
        // earlier batch that matched but was followed by another does not count.
        TestEnvironment.WaitFor(() => (found = m_events.LastOrDefault()) != null && _match(found), 20);
        return found;
    }

    [Fact]
    public void EventsArriveWithTheirTriggeredConnection()
    {
        m_session.Box.ExploreTime = 60;
        m_session.Box.AddEvent(0, 1, 1, 2, 199, "Feuer Flur");
        m_session.Box.AddEvent(1, 1, 2, 7, 199, "Störung");

        var received = WaitForEvents(e => e.Events.Count == 2);

        // Exactly one of the two events may carry a connection. The box's setup links it to
        // connection 10 with alias Feuer, and the other must come back under the alias Unlinked.
        EventData fire = received.Events.Single(e => e.Connection != null);
        Assert.Equal(10, fire.Connection.IDKey);
        Assert.Equal("Feuer", fire.Darstellung.Alias);
        Assert.Equal("Feuer", fire.Config.Text);
        Assert.Equal("Feuer Flur", fire.BaseEvents.Single().text);
        EventData unlinked = received.Events.Single(e => e.Alias == "Unlinked");
        Assert.Equal("Störung", unlinked.BaseEvents.Single().text);
        Assert.True(m_newEvents > 0);
        Assert.NotNull(m_exploreTime);
        Assert.Contains(m_session.Requests, r => r.Contains("Handshake=2"));
    }

    [Fact]
    public void CustomButtonStatesReachTheDataManager()
    {
        // Button states arrive through polling, so the test waits for button 2 to appear before it
        // reads the title.
        TestEnvironment.WaitFor(() => m_buttons.GetState(2) != null, 10);

        Assert.Equal("Scharfschalten", m_buttons.GetState(2).Title);
    }

    [Fact]
    public void AConfigChangeOnTheBoxLeadsToANewLogin()
    {
        // Raises the box's config ID; the running machine must notice and report ConfID 2 through
        // ConfigChanged.
        Assert.True(m_session.Api.IncConfig(m_session.Address).Result);

        TestEnvironment.WaitFor(() => m_configs.Any(c => c.Config.ConfID == 2), 20);
    }

    [Fact]
    public void AConnectRightAfterClosePollsAsOften()
    {
        m_communication.Close();
        m_communication.Connect();
        // Two true logins are expected: the constructor's and the one after the reconnect.
        TestEnvironment.WaitFor(() => m_loginStates.Count(s => s) == 2, 30);
        int polls = m_session.RequestCount("custombuttons=1&instruction=get");
        Thread.Sleep(4000); // four polls of the button states

        // Four seconds are expected to give about four polls. The range of 2 to 5 allows for
        // timing, but a reconnect that doubled the polling would go past it.
        Assert.InRange(m_session.RequestCount("custombuttons=1&instruction=get") - polls, 2, 5);
    }

    [Fact]
    public void TheBoxGoingAwayDisconnectsAndLogsInAgainWhenItIsBack()
    {
        m_session.Box.Stop();
        // The queue already holds the constructor's true, so a false as the last entry means a
        // logout was recorded after the box stopped.
        TestEnvironment.WaitFor(() => m_loginStates.LastOrDefault() == false, 30);
        int logins = m_loginStates.Count(s => s);

        m_session.Box.Start();

        TestEnvironment.WaitFor(() => m_loginStates.Count(s => s) > logins, 40);
    }

    private class ButtonStates : ICustomButtonDataManager
    {
        private List<CustomButtonState> m_states = new();

        public CustomButtonState GetState(int buttonId) => m_states.FirstOrDefault(s => s.Index == buttonId);

        /// <summary>
        /// A null list keeps the earlier states, so GetState goes on answering.
        /// </summary>
        public void UpdateStates(List<CustomButtonState> states) => m_states = states ?? m_states;
    }
}
