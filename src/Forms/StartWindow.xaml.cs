/*
 * Startup window: it builds the main window and the OBD engine, then lets the user pick which
 * main-window mode to open. The constructor may first show the encoder tool from the command line.
 * It then loads the settings and switches the culture. It wires MainWindow and OBDEngine to each
 * other, asks for a key if needed, and may auto-connect. As the connection changes, status codes
 * come in through applyConnStatus and drive the startup animation and the button states. A mode
 * button sets the main window's mode, shows it and closes this window.
 */
using VALNEBEX.Common;
using VALNEBEX.Data;
using VALNEBEX.Forms;
using VALNEBEX.Forms.Tools;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Function logic of start window
    /// </summary>
    public partial class StartWindow : Window
    {
        private MainWindow mainWindow;
        private OBDEngine engine;
        private Settings settings;

        public StartWindow()
        {
            // Element 0 is the program path, so arg[1] is the first real argument. The encoder
            // dialog is modal and opens before InitializeComponent, so startup waits until it is
            // closed and then goes on as normal.
            string[] arg = Environment.GetCommandLineArgs();

            if (arg.Length > 1)
            {
                if (arg[1] == "-EncoderWindow")
                {
                    EncoderWindow encoderWindow = new EncoderWindow();
                    encoderWindow.ShowDialog();
                }
            }

            InitializeComponent();
            // The animation gets a back-reference to this window before the engine exists.
            startupAnimation.startWindow = this;
            this.Title = "VALNEBEX";

            Settings.logApp.WriteLine(string.Format("INFO {0:yyyy-MM-dd HH:mm:ss} [Start Application]", DateTime.Now));
            settings = new Settings();
            // The settings object is passed by ref, so deserialization may replace the instance;
            // the culture switch and MainWindow only read it after this point.
            Settings.deserializeFromXML(ref settings);

            DictHelper.SwitchApplicationCulture(settings);

            // INITIALIZATION OF APPLICATION!!!       
            this.mainWindow = new MainWindow(this.settings, this);
            // The order matters: the engine constructor takes the main window, and the main window
            // gets the engine afterwards through Initialize, which links the two both ways.
            this.engine = new OBDEngine(this.mainWindow);
            this.mainWindow.Initialize(engine);
            this.mainWindow.turnOnMode("CurrentParameters");

            // Bindings in this window's XAML resolve against the engine's properties.
            InitBinding();
            setButtonsState("Start");
            // The key dialog is modal. The code is stored and saved to XML only when the dialog
            // reports save; otherwise KeyAccepted stays false and startup goes on.
            if (!this.mainWindow.KeyAccepted)
            {
                KeyWindow keyWindow = new KeyWindow(this, "LATER");
                keyWindow.ShowDialog();
                if (keyWindow.save)
                {
                    this.mainWindow.getSettings().code = keyWindow.code;
                    Settings.serializeToXML(this.mainWindow.getSettings());
                    this.mainWindow.KeyAccepted = true;
                }
            }
            // After any auto-connect attempt, a still-unconnected engine leaves only Settings and
            // Help enabled.
            if (settings.autoSearch)
            {
                this.engine.Connect();
            }
            if (!this.engine.connected)
            {
                setButtonsState("NotConnect");
            }
        }
             #region SYSTEM GUI
        private void InitBinding()
        {
            startWindow.DataContext = engine;
        }

        /// <summary>
        /// Applying data in GUI components regarding to device connecting status
        /// </summary>
        /// <param name="state"></param>
        public void applyConnStatus(int state)
        {
            // Status updates are ignored while this window is hidden, for example after
            // showMainWindow has closed it.
            if (!this.IsVisible) return;

            // Only states 0 to 4 and 6 are handled; any other value does nothing. None of these
            // cases sets the "Connect" button state.
            switch (state)
            {
                case 0:  // Outher function calls "0" state while connecting
                    setButtonsState("Start");
                    break;
                case 1: // Applying "not connected" status in GUI
                    setButtonsState("NotConnect");
                    startupAnimation.reset();
                    break;
                case 2: // Applying "connecting" status in GUI, connecting now...
                    startupAnimation.startPulse();
                    break;
                case 3:    // Connected successfully
                    startupAnimation.stopPulse();
                    startupAnimation.startLoad();
                    break;
                case 4:  // device constatly disconnected
                    startupAnimation.stopPulse();
                    setButtonsState("NotConnect");
                    startupAnimation.reset();
                    break;
                case 6: // If the dtc codes have founded before index window opens, the dtc codes index will be opened
                    mainWindow.turnOnMode("DTCCodes");
                    break;
            }
        }

        /// <summary>
        /// Check if any dtc codes are indexed
        /// </summary>
        public bool hasDTCCodes()
        {
            // True as soon as any of the three code lists exists and holds at least one entry.
            if (engine.dtcCodes03 != null && engine.dtcCodes03.Count > 0) return true;
            if (engine.dtcCodes07 != null && engine.dtcCodes07.Count > 0) return true;
            if (engine.dtcCodes0A != null && engine.dtcCodes0A.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Shows the main window and closes the start window
        /// </summary>
        internal void showMainWindow()
        {
            // The buttons are disabled while switching. Close runs after Show, so the main window
            // is already visible when this one goes away.
            setButtonsState("Start");
            this.Cursor = Cursors.Wait;
            this.mainWindow.Show();
            this.Close();
            this.Cursor = null;
        }

        /// <summary>
        /// Changes main buttons states
        /// </summary>
        /// <param name="state"></param>
        public void setButtonsState(string state)
        {
            // "Start" State - active when application just started
            if (state == "Start")
            {
                // With the "Start" state, every button is disabled, so the user can't pick a mode
                // before a connection result arrives.
                btnDTCC.IsEnabled = false;
                btnPara.IsEnabled = false;
                btnDash.IsEnabled = false;
                btnFuel.IsEnabled = false;
                btnSett.IsEnabled = false;
                btnHelp.IsEnabled = false;
            }

            // "NotConnect" State - active when device is not connected or constant connection is missed
            if (state == "NotConnect")
            {
                // Settings and Help stay usable so the user can change the connection settings
                // without a device.
                btnDTCC.IsEnabled = false;
                btnPara.IsEnabled = false;
                btnDash.IsEnabled = false;
                btnFuel.IsEnabled = false;
                btnSett.IsEnabled = true;
                btnHelp.IsEnabled = true;
            }

            // "Connect" State - active when device is connected
            if (state == "Connect")
            {
                btnDTCC.IsEnabled = true;
                btnPara.IsEnabled = true;
                btnDash.IsEnabled = true;
                btnFuel.IsEnabled = true;
                btnSett.IsEnabled = true;
                btnHelp.IsEnabled = true;
            
            // If mark selection is on, the first non-Generic code found in list 03, then 07, then
            // 0A opens the select-mark window once and returns. Later codes are not examined.
            if (settings.selectMark)
                {
                    foreach (DTCCode code in engine.dtcCodes03)
                    {
                        if (code.category != "Generic")
                        {
                            engine.main.showSelectMarkWindow(this);
                            return;
                        }
                    }
                    foreach (DTCCode code in engine.dtcCodes07)
                    {
                        if (code.category != "Generic")
                        {
                            engine.main.showSelectMarkWindow(this);
                            return;
                        }
                    }
                    foreach (DTCCode code in engine.dtcCodes0A)
                    {
                        if (code.category != "Generic")
                        {
                            engine.main.showSelectMarkWindow(this);
                            return;
                        }
                    }
                }
            }
        }

        // Click methods
        private void btnDTCC_Click(object sender, RoutedEventArgs e)
        {
            // Each mode button sets the mode before showing the main window, so the main window
            // opens on that view.
            mainWindow.turnOnMode("DTCCodes");
            showMainWindow();
        }

        private void btnPara_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.turnOnMode("CurrentParameters");
            showMainWindow();
        }

        private void btnDash_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.turnOnMode("DigitalDashboard");
            showMainWindow();
        }

        private void btnFuel_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.turnOnMode("FuelConsumption");
            showMainWindow();
        }
        private void btnSett_Click(object sender, RoutedEventArgs e)
        {
            // Settings open from the main window with this window passed in, and the start window
            // stays open.
            mainWindow.showSettingWindow(this);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Help also opens through the main window, with this window passed in.
            mainWindow.showHelpWindow(this);
        }

        private void btnClos_Click(object sender, RoutedEventArgs e)
        {
            // Closing the main window is checked through WasClosed; only when it reports true does
            // the start window close as well.
            mainWindow.Close();
            if (mainWindow.WasClosed) this.Close();
        }
        private void butMax_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Normal, including Minimized, goes back to Normal.
            if (this.WindowState == WindowState.Normal) this.WindowState = WindowState.Maximized;
            else this.WindowState = WindowState.Normal;
        }

        private void butMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        #endregion
    }
}
