/*
 * Starts a Python script from stubs/ as a child process on a loopback port that was free a moment
 * before, passing that port as its first argument. The constructor returns only once the script
 * accepts TCP connections, and strUrl gives its address. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuasaTia.Tests
{
    /// <summary>
    /// One of the Python stand-in servers in stubs/, started on a free port of 127.0.0.1 with
    /// the port as its first argument. Dispose stops it.
    /// </summary>
    class StandIn : IDisposable
    {
        public readonly int nPort;
        readonly Process process;

        public StandIn(string strScript, string strArguments = "")
        {
            nPort = freePort();

            ProcessStartInfo info = new ProcessStartInfo("python3", String.Format("{0} {1} {2}", stubs(strScript), nPort, strArguments));
            info.UseShellExecute = false;
            // Standard error is read asynchronously and thrown away by the empty handler, so the
            // pipe never fills and stalls the script.
            info.RedirectStandardError = true;
            process = Process.Start(info);
            process.ErrorDataReceived += (_sender, _event) => { };
            process.BeginErrorReadLine();

            // Tries to connect up to 100 times, 100 ms apart, so about 10 s. The first connection
            // that succeeds is closed at once and ends the wait.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", nPort))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(strScript + " did not start");
        }

        /// <summary>A port of 127.0.0.1 that nothing listens on.</summary>
        public static int freePort()
        {
            // Port 0 lets the system choose a port. Stopping the listener frees it again for the
            // script to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        public string strUrl
        {
            get { return "http://127.0.0.1:" + nPort; }
        }

        /// <summary>A file of stubs/, found from the test's folder upwards.</summary>
        public static string stubs(string strFile)
        {
            DirectoryInfo directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

            // Climbs parent folders from the test's base directory until one holds a stubs folder.
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs")))
                directory = directory.Parent;
            return Path.Combine(directory.FullName, "stubs", strFile);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
