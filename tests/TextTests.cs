/*
 * Checks the localisation layer and the resources it reads. Switching culture changes both the
 * DictHelper texts and number formatting, and a missing key comes back unchanged. Every key used
 * in the source must have a text in the Polish and English files. It also checks DTC decoding into
 * a letter, a category and localised texts, and that the RTF help pages exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using VALNEBEX.Common;
using VALNEBEX.Data;
using Xunit;

public class TextTests
{
    [Fact]
    public void SwitchingTheCultureSwitchesTheTexts()
    {
        TestSetup.DefaultSettings("pl-PL");
        Assert.Equal("Nie połączono", DictHelper.GetString("not_connected"));
        // With pl-PL in force, Convert.ToString(1.5) gives "1,5", so index 1 is the decimal comma.
        Assert.Equal(',', Convert.ToString(1.5)[1]);

        TestSetup.DefaultSettings("hu-HU");
        // hu-HU is expected to fall back to the English texts while the culture itself stays
        // hu-HU.
        Assert.Equal("Not connected", DictHelper.GetString("not_connected"));
        Assert.Equal("hu-HU", DictHelper.ApplicationCulture.Name);
    }

    [Fact]
    public void AKeyWithoutATextComesBack()
    {
        TestSetup.DefaultSettings("en-US");
        Assert.Equal("no_such_key", DictHelper.GetString("no_such_key"));
        Assert.Null(DictHelper.GetString(null));
    }

    /// <summary>Every key that the program asks for has a text in both files.</summary>
    [Fact]
    public void EveryKeyHasATextInBothLanguages()
    {
        string src = FindSrc();
        // Only keys passed as a string literal to DictHelper.GetString are found. The keys the
        // program builds in other ways are added by hand, along with each parameter's Description
        // and Unit when that resource exists.
        var keys = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "DictHelper\\.GetString\\(\\s*\"([^\"]+)\"").Select(m => m.Groups[1].Value))
            .Concat(new[] { "Generic", "Manufacturer", "stored", "pending", "permanent", "l/h", "l/100km" })
            .ToList();
        XElement parameters = LoadResource("Data.OBDParameters.xml");
        if (parameters != null)
            keys.AddRange(parameters.Elements().SelectMany(p => new[] { (string)p.Element("Description"), (string)p.Element("Unit") }));
        // Guards against a scan that finds nothing, which would let the check below pass with no
        // keys tested.
        Assert.True(keys.Count > 50);

        foreach (string cult in new[] { "pl-PL", "en-US" })
        {
            var texts = LoadResource("Data.Texts_" + cult + ".xml").Elements("text").Select(t => (string)t.Attribute("key")).ToHashSet();
            Assert.Empty(keys.Where(k => !texts.Contains(k)).Distinct());
        }
    }

    /// <summary>
    /// The first hex digit holds two fields. Its top two bits pick the letter (0–3 P, 4–7 C, 8–B B,
    /// C–F U) and its low two bits give the next digit, so 6 = 0110 gives C2. The rows expect
    /// Manufacturer for P1, C2 and U1.
    /// </summary>
    [Theory]
    [InlineData("0133", "P0133", "Generic")]
    [InlineData("1000", "P1000", "Manufacturer")]
    [InlineData("3A00", "P3A00", "Generic")]
    [InlineData("4123", "C0123", "Generic")]
    [InlineData("6123", "C2123", "Manufacturer")]
    [InlineData("8123", "B0123", "Generic")]
    [InlineData("C123", "U0123", "Generic")]
    [InlineData("D123", "U1123", "Manufacturer")]
    [InlineData("F123", "U3123", "Generic")]
    public void DecodeDTCGivesLetterAndCategory(string obd, string code, string category)
    {
        TestSetup.DefaultSettings("en-US");
        DTCCode dtc = new DTCCode();
        dtc.DecodeDTC(obd, "07", null);
        Assert.Equal(code, dtc.code);
        Assert.Equal(category, dtc.category);
        Assert.Equal("pending", dtc.modeDesc);
    }

    [Fact]
    public void CodeTextsComeInTheLanguageAndAManufacturerCodesOnlyForItsMake()
    {
        TestSetup.DefaultSettings("pl-PL");
        DTCCode generic = new DTCCode();
        generic.DecodeDTC("0300", "03", "Opel");
        Assert.StartsWith("Wykryto losowe", generic.name);
        Assert.NotEmpty(generic.possibleCauses);
        Assert.Equal("zapisany", generic.modeDesc);

        DTCCode other = new DTCCode();
        // This manufacturer code has no text for Opel, so name stays null until Refresh looks it
        // up again for Ford.
        other.DecodeDTC("1000", "0A", "Opel");
        Assert.Null(other.name);
        Assert.Contains("Ford", DictHelper.getMarkList());
        other.Refresh("Ford");
        Assert.StartsWith("Testy monitorów", other.name);
        Assert.NotNull(other.Description);

        TestSetup.DefaultSettings("en-US");
        generic.Refresh("Opel");
        Assert.Equal("Random or multiple cylinder misfire detected", generic.name);
        // Refresh reads the texts again in the language now in force; the English entry for this
        // code is expected to have no possible causes.
        Assert.Null(generic.possibleCauses);
    }

    /// <summary>The ten pages that HelpWindow loads.</summary>
    [Fact]
    public void EveryHelpPageIsThereInPolishAndEnglish()
    {
        Assembly resources = Assembly.Load("VALNEBEX.resources");
        foreach (string page in new[] { "about", "howUse", "functions", "workHist", "connLoc" })
            foreach (string lang in new[] { "PL", "EN" })
                using (Stream s = resources.GetManifestResourceStream(string.Format("VALNEBEX.resources.Help.{0}_{1}.rtf", page, lang)))
                    Assert.StartsWith("{\\rtf1", new StreamReader(s).ReadToEnd());
    }

    static XElement LoadResource(string name)
    {
        Stream s = Assembly.Load("VALNEBEX.resources").GetManifestResourceStream("VALNEBEX.resources." + name);
        // Returns null when the resource is absent, which is what lets the parameter list above be
        // optional.
        return s == null ? null : XElement.Load(s);
    }

    static string FindSrc()
    {
        // Walks up from the test binary folder to the first folder that contains src/Common.
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "src", "Common")))
            dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "src");
    }
}
