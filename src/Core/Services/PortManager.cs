using System.Diagnostics;
using System.IO.Ports;

namespace ZilSistemi.Core.Services
{
    /// <summary>
    /// The serial link to the controller. The port stays open between commands and is reopened
    /// when another port is asked for.
    /// </summary>
    public class PortManager
    {
        private SerialPort port;

        /// <summary>
        /// Sends the command as given and returns the answer up to its "**", or whatever came
        /// before the timeout; "" when nothing came or the port cannot be opened. A bare number
        /// such as "3" means COM3, any other text is the port's own name.
        /// </summary>
        public string ReadData(string command, string portNumber, int timeoutMs)
        {
            try
            {
                string portName = int.TryParse(portNumber, out _) ? "COM" + portNumber : portNumber;
                if (port == null || !port.IsOpen || port.PortName != portName)
                {
                    ClosePort();
                    port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
                    port.Open();
                }

                port.DiscardInBuffer();
                port.Write(command);

                // Polled, because DataReceived is not raised everywhere (Mono).
                string answer = "";
                var watch = Stopwatch.StartNew();
                while (!answer.Contains("**") && watch.ElapsedMilliseconds < timeoutMs)
                {
                    if (port.BytesToRead > 0)
                        answer += port.ReadExisting();
                    else
                        Thread.Sleep(5);
                }
                return answer;
            }
            catch
            {
                ClosePort();
                return "";
            }
        }

        public void ClosePort()
        {
            if (port != null && port.IsOpen)
                port.Close();
            port = null;
        }
    }
}
