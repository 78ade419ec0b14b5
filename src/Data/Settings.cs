using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace VALNEBEX.Data
{
    /// <summary>
    /// The car that the fuel consumption and the manufacturer codes are worked out for.
    /// </summary>
    [Serializable]
    public class Car
    {
        public string FuelType { get; set; }

        public string EngineCapacity { get; set; }

        /// <summary>
        /// Percentage added to the instant consumption, kept as text like the combo box shows it.
        /// </summary>
        public string Correction { get; set; }

        public string Mark { get; set; }
    }

    /// <summary>
    /// The user's settings, kept in VALNEBEX.settings.xml beside VALNEBEX.times.xml, and the
    /// program-wide state that the windows and the engine share: the settings in force, the
    /// program log and the adapter waits.
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// The program's folder under roaming application data. It is created here, before the
        /// log below opens in it, so ComTimesList and the settings file can be written.
        /// </summary>
        static string dirPath = createDataDir();

        static string filePath = dirPath + "\\VALNEBEX.settings.xml";

        /// <summary>
        /// Set by deserializeFromXML; null until the settings are first read.
        /// </summary>
        public static Settings currentSettings;

        /// <summary>
        /// The program log of this run. SendLogWindow closes it and opens the next one.
        /// </summary>
        public static string logAppPath = string.Format("{0}\\logApp_{1:yyyyMMddHHmmss}.txt", dirPath, DateTime.Now);

        public static StreamWriter logApp = new StreamWriter(logAppPath);

        /// <summary>
        /// The adapter waits, read from VALNEBEX.times.xml at start; TimesOBDEngine replaces them.
        /// </summary>
        public static ComTimesList comTimesList = loadComTimes();

        /// <summary>
        /// Activation code as typed in KeyWindow.
        /// </summary>
        public string code { get; set; }

        public Car car { get; set; }

        /// <summary>
        /// Make used for the manufacturer codes of this session; starts from car.Mark.
        /// </summary>
        public string currentMark { get; set; }

        public string comName { get; set; }

        /// <summary>
        /// "COM" or "WIFI".
        /// </summary>
        public string interfaceKind { get; set; }

        public string wifiHost { get; set; }

        public int wifiPort { get; set; }

        public bool autoConnect { get; set; }

        public bool autoSearch { get; set; }

        public bool selectMark { get; set; }

        public OBDProtocol protocol { get; set; }

        public Language language { get; set; }

        /// <summary>
        /// Password of the log mailbox that SendLogWindow sends through; none is built in.
        /// </summary>
        public string mailPassword { get; set; }

        public string dataDir
        {
            get { return dirPath; }
        }

        public Settings()
        {
            car = new Car();
            car.FuelType = "Diesel";
            car.EngineCapacity = "1.5";
            car.Correction = "0";
            comName = "COM1";
            interfaceKind = "COM";
            // The usual address of a WiFi adapter; a settings file points a run elsewhere.
            wifiHost = "192.168.0.10";
            wifiPort = 35000;
            autoConnect = false;
            autoSearch = true;
            selectMark = true;
            protocol = new OBDProtocol();
            language = new Language();
        }

        static string createDataDir()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\VALNEBEX";
            Directory.CreateDirectory(dir);
            return dir;
        }

        static ComTimesList loadComTimes()
        {
            ComTimesList list = new ComTimesList();
            list.DeserializeFromXml();
            return list;
        }

        /// <summary>
        /// Every exception is swallowed, as in ComTimesList.SerializeToXml.
        /// </summary>
        public static void serializeToXML(Settings settings)
        {
            StreamWriter myWriter = null;
            try
            {
                myWriter = new StreamWriter(filePath);
                XmlSerializer mySerializer = new XmlSerializer(typeof(Settings));
                mySerializer.Serialize(myWriter, settings);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (myWriter != null) { myWriter.Dispose(); }
            }
        }

        /// <summary>
        /// Replaces settings with the saved ones, or with the defaults when the file is missing or
        /// unreadable, and makes them the settings in force.
        /// </summary>
        public static void deserializeFromXML(ref Settings settings)
        {
            StreamReader myReader = null;
            try
            {
                myReader = new StreamReader(filePath);
                XmlSerializer mySerializer = new XmlSerializer(typeof(Settings));
                settings = (Settings)mySerializer.Deserialize(myReader);
            }
            catch (Exception)
            {
                settings = new Settings();
            }
            finally
            {
                if (myReader != null) { myReader.Dispose(); }
            }
            currentSettings = settings;
        }

        /// <summary>
        /// Zips the files of dir into zipPath. The zip itself may lie in dir and is left out.
        /// </summary>
        public static void CompressDirectory(string dir, string zipPath)
        {
            using (ZipArchive zip = new ZipArchive(new FileStream(zipPath, FileMode.Create), ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    if (Path.GetFullPath(file) == Path.GetFullPath(zipPath))
                        continue;
                    ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileName(file));
                    using (Stream source = File.OpenRead(file), target = entry.Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }
        }

        /// <summary>
        /// The activation check. The rule that makes valid codes is not part of these sources, so
        /// no code is accepted until it is supplied: the program stays inactive.
        /// </summary>
        public static bool CheckKeyCode(string code)
        {
            return false;
        }
    }
}
