/*
 * Exercises the static Settings helpers against the real program folder under ApplicationData. It
 * covers the XML round trip, the defaults for a missing file, activation-code checking, zipping a
 * folder and the open application log. Tests that need known settings reset them through
 * TestSetup, which deletes the settings file first.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using VALNEBEX.Data;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsSurviveTheFileAndBecomeTheSettingsInForce()
    {
        Settings saved = TestSetup.DefaultSettings("en-US");
        saved.interfaceKind = "WIFI";
        saved.wifiPort = 40000;
        saved.car.Mark = "Ford";
        saved.protocol = new OBDProtocol("6", "CAN");
        // This writes the file that the next call reads. Because read starts as null, the loaded
        // object must be a new instance, and it also becomes Settings.currentSettings.
        Settings.serializeToXML(saved);

        Settings read = null;
        Settings.deserializeFromXML(ref read);

        Assert.NotSame(saved, read);
        Assert.Same(read, Settings.currentSettings);
        Assert.Equal("WIFI", read.interfaceKind);
        Assert.Equal(40000, read.wifiPort);
        Assert.Equal("Ford", read.car.Mark);
        Assert.Equal("6", read.protocol.number);
        // The language was not set on this object directly; it comes back as en-US because
        // DefaultSettings chose it before saving.
        Assert.Equal("en-US", read.language.cultName);
    }

    [Fact]
    public void MissingFileGivesTheDefaults()
    {
        Settings settings = TestSetup.DefaultSettings("pl-PL");
        Assert.Same(settings, Settings.currentSettings);
        Assert.Equal("COM", settings.interfaceKind);
        Assert.Equal("COM1", settings.comName);
        Assert.Equal("0", settings.protocol.number);
        // A Settings built with new also reports pl-PL once DefaultSettings has switched to that
        // language.
        Assert.Equal("pl-PL", new Settings().language.cultName);
        Assert.True(settings.autoSearch && settings.selectMark);
        Assert.Contains(settings.car.FuelType, new[] { "Ethanol", "Diesel", "LPG", "Methanol" });
        Assert.Equal("0", settings.car.Correction);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("none")]
    [InlineData("PL-1234-5678")]
    [InlineData("SD")]
    public void NoActivationCodeIsAccepted(string code)
    {
        Assert.False(Settings.CheckKeyCode(code));
    }

    [Fact]
    public void CompressDirectoryZipsTheFilesButNotTheZip()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "logApp_1.txt"), "log");
        File.WriteAllText(Path.Combine(dir, "VALNEBEX.times.xml"), "<times/>");
        string zipPath = Path.Combine(dir, "valnebex.zip");

        Settings.CompressDirectory(dir, zipPath);

        using (ZipArchive zip = ZipFile.OpenRead(zipPath))
        {
            // The zip is written into the folder being compressed but must not contain itself;
            // ordinal order puts the uppercase name first.
            Assert.Equal(new[] { "VALNEBEX.times.xml", "logApp_1.txt" }, zip.Entries.Select(e => e.Name).OrderBy(n => n, System.StringComparer.Ordinal));
            using (StreamReader r = new StreamReader(zip.GetEntry("logApp_1.txt").Open()))
                Assert.Equal("log", r.ReadToEnd());
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void TheLogIsOpenInTheProgramFolder()
    {
        Assert.StartsWith(TestSetup.DataPath("logApp_"), Settings.logAppPath);
        Settings.logApp.WriteLine("INFO test");
        // Flush moves the buffered line to disk before the file is read back.
        Settings.logApp.Flush();
        Assert.Contains("INFO test", File.ReadAllText(Settings.logAppPath));
    }
}
