/*
 * Checks how OBDParameter turns reply lines of hex bytes into formatted values, and how calcCP01
 * picks a unit and applies its cap and correction. The consumption tests reset settings through
 * TestSetup first, so the fuel type and the en-US number format are known.
 */
using System.Collections.Generic;
using VALNEBEX.Data;
using Xunit;

public class ParameterTests
{
    static OBDParameter Rpm()
    {
        return new OBDParameter { Mode = "01", PID = "0C", ByteCount = 2, Pattern = "((A*256)+B)/4", ValueFormat = "{0:0}" };
    }

    [Fact]
    public void GetValueAppliesThePatternToTheDataBytes()
    {
        TestSetup.DefaultSettings("en-US");
        OBDParameter rpm = Rpm();
        // 0x1A = 26 and 0xF8 = 248, so (26 × 256 + 248) / 4 = 6904 / 4 = 1726, and "{0:0}" prints
        // it without decimals.
        Assert.Equal("1726", rpm.GetValue(new List<string> { "41 0C 1A F8" }));
        // Bytes beyond ByteCount are dropped.
        Assert.Equal("1726", rpm.GetValue(new List<string> { "41 0C 1A F8 55" }));
    }

    [Fact]
    public void GetValueClearsTheValueWhenTheReplyIsNoModeOneReply()
    {
        OBDParameter rpm = Rpm();
        Assert.Equal("", rpm.GetValue(null));
        Assert.Equal("", rpm.GetValue(new List<string>()));
        Assert.Equal("", rpm.GetValue(new List<string> { "NO DATA" }));
        Assert.Equal("", rpm.GetValue(new List<string> { "7F 01 12" }));
    }

    [Fact]
    public void PID6FReadsOnlyTheBytesThatByteAMarksValid()
    {
        OBDParameter inletB = new OBDParameter { Mode = "01", PID = "6F", ByteCount = 3, Pattern = "B", ValueFormat = "{0:0}" };
        OBDParameter inletC = new OBDParameter { Mode = "01", PID = "6F", ByteCount = 3, Pattern = "C", ValueFormat = "{0:0}" };
        // Byte A acts as a mask here: 01 lets only B (0x64 = 100) through and 02 only C (0x78 =
        // 120); the unmarked byte gives an empty string.
        Assert.Equal("100", inletB.GetValue(new List<string> { "41 6F 01 64 78" }));
        Assert.Equal("", inletC.GetValue(new List<string> { "41 6F 01 64 78" }));
        Assert.Equal("120", inletC.GetValue(new List<string> { "41 6F 02 64 78" }));
        Assert.Equal("", inletB.GetValue(new List<string> { "41 6F 02 64 78" }));
    }

    [Fact]
    public void InstantConsumptionIsPerHourBelow15AndPer100kmFrom15()
    {
        Settings settings = TestSetup.DefaultSettings("en-US");
        settings.car.FuelType = "Diesel";
        OBDParameter cp01 = new OBDParameter();

        cp01.calcCP01(10, 14.9, 0);
        Assert.Equal("3.4", cp01.Value);
        Assert.Equal("l/h", cp01.Unit);

        // With the same first argument, 3.4 l/h below 15 becomes 6.8 l/100km at 50, which agrees
        // with 3.4 × 100 / 50.
        cp01.calcCP01(10, 50, 0);
        Assert.Equal("6.8", cp01.Value);
        Assert.Equal("l/100km", cp01.Unit);
    }

    [Fact]
    public void InstantConsumptionIsCappedAt30BeforeTheCorrection()
    {
        Settings settings = TestSetup.DefaultSettings("en-US");
        settings.car.FuelType = "LPG";
        OBDParameter cp01 = new OBDParameter();
        // The expected 33.0 matches a result cut to 30 and then raised by a correction of 10
        // percent: 30 × 1.10.
        cp01.calcCP01(1000, 0, 10);
        Assert.Equal("33.0", cp01.Value);
        cp01.calcCP01(10, 0, -50);
        Assert.Equal("1.6", cp01.Value);
    }
}
