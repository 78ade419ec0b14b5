using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;

namespace VALNEBEX.Common
{
    /// <summary>
    /// The link to the ELM327 adapter: a serial port, or a TCP connection to a WiFi adapter.
    /// </summary>
    public class ComPort
    {
        SerialPort serialPort;
        TcpClient tcpClient;
        Stream stream;

        /// <summary>
        /// The open serial port's name, or "WiFi" for the TCP link.
        /// </summary>
        public string portName { get; set; }

        /// <summary>
        /// Opens portName at baudRate, 8 data bits, no parity, one stop bit. False when it can't be
        /// opened.
        /// </summary>
        public bool OpenPort(string portName, int baudRate)
        {
            Close();
            try
            {
                serialPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                serialPort.Open();
                stream = serialPort.BaseStream;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
            this.portName = portName;
            return true;
        }

        /// <summary>
        /// Connects to a WiFi adapter. False when it can't connect.
        /// </summary>
        public bool OpenPortWiFi(string host, int port)
        {
            Close();
            try
            {
                tcpClient = new TcpClient();
                tcpClient.Connect(host, port);
                stream = tcpClient.GetStream();
            }
            catch (Exception)
            {
                Close();
                return false;
            }
            this.portName = "WiFi";
            return true;
        }

        public bool IsOpen()
        {
            return stream != null;
        }

        public void Close()
        {
            if (serialPort != null) serialPort.Dispose();
            if (tcpClient != null) tcpClient.Close();
            serialPort = null;
            tcpClient = null;
            stream = null;
        }

        int available()
        {
            return serialPort != null ? serialPort.BytesToRead : tcpClient.Available;
        }

        /// <summary>
        /// Sends cmd and waits at most waitForResult ms for the adapter's '>' prompt. Returns the
        /// reply before the prompt, trimmed, with the echo if the adapter sends one; null when
        /// nothing ended in time or the port is not open.
        /// </summary>
        public string SendCommand(string cmd, int waitForResult)
        {
            if (!IsOpen()) return null;
            try
            {
                byte[] buffer = new byte[1024];
                // Drops what a late reply to an earlier command left behind.
                while (available() > 0)
                    stream.Read(buffer, 0, buffer.Length);

                byte[] data = Encoding.ASCII.GetBytes(cmd + "\r");
                stream.Write(data, 0, data.Length);

                StringBuilder reply = new StringBuilder();
                DateTime end = DateTime.Now.AddMilliseconds(waitForResult);
                while (DateTime.Now < end)
                {
                    if (available() > 0)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        reply.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        int prompt = reply.ToString().IndexOf('>');
                        if (prompt >= 0)
                            return reply.ToString(0, prompt).Trim();
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
