using System.Diagnostics;
using ZilSistemi.Core.Services;

namespace ZilSistemi.Tests
{
    /// <summary>
    /// One MW-220 stand-in behind socat on a pty in a temporary folder, for one test class.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly string Port = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly PortManager Manager = new PortManager();
        private readonly Process socat;

        public StandIn()
        {
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MW220Stub.exe");
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} \"EXEC:mono {stub}\"")
            {
                UseShellExecute = false
            });
            // Answers once Mono has started it.
            for (int i = 0; i < 100 && Manager.ReadData("%SR001**", Port, 200) == ""; i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            Manager.ClosePort();
            socat.Kill();
        }
    }
}
