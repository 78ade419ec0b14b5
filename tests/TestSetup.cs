using System;
using System.IO;
using VALNEBEX.Common;
using VALNEBEX.Data;
using Xunit;

// The program keeps its settings, culture and texts in static members, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    /// <summary>The program's folder, built as Settings and ComTimesList build it.</summary>
    public static string DataPath(string file)
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\VALNEBEX\\" + file;
    }

    /// <summary>Settings read from a missing file, in the given language, made the settings in force.</summary>
    public static Settings DefaultSettings(string cultName)
    {
        File.Delete(DataPath("VALNEBEX.settings.xml"));
        Settings settings = null;
        Settings.deserializeFromXML(ref settings);
        settings.language = DictHelper.langList.Find(l => l.cultName == cultName);
        DictHelper.SwitchApplicationCulture(settings);
        return settings;
    }
}
