using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using VALNEBEX.Data;

namespace VALNEBEX.Common
{
    /// <summary>
    /// The program's texts in the application language, read from the resources assembly:
    /// Texts_pl-PL.xml for Polish and Texts_en-US.xml for every other language.
    /// </summary>
    public static class DictHelper
    {
        public static CultureInfo ApplicationCulture = new CultureInfo("en-US");

        public static List<Language> langList = new List<Language>
        {
            new Language("Polski (PL)", "pl-PL"),
            new Language("English (EN)", "en-US"),
            new Language("Français (FR)", "fr-FR"),
            new Language("Română (RO)", "ro-RO"),
            new Language("Magyar (HU)", "hu-HU")
        };

        static List<string> markList = new List<string> { "Audi", "BMW", "Citroen", "Fiat", "Ford", "Honda", "Hyundai", "Kia", "Mazda", "Mercedes", "Nissan", "Opel", "Peugeot", "Renault", "Seat", "Skoda", "Toyota", "Volkswagen", "Volvo" };

        static XElement texts;

        /// <summary>
        /// Sets the culture of this thread and of the threads started later (the engine's
        /// BackgroundWorker formats and parses values with it), and loads that language's texts.
        /// </summary>
        public static void SwitchApplicationCulture(Settings settings)
        {
            ApplicationCulture = new CultureInfo(settings.language.cultName);
            Thread.CurrentThread.CurrentCulture = ApplicationCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationCulture;
            CultureInfo.DefaultThreadCurrentCulture = ApplicationCulture;
            CultureInfo.DefaultThreadCurrentUICulture = ApplicationCulture;
            texts = loadTexts();
        }

        static XElement loadTexts()
        {
            string fileCult = ApplicationCulture.Name == "pl-PL" ? "pl-PL" : "en-US";
            Assembly a = Assembly.Load("VALNEBEX.resources");
            using (System.IO.Stream s = a.GetManifestResourceStream("VALNEBEX.resources.Data.Texts_" + fileCult + ".xml"))
            {
                return XElement.Load(s);
            }
        }

        static XElement Texts
        {
            get { return texts ?? (texts = loadTexts()); }
        }

        /// <summary>
        /// The text of key, or key itself when it has none.
        /// </summary>
        public static string GetString(string key)
        {
            if (key == null) return null;
            XElement text = Texts.Elements("text").FirstOrDefault(t => (string)t.Attribute("key") == key);
            return text != null ? text.Value : key;
        }

        public static List<string> getMarkList()
        {
            return markList;
        }

        /// <summary>
        /// One field of the texts of dtc.code: "name", "possibleCauses", "techNotes",
        /// "whenCodeDetected", "possibleSymptoms" or "Description". A Manufacturer code's texts
        /// belong to one make; null when there is no such text.
        /// </summary>
        public static string GetDTCString(DTCCode dtc, string field, string mark)
        {
            string dtcMark = dtc.category == "Manufacturer" ? mark : null;
            XElement entry = Texts.Elements("dtc").FirstOrDefault(d => (string)d.Attribute("code") == dtc.code && (string)d.Attribute("mark") == dtcMark);
            return entry != null ? (string)entry.Element(field) : null;
        }
    }
}
