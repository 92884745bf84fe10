/*
 * Runs a login and data download against a device at a given IP address, using a table of state
 * transitions and raising events as each piece of data arrives. A background loop posts Tick every
 * 2.5 seconds, and ticks are what move StartLogin and ShowPin forward. Transition actions start
 * async requests without awaiting them; each request posts its result back into the same machine
 * (PublicKeyRecieved, TokenReceived, Unknown, SyncDataReceived, Reset or Error), so a wait state
 * moves on only when its request finishes. Reset sends a wait state back to StartLogin, and the
 * next tick retries from the public key. Stop and Error go to LoggedOut and end the tick loop,
 * which Login starts again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using TabCommon.API;
using TabCommon.Helper;
using TabCommon.Types;

namespace TabCommon
{

	public class LoginStateMachine : ILoginStateMachine
	{
		public event EventHandler<StatusMessageEventArgs>? StatusMessage;
		public event EventHandler<LoginStateChangedEventArgs>? LoginStateChanged;
		public event EventHandler<BereicheChangedEventArgs>? BereicheChanged;
		public event EventHandler<MeldepunkteChangedEventArgs>? MeldepunkteChanged;
		public event EventHandler<WebcamsChangedEventArgs>? WebcamChanged;
		public event EventHandler<DarstellungenChangedEventArgs>? DarstellungenChanged;
		public event EventHandler<ConnectionsChangedEventArgs>? ConnectionsChanged;
		public event EventHandler<SectionConnectionsChangedEventArgs>? SectionConnectionsChanged;
		public event EventHandler<ConfigChangedEventArgs>? ConfigChanged;
		public event EventHandler<LevelsChangedEventArgs>? LevelsChanged;

		public event EventHandler<PINRequestEventArgs>? PINRequest;
		public event EventHandler<CustomButtonConfigEventArgs>? CustomButtonConfigChanged;

		public event EventHandler? Error;

		/// <summary>
		/// Last value sent through LoginStateChanged. It starts false, so the first notification is
		/// raised on entering LoggedIn, and repeats of the same value are suppressed.
		/// </summary>
		private bool m_lastreportedLoginstate;
		/// <summary>
		/// Address set by Login and passed to every ApiCalls request. Only Login posts StartLogin,
		/// so it is set before any request is made.
		/// </summary>
		private string m_ip;

		/// <summary>
		/// Cleared by Stop and OnError; the tick loop exits after its current delay once this is
		/// false.
		/// </summary>
		private bool m_running;
		/// <summary>
		/// Generation counter; each started loop keeps its own number and quits once a newer loop
		/// has incremented it.
		/// </summary>
		private int m_tickLoop;

		private ApiCalls ApiCalls { get; }
		private ISecurityProvider SecurityProvider { get; }

		/// <summary>
		/// Transitions are registered as (state, event, next state, action). The login-state
		/// actions read CurrentState, so what they report depends on whether the machine is already
		/// in the target state when the action runs.
		/// </summary>
		private StateMachine<States, Events> _stm;
		/// <summary>
		/// Holds the last config response whose Tconf was non-null.
		/// </summary>
		private ConfigRequestResult m_config;

		/// <summary>
		/// The tick loop starts at once, but no Tick transition is built for LoggedOut, so nothing
		/// happens until Login posts StartLogin.
		/// </summary>
		public LoginStateMachine(ISecurityProvider _securityProvider, ApiCalls apiCalls)
		{
			SecurityProvider = _securityProvider;
			ApiCalls = apiCalls;
			_stm = new StateMachine<States, Events>(States.LoggedOut);
			BuildMachine();
			m_running = true;
			_ = StatemachineTick();
		}

		private async Task StatemachineTick()
		{
			// A loop that Stop ended and Login restarted within its delay gives way to the new one.
			int loop = ++m_tickLoop;
			while (m_running && loop == m_tickLoop)
			{
				// Only StartLogin and ShowPin have Tick transitions. In ShowPin this re-requests
				// the token about every 2.5 s until the device stops answering 511.
				_stm.Event(Events.Tick);
				await Task.Delay(2500);
			}
		}

		private void BuildMachine()
		{
			// No action runs here; the key request waits for the next tick, so login can begin up
			// to 2.5 s after Login.
			_stm.Build(States.LoggedOut, Events.StartLogin, States.StartLogin, null);
			_stm.Build(States.LoggedOut, Events.Stop, States.LoggedOut, Stop);
			_stm.Build(States.LoggedOut, Events.Error, States.LoggedOut, OnError);

			_stm.Build(States.StartLogin, Events.Tick, States.WaitForPublicKey, RequestPublicKey);
			_stm.Build(States.StartLogin, Events.Stop, States.LoggedOut, Stop);
			_stm.Build(States.StartLogin, Events.Error, States.LoggedOut, OnError);

			_stm.Build(States.WaitForPublicKey, Events.PublicKeyRecieved, States.WaitForToken, RequestToken);
			// A missing encryptor posts Reset, returning to StartLogin so the next tick starts
			// over.
			_stm.Build(States.WaitForPublicKey, Events.Reset, States.StartLogin, null);
			_stm.Build(States.WaitForPublicKey, Events.Stop, States.LoggedOut, Stop);
			_stm.Build(States.WaitForPublicKey, Events.Error, States.LoggedOut, OnError);

			_stm.Build(States.WaitForToken, Events.Reset, States.StartLogin, null);
			_stm.Build(States.WaitForToken, Events.Stop, States.LoggedOut, Stop);
			// Unknown is posted for a 511 response and leads to displaying the registration code.
			_stm.Build(States.WaitForToken, Events.Unknown, States.ShowPin, ShowPin);
			_stm.Build(States.WaitForToken, Events.TokenReceived, States.WaitForSyncData, RequestSyncData);
			_stm.Build(States.WaitForToken, Events.Error, States.LoggedOut, OnError);

			_stm.Build(States.ShowPin, Events.Reset, States.StartLogin, null);
			_stm.Build(States.ShowPin, Events.Stop, States.LoggedOut, Stop);
			// After the code has been shown, each tick asks for the token again. Another 511 leads
			// back to ShowPin, so this polls until registration succeeds.
			_stm.Build(States.ShowPin, Events.Tick, States.WaitForToken, RequestToken);
			_stm.Build(States.ShowPin, Events.Error, States.LoggedOut, OnError);

			_stm.Build(States.WaitForSyncData, Events.Reset, States.StartLogin, null);
			_stm.Build(States.WaitForSyncData, Events.Stop, States.LoggedOut, Stop);
			_stm.Build(States.WaitForSyncData, Events.SyncDataReceived, States.LoggedIn, LoggedIn);
			_stm.Build(States.WaitForSyncData, Events.Error, States.LoggedOut, OnError);

			// Leaving LoggedIn is the only Stop case that also reports the login state, since only
			// LoggedIn was ever reported as true.
			_stm.Build(States.LoggedIn, Events.Stop, States.LoggedOut, o => { Stop(o); UpdateLoginState(o); });
			// A new Login while logged in restarts the whole sequence and reports the logged-out
			// state.
			_stm.Build(States.LoggedIn, Events.StartLogin, States.StartLogin, UpdateLoginState);
			_stm.Build(States.LoggedIn, Events.Error, States.LoggedOut, OnError);

			_stm.DiagEvent += (ev, st) =>
			{
				// Tick is skipped so the log does not get a line every 2.5 s.
				if (ev != Events.Tick)
					Log.Statemachine($"LSM: {ev,15} in {st}");
			};

			_stm.DiagState += (s1, s2) =>
			{
				Log.Statemachine($"LSM: {s1,15} -> {s2}");
			};
		}

		private void Stop(object o)
		{
			try
			{
				// Only ends the tick loop; the transition itself is what puts the machine in
				// LoggedOut.
				m_running = false;
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private void OnError(object o)
		{
			// The tick loop ends here too, so a later Login has to restart it, which Login does by
			// checking m_running.
			m_running = false;
			Error?.Invoke(this, EventArgs.Empty);
		}

		private void RequestPublicKey(object o)
		{
			try
			{
				// Not awaited. The status message is raised just after the request starts, and the
				// machine stays in WaitForPublicKey until the task posts an event. Exceptions
				// inside the task are caught there, not by this catch.
				_ = RecievePublicKey();
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Lade Public Key...",
					Step = StatusMessageEventArgs.Step_e.LadePublicKey
				});
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private async Task RecievePublicKey()
		{
			try
			{
				string _publickey = await ApiCalls.GetPublicKey(m_ip);
				// The encryptor is built from the received key text, and success is judged only by
				// whether GetPublicEncryptor then returns non-null.
				SecurityProvider.CreatePublicKeyEncryptor(_publickey);
				if (SecurityProvider.GetPublicEncryptor() != null)
				{
					_stm.Event(Events.PublicKeyRecieved);
				}
				else
				{
					_stm.Event(Events.Reset);
				}
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private void RequestToken(object o)
		{
			try
			{
				// Fire-and-forget like the public key request; ReceiveToken posts the next event
				// itself.
				_ = ReceiveToken();
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Erfrage Token...",
					Step = StatusMessageEventArgs.Step_e.ErfrageToken
				});
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private async Task ReceiveToken()
		{
			try
			{
				// Login data carries the password and salt from the security provider and is sent
				// as JSON.
				var _logindata = RequestTokenData.Get();
				_logindata.Password = SecurityProvider.GetPassword();
				_logindata.Salt = SecurityProvider.GetSalt().ToString();
				string _rawdata = JsonConvert.SerializeObject(_logindata);

				RequestResult _encrypted_token_result = await ApiCalls.LoginWithPublicKey(m_ip, _rawdata);

				// 511 means the device does not know this client yet. Unknown switches to ShowPin
				// so the user can register the code.
				if (_encrypted_token_result.State == 511)
				{
					_stm.Event(Events.Unknown);
					return;
				}
				else if (_encrypted_token_result.State == 200)
				{
					// The body is Base64 text decrypted with AES, using the password turned into a
					// 16-byte key and the IV returned by GetIV(1). The plain token is kept on
					// ApiCalls for the sync requests that follow.
					string _token = AES.DecryptStringFromBytes_Aes(Convert.FromBase64String(_encrypted_token_result.Content), AES.StringTo16Bytes(SecurityProvider.GetPassword()), SecurityProvider.GetIV(1), false);
					ApiCalls.Token = _token;


					_stm.Event(Events.TokenReceived);
					return;
				}
				else if (_encrypted_token_result.State == 429)
				{
					// After this message the method falls through to Reset, so a 429 starts the
					// whole login over on the next tick, as does any other status code.
					OnStatusMessage(new StatusMessageEventArgs
					{
						GeneralMessage = $"Ihre Lizenz erlaubt keine weiteren Geräte"
					});
				}
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
				return;
			}
			_stm.Event(Events.Reset);
		}
		private void RequestSyncData(object _o)
		{
			try
			{
				// Fire-and-forget; ReceiveSyncData posts SyncDataReceived, Reset or Error when it
				// ends.
				_ = ReceiveSyncData();
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten...",
					Step = StatusMessageEventArgs.Step_e.SynchronisiereDaten
				});
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private async Task ReceiveSyncData()
		{
			try
			{
				// Fixed order: config, levels, files and webcams, sections, report points, views,
				// connections, section connections, custom buttons. Any null result posts Reset
				// and restarts from the public key. Events already raised for earlier steps stay
				// delivered.
				if (!await ReceiveConfig())
				{
					_stm.Event(Events.Reset);
					return;
				}
				if (!await ReceiveLevelInfo())
				{
					_stm.Event(Events.Reset);
					return;
				}

				List<Webcam>? webcams = await LoadFiles();
				if (webcams == null)
				{
					_stm.Event(Events.Reset);
					return;
				}
				else
				{
					OnWebcamsChanged(new WebcamsChangedEventArgs
					{
						Webcams = webcams
					});
				}

				if (!await LoadSections())
				{
					_stm.Event(Events.Reset);
					return;
				}

				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Meldepunkte)...",
					Step = StatusMessageEventArgs.Step_e.SyncMeldepunkte
				});
				List<MeldePunkt>? meldepunkte = await ApiCalls.LoadMeldepunkte(m_ip);
				if (meldepunkte == null)
				{
					_stm.Event(Events.Reset);
					return;
				}
				else
				{
					// The final order is set by EnsureGroupElements, which sorts again after
					// adding group entries.
					meldepunkte = meldepunkte.OrderBy(x => x.typ).ThenBy(x => x.bmz).ThenBy(x => x.gruppe).ThenBy(x => x.melder).ToList();
					meldepunkte = EnsureGroupElements(meldepunkte);
					OnMeldepunkteChanged(new MeldepunkteChangedEventArgs
					{
						MeldePunkte = meldepunkte
					});
				}
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Darstellungen)...",
					Step = StatusMessageEventArgs.Step_e.SyncDarstellungen
				});
				List<Darstellung>? darstellungen = await ApiCalls.LoadDarstellungen(m_ip);
				if (darstellungen == null)
				{
					_stm.Event(Events.Reset);
					return;
				}
				else
				{
					OnDarstellungenChanged(new DarstellungenChangedEventArgs
					{
						Darstellungen = darstellungen
					});
				}
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Verbindungen)...",
					Step = StatusMessageEventArgs.Step_e.SyncVerbindungen
				});
				List<Connection>? connections = await ApiCalls.LoadConnections(m_ip);
				if (connections == null)
				{
					_stm.Event(Events.Reset);
					return;
				}
				else
				{
					OnConnectionsChanged(new ConnectionsChangedEventArgs
					{
						Connections = connections
					});
				}
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Primäransichten für Gruppen)...",
					Step = StatusMessageEventArgs.Step_e.SyncSektionsVerbindungen
				});
				List<SectionConnection>? sectionConnections = await ApiCalls.LoadSectionConnections(m_ip);
				if (sectionConnections == null)
				{
					_stm.Event(Events.Reset);
					return;
				}
				else
				{
					OnSectionConnectionsChanged(new SectionConnectionsChangedEventArgs
					{
						SectionConnections = sectionConnections
					});
				}

				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Bedienungen)...",
					Step = StatusMessageEventArgs.Step_e.SyncCustomButtons
				});
				// Unlike the other steps, a null result here does not reset; the event is raised
				// with whatever came back.
				TabCommon.Types.CustomButtonConfig? config = await ApiCalls.LoadCustomButtonConfig(m_ip);
				CustomButtonConfigChanged?.Invoke(this, new CustomButtonConfigEventArgs() { ButtonConfig = config });

				_stm.Event(Events.SyncDataReceived);
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
				return;
			}
		}

		private async Task<bool> LoadSections()
		{
			OnStatusMessage(new StatusMessageEventArgs
			{
				GeneralMessage = $"Synchronisiere Daten (Bereiche)...",
				Step = StatusMessageEventArgs.Step_e.SyncBereiche
			});

			// A null list fails the sync step; images are written to disk before subscribers get
			// the event.
			List<Bereich>? bereiche = await ApiCalls.LoadBereiche(m_ip);
			if (bereiche == null)
			{
				return false;
			}

			await StoreSectionsToDisk(bereiche);

			OnBereicheChanged(new BereicheChangedEventArgs
			{
				Bereiche = bereiche
			});
			return true;
		}

		private async Task StoreSectionsToDisk(List<Bereich> bereiche)
		{
			for (int i = 0; i < bereiche.Count; i++)
			{
				// Each section has its own try, so one failed download is logged and the rest
				// still run. Skipped sections still count in the progress text: with three
				// sections and the second lacking DocGroup, the messages read 1/3 and 3/3.
				try
				{
					Bereich bereich = bereiche[i];
					if (string.IsNullOrEmpty(bereich.DocGroup))
						continue;

					OnStatusMessage(new StatusMessageEventArgs
					{
						GeneralMessage = $"Synchronisiere Bereich {bereich.DocGroup} ({i + 1}/{bereiche.Count})...",
						Step = StatusMessageEventArgs.Step_e.SyncBereichx
					});
					await DownloadFileIfNeeded(bereich);
				}
				catch (Exception _e)
				{
					Log.Exception(_e);
				}
			}
		}

		/// <summary>
		/// Downloads only when the local file is missing or its SHA-256 text differs from the
		/// section's sha256. The comparison is case-sensitive, unlike the SHA-1 check in
		/// WriteImage.
		/// </summary>
		private async Task DownloadFileIfNeeded(Bereich _bereich)
		{
			string filepath = Files.SectionsFilePath(_bereich.DocGroup);
			bool _reloadsection = true;
			if (File.Exists(filepath))
			{
				var fileinfo = new FileInfo(filepath);
				string hash = fileinfo.GetHashSHA256();
				if (hash == _bereich.sha256)
				{
					_reloadsection = false;
				}
			}
			if (_reloadsection)
			{
				var _imagebytes = await ApiCalls.GetSectionImage(m_ip, _bereich.DocGroup);
				File.WriteAllBytes(filepath, _imagebytes);
			}
		}

		private async Task<bool> ReceiveConfig()
		{
			var _configrequestresult = await ApiCalls.GetConfig(m_ip);
			if (_configrequestresult != null)
			{
				// The status message appears only after a non-null response, and the step succeeds
				// only if Tconf is present.
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Konfiguration)...",
					Step = StatusMessageEventArgs.Step_e.SyncKonfiguration
				});
				if (_configrequestresult.Tconf != null)
				{
					m_config = _configrequestresult;
					OnConfigChanged(new ConfigChangedEventArgs
					{
						Config = _configrequestresult
					});
					return true;
				}
			}
			return false;
		}

		private async Task<bool> ReceiveLevelInfo()
		{
			var response = await ApiCalls.GetLevels(m_ip);
			if (response != null)
			{
				// As with config, a response without Levels fails the step and triggers Reset.
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Synchronisiere Daten (Ebenen)...",
					Step = StatusMessageEventArgs.Step_e.SyncEbenen
				});
				if (response.Levels != null)
				{
					LevelsChanged?.Invoke(this, new LevelsChangedEventArgs
					{
						Levels = response.Levels
					});
					return true;
				}
			}
			return false;
		}

		private async Task<List<Webcam>?> LoadFiles()
		{
			try
			{
				var filelist = await ApiCalls.GetFileDataList(m_ip);
				// The current folder contents are listed first. Each file the server still lists
				// is removed from these lists, and whatever remains is deleted afterwards.
				// Example: folder has a.png and b.png, server lists only a.png, so b.png is
				// deleted.
				var existingimagelist = Directory.GetFiles(Files.ImageFolder + "/").Select(p => Path.GetFileName(p)).ToList();
				var existingtextlist = Directory.GetFiles(Files.TextFolder + "/").Select(p => Path.GetFileName(p)).ToList();
				var webcamlist = new List<Webcam>();
				if (filelist != null)
				{
					for (int i = 0; i < filelist.Count; i++)
					{
						ApiCalls.FileData file = filelist[i];
						OnStatusMessage(new StatusMessageEventArgs
						{
							GeneralMessage = $"Synchronisiere Daten (Grafik {i + 1}/{filelist.Count})...",
							Step = StatusMessageEventArgs.Step_e.SyncGrafikX
						});
						// Webcams are not stored as files, only collected for WebcamsChanged. Type
						// values not named here are ignored.
						switch ((ApiCalls.FileData.Type_e)file.Type)
						{
							case ApiCalls.FileData.Type_e.Picture:
								string _imagepath = Files.ImageFolder + "/" + file.Name + "." + file.Extension;
								if (!IsInFolder(Files.ImageFolder, _imagepath))
								{
									Log.Exception($"Invalid file name: {file.Name}.{file.Extension}");
									break;
								}
								// WriteImage logs its own errors, so a failed download still
								// removes the name below and the old file is kept.
								await WriteImage(file, _imagepath);
								if (existingimagelist.Contains(file.Name + "." + file.Extension))
								{
									existingimagelist.Remove(file.Name + "." + file.Extension);
								}
								break;
							case ApiCalls.FileData.Type_e.Webcam:
								webcamlist.Add(new Webcam
								{
									Name = file.Name,
									Url = file.AddData
								});
								break;
							case ApiCalls.FileData.Type_e.Text:
								string _txtpath = Files.TextFolder + "/" + file.Name + "." + file.Extension;
								if (!IsInFolder(Files.TextFolder, _txtpath))
								{
									Log.Exception($"Invalid file name: {file.Name}.{file.Extension}");
									break;
								}
								await WriteImage(file, _txtpath);
								if (existingtextlist.Contains(file.Name + "." + file.Extension))
								{
									existingtextlist.Remove(file.Name + "." + file.Extension);
								}
								break;
						}
					}

					for (int i = 0; i < existingimagelist.Count; i++)
					{
						File.Delete(Files.ImageFolder + "/" + existingimagelist[i]);
					}


					for (int i = 0; i < existingtextlist.Count; i++)
					{
						File.Delete(Files.TextFolder + "/" + existingtextlist[i]);
					}

					return webcamlist;
				}
				// A null file list returns null before any deletion, which makes the caller reset.
				// Any exception is logged and also yields null.
				return null;
			}
			catch (Exception _e)
			{
				Log.Exception(_e.ToString());
			}
			return null;
		}

		/// <summary>
		/// Accepts a path only if its fully resolved form lies strictly inside the folder. Example:
		/// folder img with name ../x and extension png resolves outside img and returns false.
		/// </summary>
		private static bool IsInFolder(string folder, string filepath)
		{
			// Trailing separators are trimmed and exactly one is added, so img and img/ give the
			// same base, and a sibling such as img2/a.png does not match the prefix.
			string _base = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder + "/")) + Path.DirectorySeparatorChar;
			string _full = Path.GetFullPath(filepath);
			// The length check rejects a path that resolves to the folder itself.
			return _full.StartsWith(_base, StringComparison.Ordinal) && _full.Length > _base.Length;
		}

		/// <summary>
		/// Used for both pictures and text files. An existing file is kept when its SHA-1 matches
		/// file.Hash, compared case-insensitively; otherwise the content is fetched and
		/// Base64-decoded to disk.
		/// </summary>
		private async Task WriteImage(ApiCalls.FileData file, string filepath)
		{
			try
			{
				bool _getdata = true;
				if (File.Exists(filepath))
				{
					var _file = File.ReadAllBytes(filepath);
					var _hash = _file.GetHashSHA1();
					if (file.Hash.ToLower() == _hash.ToLower())
						_getdata = false;
				}
				if (_getdata)
				{
					ApiCalls.FileData? filedata = await ApiCalls.GetFileData(m_ip, file);
					if (filedata != null)
					{
						File.WriteAllBytes(filepath, Convert.FromBase64String(filedata.Data!));
					}
				}
			}
			catch (Exception _e)
			{
				// Errors are only logged, so LoadFiles continues with the next file.
				Log.Exception(_e.Message);
			}
		}

		private void LoggedIn(object _o)
		{
			try
			{
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Logged in!",
					Step = StatusMessageEventArgs.Step_e.LoggedIn
				});
				// Raises LoginStateChanged(true) only if the last report was false.
				OnLoginStateChanged();
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private void UpdateLoginState(object _o)
		{
			try
			{
				OnLoginStateChanged();
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		private void ShowPin(object _o)
		{
			try
			{
				// Raised each time ShowPin is entered, so with repeated 511 responses the code and
				// PIN event come again on every poll.
				OnStatusMessage(new StatusMessageEventArgs
				{
					GeneralMessage = $"Bitte Registrieren Sie den Teilnehmer mit dem Code \"{ID.LoginCode}\" an der Box"
				});
				OnPinRequestEvent(new PINRequestEventArgs
				{
					Pin = ID.LoginCode
				});
			}
			catch (Exception _e)
			{
				_stm.Event(Events.Error);
			}
		}

		// ===============

		public void Login(string _ip)
		{
			// The address is set before StartLogin is posted because every request reads m_ip.
			// Only LoggedOut and LoggedIn have StartLogin transitions, so a Login during a running
			// login just changes the address used by later requests.
			m_ip = _ip;
			// Stop and errors end the tick loop, so a later login starts it again.
			if (!m_running)
			{
				m_running = true;
				_ = StatemachineTick();
			}
			_stm.Event(Events.StartLogin);
		}

		public void Close()
		{
			// Every state has a Stop transition to LoggedOut, and the tick loop ends there.
			_stm.Event(Events.Stop);
		}

		protected virtual void OnStatusMessage(StatusMessageEventArgs _e)
		{
			StatusMessage?.Invoke(this, _e);
		}

		protected virtual void OnPinRequestEvent(PINRequestEventArgs _e)
		{
			PINRequest?.Invoke(this, _e);
		}

		protected virtual void OnLoginStateChanged()
		{
			// Fires only on a change: entering LoggedIn reports true once, and leaving it through
			// Stop or StartLogin can report false.
			bool _new_loginstate = _stm.CurrentState == States.LoggedIn;
			if (_new_loginstate != m_lastreportedLoginstate)
			{
				m_lastreportedLoginstate = _new_loginstate;
				LoginStateChanged?.Invoke(this, new LoginStateChangedEventArgs
				{
					LoggedIn = m_lastreportedLoginstate
				});
			}
		}

		protected virtual void OnBereicheChanged(BereicheChangedEventArgs _e)
		{
			BereicheChanged?.Invoke(this, _e);
		}

		protected virtual void OnMeldepunkteChanged(MeldepunkteChangedEventArgs _e)
		{
			MeldepunkteChanged?.Invoke(this, _e);
		}

		protected virtual void OnWebcamsChanged(WebcamsChangedEventArgs _e)
		{
			WebcamChanged?.Invoke(this, _e);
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

		protected virtual void OnConfigChanged(ConfigChangedEventArgs _e)
		{
			ConfigChanged?.Invoke(this, _e);
		}
		/// <summary>
		/// For each (gruppe, bmz, typ) that has points with a nonzero melder, adds a melder 0 group
		/// entry unless one exists with the same gruppe and typ and the same bmz or bmz 0. Example:
		/// melder 3 and 4 under typ 1, bmz 2, gruppe 5 add one (1, 2, 5, 0); an existing (1, 0, 5,
		/// 0) adds none. Entries are appended to the list that was passed in.
		/// </summary>
		private List<MeldePunkt> EnsureGroupElements(List<MeldePunkt> meldepunkte)
		{
			var elementList = meldepunkte
				.Where(mp => mp.melder != 0)
				.GroupBy(mp => (mp.gruppe, mp.bmz, mp.typ))
				.Where(g => !meldepunkte.Any(mp => mp.gruppe == g.Key.gruppe && mp.typ == g.Key.typ && mp.melder == 0 && (mp.bmz == g.Key.bmz || mp.bmz == 0)))
				.Select(g => g.Key)
				.ToList();

			foreach (var group in elementList)
			{
				var first = meldepunkte.First(mp => mp.gruppe == group.gruppe && mp.bmz == group.bmz && mp.typ == group.typ);
				meldepunkte.Add(new MeldePunkt
				{
					bmz = first.bmz,
					gruppe = first.gruppe,
					typ = first.typ,
					melder = 0,
					mapKey = MeldePunkt.GetMapKey(first.typ, first.bmz, first.gruppe, 0)
				});
			}
			// bmz 0 sorts ahead of every other bmz within a group, and melder 0 sorts ahead of
			// higher melder numbers, so the group entries come before their points.
			meldepunkte = meldepunkte.OrderBy(x => x.typ).ThenBy(x => x.gruppe).ThenBy(x => x.bmz == 0 ? int.MinValue : x.bmz).ThenBy(x => x.melder).ToList();
			return meldepunkte;
		}


		public enum Events
		{
			Stop, StartLogin, Reset, Login, PublicKeyRecieved, TokenReceived, SyncDataReceived, Unknown, Tick, Error
		}

		enum States
		{
			LoggedOut, StartLogin, WaitForPublicKey, WaitForToken, ShowPin, WaitForSyncData, LoggedIn
		}
	}
}
