using VALNEBEX.Common;

using System;
using System.Collections.Generic;
using System.Data;

namespace VALNEBEX.Data
{
    /// <summary>
    /// One PID definition with its decode pattern and its last decoded value as text. Changes are
    /// announced for binding.
    /// </summary>
    public class OBDParameter : VALNEBEX.Common.NotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public string Mode { get; set; }

        /// <summary>
        /// Gets or sets the pid.
        /// </summary>
        /// <value>
        /// The pid.
        /// </value>
        public string PID { get; set; }

        public string Description
        {
            get
            {
                // Stored as a dictionary key and translated on each read. Only the first non-null
                // value set is kept.
                return DictHelper.GetString(_description);
            }

            set
            {
                if (_description == null) { _description = value; }
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit
        {
            get
            {
                return DictHelper.GetString(_unit);
            }

            set
            {
                // Unlike Description, Unit can be replaced, and calcCP01 switches it between "l/h"
                // and "l/100km". The change is raised even when the value is equal.
                if (_unit != value) { _unit = value; }
                OnPropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Gets or sets the byte count.
        /// </summary>
        /// <value>
        /// The byte count.
        /// </value>
        public int ByteCount { get; set; }

        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public int MinValue { get; set; }

        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>
        /// The max value.
        /// </value>
        public int MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the pattern.
        /// </summary>
        /// <value>
        /// The pattern.
        /// </value>
        public string Pattern { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            get { return _value; }
            set
            {
                // Raises the change only when the text actually differs.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [IsSupported] are defined.
        /// </summary>
        /// <value>
        ///   <c>true</c> if defined; otherwise, <c>false</c>.
        /// </value>
        public bool IsSupported { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [IsOnGauge].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [IsOnGauge]; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnGauge { get; set; }

        /// <summary>
        /// Czy true parametr jest odczytywany
        /// </summary>
        public bool IsReadable
        {
            get { return _readable; }
            set
            {
                if (_readable != value)
                {
                    _readable = value;
                    OnPropertyChanged("IsReadable");
                }
            }
        }

        /// <summary>
        /// Czy false parametr jest odczytywany
        /// </summary>
        public bool IsNotReadable
        {
            get { return !IsReadable; }
            set
            {
                // Mirrors IsReadable. Setting it goes through IsReadable, so both changes are
                // raised.
                if (IsReadable != !value)
                {
                    IsReadable = !value;
                    OnPropertyChanged("IsNotReadable");
                }
            }
        }

        /// <summary>
        /// Gets or sets the view mode.
        /// </summary>
        /// <value>
        /// The view mode.
        /// </value>
        public string ViewMode { get; set; }
        /// <summary>
        /// Gets or sets the scan cycle.
        /// If zero [never scan]
        /// </summary>
        /// <value>
        /// The scan cycle.
        /// </value>
        public int ScanCycle { get; set; }
        /// <summary>
        /// Gets or sets the cycles from scan.
        /// </summary>
        /// <value>
        /// The cycles from scan.
        /// </value>
        public int CyclesFromScan { get; set; }
        /// <summary>
        /// Gets or sets the value format.
        /// </summary>
        /// <value>
        /// The value format.
        /// </value>
        public string ValueFormat { get; set; }
        /// <summary>
        /// Gets or sets the name of the short.
        /// </summary>
        /// <value>
        /// The name of the short.
        /// </value>
        public string ShortName { get; set; }

        /// <summary>
        /// Konstruktor klasy <see cref="OBDParameter"/>.
        /// </summary>
        public OBDParameter()
        {
            // "-" is shown until the first read. IsReadable starts true.
            this.Value = "-";
            this.IsSupported = false;
            this.CyclesFromScan = 0;
            this.IsOnGauge = false;
            this.IsReadable = true;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="obdResult">The OBD result.</param>
        /// <returns>wartość parametru w postaci "XXX.YY"</returns>
        public string GetValue(List<string> obdResult)
        {
            // No response, "NO DATA", or a line that is not a mode 01 reply (starting "41") all
            // clear Value to "".
            if (obdResult == null || obdResult.Count == 0)
            {
                this.Value = "";
                return this.Value;
            }
            if (obdResult[0].Contains("NO DATA"))
            {
                this.Value = "";
                return this.Value;
            }
            if (!obdResult[0].StartsWith("41"))
            {
                this.Value = "";
                return this.Value;
            }

            // Tokens 0 and 1 are the mode echo and the PID, so data bytes start at index 2. For
            // "41 0C 1A F8" with ByteCount 2, res is {26, 248}. Bytes beyond ByteCount are
            // dropped, missing ones stay 0, and a non-hex token throws.
            string[] result = obdResult[0].Split(' ');
            Byte[] res = new Byte[this.ByteCount];
            for (int i = 2; i < result.Length; i++)
            {
                if (string.IsNullOrEmpty(result[i]))
                    continue;
                if (i - 2 >= res.Length)
                    continue;
                res[i - 2] = Convert.ToByte(result[i], 16);
            }

            // PID 6F carries a validity mask in byte A and is decoded separately.
            if (this.Mode + this.PID == "016F")
            {
                this.Value = this.decode6F(res);
                return this.Value;
            }

            this.Value = this.decodeStnd(res);

            return this.Value;
        }

        /// <summary>
        /// Decodes the STND.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>wartość przeliczona</returns>
        private string decodeStnd(Byte[] result)
        {
            // The letters A, B and C in Pattern are replaced by decimal byte values, and the text
            // is evaluated by DataTable.Compute. "((A*256)+B)/4" with 26 and 248 becomes
            // "((26*256)+248)/4" = 1726. Every uppercase A, B or C is replaced, so Pattern must
            // hold no other such letters. ByteCount must be at least 1.
            string cresult = this.Pattern;
            cresult = cresult.Replace("A", result[0].ToString());
            if (this.ByteCount >= 2)
            {
                cresult = cresult.Replace("B", result[1].ToString());
            }
            if (this.ByteCount >= 3)
            {
                cresult = cresult.Replace("C", result[2].ToString());
            }
            return string.Format(this.ValueFormat, expression.Compute(cresult, ""));
        }

        /// <summary>
        /// Decodes the 6F.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>wartość przeliczona</returns>
        private string decode6F(Byte[] result)
        {
            string cresult = this.Pattern;
            // Bit 0 of byte A marks B as valid and bit 1 marks C, so A = 3 allows both. Pattern
            // must be exactly "B" or "C", which makes the result the raw byte. Otherwise "" is
            // returned.
            if (this.Pattern == "B")
            {
                if (result[0] % 2 == 1)
                {
                    cresult = cresult.Replace("B", result[1].ToString());
                    return string.Format(this.ValueFormat, expression.Compute(cresult, ""));
                }
            }
            else if (this.Pattern == "C")
            {
                if (result[0] % 4 >= 2)
                {
                    cresult = cresult.Replace("C", result[2].ToString());
                    return string.Format(this.ValueFormat, expression.Compute(cresult, ""));
                }
            }
            return "";
        }

        /// <summary>
        /// Gets the value d.
        /// </summary>
        /// <param name="obdResult">The OBD result.</param>
        /// <returns>wartość przeliczona do typu double</returns>
        public double GetValueD(List<string> obdResult)
        {
            // Empty or unparsable text yields 0. Parsing uses the current culture, the same
            // culture string.Format used to produce the text.
            double result = 0;
            string value = this.GetValue(obdResult);

            try
            {
                result = System.Convert.ToDouble(value);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Calculates the CP 01.
        /// </summary>
        /// <param name="maf">The maf.</param>
        /// <param name="vss">The vss.</param>
        public void calcCP01(double maf, double vss, double correction)
        {
            // Fuel types not listed keep stoich at 1. For Diesel with maf 10 below speed 15: 10 ×
            // 3377 / 10000 = 3.377 l/h. At vss 50: 10 × 3377 / 5000 = 6.754 l/100km.
            string fuelType = Settings.currentSettings.car.FuelType;
            double stoich = 1;

            if (fuelType == "Ethanol") { stoich = 3355d; }
            else if (fuelType == "Diesel") { stoich = 3377d; }
            else if (fuelType == "LPG") { stoich = 3141d; }
            else if (fuelType == "Methanol") { stoich = 2867d; }

            double result = 0d;

            if (vss < 15)
            {
                result = (maf * stoich) / 10000d;
                this.Unit = "l/h";
            }
            else
            {
                result = (maf * stoich) / (100d * vss);
                this.Unit = "l/100km";
            }

            // The cap of 30 is applied before the percentage correction, so 30 with correction 10
            // ends as 33.
            if (result > 30) { result = 30; }
            result = result + ((result * correction) / 100);

            this.Value = string.Format("{0:0.0}", result);
        }

        /// <summary>
        /// The expression
        /// </summary>
        private static DataTable expression = new DataTable();
        private string _description;
        private string _unit;
        private string _value;
        private bool _readable;
    }
}
