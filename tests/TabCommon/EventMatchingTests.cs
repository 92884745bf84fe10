/*
 * Builds Connections and Eventtriggers in memory from four fixed points and two levels, and checks
 * how IsTriggered and GetTriggerList decide. Con sets the logic and events and then calls
 * UpdateFlags against AllPoints; that call gives a connection its flags, and without it a
 * connection never triggers. Trigger builds the event side from a batch with the same point list
 * and levels, so both sides are set up from identical points.
 */
using TabCommon;
using TabCommon.Types;
using TabConnection.API;

namespace Tests.TabCommon;

/// <summary>
/// ConnectionFlags through Eventtrigger and Connection.IsTriggered, as CommunicationStateMachine
/// uses them for an event batch.
/// </summary>
public class EventMatchingTests
{
    /// <summary>
    /// Panel 2, group 5, melder 3: the point the alarm event below hits.
    /// </summary>
    private static readonly MeldePunkt Detector = Point(2, 5, 3);
    /// <summary>
    /// Melder 0 stands for the whole of group 5, so it also matches Detector.
    /// </summary>
    private static readonly MeldePunkt Group = Point(2, 5, 0);
    /// <summary>
    /// Panel 0 matches group 5 on any panel.
    /// </summary>
    private static readonly MeldePunkt AnyPanelGroup = Point(0, 5, 0);
    /// <summary>
    /// A point in another group that no event in these tests hits.
    /// </summary>
    private static readonly MeldePunkt Other = Point(2, 6, 1);
    private static readonly List<MeldePunkt> AllPoints = new() { Detector, Group, AnyPanelGroup, Other };

    // Level 1 takes code 10 (Alarm), level 2 code 20 (Störung).
    private static readonly Dictionary<int, LevelInfo> Levels = new()
    {
        { 1, new LevelInfo { Name = "Alarm", Codes = new Dictionary<int, string> { { 10, "feuer" } } } },
        { 2, new LevelInfo { Name = "Störung", Codes = new Dictionary<int, string> { { 20, "stoe" } } } },
    };

    /// <summary>
    /// Code 10 belongs to level 1, so this event is an alarm on Detector.
    /// </summary>
    private static readonly EventDataSmall AlarmOnDetector = new() { id = 1, eventCode = 10, bmzNr = 2, gruppe = 5, melder = 3, typ = 199 };

    /// <summary>
    /// The map key comes from GetMapKey, so points built here match keys made anywhere else.
    /// </summary>
    private static MeldePunkt Point(int bmz, int gruppe, int melder) =>
        new() { typ = 199, bmz = bmz, gruppe = gruppe, melder = melder, mapKey = MeldePunkt.GetMapKey(199, bmz, gruppe, melder) };

    private static Connection Con(ConnectionLogic_e logic, params (MeldePunkt mp, string suffix)[] events)
    {
        var con = new Connection { MeldepunkteLogic = logic };
        con.Events = events.Select(e => new Ereignis { MeldePunkt = e.mp, EbenenSuffix = e.suffix }).ToList();
        con.UpdateFlags(AllPoints);
        return con;
    }

    private static Eventtrigger Trigger(params EventDataSmall[] events) => new(events.ToList(), AllPoints, Levels);

    [Fact]
    public void OrConnectionIsTriggeredAndGetsItsBaseEvent()
    {
        var trigger = Trigger(AlarmOnDetector);
        var con = Con(ConnectionLogic_e.OR, (Other, ""), (Detector, ""));

        Assert.True(con.IsTriggered(trigger));
        // GetTriggerList returns the events of the batch that triggered the connection.
        Assert.Equal(new[] { AlarmOnDetector }, trigger.GetTriggerList(con));
    }

    [Fact]
    public void AndNeedsEveryPointAndNotNeedsNone()
    {
        var trigger = Trigger(AlarmOnDetector);

        Assert.False(Con(ConnectionLogic_e.AND, (Detector, ""), (Other, "")).IsTriggered(trigger));
        // AND is met by Detector and Group, since the group point matches the detector's event;
        // Other has no event, so Detector and Other fails.
        Assert.True(Con(ConnectionLogic_e.AND, (Detector, ""), (Group, "")).IsTriggered(trigger));
        Assert.True(Con(ConnectionLogic_e.NOT, (Other, "")).IsTriggered(trigger));
        Assert.False(Con(ConnectionLogic_e.NOT, (Detector, "")).IsTriggered(trigger));
        // AND with no points is not met, while ALLWAYS is met without any event.
        Assert.False(Con(ConnectionLogic_e.AND).IsTriggered(trigger));
        Assert.True(Con(ConnectionLogic_e.ALLWAYS).IsTriggered(trigger));
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("1", true)]
    [InlineData("2", false)]
    public void LevelSuffixSelectsTheEventsLevel(string suffix, bool triggered)
    {
        var trigger = Trigger(AlarmOnDetector);
        var con = Con(ConnectionLogic_e.OR, (Detector, suffix));

        // An empty suffix takes any level, "1" takes the alarm's level, and "2" takes only code
        // 20, which the batch lacks.
        Assert.Equal(triggered, con.IsTriggered(trigger));
        Assert.Equal(triggered ? 1 : 0, trigger.GetTriggerList(con).Count);
    }

    [Fact]
    public void WildcardKeysMatchAnyPanelAndWholeGroup()
    {
        var trigger = Trigger(AlarmOnDetector);

        Assert.True(Con(ConnectionLogic_e.OR, (AnyPanelGroup, "")).IsTriggered(trigger));
        Assert.True(Con(ConnectionLogic_e.OR, (Group, "1")).IsTriggered(trigger));
        // The base event is found once, though it stands under several wildcard keys.
        Assert.Single(trigger.GetTriggerList(Con(ConnectionLogic_e.OR, (Group, ""), (AnyPanelGroup, ""), (Detector, ""))));
    }

    [Theory]
    [InlineData(ConnectionLogic_e.OR, false)]
    [InlineData(ConnectionLogic_e.AND, true)]
    public void NotFlagsVetoTheTrigger(ConnectionLogic_e notLogic, bool triggered)
    {
        var trigger = Trigger(AlarmOnDetector);
        // Group matches the event and Other does not, so OR over the NOT events vetoes the
        // trigger, while AND over them does not.
        var con = new Connection
        {
            MeldepunkteLogic = ConnectionLogic_e.OR,
            NotMeldepunkteLogic = notLogic,
            Events = { new Ereignis { MeldePunkt = Detector } },
            NotEvents = { new Ereignis { MeldePunkt = Group }, new Ereignis { MeldePunkt = Other } },
        };
        con.UpdateFlags(AllPoints);

        Assert.Equal(triggered, con.IsTriggered(trigger));
    }

    [Fact]
    public void ConnectionWithoutFlagsNeverTriggers()
    {
        // UpdateFlags is never called here, so even ALLWAYS gives false.
        Assert.False(new Connection { MeldepunkteLogic = ConnectionLogic_e.ALLWAYS }.IsTriggered(Trigger(AlarmOnDetector)));
    }

    [Fact]
    public void PointsPastTheFirstWordUseLaterWords()
    {
        // Seventy points, groups 1 to 70; index 68 is group 69.
        var points = Enumerable.Range(1, 70).Select(i => Point(1, i, 0)).ToList();
        var con = new Connection { Events = { new Ereignis { MeldePunkt = points[68] } } };
        con.UpdateFlags(points);
        var trigger = new Eventtrigger(new List<EventDataSmall> { new() { eventCode = 10, bmzNr = 1, gruppe = 69, typ = 199 } }, points, Levels);

        // Group 69 lies past the first flag word, so the entry for the empty suffix holds two
        // words.
        Assert.Equal(2, con.MeldepunktFlags.Flags[""].Length);
        Assert.True(con.IsTriggered(trigger));
        Assert.Equal(69, trigger.GetTriggerList(con).Single().gruppe);
    }
}
