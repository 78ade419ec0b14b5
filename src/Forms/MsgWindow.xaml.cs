/*
 * A general-purpose message dialog. Callers set the title and text, choose the buttons with
 * setButtons and show the dialog modally. Afterwards they read result, which holds "Try", "Ok",
 * "Yes", "No" or "Cancel" for the button pressed, or stays null if the window is closed in some
 * other way. The parent is dimmed to 0.4 opacity on construction and restored when the dialog
 * closes.
 */
using System;
using System.Windows;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Interaction logic for MsgWindow.xaml
    /// </summary>
    public partial class MsgWindow : Window
    {
        Window parent;

        public string result { get; set; }

        public MsgWindow(Window parent)
        {
            InitializeComponent();
            this.parent = parent;
            this.parent.Opacity = 0.4D;
        }

        /// <summary>
        /// Each true flag makes its button visible and sets its width: 120 for Try and 70 for the
        /// others. A false flag changes nothing, so this method never hides a button, and calling
        /// it twice can only add buttons. bYes and bNo default to false, so a call with three
        /// arguments can show only Try, Ok and Cancel.
        /// </summary>
        public void setButtons(bool bTry, bool bOk, bool bCancel, bool bYes = false, bool bNo = false)
        {
            if (bTry)
            {
                butTry.Visibility = Visibility.Visible;
                butTry.Width = 120;
            }

            if (bOk)
            {
                butOk.Visibility = Visibility.Visible;
                butOk.Width = 70;
            }

            if (bCancel)
            {
                butCancel.Visibility = Visibility.Visible;
                butCancel.Width = 70;
            }

            if (bYes)
            {
                butYes.Visibility = Visibility.Visible;
                butYes.Width = 70;
            }

            if (bNo)
            {
                butNo.Visibility = Visibility.Visible;
                butNo.Width = 70;
            }
        }

        private void butTry_Click(object sender, RoutedEventArgs e)
        {
            result = "Try";
            this.Close();
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            result = "Ok";
            this.Close();
        }

        private void butYes_Click(object sender, RoutedEventArgs e)
        {
            result = "Yes";
            this.Close();
        }

        private void butNo_Click(object sender, RoutedEventArgs e)
        {
            result = "No";
            this.Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            result = "Cancel";
            this.Close();
        }

        private void msgWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1D;
        }
    }
}
