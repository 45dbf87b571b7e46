/*
 * Runs the AppServer program under mono on a loopback port the OS picks, and opens logged-in
 * KNmSapue sessions on it. Dispose kills the process, and Start can then bring a fresh server up
 * on the same port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmSapueBD.Tests
{
    /// <summary>
    /// Runs the stand-in of stubs/AppServer with mono on a free port of 127.0.0.1.
    /// </summary>
    public class AppServerProcess : IDisposable
    {
        static readonly string exe = Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
        Process process;
        public string Port { get; }

        public AppServerProcess()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port}") { RedirectStandardOutput = true });
            // Waits for the server's first output line, which it writes only once its host is
            // open, so sessions can connect as soon as Start returns.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        public KNmSapue Login(string user = "ana")
        {
            var server = new KNmSapue();
            server.Set_Appserver("127.0.0.1", Port);
            server.ProgramLogin(new object[] { user }, out _, out _);
            return server;
        }
    }
}
