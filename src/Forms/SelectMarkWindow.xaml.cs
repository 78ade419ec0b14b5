/*
 * Shows a picker for a mark, filling cbMark from DictHelper.getMarkList and binding the window to
 * the Settings object it is given. The parent window is dimmed to 0.4 opacity while this window is
 * open and restored when it closes. After the window closes, callers read save, which is true only
 * when OK closed it.
 */
using VALNEBEX.Common;
using VALNEBEX.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace VALNEBEX.Forms
{
    public partial class SelectMarkWindow : Window
    {
        Settings settings;
        Window parent;

        public bool save { get; set; }

        public SelectMarkWindow(Settings settings, Window parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.parent.Opacity = 0.4;

            // getMarkList is called on every pass, once for the count and once for the item, so
            // the list must not change while this loop runs.
            for (int i = 0; i < DictHelper.getMarkList().Count; i++)
            {
                cbMark.Items.Add(DictHelper.getMarkList()[i]);
            }
            this.settings = settings;
            selectMarkWindow.DataContext = this.settings;
            save = false;
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so that save is already true when the caller's ShowDialog returns.
            save = true;
            Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void selectMarkWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
