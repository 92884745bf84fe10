/*
 * Declares what a login controller offers its callers. It has events for status text, login state,
 * errors and a PIN request. It also has events for changes to each received data set: Bereiche,
 * Meldepunkte, webcams, Darstellungen, connections, section connections, config, levels and custom
 * buttons. Login takes an address as a string, and Close ends the session.
 */
using System;

namespace TabCommon
{
    public interface ILoginStateMachine
    {
        #region eventhandling

        event EventHandler<StatusMessageEventArgs> StatusMessage;
        event EventHandler<LoginStateChangedEventArgs> LoginStateChanged;
        event EventHandler<BereicheChangedEventArgs> BereicheChanged;
        event EventHandler<MeldepunkteChangedEventArgs> MeldepunkteChanged;
        event EventHandler<WebcamsChangedEventArgs> WebcamChanged;

        event EventHandler<DarstellungenChangedEventArgs> DarstellungenChanged;
        event EventHandler<ConnectionsChangedEventArgs> ConnectionsChanged;
        event EventHandler<SectionConnectionsChangedEventArgs> SectionConnectionsChanged;
        event EventHandler<ConfigChangedEventArgs> ConfigChanged;
        event EventHandler<LevelsChangedEventArgs> LevelsChanged;

        event EventHandler<PINRequestEventArgs> PINRequest;

        event EventHandler<CustomButtonConfigEventArgs> CustomButtonConfigChanged;
        event EventHandler Error;
        #endregion
        void Login(string _ip);
        void Close();
    }
}
