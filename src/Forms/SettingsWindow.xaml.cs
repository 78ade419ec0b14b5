/*
 * Edits the application settings. It fills the protocol, language, interface kind, mark and COM
 * port lists, then binds the window to a context that pairs the OBD engine with the settings. It
 * also offers connect and disconnect, log sending and the time-setting dialog, each of which goes
 * straight to the engine or to another window. OK asks for a restart confirmation and sets save
 * only on Yes, and callers read save after the window closes. Escape or Cancel closes it with save
 * still false, and the parent is dimmed while it is open.
 */
using VALNEBEX.Common;
using VALNEBEX.Data;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VALNEBEX.Forms
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Gives XAML bindings access to both the engine and the settings through one DataContext.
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

        Settings settings;
        OBDEngine engine;
        Window parent;

        public bool save { get; set; }


        public SettingsWindow(Settings settings, OBDEngine engine, Window parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.parent.Opacity = 0.4;

            // The first entry comes from the parameterless constructor, and the others pair ids 1
            // to 9 with protocol names; the current one is selected later by matching
            // settings.protocol.name.
            cbProtocol.Items.Add(new OBDProtocol());
            cbProtocol.Items.Add(new OBDProtocol("1", "SAE J1850 PWM (41.6 kbaud)"));
            cbProtocol.Items.Add(new OBDProtocol("2", "SAE J1850 VPW (10.4 kbaud)"));
            cbProtocol.Items.Add(new OBDProtocol("3", "ISO 9141-2 (5 baud init)"));
            cbProtocol.Items.Add(new OBDProtocol("4", "ISO 14230-4 KWP (5 baud init)"));
            cbProtocol.Items.Add(new OBDProtocol("5", "ISO 14230-4 KWP (fast init)"));
            cbProtocol.Items.Add(new OBDProtocol("6", "ISO 15765-4 CAN (11 bit ID, 500 kbaud)"));
            cbProtocol.Items.Add(new OBDProtocol("7", "ISO 15765-4 CAN (29 bit ID, 500 kbaud)"));
            cbProtocol.Items.Add(new OBDProtocol("8", "ISO 15765-4 CAN (11 bit ID, 250 kbaud)"));
            cbProtocol.Items.Add(new OBDProtocol("9", "ISO 15765-4 CAN (29 bit ID, 250 kbaud)"));

            foreach (Language lang in DictHelper.langList)
            {
                // The pl-PL language is hidden only when a code is set and starts with none of
                // "none", "PL" or "SD". For example, a code starting "DE" hides it, while a null
                // code or one starting "PL" keeps it.
                if (lang.cultName == "pl-PL" && settings.code != null && !settings.code.StartsWith("none") && !settings.code.StartsWith("PL") && !settings.code.StartsWith("SD"))
                    continue;
                cbLang.Items.Add(lang);
            }

            cbInterfaceKind.Items.Add("COM");
            cbInterfaceKind.Items.Add("WIFI");
            
            for (int i = 0; i < DictHelper.getMarkList().Count; i++)
            {
                cbMark.Items.Add(DictHelper.getMarkList()[i]);
            }
            
            // Adds COM1 through COM99, which is 99 entries.
            for (int i = 1; i <= 99; i++)
            {
                cbCom.Items.Add(string.Format("COM{0}", i));
            }
            cbCom.Text = settings.comName;

            this.settings = settings;
            this.engine = engine;
            settingsWindow.DataContext = new BindingContext(engine, settings);
            save = false;
            // Language and protocol are selected by display text after the DataContext is set.
            cbLang.Text = settings.language.langName;
            cbProtocol.Text = settings.protocol.name;
            // Starts as inactive and switches to active only when engine.main.KeyAccepted is true.
            labProgramStatus.Content = DictHelper.GetString("program_status") + ":  " + DictHelper.GetString("inactive");
            if (engine.main.KeyAccepted)
            {
                labProgramStatus.Content = DictHelper.GetString("program_status") + ":  " + DictHelper.GetString("active");
            }

            // Escape closes the window like Cancel does, leaving save false.
            KeyDown += SettingsWindow_KeyDown;
        }

        private void SettingsWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            MsgWindow infWin = new MsgWindow(this)
            {
                Width = 400,
                Height = 140
            };
            infWin.labTitle.Content = DictHelper.GetString("confirmation");
            infWin.labMsg.Text = DictHelper.GetString("confirm_restart");
            infWin.setButtons(false, false, false, true, true);
            infWin.ShowDialog();

            // Only the exact result "Yes" saves and closes; any other answer leaves this window
            // open for further edits.
            if (infWin.result == "Yes")
            {
                save = true;
                Close();
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void butConnect_Click(object sender, RoutedEventArgs e)
        {
            engine.Connect();
        }

        private void butDisconnect_Click(object sender, RoutedEventArgs e)
        {
            engine.Stop();
        }

        private void settingsWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }

        internal void showSendLogWindow(Window parent)
        {
            // ShowDialog blocks, so the wait cursor stays while the window is built and shown and
            // is cleared once it closes. SendLogWindow dims and restores the parent itself.
            parent.Cursor = Cursors.Wait;
            new SendLogWindow(parent) { Owner = parent }.ShowDialog();
            parent.Cursor = null;
        }


        private void butSendLog_Click(object sender, RoutedEventArgs e)
        {
            showSendLogWindow(this);
        }

        private void butTimes_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            // SetTimesWindow dims this window while it is open and restores its opacity when it
            // closes.
            SetTimesWindow setTimesWindow = new SetTimesWindow(engine, this)
            {
                Owner = this
            };
            setTimesWindow.ShowDialog();
            Cursor = null;
        }
    }
}
