/*
 * Pairs a display name with a culture name and defaults to Polish.
 */
using System;

namespace VALNEBEX.Data
{
    [Serializable]
    public class Language
    {
        public string langName { get; set; }

        public string cultName { get; set; }

        public Language()
        {
            langName = "Polski (PL)";
            cultName = "pl-PL";
        }

        public Language(string lang, string cult)
        {
            langName = lang;
            cultName = cult;
        }

        /// <summary>
        /// Lists and combo boxes show `langName` as the label.
        /// </summary>
        public override string ToString()
        {
            return langName;
        }
    }
}
