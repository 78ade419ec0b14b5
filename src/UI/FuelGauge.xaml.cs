/*
 * Shows one parameter as a fuel-style gauge with a needle value and a split numeric readout. It
 * works like the analog dial, but the span is always 0..100 and no offset is added. UpdateValue
 * also refreshes the readout digits, name and unit on every call. The constructor seeds a
 * placeholder parameter so the gauge shows something before a real one is chosen.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VALNEBEX.Data;
using VALNEBEX.Common;
using VALNEBEX.Forms;

namespace VALNEBEX.UI
{
    /// <summary>
    /// Interaction logic for FuelGauge.xaml
    /// </summary>
    public partial class FuelGauge : UserControl, INotifyPropertyChanged
    {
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

		Storyboard sb;
		DoubleAnimation an;

		double startScale = 0;

		public double minValue { get; set; }
		public double maxValue { get; set; }

		public OBDEngine engine { get; set; }

		public FuelGauge()
		{
			this.InitializeComponent();

			sb = (Storyboard)this.TryFindResource("sb");
			an = (DoubleAnimation)this.TryFindResource("an");
			sb.Children.Add(an);

			startScale = 0;

			this.DataContext = this;

			// The placeholder "10" on a 0..30 range maps to 10 × 100 / 30 ≈ 33.3. On this first
			// call ValueLeft is "10" and ValueRight is ".0".
			parameter = new OBDParameter();
			parameter.Value = "10";
			parameter.MinValue = 0;
			parameter.MaxValue = 30;
			UpdateValue();
		}

		private void CtrFuelGauge_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Cursor = Cursors.Wait;
			// The picker is filtered with "CP". Unlike the analog gauge, the replaced parameter's
			// IsOnGauge flag is not touched.
			ParametersWindow w = new ParametersWindow(engine, engine.main, "CP");
			w.ShowDialog();
			if (w.selParam != null)
			{
				this.parameter = w.selParam;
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
				an.To = Value;
				sb.Begin();
			}
		}
		private double _value;

		/// <summary>
		/// ValueLeft and ValueRight hold the whole and tenths parts of the reading for separate
		/// display.
		/// </summary>
		public string ValueLeft
		{
			get
			{
				return _valueLeft;
			}
			set
			{
				_valueLeft = value;
				OnPropertyChanged("ValueLeft");
			}
		}
		private string _valueLeft;

		public string ValueRight
		{
			get
			{
				return _valueRight;
			}
			set
			{
				_valueRight = value;
				OnPropertyChanged("ValueRight");
			}
		}
		private string _valueRight;

		public OBDParameter parameter
		{
			get
			{
				return _parameter;
			}
			set
			{
				// The span is fixed at 0..100 for every parameter; Value is not updated until
				// UpdateValue runs.
				_parameter = value;
				if (_parameter != null)
				{
					shortName = parameter.ShortName;
					minValue = 0;
					maxValue = 100;
					jmLine1 = parameter.Unit;
					jmLine2 = "";
					this.ToolTip = parameter.Description;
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

		public void UpdateValue()
		{
			if (parameter == null)
			{
				Value = 0;
				return;
			}
			double axVal = 0;
			try
			{
				axVal = Convert.ToDouble(parameter.Value.Replace(".", DictHelper.ApplicationCulture.NumberFormat.NumberDecimalSeparator));
			}
			catch (Exception)
			{

			}
			// The reading is formatted to one decimal place and split on the application culture's
			// separator. For example, 12.34 gives "12.3", so ValueLeft is "12" and ValueRight is
			// ".3". This happens before clamping, so the digits show the raw reading even when the
			// needle is pinned.
			string[] axSingle = string.Format("{0:0.0}", axVal).Split(DictHelper.ApplicationCulture.NumberFormat.NumberDecimalSeparator[0]);
			ValueLeft = axSingle[0];
			ValueRight = "." + axSingle[1];
			// Safeguard validation
			if (axVal > parameter.MaxValue)
			{
				axVal = parameter.MaxValue;
			}
			if (axVal < parameter.MinValue)
			{
				axVal = parameter.MinValue;
			}
			// The needle value is taken after clamping, so it always stays within 0..100 of the
			// span.
			axVal = (axVal - parameter.MinValue) * (maxValue - minValue) / (parameter.MaxValue - parameter.MinValue);
			Value = axVal;
			shortName = parameter.ShortName;
			jmLine1 = parameter.Unit;
		}
	}
}
