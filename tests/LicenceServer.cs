/*
 * Test fixture that starts the licence-server program on the RolePort port and queues every
 * non-empty line it prints. Tests take those lines in order through Next. Dispose kills the
 * process.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace AppRole.Tests
{
    /// <summary>
    /// 启动stubs/licence-server（PATH中），收集它收到的消息
    /// </summary>
    public class LicenceServer : IDisposable
    {
        private Process server;
        private BlockingCollection<string> lines = new BlockingCollection<string>();

        public LicenceServer()
        {
            string port = ConfigurationManager.AppSettings["RolePort"];
            ProcessStartInfo psi = new ProcessStartInfo("licence-server", port);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            server = Process.Start(psi);
            // Output arrives on a background thread. The BlockingCollection lets Next wait for it.
            // The handler is attached before BeginOutputReadLine so that no early line is lost.
            server.OutputDataReceived += (s, e) => { if (!string.IsNullOrEmpty(e.Data)) lines.Add(e.Data); };
            server.BeginOutputReadLine();
            // Tries to connect up to 50 times, 100 ms apart, which is about five seconds, until
            // the stub accepts connections; if it never does, the constructor returns anyway.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", int.Parse(port)).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// 服务器收到的下一条消息
        /// </summary>
        public string Next()
        {
            string line;
            // Waits up to 5000 ms for the next line and returns null if none arrives.
            return lines.TryTake(out line, 5000) ? line : null;
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
