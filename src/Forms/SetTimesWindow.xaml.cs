/*
 * Runs a time-setting operation through a TimesOBDEngine built from the engine's main object, and
 * shows pulse and message animations while it works. Yes swaps the buttons, starts both
 * storyboards and starts the engine. The engine reports back through OperationCompleted, which
 * stores the status text and lets the pulse animation end. The pulse animation's Completed handler
 * closes the window and shows that status over the parent. No, which becomes Cancel after Yes,
 * stops the engine and closes.
 */
using VALNEBEX.Common;
using VALNEBEX.Data;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace VALNEBEX.Forms
{
    public partial class SetTimesWindow : Window
    {
        OBDEngine engine;
        Storyboard pulseSb, msgSb;
        DoubleAnimation pulseAn, msgAn;
        Window parent;
        TimesOBDEngine tmEngine;

        /// <summary>
        /// Filled by OperationCompleted and read only when the pulse animation completes.
        /// </summary>
        string status;
        public SetTimesWindow(OBDEngine engine, Window parent)
        {
            InitializeComponent();

            this.engine = engine;
            this.parent = parent;
            this.parent.Opacity = 0.4;
            tmEngine = new TimesOBDEngine(engine.main, this);

            pulseSb = (Storyboard)TryFindResource("pulseSb");
            pulseAn = (DoubleAnimation)TryFindResource("pulseAn");
            // The animations are attached to their storyboards here, and their Completed handlers
            // drive what happens after the operation.
            pulseSb.Children.Add(pulseAn);
            pulseAn.Completed += new EventHandler(pulseAn_Completed);

            msgSb = (Storyboard)TryFindResource("msgSb");
            msgAn = (DoubleAnimation)TryFindResource("msgAn");
            msgSb.Children.Add(msgAn);
            msgAn.Completed += new EventHandler(msgAn_Completed);
        }

        private void setTimesWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }

        private void msgAn_Completed(object sender, EventArgs e)
        {
            labInf2.Text += (labInf2.Text = "");
        }

        private void pulseAn_Completed(object sender, EventArgs e)
        {
            // Closing first runs the Closed handler, which restores the parent's opacity, so the
            // message box is owned by the parent instead of this closed window.
            Close();
            MsgWindow infWin = new MsgWindow(parent)
            {
                Width = 350
            };
            infWin.labTitle.Content = DictHelper.GetString("information");
            infWin.labMsg.Text = status;
            infWin.setButtons(false, true, false, false, false);
            infWin.ShowDialog();
        }

        private void butYes_Click(object sender, RoutedEventArgs e)
        {
            butYes.IsEnabled = false;
            butYes.Visibility = Visibility.Hidden;
            butNo.Content = DictHelper.GetString("cancel");
            labTitle.Content = DictHelper.GetString("information");
            labInf1.Text = DictHelper.GetString("com_times_setting");
            labInf2.Text = DictHelper.GetString("please_wait");
            pulseSb.Begin();
            msgSb.Begin();
            tmEngine.Start();
        }

        private void butNo_Click(object sender, RoutedEventArgs e)
        {
            // Called even when Yes was never clicked, so Stop must cope with an engine that was
            // not started.
            tmEngine.Stop();
            Close();
        }

        public void OperationCompleted(string status)
        {
            this.status = status;
            // A repeat count of 1 lets the restarted pulse run one cycle and finish, which raises
            // Completed and leads to closing.
            pulseAn.RepeatBehavior = new RepeatBehavior(1);
            pulseSb.Begin();
        }
    }
}
