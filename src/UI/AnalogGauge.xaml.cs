/*
 * Shows one OBD parameter as an animated dial. Assigning parameter picks a scale image, a dial
 * span (minValue..maxValue) and unit labels from the parameter's mode and PID. UpdateValue then
 * parses the parameter's text value, clamps it to the parameter's own range, maps it onto that
 * span and adds offset. The result goes into Value, which retargets the animation "an" and
 * restarts storyboard "sb". Double-clicking opens ParametersWindow filtered with "01" so a
 * different parameter can be chosen; the old parameter loses IsOnGauge only if none of the five
 * main gauges still shows it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VALNEBEX.Common;
using VALNEBEX.Data;
using VALNEBEX.Forms;

namespace VALNEBEX.UI
{
    /// <summary>
    /// Interaction logic for AnalogGauge.xaml
    /// </summary>
    public partial class AnalogGauge : UserControl, INotifyPropertyChanged
    {
		// Create PropertyChanged Event
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The event is copied to a local before the null check, so a handler removed between the
		/// check and the call cannot cause a null invocation.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Both come from the control's resources in the constructor. Each Value assignment sets
		/// an.To and restarts sb.
		/// </summary>
		Storyboard sb;
		DoubleAnimation an;

		double startScale = 0;
		/// <summary>
		/// Added to every mapped reading, and used alone as Value when no parameter is set. The
		/// constructor also sets TransRotate.Angle to it, so the dial starts at the same point.
		/// </summary>
		double offset = -135;

		/// <summary>
		/// The dial span that a parameter's full range is stretched over, before offset is added.
		/// Both stay 0 until a parameter is assigned.
		/// </summary>
		public double minValue { get; set; }
		public double maxValue { get; set; }

		/// <summary>
		/// Must be set before the control is double-clicked; its main window supplies the
		/// ParametersWindow owner and the gauges ag1 to ag5.
		/// </summary>
		public OBDEngine engine { get; set; }

		public AnalogGauge()
		{
			this.InitializeComponent();

			// The animation is added as a child of the storyboard so that sb.Begin in the Value
			// setter actually runs it.
			sb = (Storyboard)this.TryFindResource("sb");
			an = (DoubleAnimation)this.TryFindResource("an");
			sb.Children.Add(an);

			startScale = 0;
			offset = -135;
			TransRotate.Angle = offset;

			// Binding to itself lets the XAML read Scale, Value, jmLine1, jmLine2 and shortName,
			// which raise PropertyChanged.
			this.DataContext = this;
		}

		private void CtrAnalogGauge_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Cursor = Cursors.Wait;
			ParametersWindow w = new ParametersWindow(engine, engine.main, "01");
			w.ShowDialog();
			if (w.selParam != null)
			{
				OBDParameter axParam = this.parameter;
				this.parameter = w.selParam;
				if (axParam != null)
				{
					// Gauges are compared by reference, so the flag stays set if any of ag1 to
					// ag5, including this one, still holds the old parameter.
					if (engine.main.ag1.parameter != axParam && engine.main.ag2.parameter != axParam &&
						engine.main.ag3.parameter != axParam && engine.main.ag4.parameter != axParam && engine.main.ag5.parameter != axParam)
					{
						axParam.IsOnGauge = false;
					}
				}
			}
			Cursor = null;
		}

		public double Scale
		{
			get
			{
				return _scale;
			}
			set
			{
				this._scale = value;
				// Only the first nonzero Scale is kept in startScale; 0 means none has been
				// recorded yet.
				if (startScale == 0)
				{
					startScale = this._scale;
				}
				OnPropertyChanged("Scale");
			}
		}
		private double _scale;

		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				this._value = value;
				OnPropertyChanged("Value");
				// Each new reading restarts the storyboard toward the new target instead of
				// jumping the value directly.
				an.To = Value;
				sb.Begin();
			}
		}
		private double _value;

		public VALNEBEX.Data.OBDParameter parameter
		{
			get
			{
				return _parameter;
			}
			// Assigning null leaves the previous image, span, labels and tooltip in place. The
			// needle only moves on the next UpdateValue call.
			set
			{
				_parameter = value;
				if (_parameter != null)
				{ 
					shortName = parameter.ShortName;
					// Mode and PID are joined as strings, e.g. mode "01" and PID "0D" give "010D".
					string axPID = _parameter.Mode + _parameter.PID;
					if (axPID == "010D")	// Vehicle speed
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala010D.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 255;						
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else if(axPID == "010C" || axPID == "0122")	// Engine Speed
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala010C.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = parameter.Unit;
						jmLine2 = "x1000";
					}
					else if(axPID == "0110")	// MAF
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala0110.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else if (axPID == "0133" || axPID == "010B")	// Barometric Pressure - Abs2
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala0133.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else if (axPID == "0142")	// Control voltage
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala0142.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else if (axPID == "016F")
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala016F.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else if (axPID == "0105" || axPID == "010F" || axPID == "0146")	// Coolant / Intake / Ambient temperature
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skalaTemp.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else if (axPID == "0104" || axPID == "0111")	// Calculated Engine Load / Throttle position (abs)
					{
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skalaPerc.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						// This is a 225 span, so a full-scale reading ends at 225 + (-135) = 90
						// rather than at 135 as on the 270-span scales.
						maxValue = 225;
						jmLine1 = parameter.Unit;
						jmLine2 = "";
					}
					else
					{
						// Any unlisted PID gets the generic scale and empty unit lines.
						imgSkala.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/skala.png", UriKind.RelativeOrAbsolute));
						minValue = 0;
						maxValue = 270;
						jmLine1 = "";
						jmLine2 = "";
					}
					this.ToolTip = _parameter.Description;
				}
			}
		}
		private OBDParameter _parameter;

		public string jmLine1
		{
			get
			{
				return _jmLine1;
			}
			set
			{
				_jmLine1 = value;
				OnPropertyChanged("jmLine1");
			}
		}
		private string _jmLine1;

		public string jmLine2
		{
			get
			{
				return _jmLine2;
			}
			set
			{
				_jmLine2 = value;
				OnPropertyChanged("jmLine2");
			}
		}
		private string _jmLine2;

		public string shortName
		{
			get
			{
				return _shortName;
			}
			set
			{
				_shortName = value;
				OnPropertyChanged("shortName");
			}
		}
		private string _shortName;

		/// <summary>
		/// Parse failures, including a null Value string, are swallowed, so the reading falls back
		/// to 0 before clamping. Worked example: a range of 0..8000 shown as "4000" on a 270 span
		/// maps to 4000 × 270 / 8000 = 135, giving Value = 135 - 135 = 0.
		/// </summary>
		public void UpdateValue()
		{
			if (parameter == null)
			{
				Value = offset;
				return;
			}
			double axVal = 0;
			try
			{
				// The dot is swapped for the application culture's decimal separator before
				// conversion.
				axVal = Convert.ToDouble(parameter.Value.Replace(".", DictHelper.ApplicationCulture.NumberFormat.NumberDecimalSeparator));
			}
			catch (Exception)
			{

			}
			// Safeguard validation
			if (axVal > parameter.MaxValue)
			{
				axVal = parameter.MaxValue;
			}
			if (axVal < parameter.MinValue)
			{
				axVal = parameter.MinValue;
			}
			axVal = (axVal - parameter.MinValue) * (maxValue - minValue) / (parameter.MaxValue - parameter.MinValue);
			Value = axVal + offset;
		}
	}
}
