/*
 * Hosts the main diagnostic window, which switches between four panels (current parameters,
 * dashboard, trouble codes, fuel consumption) and opens the modal dialogs for connection,
 * settings, mark selection, help and code details. The constructor fills the car-setting combo
 * boxes from the settings object and shows the current-parameters panel. Initialize must then be
 * called to hand over the engine, whose collections feed the grids and the controls ag1 to ag5 and
 * fuelGauge. Every dialog helper shows a wait cursor on its parent while the modal window is open.
 * Closing asks for confirmation and, on Yes, saves settings and finishes the application log.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Threading;

using VALNEBEX.Common;
using VALNEBEX.Data;
using VALNEBEX.Forms;
using VALNEBEX.UI;

namespace VALNEBEX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pairs the engine and settings so XAML bindings can reach both through one DataContext; a
        /// new instance is made whenever the settings object is replaced.
        /// </summary>
        private class BindingContext
        {
            public OBDEngine engine { get; set; }
            public Settings settings { get; set; }
            public BindingContext(OBDEngine e, Settings s)
            {
                engine = e;
                settings = s;
            }
        }
        /// <summary>
        /// Stays null until Initialize runs; turnOnMode("DTCCodes"), the delete and reset buttons
        /// and the dialog helpers all read it.
        /// </summary>
        private OBDEngine engine;
        
        /// <summary>
        /// Holds the last string passed to turnOnMode, even one that matched none of its four
        /// branches.
        /// </summary>
        public string displayMode { get; set; }

        public StartWindow startWindow { get; set; }
        public SettingsWindow settingsWindow { get; set; }
        private Settings settings;
        /// <summary>
        /// Set to true only in Window_Closing after the user confirms the exit.
        /// </summary>
        public bool WasClosed { get; set; }

        /// <summary>
        /// Computed once from the settings code in the constructor and not changed elsewhere in
        /// this class.
        /// </summary>
        public bool KeyAccepted { get; set; }

        /// <summary>
        /// Remembers the window's size at construction; Window_SizeChanged divides by it to scale
        /// the controls relative to that first size.
        /// </summary>
        private Size startWindowSize;

        public MainWindow(Settings settings, StartWindow startWindow)
        {
            this.InitializeComponent();

            this.startWindow = startWindow;

            this.Status.Text = DictHelper.GetString("not_connected");
            this.WasClosed = false;
            // Uses the settings parameter, because the settings field is not assigned until
            // further down.
            this.KeyAccepted = Settings.CheckKeyCode(settings.code);

            // Safe before Initialize, since the current-parameters branch never touches the
            // engine.
            this.turnOnMode("CurrentParameters");

            this.Title = "VALNEBEX [ver. 1.0 (2014-06-13]";

            // Centres the window on the primary screen, e.g. a 1920-pixel-wide screen and a
            // 1000-pixel-wide window give Left = 960 - 500 = 460.
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;

            this.startWindowSize.Width = this.Width;
            this.startWindowSize.Height = this.Height;

            this.settings = settings;
            // The engine field is still null at this point; Initialize assigns it later.
            this.DataContext = new BindingContext(this.engine, this.settings);

            this.cbFuelType.Items.Add("Ethanol");
            this.cbFuelType.Items.Add("Diesel");
            this.cbFuelType.Items.Add("LPG");
            this.cbFuelType.Items.Add("Methanol");
            this.cbFuelType.Text = this.settings.car.FuelType;
            // Fills engine capacities in 0.1 steps starting at 0.5, each formatted with one
            // decimal, e.g. "0.5", "0.6".
            for (double i = 0.5; i <= 4.0; i += 0.1)
            {
                this.cbEngineCapacity.Items.Add(string.Format("{0:0.0}", i));
            }
            this.cbEngineCapacity.Text = this.settings.car.EngineCapacity;
            // Adds the 21 correction values -50, -45, ..., 45, 50.
            for (int i = -50; i <= 50; i += 5)
            {
                this.cbCorrection.Items.Add(string.Format("{0}", i));
            }
            this.cbCorrection.Text = this.settings.car.Correction;

            Mark.Text = settings.currentMark;
        }

        /// <summary>
        /// Binds the parameter and trouble-code grids to the engine's collections and passes the
        /// same engine to ag1 to ag5 and fuelGauge, so all of them read one shared engine instance.
        /// </summary>
        public void Initialize(OBDEngine engine)
        {
            this.engine = engine;
            
            this.currentParamsGrid.ItemsSource = this.engine.supportedParameters;

            this.dtcGrid03.ItemsSource = this.engine.dtcCodes03;
            this.dtcGrid07.ItemsSource = this.engine.dtcCodes07;
            this.dtcGrid0A.ItemsSource = this.engine.dtcCodes0A;
            
            this.ag1.engine = this.engine;
            this.ag2.engine = this.engine;
            this.ag3.engine = this.engine;
            this.ag4.engine = this.engine;
            this.ag5.engine = this.engine;
            this.fuelGauge.engine = this.engine;
        }

        

        /// <summary>
        /// Shows exactly one of the four panels and lights the matching navigation button; an
        /// unrecognised mode changes nothing visible but is still stored in displayMode.
        /// </summary>
        public void turnOnMode(string mode)
        {
            if (mode == "CurrentParameters")
            {
                this.gridDashboard.Visibility = Visibility.Hidden;
                this.gridCurrentParams.Visibility = Visibility.Visible;
                this.gridDTC.Visibility = Visibility.Hidden;
                this.gridFuelConsumption.Visibility = Visibility.Hidden;

                this.butCurrentParams.IsLighting = true;
                this.butDTCCodes.IsLighting = false;
                this.butGauge.IsLighting = false;
            }
            else if (mode == "DigitalDashboard")
            {
                this.gridDashboard.Visibility = Visibility.Visible;
                this.gridCurrentParams.Visibility = Visibility.Hidden;
                this.gridDTC.Visibility = Visibility.Hidden;
                this.gridFuelConsumption.Visibility = Visibility.Hidden;

                this.butCurrentParams.IsLighting = false;
                this.butDTCCodes.IsLighting = false;
                this.butGauge.IsLighting = true;
            }
            else if (mode == "DTCCodes")
            {
                this.gridDashboard.Visibility = Visibility.Hidden;
                this.gridCurrentParams.Visibility = Visibility.Hidden;
                this.gridDTC.Visibility = Visibility.Visible;
                this.gridFuelConsumption.Visibility = Visibility.Hidden;

                // Backdates the engine's DTC read time by five seconds each time this panel is
                // opened; this throws if Initialize has not yet set the engine.
                this.engine.readTimeDTC = DateTime.Now.AddSeconds(-5);

                this.butCurrentParams.IsLighting = false;
                this.butDTCCodes.IsLighting = true;
                this.butGauge.IsLighting = false;
            }
            else if (mode == "FuelConsumption")
            {
                this.gridDashboard.Visibility = Visibility.Hidden;
                this.gridCurrentParams.Visibility = Visibility.Hidden;
                this.gridDTC.Visibility = Visibility.Hidden;
                this.gridFuelConsumption.Visibility = Visibility.Visible;

                this.butCurrentParams.IsLighting = false;
                this.butDTCCodes.IsLighting = false;
                // The fuel panel has no navigation button of its own to light, so all three are
                // turned off.
                this.butGauge.IsLighting = false;
            }
            this.displayMode = mode;
        }

        /// <summary>
        /// Switches the culture first so that the refresh steps below run after the new language is
        /// in place.
        /// </summary>
        private void applySettings()
        {
            DictHelper.SwitchApplicationCulture(this.settings);
            if (this.engine != null)
            {
                foreach (OBDParameter parameter in this.engine.parameters)
                {
                    // Assigning each property its own value runs its setter again after the
                    // culture change.
                    parameter.Description = parameter.Description;
                    parameter.Unit = parameter.Unit;
                }

                // The mark is copied before the code loops so that each Refresh call receives the
                // new mark.
                this.settings.currentMark = this.settings.car.Mark;
                this.Mark.Text = this.settings.currentMark;

                // The same refresh runs over each of the three code collections in turn.
                foreach (DTCCode code in this.engine.dtcCodes03)
                {
                    code.Refresh(this.settings.currentMark);
                    code.DetailsVisibility = code.DetailsVisibility;
                }
                foreach (DTCCode code in this.engine.dtcCodes07)
                {
                    code.Refresh(this.settings.currentMark);
                    code.DetailsVisibility = code.DetailsVisibility;
                }
                foreach (DTCCode code in this.engine.dtcCodes0A)
                {
                    code.Refresh(this.settings.currentMark);
                    code.DetailsVisibility = code.DetailsVisibility;
                }
            }
        }

        private void butConnection_Click(object sender, RoutedEventArgs e)
        {
            showConnectionWindow(this);
        }

        private void butDTCCodes_Click(object sender, RoutedEventArgs e)
        {
            this.turnOnMode("DTCCodes");
        }

        private void butCurrentParams_Click(object sender, RoutedEventArgs e)
        {
            this.turnOnMode("CurrentParameters");
        }

        private void butGauge_Click(object sender, RoutedEventArgs e)
        {
            this.turnOnMode("DigitalDashboard");
        }

        private void butFuel_Click(object sender, RoutedEventArgs e)
        {
            this.turnOnMode("FuelConsumption");
        }

        private void butSettings_Click(object sender, RoutedEventArgs e)
        {
            showSettingWindow(this);
        }

        private void butHelp_Click(object sender, RoutedEventArgs e)
        {
            showHelpWindow(this);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Picks the smaller of the width and height ratios so the controls keep their
            // proportions, e.g. a start size of 1000x700 resized to 1500x700 gives 0.42 against
            // 0.28, so 0.28 is used.
            double small1 = e.NewSize.Width * 0.28 / this.startWindowSize.Width;
            double small2 = e.NewSize.Height * 0.28 / this.startWindowSize.Height;
            if (small1 < small2)
            {
                this.ag1.Scale = small1;
                this.ag2.Scale = small1;
                this.fuelGauge.Scale = small1;
            }
            else
            {
                this.ag1.Scale = small2;
                this.ag2.Scale = small2;
                this.fuelGauge.Scale = small2;
            }

            // The second row of controls uses a 0.16 factor instead of 0.28, so at the start size
            // they get scale 0.16.
            small1 = e.NewSize.Width * 0.16 / this.startWindowSize.Width;
            small2 = e.NewSize.Height * 0.16 / this.startWindowSize.Height;
            if (small1 < small2)
            {
                this.ag3.Scale = small1;
                this.ag4.Scale = small1;
                this.ag5.Scale = small1;
            }
            else
            {
                this.ag3.Scale = small2;
                this.ag4.Scale = small2;
                this.ag5.Scale = small2;
            }
        }

        private void butDeleteDTC_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            // ShowDialog blocks until the dialog closes, so the cursor reset below runs only
            // afterwards.
            new DeleteDTCWindow(this.engine, this) { Owner = this }.ShowDialog();
            this.Cursor = null;
        }

        /// <summary>
        /// Takes the parent as an argument so the dialog and the wait cursor attach to whichever
        /// window asked, not always this one.
        /// </summary>
        internal void showConnectionWindow(Window parent)
        {
            parent.Cursor = Cursors.Wait;
            new ConnectionWindow(this.engine) { Owner = parent }.ShowDialog();
            parent.Cursor = null;
        }

        internal void showSettingWindow(Window parent)
        {
            parent.Cursor = Cursors.Wait;
            // The dialog is given this window's settings object itself, so its edits change the
            // live settings directly.
            this.settingsWindow = new SettingsWindow(this.settings, this.engine, parent);
            this.settingsWindow.Owner = parent;
            this.settingsWindow.ShowDialog();
            if (this.settingsWindow.save)
            {
                // Saving happens before the new process is started, so the file is already written
                // when that process launches; the running instance then shuts down.
                Settings.serializeToXML(this.settings);
                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
            else
            {
                // The dialog was given this same settings object, so reloading it from the file
                // drops any unsaved edits. The bindings move to the reloaded object, which the
                // engine reads.
                Settings.deserializeFromXML(ref this.settings);
                this.DataContext = new BindingContext(this.engine, this.settings);
            }
            parent.Cursor = null;
        }

        /// <summary>
        /// Dims the parent to 40% opacity while the mark dialog is open and restores it to 1
        /// afterwards.
        /// </summary>
        internal void showSelectMarkWindow(Window parent)
        {
            parent.Cursor = Cursors.Wait;
            parent.Opacity = 0.4;
            SelectMarkWindow selectMarkWindow = new SelectMarkWindow(this.settings, parent) { Owner = parent };
            selectMarkWindow.ShowDialog();
            if (selectMarkWindow.save)
            {
                // On save the settings are written out, the displayed mark is updated and the
                // engine is told a mark has been chosen.
                Settings.serializeToXML(this.settings);
                this.Mark.Text = this.settings.currentMark;
                this.engine.markSet = true;
            }
            else
            {
                // As with the settings dialog, cancelling reloads the settings from the file and
                // rebinds to the reloaded object.
                Settings.deserializeFromXML(ref this.settings);
                this.DataContext = new BindingContext(this.engine, this.settings);
            }
            parent.Cursor = null;
            parent.Opacity = 1;
        }


        internal void showHelpWindow(Window parent)
        {
            parent.Cursor = Cursors.Wait;
            new HelpWindow(parent) { Owner = parent }.ShowDialog();
            parent.Cursor = null;
        }

        /// <summary>
        /// Returns the field as it stands now; because cancelled dialogs reload it by reference, a
        /// reference fetched earlier may no longer be the one this window uses.
        /// </summary>
        public Settings getSettings()
        {
            return this.settings;
        }

        /// <summary>
        /// Writes the flag straight into IsNotReadable on every engine parameter: true for select
        /// all, false for unselect all.
        /// </summary>
        private void selectAllParams(bool select)
        {
            for (int i = 0; i < this.engine.parameters.Count; i++)
            {
                this.engine.parameters[i].IsNotReadable = select;
            }
        }

        private void currentParamsSelectAll_Click(object sender, RoutedEventArgs e)
        {
            this.selectAllParams(true);
        }

        private void currentParamsUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            this.selectAllParams(false);
        }

        private void butMore_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is its grid row; if that is not a DTCCode, nothing
            // opens.
            DTCCode item = ((FrameworkElement)sender).DataContext as DTCCode;
            if (item != null)
            {
                this.Cursor = Cursors.Wait;
                new DTCWindow(item, this.settings.currentMark, this) { Owner = this }.ShowDialog();
                this.Cursor = null;
            }
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void chbSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Passes the checkbox's current checked state straight to selectAllParams.
            this.selectAllParams((bool)this.chbSelectAll.IsChecked);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Window parent = this;
            // When this window is not active, the confirmation is parented to the start window
            // instead.
            if (!this.IsActive)
            {
                parent = this.startWindow;
            }
            MsgWindow messageForm = new MsgWindow(parent);
            messageForm.Width = 300;
            messageForm.Height = 120;
            messageForm.labTitle.Content = DictHelper.GetString("confirmation");
            messageForm.labMsg.Text = DictHelper.GetString("really_exit_the_program");
            messageForm.setButtons(false, false, false, true, true);
            messageForm.ShowDialog();
            // Only the string "Yes" counts as confirmation; any other result cancels the close.
            if (messageForm.result == "Yes")
            {
                Settings.serializeToXML(this.settings);
                Settings.logApp.WriteLine(String.Format("INFO {0:yyyy-MM-dd HH:mm:ss} [Stop Application]", DateTime.Now));
                // The log is closed before EncodeFile runs, so the file is no longer held open by
                // this writer when it is encoded.
                Settings.logApp.Close();
                VALNEBEX.Forms.Tools.EncoderWindow.EncodeFile(Settings.logAppPath);
                WasClosed = true;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Toggles between normal and maximized; from any state other than Normal it returns to
        /// Normal.
        /// </summary>
        private void butMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void butMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Clears the engine's accumulated fuel-consumption figures; this needs Initialize to have
        /// set the engine.
        /// </summary>
        private void butResetAvd_Click(object sender, RoutedEventArgs e)
        {
            this.engine.ResetFuelConsumption();
        }        
    }
}
