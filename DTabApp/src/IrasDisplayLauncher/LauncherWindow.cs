/*
 * A Windows Forms launcher that finds an IRAS display box, makes sure the local client program
 * matches the box's version, and runs that client, restarting it when autostart is registered. On
 * load, SearchIps first tries the saved direct address, then a discovery search. It then either
 * connects by itself or leaves a list for the user. Connect compares the installed and box
 * versions and downloads and extracts the client when needed. It then starts RunApplicationTask.
 * The client's task and its cancellation source are shared with Exit, Trennen and FormClosing, so
 * each of them can stop the client and wait for it. All progress is written to the rich text box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using TabCommon;
using TabCommon.API;
using TabCommon.Settings;
using TabConnection.API;

namespace IrasDisplayLauncher
{
    public class LauncherWindow : Form
    {
        /// <summary>
        /// Client process started by RunApplicationTask; it is disposed and replaced on each
        /// restart of the loop.
        /// </summary>
        private Process m_process;
        /// <summary>
        /// Created anew by Connect for each client run; Exit, Trennen and FormClosing cancel it to
        /// stop the client.
        /// </summary>
        private CancellationTokenSource m_runApplCancellationTokenSource;
        /// <summary>
        /// Non-null only while SearchIps is running, so it also serves as the guard against a
        /// second search; Connect and FormClosing cancel a running search through it.
        /// </summary>
        private CancellationTokenSource m_searchBoxTokenSource;
        /// <summary>
        /// Task returned by RunApplicationTask; stop paths wait on it from a pool thread, never on
        /// the window thread.
        /// </summary>
        private Task m_runApplTask;
        /// <summary>
        /// Created in LauncherWindow_Load, so handlers that read or save settings depend on Load
        /// having run.
        /// </summary>
        private AppSettings m_appSettings;
        private NotifyIcon trayIcon;
        /// <summary>
        /// When true, RunApplicationTask starts the client again each time it exits by itself.
        /// </summary>
        private bool m_autostart;
        private ApiCalls ApiCalls;

        private System.ComponentModel.IContainer components;
        private RichTextBox richTextBox1;
        private ListBox listBoxAddressen;
        private GroupBox groupBox1;
        private Button btnauswählen;
        private TextBox textBoxAddress;
        private Label label1;
        private GroupBox groupBox2;
        private Button buttonSearch;

        /// <summary>
        /// Same folder that Connect extracts the downloaded archive into, so a successful
        /// extraction makes this file exist.
        /// </summary>
        private string ExecutablePath => Path.Combine(Files.DataFolder, "App", "DigitalTab.exe");

        /// <summary>
        /// Reads as false before the settings are loaded.
        /// </summary>
        private bool KeepVersion => m_appSettings?.KeepClientVersion ?? false;

        public LauncherWindow()
        {
            m_autostart = false;
            try
            {
                // GetValue returns the "" default when the value is absent, so any registered
                // entry turns autostart on; a registry error leaves it off.
                object runValue = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "IRASDisplayLauncher", "");
                if (runValue as string != "")
                {
                    m_autostart = true;
                }
            }
            catch (Exception)
            {
            }

            ID.SetIDProvider(new IDProvider());
            var securityProvider = new SecurityProvider();
            var connectionQualityProvider = new ConnectionQualityProvider();
            ApiCalls = new ApiCalls(securityProvider, connectionQualityProvider);

            InitializeComponent();
            InitializeTrayIcon();
        }

        private void InitializeTrayIcon()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LauncherWindow));
            // Reuses the form's own icon resource for the tray.
            var icon = new NotifyIcon { Icon = (Icon)resources.GetObject("$this.Icon") };

            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add(new ToolStripMenuItem("Lizenzen", null, Lizenzen));
            contextMenu.Items.Add(new ToolStripMenuItem("Trennen", null, Trennen));
            contextMenu.Items.Add(new ToolStripMenuItem("Beenden", null, Exit));
            contextMenu.Items.Add(new ToolStripMenuItem("Öffnen", null, Open));
            icon.ContextMenuStrip = contextMenu;
            icon.Visible = true;

            trayIcon = icon;
            trayIcon.DoubleClick += TrayIcon_DoubleClick;
        }

        private void TrayIcon_DoubleClick(object sender, EventArgs e)
        {
            Open(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the client, waits for it to finish, then removes the tray icon before ending the
        /// application.
        /// </summary>
        private async void Exit(object sender, EventArgs e)
        {
            m_runApplCancellationTokenSource?.Cancel();
            // Waiting on a pool thread keeps the window thread free to run the continuations that
            // RunApplicationTask needs to finish; a direct Wait here would block them.
            await Task.Run(() => m_runApplTask?.Wait());
            trayIcon.Visible = false;
            Application.Exit();
        }

        private void Open(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Disconnects: stops the client, forgets the saved box and direct-connection choice, and
        /// re-enables the controls that Connect disabled.
        /// </summary>
        private async void Trennen(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            m_runApplCancellationTokenSource?.Cancel();
            await Task.Run(() => m_runApplTask?.Wait());

            m_appSettings.BoxIP = "";
            m_appSettings.UniCast = false;
            m_appSettings.StartupWizardFinished = false;
            m_appSettings.SaveSettings();

            listBoxAddressen.Enabled = true;
            btnauswählen.Enabled = true;
            buttonSearch.Enabled = true;
        }

        /// <summary>
        /// Shows the window and prints each license name in bold blue, followed by its text in
        /// grey.
        /// </summary>
        private void Lizenzen(object sender, EventArgs e)
        {
            Open(this, EventArgs.Empty);
            TextWriteLine("Lizenzen:");
            foreach (License license in LicenseManager.Licenses)
            {
                TextWriteLine("---------------------------------------------------------------------");
                TextWriteLine(license.Name, Color.Blue, true);
                TextWriteLine("");
                TextWriteLine(license.Text, Color.DarkGray);
                TextWriteLine("");
                TextWriteLine("");
            }
        }

        private async void LauncherWindow_Load(object sender, EventArgs e)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            TextWriteLine("Launcher Version: " + version?.ToString());
            // Settings must exist before SearchIps, which reads BoxIP and UniCast.
            m_appSettings = new AppSettings(new UserAppDataFolderProvider());
            // true lets this first search try the saved direct address before discovery.
            await SearchIps(true);
        }

        /// <summary>
        /// The selection font and color are set before appending, so the new text takes them. They
        /// are reset afterwards to regular black, so the next call starts plain. Any exception
        /// while writing is ignored, so output never interrupts the caller.
        /// </summary>
        private void TextWriteLine(string _text, Color? _color = null, bool _bold = false)
        {
            try
            {
                if (_bold)
                {
                    richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Bold);
                }
                if (_color.HasValue)
                {
                    richTextBox1.SelectionColor = _color.Value;
                }
                richTextBox1.AppendText(_text + "\n");
                richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Regular);
                richTextBox1.SelectionColor = Color.Black;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends text without a line break and in whatever formatting is currently selected.
        /// </summary>
        private void TextWrite(string _text)
        {
            try
            {
                richTextBox1.AppendText(_text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true only when the box answers within 8 seconds, reports system "IRASDisplay"
        /// and has at least one license. A timeout or a bad address returns false. Cancellation by
        /// the caller's token is not caught here and propagates to SearchIps.
        /// </summary>
        private async Task<bool> IsDirectBoxAvailableAsync(string address, CancellationToken cancellationToken)
        {
            // The linked source ends the request either after the timeout or when the caller
            // cancels.
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(TimeSpan.FromSeconds(8));
                TextWriteLine("Versuche Box unter der Adresse (" + address + ") zu erreichen...");
                try
                {
                    DisplayInfo info = await ApiCalls.GetDisplayInfo(address, timeout.Token);
                    return info?.System == "IRASDisplay" && info.LicenseCount > 0;
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    TextWriteLine("Die gespeicherte Direktverbindung antwortet nicht.", Color.DarkOrange);
                }
                catch (ArgumentException ex)
                {
                    Log.Exception(ex);
                    TextWriteLine("Ungültige Adresse für die Direktverbindung: " + address, Color.Red);
                }
                return false;
            }
        }

        /// <summary>
        /// Starts the client and polls every 100 ms until it exits or cancellation is requested.
        /// While autostart is on and nothing is cancelled, it starts the client again. For example,
        /// if the client exits by itself, it is relaunched. After Beenden, the poll breaks within
        /// about 100 ms and the loop ends. A client still running at that point gets
        /// CloseMainWindow, then 2 seconds to exit, then Kill. Errors are logged and shown, and the
        /// task still completes normally.
        /// </summary>
        private async Task RunApplicationTask(CancellationToken _canceltoken)
        {
            try
            {
                do
                {
                    TextWriteLine("Starte Anwendung.", Color.Green, true);
                    m_process?.Dispose();
                    m_process = Process.Start(ExecutablePath);
                    while (!m_process.HasExited)
                    {
                        // Refresh discards cached process data before the next HasExited check.
                        m_process.Refresh();
                        await Task.Delay(100);
                        if (_canceltoken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    TextWriteLine("Anwendung wurde beendet.");
                    TextWriteLine($"Autostart {m_autostart} / Beenden erzwungen {_canceltoken.IsCancellationRequested}", Color.LightGray);
                }
                while (!_canceltoken.IsCancellationRequested && m_autostart);

                // A client that has ended by itself has no window left to close.
                if (!m_process.HasExited)
                {
                    m_process.CloseMainWindow();
                    if (!m_process.WaitForExit(2000))
                    {
                        m_process.Kill();
                    }
                }
                m_process?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                TextWriteLine("Fehler beim Ausführen der Anwendung: " + ex.Message, Color.Red, true);
            }
        }

        /// <summary>
        /// Locks the selection controls, cancels any running search and saves the chosen address.
        /// It then makes up to three attempts, 5 seconds apart. Each attempt syncs the client with
        /// the box and starts it once the executable exists. On success the controls stay disabled
        /// until Trennen re-enables them.
        /// </summary>
        private async Task Connect(string _ip)
        {
            listBoxAddressen.Enabled = false;
            btnauswählen.Enabled = false;
            buttonSearch.Enabled = false;
            m_searchBoxTokenSource?.Cancel();
            m_appSettings.BoxIP = _ip;
            m_appSettings.SaveSettings();

            int errorcount = 0;
            while (errorcount < 3)
            {
                TextWriteLine("Erfrage Client Version: " + _ip + "...");
                Version myClientVersion = GetExecutableVersion(ExecutablePath);
                Version boxClientVersion = await GetBoxClientVersion(_ip);
                bool notInstalled = myClientVersion == null;
                bool versionDiffers = myClientVersion != null && boxClientVersion != null && boxClientVersion != myClientVersion;

                if (!KeepVersion)
                {
                    if ((notInstalled | versionDiffers) && boxClientVersion != null)
                    {
                        TextWriteLine("Lade Client von: " + _ip + "...", Color.DodgerBlue, true);
                        byte[] data = await ApiCalls.GetApplication(_ip);
                        TextWriteLine($"{data.Length} Bytes empfangen", Color.DodgerBlue, true);
                        using (var stream = new MemoryStream(data))
                        {
                            try
                            {
                                var archive = new ZipArchive(stream);
                                // An extraction failure is only reported; the File.Exists check
                                // below decides whether the attempt succeeded.
                                ZipArchiveExtensions.ExtractToDirectory(archive, Path.Combine(Files.DataFolder, "App"), true);
                                TextWriteLine($"{archive.Entries.Count} Elemente Entpackt", Color.DodgerBlue, true);
                            }
                            catch (Exception)
                            {
                                TextWriteLine("Fehler beim Entpacken der Daten", Color.Red, true);
                            }
                        }
                    }
                }
                else
                {
                    TextWriteLine("Behalte Client!");
                }

                if (File.Exists(ExecutablePath))
                {
                    m_runApplCancellationTokenSource = new CancellationTokenSource();
                    // Not awaited, so Connect returns while the client runs; the stored task is
                    // what the stop paths wait on.
                    m_runApplTask = RunApplicationTask(m_runApplCancellationTokenSource.Token);
                    // Minimizing triggers LauncherWindow_Resize, which hides the window to the
                    // tray.
                    WindowState = FormWindowState.Minimized;
                    return;
                }

                TextWriteLine("Die Applikation konnte nicht korrekt nach \"" + ExecutablePath + "\" geladen und entpackt werden!", Color.Red, true);
                errorcount++;
                TextWriteLine("Fehler beim starten der Applikation, versuche es in 5 Sekunden erneut", Color.Red, true);
                await Task.Delay(5000);
            }

            // Reached only after three failed attempts; re-enabling the controls lets the user
            // pick another box.
            listBoxAddressen.Enabled = true;
            btnauswählen.Enabled = true;
            buttonSearch.Enabled = true;
        }

        /// <summary>
        /// Asks the box for its client version without a token or timeout. It returns null when the
        /// box reports none. A DisVer that is not a valid version string throws from the Version
        /// constructor.
        /// </summary>
        private async Task<Version> GetBoxClientVersion(string _ip)
        {
            Version boxClientVersion = null;
            DisplayInfo info = await ApiCalls.GetDisplayInfo(_ip);
            if (info?.DisVer != null)
            {
                boxClientVersion = new Version(info?.DisVer);
            }
            string versionText = info?.DisVer ?? "n/a";
            TextWriteLine("Box Client Version: " + versionText, Color.DodgerBlue, true);
            return boxClientVersion;
        }

        /// <summary>
        /// Reads the product version of the installed client; returns null when the file is missing
        /// or has no product version.
        /// </summary>
        private Version GetExecutableVersion(string executablePath)
        {
            Version version = null;
            if (File.Exists(executablePath))
            {
                string productVersion = FileVersionInfo.GetVersionInfo(executablePath)?.ProductVersion;
                if (productVersion != null)
                {
                    version = new Version(productVersion);
                }
            }
            string versionText = version?.ToString() ?? "n/a";
            TextWriteLine("Installierte Version: " + versionText, Color.DodgerBlue, true);
            return version;
        }

        /// <summary>
        /// Runs at most one search at a time. It connects directly to the saved box when allowed
        /// and reachable; otherwise it runs a discovery loop. It then connects when the result is
        /// unambiguous, or leaves the list for the user to choose from.
        /// </summary>
        private async Task SearchIps(bool tryDirectConnection = false)
        {
            if (m_searchBoxTokenSource != null)
            {
                return;
            }

            buttonSearch.Enabled = false;
            using (var searchTokenSource = new CancellationTokenSource())
            {
                m_searchBoxTokenSource = searchTokenSource;
                var foundIps = new List<string>();
                listBoxAddressen.Items.Clear();
                var finder = new BoxBroadcastFinder(true);
                string lastIp = m_appSettings.BoxIP;
                string connectIp = null;

                try
                {
                    // Short-circuit order means no network request is made unless direct
                    // connection is allowed, enabled and an address is saved.
                    bool directAvailable = tryDirectConnection && m_appSettings.UniCast && !string.IsNullOrWhiteSpace(lastIp)
                        && await IsDirectBoxAvailableAsync(lastIp, searchTokenSource.Token);

                    if (directAvailable)
                    {
                        TextWriteLine("Box unter der Adresse (" + lastIp + ") erreicht!", Color.Green, true);
                        connectIp = lastIp;
                    }
                    else
                    {
                        TextWriteLine("Suchen nach IRAS-Plus mit aktiviertem Feature (IRAS-Display) im Netzwerk...");
                        finder.Start(8513);
                        // Cancelling the search also stops the finder, ending a Find in progress.
                        using (searchTokenSource.Token.Register(finder.Stop))
                        {
                            var stopwatch = Stopwatch.StartNew();
                            // The loop runs at least 5 seconds, and after that keeps going until
                            // one box is found. For example, a box found at 1 s keeps the search
                            // going until 5 s. With no box at all, the search runs until
                            // cancelled, unless the last used address turns up, which ends it at
                            // once.
                            while (foundIps.Count == 0 || stopwatch.Elapsed < TimeSpan.FromSeconds(5))
                            {
                                searchTokenSource.Token.ThrowIfCancellationRequested();
                                string ip = finder.Find()?.Address.ToString();
                                if (ip != null && !foundIps.Contains(ip))
                                {
                                    foundIps.Add(ip);
                                    AddBoxIpToList(ip);
                                    if (lastIp == ip)
                                    {
                                        TextWriteLine("Zuletzt verwendete Adresse " + ip + " gefunden, breche weitere Suche ab.", Color.Black, true);
                                        connectIp = ip;
                                        break;
                                    }
                                }
                                await Task.Delay(100, searchTokenSource.Token);
                            }
                        }
                    }

                    // A cancellation that arrives between the last check and here still prevents a
                    // connect.
                    searchTokenSource.Token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException) when (searchTokenSource.IsCancellationRequested)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    Log.Exception(ex);
                    TextWriteLine("Fehler beim Herstellen der Netzwerkverbindung:", Color.Red, true);
                    TextWriteLine(ex.Message, Color.Red);
                    return;
                }
                finally
                {
                    // Clearing the guard allows the next search. The Search button is left
                    // disabled when the window is going away or the search was cancelled.
                    finder.Stop();
                    m_searchBoxTokenSource = null;
                    if (!IsDisposed && !Disposing && !searchTokenSource.IsCancellationRequested)
                    {
                        buttonSearch.Enabled = true;
                    }
                }

                if (connectIp != null)
                {
                    await Connect(connectIp);
                    return;
                }

                // The list holds at least one address here, because the loop only ends after a
                // find.
                TextWriteLine($"Boxen gefunden: {foundIps.Count}");
                // One box with no saved address connects by itself. One unfamiliar box with a
                // different saved address is only reported, and several boxes wait for the user's
                // choice.
                if (foundIps.Count == 1)
                {
                    if (string.IsNullOrWhiteSpace(lastIp))
                    {
                        await Connect(foundIps[0]);
                    }
                    else
                    {
                        TextWriteLine("Die vorher verwendete Box wurde nicht mehr gefunden.");
                    }
                }
                else
                {
                    TextWriteLine("Es wurden mehrere IRAS-Plus mit aktiviertem Feature (IRAS-Display) im Netzwerk gefunden.");
                    TextWriteLine("Bitte wählen Sie die gewünschte Box aus der Liste!", Color.Black, true);
                }
            }
        }

        private void AddBoxIpToList(string _ip)
        {
            listBoxAddressen.Items.Add(_ip);
            TextWriteLine("-> " + _ip);
        }

        /// <summary>
        /// Copies the selected address into the text box, which is what Auswählen connects to.
        /// </summary>
        private void listBoxAddressen_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxAddressen.SelectedItem != null)
            {
                textBoxAddress.Text = listBoxAddressen.SelectedItem.ToString();
            }
        }

        private async void btnauswählen_Click(object sender, EventArgs e)
        {
            // An address typed by hand rather than picked from the list asks whether to use a
            // direct connection. A yes sets UniCast, which Connect saves and which a later
            // SearchIps(true) needs before it tries the address directly.
            if (!listBoxAddressen.Items.Contains(textBoxAddress.Text))
            {
                if (MessageBox.Show("Es wurde eine Addresse von Hand eingegeben, soll diese per Direktverbindung verwendet werden?", "Direktverbindung", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    m_appSettings.UniCast = true;
                }
                else
                {
                    m_appSettings.UniCast = false;
                }
            }
            await Connect(textBoxAddress.Text);
        }

        /// <summary>
        /// Minimizing hides the window; the tray's Öffnen item or a double-click brings it back.
        /// </summary>
        private void LauncherWindow_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                Hide();
            }
        }

        private async void LauncherWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops any search and the client before deciding whether the window may close now.
            m_searchBoxTokenSource?.Cancel();
            m_runApplCancellationTokenSource?.Cancel();
            if (m_runApplTask?.IsCompleted == false)
            {
                // The client is stopped by continuations on this window's thread: the window
                // stays open until that is done, and closes then.
                e.Cancel = true;
                await Task.Run(() => m_runApplTask?.Wait());
                // The second Close finds the task completed and lets the window close.
                Close();
                return;
            }
            trayIcon.Visible = false;
        }

        private async void buttonSearch_Click(object sender, EventArgs e)
        {
            // A manual search goes straight to discovery, skipping the saved direct address.
            await SearchIps(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the address panel and output panel; it also wires the Load,
        /// FormClosing and Resize handlers that drive the launcher.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LauncherWindow));
            richTextBox1 = new RichTextBox();
            listBoxAddressen = new ListBox();
            groupBox1 = new GroupBox();
            btnauswählen = new Button();
            textBoxAddress = new TextBox();
            label1 = new Label();
            groupBox2 = new GroupBox();
            buttonSearch = new Button();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // richTextBox1
            // 
            richTextBox1.Dock = DockStyle.Fill;
            richTextBox1.Location = new Point(3, 16);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.Size = new Size(511, 219);
            richTextBox1.TabIndex = 0;
            richTextBox1.Text = "";
            // 
            // listBoxAddressen
            // 
            listBoxAddressen.FormattingEnabled = true;
            listBoxAddressen.Location = new Point(6, 58);
            listBoxAddressen.Name = "listBoxAddressen";
            listBoxAddressen.Size = new Size(262, 147);
            listBoxAddressen.TabIndex = 1;
            listBoxAddressen.SelectedIndexChanged += listBoxAddressen_SelectedIndexChanged;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(buttonSearch);
            groupBox1.Controls.Add(btnauswählen);
            groupBox1.Controls.Add(textBoxAddress);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(listBoxAddressen);
            groupBox1.Location = new Point(0, 2);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(276, 238);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Adresse";
            // 
            // btnauswählen
            // 
            btnauswählen.Location = new Point(193, 208);
            btnauswählen.Name = "btnauswählen";
            btnauswählen.Size = new Size(75, 23);
            btnauswählen.TabIndex = 4;
            btnauswählen.Text = "Auswählen";
            btnauswählen.UseVisualStyleBackColor = true;
            btnauswählen.Click += btnauswählen_Click;
            // 
            // textBoxAddress
            // 
            textBoxAddress.Location = new Point(6, 211);
            textBoxAddress.Name = "textBoxAddress";
            textBoxAddress.Size = new Size(177, 20);
            textBoxAddress.TabIndex = 3;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(6, 42);
            label1.Name = "label1";
            label1.Size = new Size(94, 13);
            label1.TabIndex = 2;
            label1.Text = "Im Netz gefunden:";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(richTextBox1);
            groupBox2.Location = new Point(282, 2);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(517, 238);
            groupBox2.TabIndex = 3;
            groupBox2.TabStop = false;
            groupBox2.Text = "Ausgabe";
            // 
            // buttonSearch
            // 
            buttonSearch.Location = new Point(9, 19);
            buttonSearch.Name = "buttonSearch";
            buttonSearch.Size = new Size(261, 23);
            buttonSearch.TabIndex = 4;
            buttonSearch.Text = "Suchen";
            buttonSearch.UseVisualStyleBackColor = true;
            buttonSearch.Click += buttonSearch_Click;
            // 
            // LauncherWindow
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 243);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "LauncherWindow";
            Text = "IRAS-Display Launcher";
            FormClosing += LauncherWindow_FormClosing;
            Load += LauncherWindow_Load;
            Resize += LauncherWindow_Resize;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
