/*
 * Turns a four-character hex trouble code from an OBD reply into a displayable DTC with change
 * notifications for data binding. `DecodeDTC` builds `code`, stores `mode`, then calls `Refresh`.
 * `Refresh` derives `modeDesc` and `category` and fills the text fields through `DictHelper`
 * lookups keyed by this object and `mark`. `DetailsVisibility` then decides from the current
 * culture and those texts whether a details area is shown.
 */
using VALNEBEX.Common;

using System;
using System.ComponentModel;

namespace VALNEBEX.Data
{
    /// <summary>
    /// Klasa reprezentująca zapisany kod DTC
    /// </summary>
    public class DTCCode : VALNEBEX.Common.NotifyPropertyChanged
    {
        /// <summary>
        /// The first character picks the system letter and first digit, and the rest is appended
        /// unchanged; for example, "0301" becomes "P0301" and "A123" becomes "B2123". Only
        /// uppercase 0-9 and A-F match; any other first character leaves `code` as it was. An empty
        /// `obdResult` throws in `Substring`.
        /// </summary>
        public void DecodeDTC(string obdResult, string mode, string mark)
        {
            /*
            0 P0
            1 P1
            2 P2
            3 P3
            4 C0
            5 C1
            6 C2
            7 C3
            8 B0
            9 B1
            A B2
            B B3
            C U0
            D U1
            E U2
            F U3
            */
            switch (obdResult.Substring(0, 1))
            {
                case "0":
                    code = "P0" + obdResult.Substring(1);
                    break;
                case "1":
                    code = "P1" + obdResult.Substring(1);
                    break;
                case "2":
                    code = "P2" + obdResult.Substring(1);
                    break;
                case "3":
                    this.code = "P3" + obdResult.Substring(1);
                    break;
                case "4":
                    this.code = "C0" + obdResult.Substring(1);
                    break;
                case "5":
                    this.code = "C1" + obdResult.Substring(1);
                    break;
                case "6":
                    this.code = "C2" + obdResult.Substring(1);
                    break;
                case "7":
                    this.code = "C3" + obdResult.Substring(1);
                    break;
                case "8":
                    this.code = "B0" + obdResult.Substring(1);
                    break;
                case "9":
                    this.code = "B1" + obdResult.Substring(1);
                    break;
                case "A":
                    this.code = "B2" + obdResult.Substring(1);
                    break;
                case "B":
                    this.code = "B3" + obdResult.Substring(1);
                    break;
                case "C":
                    this.code = "U0" + obdResult.Substring(1);
                    break;
                case "D":
                    this.code = "U1" + obdResult.Substring(1);
                    break;
                case "E":
                    this.code = "U2" + obdResult.Substring(1);
                    break;
                case "F":
                    this.code = "U3" + obdResult.Substring(1);
                    break;

            }

            // `mode` must be set before `Refresh`, because `Refresh` reads it to pick `modeDesc`.
            this.mode = mode;
            Refresh(mark);
        }

        /// <summary>
        /// These setters raise a change notification under the property's own name on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public virtual string code
        {
            get { return _code; }
            set { _code = value; OnPropertyChanged("code"); }
        }

        public virtual string mode
        {
            get { return _mode; }
            set { _mode = value; OnPropertyChanged("mode"); }
        }

        public virtual string modeDesc
        {
            // `_modeDesc` holds an English key such as "Stored"; the getter lower-cases it and
            // returns the dictionary text, so reading it while `_modeDesc` is null throws.
            get { return DictHelper.GetString(_modeDesc.ToLower()); }
            set { _modeDesc = value; OnPropertyChanged("modeDesc"); }
        }

        public virtual string category
        {
            get { return _category; }
            set { _category = value; OnPropertyChanged("category"); }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("name"); }
        }

        public virtual string possibleCauses
        {
            get { return _possibleCauses; }
            set { _possibleCauses = value; OnPropertyChanged("possibleCauses"); }
        }

        public virtual string techNotes
        {
            get { return _techNotes; }
            set { _techNotes = value; OnPropertyChanged("techNotes"); }
        }

        public virtual string possibleSymptoms
        {
            get { return _possibleSymptoms; }
            set { _possibleSymptoms = value; OnPropertyChanged("possibleSymptoms"); }
        }

        public virtual string whenCodeDetected
        {
            get { return _whenCodeDetected; }
            set { _whenCodeDetected = value; OnPropertyChanged("whenCodeDetected"); }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                // `Description` is write-once: only the first assignment while the field is null
                // is stored, so a later `Refresh` cannot replace it, although the notification
                // still fires.
                if (_description == null)
                {
                    _description = value;
                }
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets or sets the details visibility.
        /// </summary>
        /// <value>
        /// The details visibility.
        /// </value>
        public System.Windows.Visibility DetailsVisibility
        {
            get
            {
                // In the en-US and fr-FR cultures the details are hidden whatever the texts
                // contain.
                if (Settings.currentSettings.language.cultName == "en-US" || Settings.currentSettings.language.cultName == "fr-FR")
                {
                    return System.Windows.Visibility.Hidden;
                }
                if (String.IsNullOrEmpty(possibleCauses)
                    && String.IsNullOrEmpty(techNotes)
                    && String.IsNullOrEmpty(whenCodeDetected)
                    && String.IsNullOrEmpty(possibleSymptoms)
                    && String.IsNullOrEmpty(Description))
                {
                    return System.Windows.Visibility.Hidden;
                }
                return System.Windows.Visibility.Visible;
            }
            // The assigned value is discarded; assigning only raises the notification so bindings
            // read the getter again.
            set { OnPropertyChanged("DetailsVisibility"); }
        }

        /// <summary>
        /// Mode "03" maps to Stored, "07" to Pending and "0A" to Permanent; any other mode leaves
        /// `modeDesc` unchanged. `code` must already be set, because the prefix checks below call
        /// `StartsWith` on it.
        /// </summary>
        public void Refresh(string mark)
        {
            if (mode == "03")
            {
                this.modeDesc = "Stored";
            }
            else if (mode == "07")
            {
                this.modeDesc = "Pending";
            }
            else if (mode == "0A")
            {
                this.modeDesc = "Permanent";
            }
            // Prefixes P1, B1, B2, C1, C2, U1 and U2 count as manufacturer codes; every other
            // prefix, P3 included, counts as generic.
            if (code.StartsWith("P1")
                || code.StartsWith("B1")
                || code.StartsWith("B2")
                || code.StartsWith("C1")
                || code.StartsWith("C2")
                || code.StartsWith("U1")
                || code.StartsWith("U2"))
            {
                this.category = "Manufacturer";
            }
            else
            {
                this.category = "Generic";
            }

            // These lookups receive this object, so `code`, `mode` and `category` must already be
            // set; each text field is then overwritten with the dictionary result for `mark`.
            this.name = DictHelper.GetDTCString(this, "name", mark);
            this.possibleCauses = DictHelper.GetDTCString(this, "possibleCauses", mark);
            this.techNotes = DictHelper.GetDTCString(this, "techNotes", mark);
            this.whenCodeDetected = DictHelper.GetDTCString(this, "whenCodeDetected", mark);
            this.possibleSymptoms = DictHelper.GetDTCString(this, "possibleSymptoms", mark);
            this.Description = DictHelper.GetDTCString(this, "Description", mark);
        }

        private string _code;
        private string _mode;
        private string _modeDesc;
        private string _category;
        private string _name;
        private string _possibleCauses;
        private string _techNotes;
        private string _possibleSymptoms;
        private string _whenCodeDetected;
        private string _description;
    }
}
