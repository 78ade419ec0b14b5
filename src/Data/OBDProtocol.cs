using VALNEBEX.Common;

using System;
using System.Text;

namespace VALNEBEX.Data
{
    /// <summary>
    /// Klasa reprezentująca protokół komunikacji z OBD
    /// </summary>
    public class OBDProtocol
    {
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public string number { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OBDProtocol"/> class.
        /// </summary>
        public OBDProtocol()
        {
            // Number "0" is paired with the automatic entry. The name is translated once here, so
            // a later language change does not update it.
            this.number = "0";
            this.name = DictHelper.GetString("automatic");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OBDProtocol"/> class.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="name">The name.</param>
        public OBDProtocol(string number, string name)
        {
            // number is kept as a string exactly as given.
            this.number = number;
            this.name = name;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Anything that displays this object through ToString shows name.
            return this.name;
        }
    }
}
