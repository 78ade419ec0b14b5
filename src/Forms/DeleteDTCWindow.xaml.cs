/*
 * Confirms that the stored trouble codes should be erased, then animates the request. Pressing Yes
 * only sets the engine's deleteDTC flag, because this window does no erasing itself. It then
 * disables both buttons and starts two storyboards. When the message animation ends, the icon and
 * status text change to say the codes were erased and are being re-read. When the pulse animation
 * ends, the window closes. The parent is dimmed while the window is open and restored in the
 * Closed handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class DeleteDTCWindow : Window
    {
        OBDEngine engine;

        Storyboard pulseSb;
        DoubleAnimation pulseAn;

        Storyboard msgSb;
        DoubleAnimation msgAn;

        Window parent;


        public DeleteDTCWindow(OBDEngine engine, Window parent)
        {
            InitializeComponent();
            this.engine = engine;
            this.parent = parent;
            this.parent.Opacity = 0.4D;

            // The storyboards and animations come from the window's resources. Each animation is
            // added to its storyboard here and its Completed event is hooked, so the two timelines
            // drive the later steps.
            pulseSb = (Storyboard)TryFindResource("pulseSb");
            pulseAn = (DoubleAnimation)TryFindResource("pulseAn");
            pulseSb.Children.Add(pulseAn);
            pulseAn.Completed += pulseAn_Completed;

            msgSb = (Storyboard)TryFindResource("msgSb");
            msgAn = (DoubleAnimation)TryFindResource("msgAn");
            msgSb.Children.Add(msgAn);
            msgAn.Completed += msgAn_Completed;
        }

        /// <summary>
        /// Text is appended here rather than replaced, so the "deleting" line written in
        /// butYes_Click stays above the new lines.
        /// </summary>
        private void msgAn_Completed(object sender, EventArgs e)
        {
            imgInfo.Source = new BitmapImage(new Uri(@"/VALNEBEX;component/Images/del02.png", UriKind.RelativeOrAbsolute));
            labInf2.Text += DictHelper.GetString("error_codes_have_been_erased") + ".\n";
            labInf2.Text += DictHelper.GetString("re_reading_dtc_codes") + " ...\n";
        }

        private void pulseAn_Completed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void butYes_Click(object sender, RoutedEventArgs e)
        {
            // This flag is the only request made to the engine. Both buttons are disabled so Yes
            // cannot be sent twice and No cannot close the window during the animations.
            engine.deleteDTC = true;
            butNo.IsEnabled = false;
            butYes.IsEnabled = false;
            labTitle.Content = DictHelper.GetString("deleting");
            labInf1.Text = "";
            labInf1.Height = 0;
            labInf2.Text = DictHelper.GetString("deleting_dtc_codes") + " ...\n";
            pulseSb.Begin();
            msgSb.Begin();
        }

        private void butNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void deleteDTCWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
