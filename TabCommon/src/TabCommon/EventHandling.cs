/*
 * Holds the data carried by the communication events. There is a progress report for the login and
 * synchronization steps, a login flag, a PIN, an explore time, a custom button config, and one
 * wrapper per synchronized collection such as Bereiche, MeldePunkte, Webcams or Levels. None of
 * these types has logic beyond holding values.
 */
using System;
using System.Collections.Generic;
using TabConnection.API;

namespace TabCommon
{
	#region Eventargs for Events in class TabCommunication
	// ======================================================================================================
	// Eventargs for events in TabCommunication
	// ======================================================================================================
	public class StatusMessageEventArgs : EventArgs
	{
		/// <summary>
		/// StepMax names the last step. When steps are added, keep it equal to the final enum
		/// member so that comparisons against it stay correct.
		/// </summary>
		public const Step_e StepMax = Step_e.LoggedIn;

		// step enum: to make sure we didn't forget one
		public enum Step_e
		{
			/// <summary>
			/// Values come from implicit numbering in declaration order, starting at None = 0.
			/// SucheBox is 1 and LoggedIn is 16, so inserting a member shifts every later value.
			/// </summary>
			None = 0,
			SucheBox,
			Login,
			LadePublicKey,
			ErfrageToken,
			SynchronisiereDaten,
			SyncKonfiguration,
			SyncEbenen,
			SyncGrafikX,
			SyncBereiche,
			SyncBereichx,
			SyncMeldepunkte,
			SyncDarstellungen,
			SyncVerbindungen,
			SyncSektionsVerbindungen,
			SyncCustomButtons,
			LoggedIn,
		}
		public StatusMessageEventArgs()
		{
			// The strings start empty rather than null, so handlers can read them without null
			// checks.
			GeneralMessage = "";
			DetailMessage = "";
			Step = Step_e.None;
		}
		public string GeneralMessage { get; set; }
		public string DetailMessage { get; set; }
		public Step_e Step { get; set; }
	}

	public class LoginStateChangedEventArgs : EventArgs
	{
		public bool LoggedIn { get; set; }
	}

	public class BereicheChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The null! initializer only silences the nullable warning. The list stays null until the
		/// sender assigns it, and the same holds for the other null! wrappers here.
		/// </summary>
		public List<Bereich> Bereiche { get; set; } = null!;
	}

	public class MeldepunkteChangedEventArgs : EventArgs
	{
		public List<MeldePunkt> MeldePunkte { get; set; } = null!;
	}

	public class WebcamsChangedEventArgs : EventArgs
	{
		public List<Webcam> Webcams { get; set; } = null!;
	}

	public class DarstellungenChangedEventArgs : EventArgs
	{
		public List<Darstellung> Darstellungen { get; set; } = null!;
	}

	public class ConnectionsChangedEventArgs : EventArgs
	{
		public List<TabCommon.Types.Connection> Connections { get; set; } = null!;
	}

	public class SectionConnectionsChangedEventArgs : EventArgs
	{
		public List<SectionConnection> SectionConnections { get; set; } = null!;
	}

	public class ConfigChangedEventArgs : EventArgs
	{
		public ConfigRequestResult Config { get; set; } = null!;
	}

	public class LevelsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Uses the same int keys that Eventtrigger turns into level suffix strings via
		/// Key.ToString().
		/// </summary>
		public Dictionary<int, LevelInfo> Levels { get; set; } = null!;
	}
	public class PINRequestEventArgs : EventArgs
	{
		/// <summary>
		/// Pin has no initializer, so it is null until it is set.
		/// </summary>
		public string Pin { get; set; }
	}

	public class EventsReceivedEventArgs : EventArgs
	{
		public List<EventData> Events { get; set; } = null!;
	}
	public class ExploreTimeChangedEventArgs : EventArgs
	{
		public DateTime? ExploreTime { get; set; }
	}

	public class CustomButtonConfigEventArgs : EventArgs
	{
		public TabCommon.Types.CustomButtonConfig ButtonConfig { get; set; } = null!;
	}
}
#endregion
