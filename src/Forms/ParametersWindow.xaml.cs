/*
 * Lets the user pick one parameter from a grid and marks the pick with IsOnGauge = true before the
 * window closes. The mode decides which parameters are listed. "01" keeps supported parameters
 * whose ViewMode contains "A", "CP" keeps those whose Mode is "CP", and any other mode leaves the
 * grid empty. The caller reads selParam after the window closes, and it stays null on cancel. The
 * window's owner is the engine's main window, while the separate parent argument is the window
 * that gets dimmed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class ParametersWindow : Window
    {
        OBDEngine engine;
        List<OBDParameter> paramList;
        Window parent;
        public OBDParameter selParam { get; set; }

        public ParametersWindow(OBDEngine engine,Window parent,string mode)
        {
            this.engine = engine;
            this.Owner=engine.main;
            InitializeComponent();
            selParam = null;
            this.parent = parent;
            this.parent.Opacity = 0.4D;

            paramList = new List<OBDParameter>();
            foreach (OBDParameter prm in engine.parameters)
            {
                if (mode == "01" && prm.IsSupported && prm.ViewMode.Contains("A")) paramList.Add(prm);
                if (mode == "CP" && prm.Mode =="CP") paramList.Add(prm);
            }
            selectParamGrid.ItemsSource = paramList;
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            // Pressing OK with no row selected shows a warning and keeps the window open. A
            // double-click with no selection simply returns.
            if (selectParamGrid.SelectedItem == null)
            {
                MessageBox.Show(this, DictHelper.GetString("please_select_parameter"),DictHelper.GetString("warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            selParam=(OBDParameter)selectParamGrid.SelectedItem;
            selParam.IsOnGauge = true;
            this.Close();
        }

        private void selectParamGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (selectParamGrid.SelectedItem == null)
            {
                return;
            }

            if(selParam != null)
                selParam.IsOnGauge = false;
            // A double-click selects and closes in one step, giving the same result as OK.
            selParam = (OBDParameter)selectParamGrid.SelectedItem;
            selParam.IsOnGauge = true;
            this.Close();

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1D;
        }
    }
}
