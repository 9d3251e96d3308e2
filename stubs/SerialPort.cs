// Stand-in for System.IO.Ports.SerialPort, compiled into QuasaTia.exe on non-Windows builds only.
// Mono 6.8's SerialPort can't open a pty on Linux and never raises DataReceived. This one holds
// only the members SerialPortManager and FormMain call: it opens the port's device file, reads
// it on a background thread, buffers what arrives and raises DataReceived after each chunk. The
// baud rate is kept but not applied (a pty has none). Close stops the reading at once, so a
// closed port takes none of the bytes meant for the next one opened on the same device.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort : IDisposable
    {
        const int O_RDONLY = 0, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;
        const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)]
        static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        static extern int close(int fd);

        readonly string strPortName;
        readonly List<byte> aryBuffer = new List<byte>();
        int fd = -1;
        volatile bool bOpen;
        Thread thread;

        public event SerialDataReceivedEventHandler DataReceived;

        public SerialPort(string portName, int baudRate)
        {
            strPortName = portName;
        }

        public bool IsOpen
        {
            get { return bOpen; }
        }

        public int BytesToRead
        {
            get { lock (aryBuffer) return aryBuffer.Count; }
        }

        public void Open()
        {
            fd = open(strPortName, O_RDONLY | O_NOCTTY | O_NONBLOCK);
            if (fd < 0)
                throw new IOException(String.Format("{0}: cannot open (errno {1})", strPortName, Marshal.GetLastWin32Error()));

            bOpen = true;
            thread = new Thread(readLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        void readLoop()
        {
            PollFd[] aryPoll = { new PollFd { fd = fd, events = POLLIN } };
            byte[] abChunk = new byte[4096];

            while (bOpen)
            {
                if (poll(aryPoll, 1, 100) <= 0 || !bOpen)
                    continue;

                int nRead = (int)read(fd, abChunk, (IntPtr)abChunk.Length);

                if (nRead <= 0)
                {
                    Thread.Sleep(100);
                    continue;
                }
                lock (aryBuffer)
                {
                    for (int i = 0; i < nRead; i++)
                        aryBuffer.Add(abChunk[i]);
                }
                if (DataReceived != null)
                    DataReceived(this, null);
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (aryBuffer)
            {
                int nCount = Math.Min(count, aryBuffer.Count);

                aryBuffer.CopyTo(0, buffer, offset, nCount);
                aryBuffer.RemoveRange(0, nCount);
                return nCount;
            }
        }

        public void Close()
        {
            if (!bOpen)
                return;
            bOpen = false;
            if (thread != Thread.CurrentThread)
                thread.Join();
            close(fd);
            fd = -1;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>The machine's serial devices.</summary>
        public static string[] GetPortNames()
        {
            List<string> aryPorts = new List<string>();

            foreach (string strPattern in new[] { "ttyS*", "ttyUSB*", "ttyACM*" })
                aryPorts.AddRange(Directory.GetFiles("/dev", strPattern));
            return aryPorts.ToArray();
        }
    }
}
