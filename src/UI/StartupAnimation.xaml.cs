/*
 * Plays a startup sequence of 16 frame images, pb01 to pb16, plus a separate pulse storyboard. The
 * frame shown follows the ImageIndex dependency property; its callback swaps the image only when
 * the whole-number part changes. When the load animation completes, the last frame is shown if the
 * start window reports DTC codes, and the window's buttons are switched to the "Connect" state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VALNEBEX.Forms;
using System.Windows.Media.Imaging;

namespace VALNEBEX.UI
{
	/// <summary>
	/// Interaction logic for StartupAnimation.xaml
	/// </summary>
	public partial class StartupAnimation : UserControl, INotifyPropertyChanged
	{
		#region "Properties"

		/// <summary>
		/// Must be set before the load animation finishes, since the completion handler calls into
		/// it.
		/// </summary>
		public VALNEBEX.Forms.StartWindow startWindow { get; set; }

		// Image Index property

		public static readonly DependencyProperty ImageIndexProperty =
			DependencyProperty.Register("ImageIndex", typeof(double), typeof(StartupAnimation),
			new PropertyMetadata(0.00, new PropertyChangedCallback(ImageIndexChangedCallBack)));

		#endregion

		#region "Events"

		private static void ImageIndexChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			// Indexes are truncated, so moving from 3.7 to 3.9 loads nothing, while reaching 4.1
			// loads imageSources[4], pb05.png.
			StartupAnimation ctl = (StartupAnimation)property;
			int oldNdx = (int)((double)args.OldValue);
			int newNdx = (int)((double)args.NewValue);
			if (oldNdx != newNdx)
			{
				ctl.ImgInfo.Source = new BitmapImage(new Uri(ctl.imageSources[(int)ctl.ImageIndex], UriKind.RelativeOrAbsolute));
			}
		}

		// Create PropertyChanged Event
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion

		Storyboard pulseSb;
        DoubleAnimation pulseAn;

		Storyboard loadSb;
		DoubleAnimation loadAn;

		string[] imageSources;

        public StartupAnimation()
        {
            this.InitializeComponent();

			pulseSb = (Storyboard)this.TryFindResource("pulseSb");
			pulseAn = (DoubleAnimation)this.TryFindResource("pulseAn");
            pulseSb.Children.Add(pulseAn);

			loadSb = (Storyboard)this.TryFindResource("loadSb");
			loadAn = (DoubleAnimation)this.TryFindResource("loadAn");
			// The handler is attached before the animation is added to its storyboard, so it fires
			// when loadSb finishes.
			loadAn.Completed += loadAn_Completed;
			loadSb.Children.Add(loadAn);

			imageSources = new string[16];
			for (int i = 0; i < imageSources.Length; i++)
			{
				imageSources[i] = String.Format("/VALNEBEX;component/Images/pb{0:00}.png", i + 1);
			}
			reset();

			this.DataContext = this;
		}

		private void loadAn_Completed(object sender, EventArgs e)
		{
			if (startWindow.hasDTCCodes())
			{
				// Frame 16 replaces whatever frame the animation ended on, but only when DTC codes
				// exist.
				ImgInfo.Source = new BitmapImage(new Uri(imageSources[15], UriKind.RelativeOrAbsolute));
			}
			startWindow.setButtonsState("Connect");
		}

        public void startPulse()
        {
            pulseSb.Begin(); 
        }

        public void stopPulse()
        {
            pulseSb.Stop();
        }
		
		public void startLoad()
		{
			loadSb.Begin();
		}

		public void stopLoad()
		{
			loadSb.Stop();
		}

		/// <summary>
		/// ImageIndex already defaults to 0, so setting it to 0 may not fire the callback. The
		/// first image is therefore set explicitly.
		/// </summary>
		public void reset()
		{
			ImageIndex = 0;
			ImgInfo.Source = new BitmapImage(new Uri(imageSources[0], UriKind.RelativeOrAbsolute));
		}

		public double ImageIndex
		{
			get { return (double)GetValue(ImageIndexProperty); }
			set { SetValue(ImageIndexProperty, value); }
		}

	}
}
