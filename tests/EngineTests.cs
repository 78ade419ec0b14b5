/*
 * Drives OBDEngine against an Elm327Adapter on a free loopback port, through a ComPort opened over
 * TCP. Each test gets a fresh CarState and adapter, sets the adapter up, calls the engine's
 * non-public reads by reflection and compares the results with the car's values and codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Serialization;
using Elm327;
using VALNEBEX.Common;
using VALNEBEX.Data;
using Xunit;

/// <summary>The engine's own reads, on the ELM327 stand-in over the WiFi link.</summary>
public class EngineTests : IDisposable
{
    /// <summary>The engine as the program builds it, with the port the stand-in listens on.</summary>
    class TestEngine : OBDEngine
    {
        public TestEngine(int port) : base(6)
        {
            comPort = new ComPort();
            Assert.True(comPort.OpenPortWiFi("127.0.0.1", port));
            parameters = LoadParameters();
        }

        public ComPort Port { get { return comPort; } }
        public int Protocol { set { protocolNo = value; } }
        public string InitInterface() { return initInterface(500); }
        public string SupportedPIDs(string range) { return execSupportedPIDs(range, 500); }

        /// <summary>
        /// Reflection reaches OBDEngine's non-public instance methods by name; a wrong name makes
        /// GetMethod return null, and exceptions thrown inside arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public T Call<T>(string method, params object[] args)
        {
            return (T)typeof(OBDEngine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, args);
        }

        /// <summary>As the start sets the adapter up once ATZ has answered.</summary>
        public void SetUp(int protocol)
        {
            // Echo is turned on, so each reply holds the command as well, which is why the check
            // looks for OK inside it.
            foreach (string cmd in new[] { "ATE1", "ATL1", "ATS1", "ATH1", "ATSP " + protocol })
                Assert.Contains("OK", comPort.SendCommand(cmd, 500));
            Protocol = protocol;
        }
    }

    readonly CarState car = new CarState();
    readonly Elm327Adapter adapter;

    public EngineTests()
    {
        TestSetup.DefaultSettings("en-US");
        // comTimesList is static and xUnit builds a new instance for each test, so each test
        // resets it to a fresh list at 1000.
        Settings.comTimesList = new ComTimesList();
        Settings.comTimesList.SetDefaultTime(1000);
        adapter = new Elm327Adapter(car, 0);
        adapter.Start();
    }

    public void Dispose()
    {
        adapter.Stop();
    }

    static List<OBDParameter> LoadParameters()
    {
        Stream s = Assembly.Load("VALNEBEX.resources").GetManifestResourceStream("VALNEBEX.resources.Data.OBDParameters.xml");
        return (List<OBDParameter>)new XmlSerializer(typeof(List<OBDParameter>)).Deserialize(s);
    }

    [Fact]
    public void ConnectFindsTheAdapterAndTheCarsPIDs()
    {
        // Removing PID 0B leaves a parameter of the file that the car lacks, so the support check
        // must leave it unmarked.
        car.Values.Remove(0x0B);
        TestEngine engine = new TestEngine(adapter.Port);
        Assert.Equal("ELM327 v1.5", engine.InitInterface().Replace("ATZ", "").Trim());
        engine.SetUp(6);

        // Range 00 covers PIDs 01 to 20 only, so after it just the car's PIDs up to 0x20 are
        // marked.
        Assert.Equal("OK", engine.SupportedPIDs("00"));
        var supported = engine.parameters.Where(p => p.IsSupported).Select(p => Convert.ToInt32(p.PID, 16));
        Assert.Equal(car.Values.Keys.Where(p => p <= 0x20).OrderBy(p => p), supported.OrderBy(p => p));

        foreach (string range in new[] { "20", "40", "60" })
            Assert.Equal("OK", engine.SupportedPIDs(range));
        Assert.Equal(car.Values.Keys.OrderBy(p => p), supported.OrderBy(p => p));
        Assert.DoesNotContain(engine.parameters, p => p.Mode == "CP" && p.IsSupported);
        Assert.Contains("CAN 11/500", engine.Port.SendCommand("ATDP", 500));
    }

    [Fact]
    public void AnotherProtocolFindsNoCar()
    {
        TestEngine engine = new TestEngine(adapter.Port);
        engine.SetUp(7);
        // Under protocol 7 the adapter answers NO DATA, and the engine gives null instead of OK.
        Assert.Null(engine.SupportedPIDs("00"));
        Assert.DoesNotContain(engine.parameters, p => p.IsSupported);
    }

    [Fact]
    public void ALiveValueIsTheCarsValue()
    {
        car.Values[0x0C] = 1726;
        TestEngine engine = new TestEngine(adapter.Port);
        engine.SetUp(6);
        OBDParameter rpm = engine.parameters.Single(x => x.Mode == "01" && x.PID == "0C");
        // 1726 rpm is sent as 6904, bytes 1A F8, and GetValue turns them back into 1726.
        Assert.Equal("1726", rpm.GetValue(engine.Call<List<string>>("execParamCmd", rpm, 500)));
    }

    List<string> ReadCodes(TestEngine engine, string mode)
    {
        List<string> codes = new List<string>();
        foreach (string line in engine.Call<List<string>>("execDTCCodesCmd", mode))
        {
            // Each line starts with the reply mode, 43, 47 or 4A, which is cut off before the
            // codes are read.
            Assert.StartsWith("4" + mode.Substring(1), line);
            string groups = line.Replace(" ", "").Substring(2);
            // Four hex digits form one code; an incomplete tail is not read, and an all-zero group
            // is filler, not a code.
            for (int i = 0; i + 4 <= groups.Length; i += 4)
            {
                if (groups.Substring(i, 4) == "0000") continue;
                DTCCode code = new DTCCode();
                code.DecodeDTC(groups.Substring(i, 4), mode, "Ford");
                codes.Add(code.code);
            }
        }
        return codes;
    }

    [Fact]
    public void FaultCodesOfEachModeAreRead()
    {
        car.Stored = new List<string> { "P0133", "C0123", "B1234", "U0100", "P1000" };
        TestEngine engine = new TestEngine(adapter.Port);
        engine.SetUp(6);
        // Five codes take 12 bytes, more than one CAN frame holds, yet the engine joins them into
        // one line.
        Assert.Single(engine.Call<List<string>>("execDTCCodesCmd", "03"));
        Assert.Equal(car.Stored, ReadCodes(engine, "03"));
        Assert.Equal(new[] { "P0300" }, ReadCodes(engine, "07"));
        Assert.Equal(new[] { "P0420" }, ReadCodes(engine, "0A"));
    }

    [Fact]
    public void ClearingLeavesNoStoredOrPendingCodes()
    {
        TestEngine engine = new TestEngine(adapter.Port);
        engine.SetUp(6);
        // Mode 04 clears the stored and pending codes on the car, but the permanent one stays.
        Assert.Contains("44", engine.Port.SendCommand("04", 1000));
        Assert.Empty(ReadCodes(engine, "03"));
        Assert.Empty(ReadCodes(engine, "07"));
        Assert.Equal(new[] { "P0420" }, ReadCodes(engine, "0A"));
    }

    [Fact]
    public void ComPortAnswersNullWhenClosedOrSilent()
    {
        ComPort port = new ComPort();
        Assert.Null(port.SendCommand("ATZ", 100));
        Assert.False(port.OpenPort("COM99", 38400));
        Assert.False(port.IsOpen());

        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // The listener accepts the connection but never replies, so the command times out to null.
        Assert.True(port.OpenPortWiFi("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port));
        Assert.Null(port.SendCommand("ATZ", 200));
        port.Close();
        silent.Stop();
        // Once the listener stops, the connection is refused and OpenPortWiFi returns false.
        Assert.False(port.OpenPortWiFi("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port));
    }

    [Theory]
    [InlineData(2, "48 6B 10 41 0C 1A F8 A3", "41 0C 1A F8")]
    [InlineData(7, "010C\r18 DA F1 10 04 41 0C 1A F8", "41 0C 1A F8")]
    [InlineData(6, "7E9 04 41 0C 00 00\r\n7E8 04 41 0C 1A F8", "41 0C 1A F8")]
    [InlineData(6, "7E9 04 41 0C 00 00", "41 0C 00 00")]
    public void RepliesOfEachLayoutGiveTheDataBytes(int protocol, string reply, string data)
    {
        TestEngine engine = new TestEngine(adapter.Port);
        engine.Protocol = protocol;
        // The rows cover J1850 with a three-byte header and a trailing byte, a 29-bit CAN reply
        // after its echo, and two CAN ECUs where 7E8's data are expected over 7E9's.
        Assert.Equal(new[] { data }, engine.Call<List<string>>("processParamCmd", reply));
    }

    [Fact]
    public void TheGaugeAndFuelParametersAreInTheFile()
    {
        List<OBDParameter> list = LoadParameters();
        // Indices 8, 7, 1, 12 and 10 must hold rpm, speed, coolant, voltage and MAF, so reordering
        // the file breaks this.
        Assert.Equal(new[] { "010C", "010D", "0105", "0142", "0110" }, new[] { 8, 7, 1, 12, 10 }.Select(i => list[i].Mode + list[i].PID));
        Assert.All(list, p => Assert.NotNull(p.ViewMode));
        foreach (string key in new[] { "010B", "010C", "010D", "010F", "0110", "CP01", "CP02" })
            Assert.Single(list, p => p.Mode + p.PID == key);
    }
}
