/*
 * Checks ComTimesList's adapter waits: the step rule for the AT wait and for each protocol's
 * waits, the entry an unknown protocol gets, and the round trip through the times file.
 */
using System.IO;
using VALNEBEX.Data;
using Xunit;

public class ComTimesTests
{
    [Fact]
    public void AdapterWaitRisesFrom0To20ThenBy50UntilPast320()
    {
        ComTimesList list = new ComTimesList();
        list.SetDefaultTime(0);
        // From 0 the first step gives 20, then each step adds 50: 70, 120 and on to 320, all
        // returning true.
        Assert.True(list.IncATWaitForResult());
        Assert.Equal(20, list.ATWaitForResult);
        for (int wait = 70; wait <= 320; wait += 50)
        {
            Assert.True(list.IncATWaitForResult());
            Assert.Equal(wait, list.ATWaitForResult);
        }
        // The step past 320 still sets 370 but returns false, which is the sign that the limit is
        // passed.
        Assert.False(list.IncATWaitForResult());
        Assert.Equal(370, list.ATWaitForResult);
    }

    [Fact]
    public void ProtocolWaitsRiseTogetherAndOnlyForThatProtocol()
    {
        ComTimesList list = new ComTimesList();
        list.SetDefaultTime(0);
        // Both waits of protocol 6 go from 0 to 20 to 70 together.
        Assert.True(list.IncTimesByProtocolId(6));
        Assert.True(list.IncTimesByProtocolId(6));
        Assert.Equal(70, list.GetTimesByProtocolId(6).PARWaitForResult);
        Assert.Equal(70, list.GetTimesByProtocolId(6).DTCWaitForResult);
        Assert.Equal(0, list.GetTimesByProtocolId(7).PARWaitForResult);
        while (list.IncTimesByProtocolId(6)) { }
        Assert.Equal(370, list.GetTimesByProtocolId(6).PARWaitForResult);
    }

    [Fact]
    public void AnUnknownProtocolGetsAThrowawayAutoEntry()
    {
        ComTimesList list = new ComTimesList();
        list.SetDefaultTime(20);
        // Id 42 has no entry, so an Auto entry comes back; raising it leaves a later lookup at 100
        // and the list at 9 entries.
        ComTimes auto = list.GetTimesByProtocolId(42);
        Assert.Equal("Auto", auto.ProtocolName);
        Assert.Equal(100, auto.PARWaitForResult);
        list.IncTimesByProtocolId(42);
        Assert.Equal(100, list.GetTimesByProtocolId(42).PARWaitForResult);
        Assert.Equal(9, list.comTimes.Count);
    }

    [Fact]
    public void TimesSurviveTheFileAndAMissingFileGives20()
    {
        TestSetup.DefaultSettings("en-US"); // Settings creates the program folder
        ComTimesList saved = new ComTimesList();
        saved.SetDefaultTime(20);
        saved.IncTimesByProtocolId(6);
        saved.SerializeToXml();
        ComTimesList read = new ComTimesList();
        read.DeserializeFromXml();
        Assert.Equal(70, read.GetTimesByProtocolId(6).PARWaitForResult);

        // Without the file, reading falls back to 20 for every wait and still builds all 9
        // entries.
        File.Delete(TestSetup.DataPath("VALNEBEX.times.xml"));
        read.DeserializeFromXml();
        Assert.Equal(20, read.ATWaitForResult);
        Assert.Equal(20, read.GetTimesByProtocolId(6).DTCWaitForResult);
        Assert.Equal(9, read.comTimes.Count);
    }
}
