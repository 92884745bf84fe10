/*
 * Keeps a link to one box alive by driving a state machine that a 100 ms loop feeds with Tick,
 * PingTimer and DiffTimerTick events, each transition running one handler. Without unicast,
 * broadcasts locate the box, the login machine logs in, and an EventFinder then receives encrypted
 * event packets. DecodeEvents decrypts those packets, filters them and maps them onto the cached
 * connections before raising EventsReceived; with unicast, event data comes back through ping
 * replies. Pings track the box's event id and config id: a new config id leads back to Login, and
 * repeated empty replies lead to Disconnected and a re-login. Login-machine events are forwarded,
 * and their data is cached for the mapping; the tick loop, async ping continuations and login
 * callbacks all touch the same fields.
 */
using TabCommon.API;
using TabCommon.Helper;
using TabCommon.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TabCommon
{
    /// <summary>
    /// Built already ticking in Idle; nothing reaches the box until Connect sends Start.
    /// </summary>
    public class CommunicationStateMachine
    {
        #region STATEMACHINE
        /// <summary>
        /// Tick, PingTimer and DiffTimerTick come from StatemachineTick; the others are raised by
        /// handlers, ping results and login callbacks.
        /// </summary>
        public enum Events
        {
            Start,
            Stop,
            Initialized,
            Error,
            Disconnect,
            Boxfound,
            Tick,
            PingTimer,
            LoggedIn,
            ConfigChange,
            DiffTimerTick,
            OK,
        }

        /// <summary>
        /// Periods, cast to uint, for the three TickCounters in StatemachineTick; they are checked
        /// only once per 100 ms pass.
        /// </summary>
        enum Timeout : uint
        {
            IdDiff = 5000,
            Ping = 2000,
            CustomButtonStates = 1000
        }

        /// <summary>
        /// ReLogin is entered only from Disconnected, and SendPing is left only through OK,
        /// Disconnect, ConfigChange, Error or Stop.
        /// </summary>
        enum States
        {
            Idle,
            Initialize,
            Disconnected,
            WaitBroadcast,
            Login,
            ReLogin,
            WaitEvents,
            SendPing,
        }



        private string m_ip;
        private bool m_running = false;
        /// <summary>
        /// Generation number of the tick loop: each StatemachineTick takes the next value and keeps
        /// running only while it is still the latest.
        /// </summary>
        private int m_tickLoop;
        /// <summary>
        /// Config id of the last ConfigChanged; a ping reply with a different ConfID raises
        /// ConfigChange, and Reset sets it back to 0.
        /// </summary>
        private int m_confid;
        /// <summary>
        /// Key from the latest ping reply for decrypting event packets; until a ping succeeds it is
        /// null, and DecodeEvents drops every packet.
        /// </summary>
        private string m_eventpass;

        private StateMachine<States, Events> m_stm;
        private ILoginStateMachine m_loginstatemachine;
        /// <summary>
        /// HistoryID of the last decoded packet; it is sent with each ping and compared with
        /// m_lastknownEventID.
        /// </summary>
        private int m_lasthistoryid;
        /// <summary>
        /// Ping failure counter; SendPingTask raises Disconnect once it passes 3.
        /// </summary>
        private int m_pingErrors;
        /// <summary>
        /// Last mapped event list, replaced as a whole under m_eventdatalock rather than edited.
        /// </summary>
        private List<EventData> m_eventdata;


        #endregion


        private BoxBroadcastFinder m_boxBroadcastFinder;
        private EventFinder m_eventfinder;



        private List<TabCommon.Types.Connection> m_connections;
        private List<SectionConnection> m_sectionConnections;
        private List<Darstellung> m_darstellungen;
        private List<MeldePunkt> m_meldePunkte;
        private Dictionary<int, TabConnection.API.LevelInfo> m_levels;

        public event EventHandler<StatusMessageEventArgs> StatusMessage;
        public event EventHandler<LoginStateChangedEventArgs> LoginStateChanged;
        public event EventHandler<BereicheChangedEventArgs> BereicheChanged;
        public event EventHandler<MeldepunkteChangedEventArgs> MeldepunkteChanged;
        public event EventHandler<WebcamsChangedEventArgs> WebcamChanged;
        public event EventHandler<DarstellungenChangedEventArgs> DarstellungenChanged;
        public event EventHandler<ConnectionsChangedEventArgs> ConnectionsChanged;
        public event EventHandler<SectionConnectionsChangedEventArgs> SectionConnectionsChanged;
        public event EventHandler<LevelsChangedEventArgs> LevelsChanged;
        public event EventHandler<PINRequestEventArgs> PINRequest;
        public event EventHandler<ConfigChangedEventArgs> ConfigChanged;
        public event EventHandler BoxFound;
        public event EventHandler<EventsReceivedEventArgs> EventsReceived;
        public event EventHandler NewEventsComming;
        public event EventHandler<ExploreTimeChangedEventArgs> ExploreTimeChanged;
        public event EventHandler<CustomButtonConfigEventArgs> CustomButtonConfigChanged;

        /// <summary>
        /// Last decrypted packet text; EventsReceived fires only when a packet differs from it.
        /// </summary>
        private string m_lasteventdatastring;
        /// <summary>
        /// Local time at which the box's explore phase ends, or null when the last packet had a
        /// negative ExploreTime.
        /// </summary>
        private DateTime? ExploreTime;

        private TabCommon.API.ApiCalls ApiCalls { get; } = null;

        private ICustomButtonDataManager CustomButtonDataManager { get; } = null;

        int EventPort { get; set; }
        string FixIP { get; }

        bool UniCast { get; } = false;
        List<int> UsedCodes { get; set; }
        List<string> ActiveLevelNames { get; set; }
        List<string> ActiveLevelIds { get; set; }

        string DeviceName { get; set; }

        string Section { get; set; }

        /// <summary>
        /// Copies the list under the lock, so callers can enumerate it while DecodeEvents swaps
        /// m_eventdata; gives an empty list when none exists.
        /// </summary>
        private List<EventData> EvenData
        {
            get
            {
                lock (m_eventdatalock)
                {
                    if (m_eventdata != null)
                        return new List<EventData>(m_eventdata);
                    return new List<EventData>();
                }
            }
        }

        public string BoxIP => m_ip;

        object m_eventdatalock = new object();
        /// <summary>
        /// EventKey from the latest ping reply, the box's newest event id.
        /// </summary>
        int m_lastknownEventID;
        /// <summary>
        /// Previous mapped list, which the next decode compares against to detect new entries.
        /// </summary>
        List<EventData> m_oldeventdata = new List<EventData>();
        /// <summary>
        /// Guards the Add in GetEventDataFromEventdatasmall.
        /// </summary>
        object parlalleeventdatalock = new object();

        /// <summary>
        /// Subscribes to every login-machine event before the machine is built, so login results
        /// can feed it as soon as Connect starts a login.
        /// </summary>
        public CommunicationStateMachine(ApiCalls apiCalls, ILoginStateMachine _loginStateMachine, string fixIpAddress = null, bool unicast = false, ICustomButtonDataManager customButtonDataManager = null)
        {
            ApiCalls = apiCalls;
            m_loginstatemachine = _loginStateMachine;
            CustomButtonDataManager = customButtonDataManager;
            FixIP = fixIpAddress;
            UniCast = unicast;

            m_loginstatemachine.StatusMessage += M_loginstatemachine_StatusMessage;
            m_loginstatemachine.LoginStateChanged += M_loginstatemachine_LoginStateChanged;
            m_loginstatemachine.ConfigChanged += M_loginstatemachine_ConfigChanged;
            m_loginstatemachine.ConnectionsChanged += M_loginstatemachine_ConnectionsChanged;
            m_loginstatemachine.SectionConnectionsChanged += M_loginstatemachine_SectionConnectionsChanged;
            m_loginstatemachine.DarstellungenChanged += M_loginstatemachine_DarstellungenChanged;
            m_loginstatemachine.BereicheChanged += M_loginstatemachine_BereicheChanged;
            m_loginstatemachine.MeldepunkteChanged += M_loginstatemachine_MeldepunkteChanged;
            m_loginstatemachine.WebcamChanged += M_loginstatemachine_WebcamChanged;
            m_loginstatemachine.PINRequest += M_loginstatemachine_PINRequest;
            m_loginstatemachine.LevelsChanged += M_loginstatemachine_LevelsChanged;
            m_loginstatemachine.Error += M_loginstatemachine_Error;
            m_loginstatemachine.CustomButtonConfigChanged += (s, e) => CustomButtonConfigChanged?.Invoke(this, e);
            

            m_stm = new StateMachine<States, Events>(States.Idle);
            BuildMachine();

            m_running = true;
            // Not awaited: the loop runs on from its first await after the constructor returns.
            StatemachineTick();
        }

        /// <summary>
        /// In Login this leads back to Initialize; in ReLogin, to Disconnected and another attempt.
        /// </summary>
        private void M_loginstatemachine_Error(object sender, EventArgs e)
        {
            m_stm.Event(Events.Error);
        }
        private void M_loginstatemachine_WebcamChanged(object sender, WebcamsChangedEventArgs e)
        {
            OnWebcamChanged(e);
        }
        /// <summary>
        /// Cached for the Eventtrigger built in GetEventDataFromEventdatasmall.
        /// </summary>
        private void M_loginstatemachine_LevelsChanged(object sender, LevelsChangedEventArgs e)
        {
            m_levels = e.Levels;
            LevelsChanged?.Invoke(this, e);
        }
        private void M_loginstatemachine_PINRequest(object sender, PINRequestEventArgs e)
        {
            OnPinRequest(e);
        }
        private void M_loginstatemachine_MeldepunkteChanged(object sender, MeldepunkteChangedEventArgs e)
        {
            m_meldePunkte = e.MeldePunkte;
            OnMeldepunkteChanged(e);
        }
        /// <summary>
        /// Copies the list, so later edits to the caller's list do not change the mapping; null
        /// gives an empty list.
        /// </summary>
        public void UpdateMeldepunkte(List<MeldePunkt> meldepunkte)
        {
            m_meldePunkte = meldepunkte?.ToList() ?? new List<MeldePunkt>();
        }
        /// <summary>
        /// Keeps the caller's list itself; DecodeEvents maps nothing until every entry in it is
        /// Initialized.
        /// </summary>
        public void UpdateConnections(List<TabCommon.Types.Connection> connections)
        {
            m_connections = connections;
        }
        private void M_loginstatemachine_BereicheChanged(object sender, BereicheChangedEventArgs e)
        {
            OnBereicheChanged(e);
        }
        private void M_loginstatemachine_DarstellungenChanged(object sender, DarstellungenChangedEventArgs e)
        {
            OnDarstellungenChanged(e);
            m_darstellungen = e.Darstellungen;
        }
        private void M_loginstatemachine_ConnectionsChanged(object sender, ConnectionsChangedEventArgs e)
        {
            OnConnectionsChanged(e);
            m_connections = e.Connections;
        }
        private void M_loginstatemachine_SectionConnectionsChanged(object sender, SectionConnectionsChangedEventArgs e)
        {
            OnSectionConnectionsChanged(e);
            m_sectionConnections = e.SectionConnections;
        }
        /// <summary>
        /// Clears event state so the new config starts fresh: history id 0 is sent with the next
        /// ping, and the empty text makes the next decoded packet raise EventsReceived. EventPort
        /// set here is what InitEventFinder binds to when LoggedIn arrives.
        /// </summary>
        private void M_loginstatemachine_ConfigChanged(object sender, ConfigChangedEventArgs e)
        {
            m_eventdata.Clear();
            m_lasthistoryid = 0;
            m_lasteventdatastring = string.Empty;
            m_confid = e.Config.ConfID;
            EventPort = e.Config.Tconf.EventPort;
            UsedCodes = e.Config.UsedCodes ?? new List<int>();
            DeviceName = e.Config.DeviceName ?? string.Empty;
            ActiveLevelNames = e.Config.LevelName ?? new List<string>();

            OnConfigChanged(e);
        }

        /// <summary>
        /// Only a successful login drives the machine; a logout is just forwarded.
        /// </summary>
        private void M_loginstatemachine_LoginStateChanged(object sender, LoginStateChangedEventArgs e)
        {
            if (e.LoggedIn == true)
                m_stm.Event(Events.LoggedIn);

            OnLoginStateChanged(e);
        }

        /// <summary>
        /// Each pass sends at most one machine event: DiffTimerTick wins over PingTimer, which wins
        /// over Tick, so when both timers expire together the ping goes out on the next pass. The
        /// button poll is awaited, so a slow request delays the next tick.
        /// </summary>
        private async Task StatemachineTick()
        {
            TabConnection.TickCounter diffTimer = new TabConnection.TickCounter((uint)Timeout.IdDiff, true);
            TabConnection.TickCounter pingTimer = new TabConnection.TickCounter((uint)Timeout.Ping, true);
            TabConnection.TickCounter customButtonStatesTimer = new TabConnection.TickCounter((uint)Timeout.CustomButtonStates, true);
            // A loop that Close ended and Connect restarted within its delay gives way to the new one.
            int loop = ++m_tickLoop;

            // Stop clears m_running, which ends the loop after its current delay.
            while (m_running == true && loop == m_tickLoop)
            {
                await Task.Delay(100);

                if (diffTimer.Expired())
                {
                    m_stm.Event(Events.DiffTimerTick);
                    diffTimer.Start();
                }
                else
                {
                    if (pingTimer.Expired())
                    {
                        m_stm.Event(Events.PingTimer);
                        pingTimer.Start();
                    }
                    else
                    {
                        m_stm.Event(Events.Tick);
                    }
                }

                // CustomButton-Zustände pollen (unabhängig von der State-Machine-Logik)
                if (customButtonStatesTimer.Expired() && m_stm.CurrentState == States.WaitEvents)
                {
                    customButtonStatesTimer.Start();
                    await PollCustomButtonStates();
                }
            }
        }

        /// <summary>
        /// Each Build maps a state and an event to a target state and a handler run on that
        /// transition; Stop leads to Idle from every state except Initialize and Disconnected.
        /// </summary>
        private void BuildMachine()
        {
            Log.Statemachine("BuildMachine");

            m_stm.Build(States.Idle, Events.Start, States.Initialize, Initialize);
            m_stm.Build(States.Idle, Events.Stop, States.Idle, Stop);

            // Initialize raises Initialized or Error from inside its own handler, and these two
            // rows take them, so entering Initialize moves straight on to WaitBroadcast or back to
            // Idle.
            m_stm.Build(States.Initialize, Events.Error, States.Idle, Stop);
            m_stm.Build(States.Initialize, Events.Initialized, States.WaitBroadcast, Start);

            // Reached through Disconnect from SendPing or Error from ReLogin, both running
            // Initialize; its Initialized then logs in again at the kept address without waiting
            // for a broadcast.
            m_stm.Build(States.Disconnected, Events.Initialized, States.ReLogin, StartDisconnected);
            m_stm.Build(States.Disconnected, Events.Error, States.Initialize, Initialize);

            m_stm.Build(States.WaitBroadcast, Events.Boxfound, States.Login, Login);
            m_stm.Build(States.WaitBroadcast, Events.Tick, States.WaitBroadcast, CheckForBroadCast);
            m_stm.Build(States.WaitBroadcast, Events.Stop, States.Idle, Stop);
            m_stm.Build(States.WaitBroadcast, Events.Error, States.Initialize, Initialize);

            m_stm.Build(States.Login, Events.Error, States.Initialize, Initialize);
            m_stm.Build(States.Login, Events.LoggedIn, States.WaitEvents, InitEventFinder);
            m_stm.Build(States.Login, Events.Stop, States.Idle, Stop);

            // Each failed re-login runs Initialize again, whose Initialized returns to ReLogin, so
            // login attempts repeat until one succeeds or Stop arrives.
            m_stm.Build(States.ReLogin, Events.Error, States.Disconnected, Initialize);
            m_stm.Build(States.ReLogin, Events.LoggedIn, States.WaitEvents, InitEventFinder);
            m_stm.Build(States.ReLogin, Events.Stop, States.Idle, Stop);

            // ConfigChange comes from a ping result, so in WaitEvents it arrives only when that
            // ping finishes after the machine has already returned here.
            m_stm.Build(States.WaitEvents, Events.ConfigChange, States.Login, Login);
            m_stm.Build(States.WaitEvents, Events.Stop, States.Idle, Stop);
            m_stm.Build(States.WaitEvents, Events.Tick, States.WaitEvents, CheckForEvents);
            m_stm.Build(States.WaitEvents, Events.PingTimer, States.SendPing, SendPing);
            m_stm.Build(States.WaitEvents, Events.Error, States.Initialize, Initialize);
            // CheckForEventIDDiff either sends a ping asking for events or raises OK at once,
            // returning to WaitEvents.
            m_stm.Build(States.WaitEvents, Events.DiffTimerTick, States.SendPing, CheckForEventIDDiff);

            m_stm.Build(States.SendPing, Events.Error, States.Initialize, Initialize);
            m_stm.Build(States.SendPing, Events.Disconnect, States.Disconnected, Initialize);
            m_stm.Build(States.SendPing, Events.Stop, States.Idle, Stop);
            // A null handler means nothing runs on return to WaitEvents.
            m_stm.Build(States.SendPing, Events.OK, States.WaitEvents, null);
            m_stm.Build(States.SendPing, Events.ConfigChange, States.Login, Login);

            // Tick is left out, since it fires every 100 ms.
            m_stm.DiagEvent += (ev, st) =>
            {
                if (ev != Events.Tick)
                    Log.Statemachine($"CSM: {ev,15} in {st}");
            };

            m_stm.DiagState += (s1, s2) =>
            {
                Log.Statemachine($"CSM: {s1,15} -> {s2}");
            };
        }

        #region PUBLIC


        /// <summary>
        /// Restarts the tick loop if Stop ended it; the new loop's higher number also retires an
        /// old loop still in its delay. Start has a transition only from Idle.
        /// </summary>
        public void Connect()
        {
            if (m_running == false)
            {
                m_running = true;
                StatemachineTick();
            }

            m_stm.Event(Events.Start);
        }
        public void Close()
        {
            m_stm.Event(Events.Stop);
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// Resets per-connection state, reports being logged out, then raises Initialized or Error.
        /// Unicast skips the broadcast listener, since the address comes from FixIP.
        /// </summary>
        void Initialize(object obj)
        {
            try
            {
                Reset();
                OnLoginStateChanged(new LoginStateChangedEventArgs() { LoggedIn = false });
                if (UniCast)
                {
                    m_stm.Event(Events.Initialized);
                }
                else
                {
                    if (RestartBroadcaster())
                    {
                        m_stm.Event(Events.Initialized);
                    }
                    else
                    {
                        OnStatusMessage(new StatusMessageEventArgs()
                        {
                            GeneralMessage = "Fehler beim Herstellen der Netzwerkverbindung!"
                        });
                        m_stm.Event(Events.Error);
                    }
                }
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// Ends the tick loop and closes the login machine; the broadcast finder is stopped but
        /// kept, as RestartBroadcaster replaces it.
        /// </summary>
        void Stop(object obj)
        {
            try
            {
                m_running = false;
                m_loginstatemachine.Close();
                OnLoginStateChanged(new LoginStateChangedEventArgs() { LoggedIn = false });
                m_boxBroadcastFinder?.Stop();
                m_eventfinder?.Stop();
                m_eventfinder = null;
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// The previous finder is disposed before a new one is made on EventPort; with unicast
        /// there is none, and events arrive only through ping replies.
        /// </summary>
        void InitEventFinder(object obj)
        {
            try
            {
                if (!UniCast)
                {
                    m_eventfinder?.Dispose();
                    m_eventfinder = new EventFinder(EventPort, FixIP);
                }
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// Polls the broadcast finder on every Tick in WaitBroadcast. A box whose address differs
        /// from FixIP is reported but ignored, and the search goes on; with unicast the machine
        /// moves to Login at once, using the address Reset took from FixIP.
        /// </summary>
        void CheckForBroadCast(object obj)
        {
            try
            {
                if (!UniCast)
                {
                    var ip = m_boxBroadcastFinder?.Find();
                    if (ip != null)
                    {
                        OnStatusMessage(new StatusMessageEventArgs() { GeneralMessage = $"Box mit Ip \"{ip.Address}\" erkannt" });
                        if (string.IsNullOrEmpty(FixIP) || FixIP == ip.Address.ToString())
                        {
                            m_ip = ip.Address.ToString();
                            OnStatusMessage(new StatusMessageEventArgs() { GeneralMessage = ($"Box mit Ip \"{m_ip}\" akzeptiert") });
                            OnBoxFound();
                            m_stm.Event(Events.Boxfound);
                        }
                    }
                }
                else
                {
                    m_stm.Event(Events.Boxfound);
                }
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// For example, if the last decoded packet had history id 41 and the last ping reported 42,
        /// a ping asking for events is sent, so its reply carries the missed data. SendPingTask is
        /// not awaited; it catches its own errors.
        /// </summary>
        private void CheckForEventIDDiff(object obj)
        {
            try
            {
                if (m_lasthistoryid != m_lastknownEventID)
                {
                    SendPingTask(true);
                }
                else
                {
                    m_stm.Event(Events.OK);
                }
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// A null result, as with no finder in unicast mode, is ignored by DecodeEvents.
        /// </summary>
        void CheckForEvents(object obj)
        {
            try
            {
                var data = m_eventfinder?.Find();
                DecodeEvents(data);
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }

        /// <summary>
        /// Errors are swallowed, so the next poll a second later simply tries again.
        /// </summary>
        private async Task PollCustomButtonStates()
        {
            try
            {
                var result = await ApiCalls.LoadCustomButtonStates(m_ip);
                CustomButtonDataManager?.UpdateStates(result);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Drops a packet silently unless the data and key exist, every connection is Initialized,
        /// decryption succeeds and the JSON validates. Both the EventFinder path and ping replies
        /// end here.
        /// </summary>
        void DecodeEvents(string _data)
        {
            if (_data != null && m_eventpass != null)
            {
                if (m_connections.All(x => x.Initialized) == true)
                {
                    var decrypted = AES.DecryptFromBase64String(_data, m_eventpass, new byte[16]);
                    if (decrypted != null)
                    {
                        var json = TabCommon.Helper.JsonHelper.ConvertAndValidate<JsonData>(decrypted, out bool valid);
                        if (valid == true)
                        {
                            DateTime? exploretime = null;
                            // ExploreTime holds the seconds left; for example 30 gives an end 30 s
                            // from now, and a negative value means no explore phase.
                            if (json.ExploreTime >= 0)
                            {
                                exploretime = DateTime.Now.AddSeconds(json.ExploreTime);
                            }

                            // The end time is worked out anew from the whole seconds left as they arrive, so
                            // a drift of up to two seconds is no change.
                            if ((exploretime == null) != (ExploreTime == null) || (exploretime - ExploreTime)?.Duration() > TimeSpan.FromSeconds(2))
                            {
                                ExploreTime = exploretime;
                                ExploreTimeChanged?.Invoke(this, new ExploreTimeChangedEventArgs { ExploreTime = exploretime });
                            }



                            // Recorded even when the packet text has not changed, so the next ping
                            // reports it.
                            m_lasthistoryid = json.EventInfo.HistoryID;
                            lock (m_eventdatalock)
                            {
                                Log.Events($"count = {json.EventInfo.Events.Count}");

                                var newData = new List<EventData>();
                                // Keeps only events whose code is in UsedCodes and whose type has
                                // a non-empty type char, ordered by id.
                                var events = json.EventInfo.Events.Where(x => UsedCodes.Contains(x.eventCode)).OrderBy(x => x.id).Where(y => MeldePunkt.GetTypeChar(y.typ) != "").ToList();
                                GetEventDataFromEventdatasmall(newData, events);
                                m_eventdata = newData;

                                // Raised only when the new list holds an entry absent from the
                                // previous one; entries that merely disappear do not raise it.
                                if (m_eventdata.Except(m_oldeventdata).ToList().Count > 0)
                                    NewEventsComming?.Invoke(this, EventArgs.Empty);

                                m_oldeventdata = newData;
                            }

                            // Compares the decrypted text, so any change in the packet raises
                            // EventsReceived even if it maps to the same list; subscribers get a
                            // copy.
                            if (m_lasteventdatastring != decrypted)
                            {
                                m_lasteventdatastring = decrypted;
                                EventsReceived?.Invoke(this, new EventsReceivedEventArgs { Events = new List<EventData>(m_eventdata) });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base64 of a small JSON config with ConfigType 8, given to the Unlinked entry built in
        /// GetEventDataFromEventdatasmall.
        /// </summary>
        private static readonly string HiddenEventConfiguration = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"ConfigType\":8}"));


        /// <summary>
        /// For each event, adds its own key plus variants with bmzNr and/or melder set to 0. For
        /// example bmzNr 2 and melder 5 give the keys for (2,5), (0,5), (0,0) and (2,0) in the same
        /// group; duplicates across events are removed.
        /// </summary>
        private static List<string> GenerateMapkeys(List<EventDataSmall> _events)
        {
            var keylist = new List<string>();
            foreach (var evt in _events)
            {
                keylist.Add(MeldePunkt.GetMapKey(evt.typ, evt.bmzNr, evt.gruppe, evt.melder));
                string key;
                if (evt.bmzNr != 0)
                {
                    key = MeldePunkt.GetMapKey(evt.typ, 0, evt.gruppe, evt.melder);
                    keylist.Add(key);
                    if (evt.melder != 0)
                    {
                        key = MeldePunkt.GetMapKey(evt.typ, 0, evt.gruppe, 0);
                        keylist.Add(key);
                    }
                }
                if (evt.melder != 0)
                {
                    key = MeldePunkt.GetMapKey(evt.typ, evt.bmzNr, evt.gruppe, 0);
                    keylist.Add(key);
                }
            }
            return keylist.Distinct().ToList();
        }

        /// <summary>
        /// Appends one EventData for each triggered connection that has a Darstellung, with config,
        /// alias and Darstellung taken from the entry whose IDKey equals PointConfID, or null when
        /// none matches. Events that no appended entry claims are gathered into one extra Unlinked
        /// entry.
        /// </summary>
        public void GetEventDataFromEventdatasmall(List<EventData> eventdata, List<EventDataSmall> edslist)
        {
            var eventTrigger = new Eventtrigger(edslist, m_meldePunkte, m_levels);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            foreach (var con in m_connections)
            {
                if (con.IsTriggered(eventTrigger) == true)
                {
                    var baseevents = eventTrigger.GetTriggerList(con);

                    if (con.Darstellung != null)
                    {
                        var ev = new EventData();
                        ev.Connection = con;
                        ev.SectionName = con.SectionName;
                        // The three lookups search for the same match.
                        ev.Configuration = m_darstellungen.FirstOrDefault(x => x.IDKey == con.PointConfID)?.ConfigStr;
                        ev.Alias = m_darstellungen.FirstOrDefault(x => x.IDKey == con.PointConfID)?.Alias;
                        ev.Darstellung = m_darstellungen.FirstOrDefault(x => x.IDKey == con.PointConfID);
                        ev.BaseEvents = baseevents;
                        lock (parlalleeventdatalock)
                        {
                            if (ev.Connection.ToString().Contains("Anzahl"))
                                Console.Write("");
                            eventdata.Add(ev);
                        }
                    }
                }
            }
            sw.Stop();

            // For example, with events A, B and C of which triggered connections used A and B, an
            // Unlinked entry holding C is added; Except also drops duplicates.
            var evtds = eventdata.SelectMany(x => x.BaseEvents).Distinct().ToList();
            var newevts = edslist.Except(evtds).ToList();
            if (newevts.Count > 0)
            {
                eventdata.Add(new EventData() { BaseEvents = newevts, Configuration = HiddenEventConfiguration, Alias = "Unlinked" });
            }
        }

        /// <summary>
        /// Handler for PingTimer; SendPingTask handles its own failures, and this catch covers
        /// anything that escapes.
        /// </summary>
        async void SendPing(object obj)
        {
            try
            {
                await SendPingTask();
            }
            catch (Exception)
            {
                m_stm.Event(Events.Disconnect);
            }
        }
        /// <summary>
        /// Sends the last history id and asks for event data in unicast mode or when requested. A
        /// reply stores the box's event key and key; a new config id raises ConfigChange, and
        /// otherwise any requested event data is decoded. A reply resets the counter to 0, which
        /// the check below raises to 1, so the third null reply in a row after a good one reaches 4
        /// and raises Disconnect; an exception raises Disconnect at once.
        /// </summary>
        private async Task SendPingTask(bool _eventrequest = false)
        {
            StateRequestResult? stateRequest = null;
            try
            {
                Log.Statemachine("SendPingTask");
                bool configChanged = false;
                bool eventrequest = UniCast || _eventrequest;
                stateRequest = await ApiCalls.SendPing(m_ip, m_lasthistoryid, eventrequest);
                if (stateRequest != null)
                {
                    m_pingErrors = 0;
                    m_lastknownEventID = stateRequest.EventKey;
                    m_eventpass = stateRequest.EventPass;
                    if (stateRequest.ConfID != m_confid)
                    {
                        configChanged = true;
                    }
                    else if (eventrequest == true)
                    {
                        // Event data is decoded only when ReceiveBuffer yields a complete string.
                        if (new ReceiveBuffer().Receive(stateRequest.Events, out string eventdata) == true)
                            DecodeEvents(eventdata);
                    }
                }

                if (configChanged)
                {
                    Log.Api($"SendPing ConfigChanged");
                    m_stm.Event(Events.ConfigChange);
                }
                else if (++m_pingErrors > 3)
                {
                    Log.Api($"SendPing Error: {stateRequest?.state}");
                    m_stm.Event(Events.Disconnect);
                }
                else
                {
                    Log.Api($"SendPing OK");
                    m_stm.Event(Events.OK);
                }
            }
            catch (Exception)
            {
                m_stm.Event(Events.Disconnect);
            }
        }
        #endregion



        #region LOGIN

        /// <summary>
        /// Login messages are moved into DetailMessage, prefixed with the box address;
        /// GeneralMessage is left unset.
        /// </summary>
        private void M_loginstatemachine_StatusMessage(object sender, StatusMessageEventArgs e)
        {
            OnStatusMessage(new StatusMessageEventArgs()
            {
                DetailMessage = "(" + m_ip + ") Login: " + e.GeneralMessage,
                Step = e.Step,
            });
        }
        /// <summary>
        /// Runs on Initialized in Disconnected: tells the user, then logs in again at the address
        /// Reset kept.
        /// </summary>
        void StartDisconnected(object obj)
        {
            try
            {
                OnStatusMessage(new StatusMessageEventArgs()
                {
                    GeneralMessage = "Verbindung verloren,\nversuche erneut zu verbinden...",
                });
                OnLoginStateChanged(new LoginStateChangedEventArgs() { LoggedIn = false });
                ReLogin(null);
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// Only reports the search; the broadcast check itself runs on each Tick in WaitBroadcast.
        /// </summary>
        void Start(object obj)
        {
            try
            {
                OnStatusMessage(new StatusMessageEventArgs()
                {
                    GeneralMessage = "Suche Box...",
                    Step = StatusMessageEventArgs.Step_e.SucheBox
                });
                OnLoginStateChanged(new LoginStateChangedEventArgs() { LoggedIn = false });
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }



        /// <summary>
        /// Success returns through LoginStateChanged as LoggedIn, and failure through the login
        /// machine's Error.
        /// </summary>
        void Login(object obj)
        {
            try
            {
                OnStatusMessage(new StatusMessageEventArgs()
                {
                    GeneralMessage = "Login...",
                    Step = StatusMessageEventArgs.Step_e.Login
                });
                m_loginstatemachine.Login(m_ip);
            }
            catch (Exception)
            {
                m_stm.Event(Events.Error);
            }
        }
        /// <summary>
        /// No try here; StartDisconnected, its only caller, catches errors.
        /// </summary>
        void ReLogin(object obj)
        {
            m_loginstatemachine.Login(m_ip);
        }
        /// <summary>
        /// Clears only config-derived values; cached connections, Meldepunkte, Darstellungen and
        /// levels stay until new ones arrive.
        /// </summary>
        void Reset()
        {
            // Without a fixed address the found box stays, so a re-login after a lost connection reaches it.
            m_ip = FixIP ?? m_ip;
            m_confid = 0;
            ActiveLevelNames = new List<string>();
            EventPort = 0;
            Section = "";
            UsedCodes = new List<int>();
            m_eventdata = new List<EventData>();
        }
        #endregion LOGIN

        /// <summary>
        /// Replaces any running finder with one listening on 8513; any exception is logged and
        /// reported as false.
        /// </summary>
        bool RestartBroadcaster()
        {
            try
            {
                m_boxBroadcastFinder?.Stop();
                m_boxBroadcastFinder = new BoxBroadcastFinder();
                m_boxBroadcastFinder.Start(8513);
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return false;
            }
        }





        #region EVENTS

        /// <summary>
        /// Each On method raises its event with this instance as sender, and subclasses can
        /// override them to intercept.
        /// </summary>
        protected virtual void OnStatusMessage(StatusMessageEventArgs _e)
        {
            StatusMessage?.Invoke(this, _e);
        }
        protected virtual void OnLoginStateChanged(LoginStateChangedEventArgs _e)
        {
            LoginStateChanged?.Invoke(this, _e);
        }
        protected virtual void OnBereicheChanged(BereicheChangedEventArgs _e)
        {
            BereicheChanged?.Invoke(this, _e);
        }
        protected virtual void OnMeldepunkteChanged(MeldepunkteChangedEventArgs _e)
        {
            MeldepunkteChanged?.Invoke(this, _e);
        }
        protected virtual void OnWebcamChanged(WebcamsChangedEventArgs _e)
        {
            WebcamChanged?.Invoke(this, _e);
        }
        protected virtual void OnPinRequest(PINRequestEventArgs _e)
        {
            PINRequest?.Invoke(this, _e);
        }
        protected virtual void OnDarstellungenChanged(DarstellungenChangedEventArgs _e)
        {
            DarstellungenChanged?.Invoke(this, _e);
        }
        protected virtual void OnConnectionsChanged(ConnectionsChangedEventArgs _e)
        {
            ConnectionsChanged?.Invoke(this, _e);
        }

        protected virtual void OnSectionConnectionsChanged(SectionConnectionsChangedEventArgs _e)
        {
            SectionConnectionsChanged?.Invoke(this, _e);
        }

        protected virtual void OnConfigChanged(ConfigChangedEventArgs e)
        {
            ConfigChanged?.Invoke(this, e);
        }

        protected virtual void OnBoxFound()
        {
            BoxFound?.Invoke(this, EventArgs.Empty);
        }
        #endregion EVENTS
    }
}
