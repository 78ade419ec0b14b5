// Stand-in for an ELM327 WiFi adapter plugged into a car, for running and testing the program
// without the device. It is not the adapter's firmware: it answers the commands that the program
// sends, for a car that speaks ISO 15765-4 CAN (11 bit ID, 500 kbaud, protocol 6).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Elm327
{
    /// <summary>
    /// What the car reports: mode 01 values by PID, and its stored, pending and permanent codes.
    /// </summary>
    public class CarState
    {
        /// <summary>
        /// Name (command-line option), PID, data byte count, default value, and the SAE J1979
        /// formula from the value to the raw data bytes.
        /// </summary>
        public static readonly (string name, int pid, int bytes, double value, Func<double, double> raw)[] Pids =
        {
            ("load", 0x04, 1, 35, v => v * 255 / 100),
            ("coolant", 0x05, 1, 90, v => v + 40),
            ("trim", 0x06, 1, 0, v => v * 128 / 100 + 128),
            ("map", 0x0B, 1, 35, v => v),
            ("rpm", 0x0C, 2, 800, v => v * 4),
            ("speed", 0x0D, 1, 0, v => v),
            ("iat", 0x0F, 1, 25, v => v + 40),
            ("maf", 0x10, 2, 3.5, v => v * 100),
            ("throttle", 0x11, 1, 15, v => v * 255 / 100),
            ("baro", 0x33, 1, 100, v => v),
            ("voltage", 0x42, 2, 14.2, v => v * 1000),
            ("ambient", 0x46, 1, 20, v => v + 40),
            // Byte A = 1 marks B, the inlet pressure A, as valid.
            ("inlet", 0x6F, 3, 100, v => 0x10000 + v * 256),
        };

        /// <summary>The value of each PID the car serves; a PID left out is not supported.</summary>
        public Dictionary<int, double> Values = Pids.ToDictionary(p => p.pid, p => p.value);

        public List<string> Stored = new List<string> { "P0133", "P0300", "P0420", "P1000" };
        public List<string> Pending = new List<string> { "P0300" };
        public List<string> Permanent = new List<string> { "P0420" };

        /// <summary>
        /// Options: --name value for each PID name above, --stored/--pending/--permanent with codes
        /// separated by commas (empty for none).
        /// </summary>
        public static CarState FromArgs(string[] args)
        {
            CarState car = new CarState();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string name = args[i].TrimStart('-');
                List<string> codes = args[i + 1].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                if (name == "stored") car.Stored = codes;
                else if (name == "pending") car.Pending = codes;
                else if (name == "permanent") car.Permanent = codes;
                else if (name != "port") car.Values[Pids.Single(p => p.name == name).pid] = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            }
            return car;
        }
    }

    /// <summary>
    /// Listens on 127.0.0.1 and answers one client at a time, each reply ending at the '>' prompt.
    /// </summary>
    public class Elm327Adapter
    {
        static readonly string[] protocolNames =
        {
            "AUTO, ISO 15765-4 (CAN 11/500)", "SAE J1850 PWM", "SAE J1850 VPW", "ISO 9141-2", "ISO 14230-4 (KWP 5BAUD)",
            "ISO 14230-4 (KWP FAST)", "ISO 15765-4 (CAN 11/500)", "ISO 15765-4 (CAN 29/500)", "ISO 15765-4 (CAN 11/250)", "ISO 15765-4 (CAN 29/250)"
        };

        readonly CarState car;
        readonly TcpListener listener;
        bool echo, lineFeeds, spaces, headers;
        int protocol;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Port 0 takes a free one.</summary>
        public Elm327Adapter(CarState car, int port)
        {
            this.car = car;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        reset();
                        NetworkStream stream = client.GetStream();
                        StringBuilder line = new StringBuilder();
                        byte[] buffer = new byte[256];
                        int n;
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                            {
                                if (c != '\r') { line.Append(c); continue; }
                                byte[] reply = Encoding.ASCII.GetBytes(Reply(line.ToString()));
                                stream.Write(reply, 0, reply.Length);
                                line.Clear();
                            }
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void reset()
        {
            echo = true;
            lineFeeds = false;
            spaces = true;
            headers = false;
            protocol = 0;
        }

        /// <summary>The whole answer to one command line, prompt included.</summary>
        public string Reply(string commandLine)
        {
            string eol = lineFeeds ? "\r\n" : "\r";
            string reply = echo ? commandLine + eol : "";
            return reply + string.Join(eol, answer(commandLine.Replace(" ", "").ToUpperInvariant())) + eol + eol + ">";
        }

        IEnumerable<string> answer(string cmd)
        {
            if (cmd.StartsWith("AT"))
                return new[] { at(cmd.Substring(2)) };
            if (cmd.Length < 2 || cmd.Length % 2 != 0 || !cmd.All(Uri.IsHexDigit))
                return new[] { "?" };
            // Only CAN 11 bit 500 kbaud, or the automatic search that finds it, reaches the car.
            if (protocol != 0 && protocol != 6)
                return new[] { "NO DATA" };
            byte[] request = Convert.FromHexString(cmd);
            switch (request[0])
            {
                case 0x01: return mode01(request.Length > 1 ? request[1] : -1);
                case 0x03: return codes(0x43, car.Stored);
                case 0x07: return codes(0x47, car.Pending);
                case 0x0A: return codes(0x4A, car.Permanent);
                case 0x04:
                    car.Stored.Clear();
                    car.Pending.Clear();
                    return frames(new byte[] { 0x44 });
                default: return new[] { "NO DATA" };
            }
        }

        string at(string cmd)
        {
            if (cmd == "Z")
            {
                reset();
                return "ELM327 v1.5";
            }
            if (cmd == "DP") return protocolNames[protocol];
            if (cmd.StartsWith("SP") && cmd.Length == 3 && Uri.IsHexDigit(cmd[2]) && cmd[2] <= '9')
                protocol = cmd[2] - '0';
            else if (cmd.Length == 2 && (cmd[1] == '0' || cmd[1] == '1') && "ELSH".Contains(cmd[0]))
            {
                bool on = cmd[1] == '1';
                if (cmd[0] == 'E') echo = on;
                if (cmd[0] == 'L') lineFeeds = on;
                if (cmd[0] == 'S') spaces = on;
                if (cmd[0] == 'H') headers = on;
            }
            return "OK";
        }

        IEnumerable<string> mode01(int pid)
        {
            if (pid < 0) return new[] { "NO DATA" };
            List<byte> data = new List<byte> { 0x41, (byte)pid };
            if (pid % 0x20 == 0)
            {
                // Bitmap of PIDs pid+1 to pid+32; the last bit says that a later range has some.
                if (pid > 0 && !car.Values.Keys.Any(p => p > pid)) return new[] { "NO DATA" };
                uint bits = 0;
                for (int i = 1; i <= 32; i++)
                    if (car.Values.ContainsKey(pid + i) || (i == 32 && car.Values.Keys.Any(p => p > pid + 32)))
                        bits |= 1u << (32 - i);
                data.AddRange(BitConverter.GetBytes(bits).Reverse());
            }
            else
            {
                var def = CarState.Pids.FirstOrDefault(p => p.pid == pid);
                if (def.name == null || !car.Values.ContainsKey(pid)) return new[] { "NO DATA" };
                long raw = (long)Math.Round(def.raw(car.Values[pid]));
                for (int i = def.bytes - 1; i >= 0; i--)
                    data.Add((byte)(raw >> (8 * i)));
            }
            return frames(data.ToArray());
        }

        /// <summary>A count byte, then two bytes a code: "P0133" is 01 33, C.. 4.., B.. 8.., U.. C...</summary>
        IEnumerable<string> codes(byte mode, List<string> list)
        {
            List<byte> data = new List<byte> { mode, (byte)list.Count };
            foreach (string code in list)
            {
                int first = ("PCBU".IndexOf(code[0]) << 2) | (code[1] - '0');
                data.AddRange(Convert.FromHexString(first.ToString("X") + code.Substring(2)));
            }
            return frames(data.ToArray());
        }

        /// <summary>
        /// One CAN frame from the engine's ECU 7E8 when the data fit in 7 bytes, else a first frame
        /// with 6 bytes and consecutive frames with 7 each, the last one padded.
        /// </summary>
        IEnumerable<string> frames(byte[] data)
        {
            List<byte[]> list = new List<byte[]>();
            if (data.Length <= 7)
                list.Add(new[] { (byte)data.Length }.Concat(data).ToArray());
            else
            {
                list.Add(new byte[] { 0x10, (byte)data.Length }.Concat(data.Take(6)).ToArray());
                for (int i = 6, n = 1; i < data.Length; i += 7, n++)
                    list.Add(new[] { (byte)(0x20 + n % 16) }.Concat(data.Skip(i).Take(7)).Concat(new byte[7]).Take(8).ToArray());
            }
            string sep = spaces ? " " : "";
            // Without headers the adapter shows the data alone, numbering the lines of a long reply.
            if (!headers)
                return list.Count == 1
                    ? new[] { string.Join(sep, data.Select(b => b.ToString("X2"))) }
                    : new[] { data.Length.ToString("X3") }.Concat(list.Select((f, i) => i + ":" + sep + string.Join(sep, f.Skip(i == 0 ? 2 : 1).Select(b => b.ToString("X2")))));
            return list.Select(f => "7E8" + sep + string.Join(sep, f.Select(b => b.ToString("X2"))));
        }
    }

    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/Elm327 -- [--port 35000] [--rpm 1726] [--stored P0133,P0300] ...
        /// </summary>
        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--port");
            int port = i >= 0 ? int.Parse(args[i + 1]) : 35000;
            Elm327Adapter adapter = new Elm327Adapter(CarState.FromArgs(args), port);
            adapter.Start();
            Console.WriteLine("ELM327 stand-in listening on 127.0.0.1:" + adapter.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
