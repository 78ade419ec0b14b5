/*
 * Asks for an activation code. When Settings.CheckKeyCode accepts the code, the interface language
 * is chosen from the code's prefix, the settings are saved, a new instance of the application is
 * started and the current one is shut down. A rejected code shows a message and leaves this window
 * open for another try. The mode "CLOSE" only relabels the cancel button. The window is its own
 * DataContext, so bindings in its markup can reach code and save.
 */
using System;
using System.Windows;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class KeyWindow : Window
    {
        Window parent;
        public bool save { get; set; }
        public string code { get; set; }

        public KeyWindow(Window parent, string mode)
        {
            this.parent = parent;
            this.parent.Opacity = 0.4D;
            InitializeComponent();
            this.DataContext = this;
            save = false;

            if(mode=="CLOSE")
            {
                butCancel.Content = DictHelper.GetString("close");
            }
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            // Upper-casing first makes the prefix checks below case-insensitive. A null code is
            // passed to CheckKeyCode unchanged.
            if (code != null) code = code.ToUpper();
            if (!Settings.CheckKeyCode(code))
            {
                MsgWindow msg = new MsgWindow(parent) { Width = 300, Height = 120, labTitle = { Content = DictHelper.GetString("valnebex_licence") }, labMsg = { Text = DictHelper.GetString("incorrect_activation_code") } };
                msg.setButtons(false, true, false, false, false);
                msg.ShowDialog();
                return;
            }
            // An accepted code without a listed prefix gets English, and both "PL" and "SD" map to
            // Polish. For example, "RO…" selects "ro-RO". If langList has no entry with that
            // culture name, Find returns null and the language is set to null.
            string cultName = "en-US";
            if (code.StartsWith("PL") || code.StartsWith("SD")) cultName = "pl-PL";
            else if(code.StartsWith("FR")) cultName = "fr-FR";
            else if (code.StartsWith("RO")) cultName = "ro-RO";
            else if (code.StartsWith("HU")) cultName = "hu-HU";
            Settings.currentSettings.language = DictHelper.langList.Find(m => { return m.cultName == cultName; });
            // The settings are written before the new process starts, so the new process reads the
            // chosen language. The running application is then shut down.
            Settings.serializeToXML(Settings.currentSettings);                             
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
            save = true;               
            Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling shows an "application inactive" notice and closes the window. It does not
            // set save, so save stays false.
            MsgWindow msg = new MsgWindow(parent) { Width = 300, Height = 120, labTitle = { Content = DictHelper.GetString("valnebex_licence") }, labMsg = { Text = DictHelper.GetString("application_inactive") } };
            msg.setButtons(false, true, false, false, false);
            msg.ShowDialog();
            this.Close();
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void keyWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1D;
        }
    }
}
