/*
 * Shows the details of one diagnostic trouble code in a dialog over a parent window, which is
 * dimmed to 0.4 opacity while the dialog is open and set back to full opacity by the Closed
 * handler. The constructor copies the code's text fields into labels and text boxes, collapses
 * each tab whose text is empty, and builds a type line from the code's mode, category and an
 * optional mark. Escape and the close button both end the dialog through Close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class DTCWindow : Window
    {
        Window parent;

        public DTCWindow(DTCCode dtc, String mark, Window parent)
        {
            InitializeComponent();
            this.parent = parent;
            this.parent.Opacity = 0.4D;

            labPID.Content = dtc.code;
            labName.Content = dtc.name;
            tbDescription.Text = dtc.Description;
            tbPossibleSymptoms.Text = dtc.possibleSymptoms;
            tbPossibleCauses.Text = dtc.possibleCauses;
            tbWhenCodeDetected.Text = dtc.whenCodeDetected;
            tbTechNotes.Text = dtc.techNotes;

            // A tab is set to Hidden and to width 0 because Hidden alone would still reserve its
            // slot in the header row. Each of the five tabs is checked on its own, so a code with
            // only a description shows a single tab.
            if (string.IsNullOrEmpty(tbDescription.Text))
            {
                tabDescription.Visibility = Visibility.Hidden;
                tabDescription.Width = 0;
            }
            if (string.IsNullOrEmpty(tbPossibleSymptoms.Text))
            {
                tabPossibleSymptoms.Visibility = Visibility.Hidden;
                tabPossibleSymptoms.Width = 0;
            }
            if (string.IsNullOrEmpty(tbPossibleCauses.Text))
            {
                tabPossibleCauses.Visibility = Visibility.Hidden;
                tabPossibleCauses.Width = 0;
            }
            if (string.IsNullOrEmpty(tbWhenCodeDetected.Text))
            {
                tabWhenCodeDetected.Visibility = Visibility.Hidden;
                tabWhenCodeDetected.Width = 0;
            }
            if (string.IsNullOrEmpty(tbTechNotes.Text))
            {
                tabTechNotes.Visibility = Visibility.Hidden;
                tabTechNotes.Width = 0;
            }

            string typ = "";
            // Modes "03", "07" and "0A" pick the stored, pending and permanent labels. Any other
            // mode leaves typ empty, so the line then starts with " / ". For example, mode "07",
            // category "Generic" and mark "X" give the pending label, " / " and the translated
            // category, with no mark, because the mark is added only for categories other than
            // "Generic".
            if (dtc.mode == "03")
                typ = DictHelper.GetString("storedlp");
            else if (dtc.mode == "07")
                typ = DictHelper.GetString("pendinglp");
            else if (dtc.mode == "0A")
                typ = DictHelper.GetString("permanentlp");
            typ += " / " + DictHelper.GetString( dtc.category);
            if (!string.IsNullOrEmpty(mark) && dtc.category!="Generic")
                typ += " (" + mark + ")";
            labTyp.Content = typ;

            // Escape goes through the same Close call as the button, so the Closed handler still
            // restores the parent.
            this.KeyDown +=DTCWindow_KeyDown;
        }

        private void DTCWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key==Key.Escape)
                this.Close();
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void dtcWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1D;
        }
    }
}
