/*
 * Opens a serial port whose name and bit rate come from the SETTING section of the ini settings,
 * and forwards each chunk of received bytes to subscribers through NewSerialDataReceived.
 * startListening must run before any data arrives. Dispose, or the finalizer, closes and releases
 * the port.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace QuasaTia
{
    /// <summary>
    /// Holds one read's bytes; the array is passed by reference, not copied.
    /// </summary>
    public class SerialDataEventArgs : EventArgs
    {
        public byte[] abData;
        public SerialDataEventArgs(byte[] _abData)
        {
            abData = _abData;
        }
    }

    class SerialPortManager
    {
        private SerialPort _serialPort;
        private string _latestReceived = string.Empty;

        public SerialPortManager()
        {

        }

        ~SerialPortManager()
        {
            Dispose(false);
        }

        // Event fired when new data is available.
        public event EventHandler<SerialDataEventArgs> NewSerialDataReceived;
        /// <summary>
        /// SerialPort raises this on a secondary thread, so subscribers run off the UI thread.
        /// Example: BytesToRead is 10 and Read returns 6, so the buffer is trimmed to 6.
        /// </summary>
        private void _serialPort_DataReceived(object _sender, SerialDataReceivedEventArgs _event)
        {
            int iLength = _serialPort.BytesToRead;

            byte[] abRev = new byte[iLength];

            // Read may return fewer bytes than requested, so the buffer is cut to what was read.
            int iRevLength = _serialPort.Read(abRev, 0, iLength);

            if (iRevLength == 0)
                return;         // Receiving time out return

            Array.Resize(ref abRev, iRevLength);

            // Send event with converted received data.
            if (NewSerialDataReceived != null)
                NewSerialDataReceived(this, new SerialDataEventArgs(abRev));
        }

        /**
         * startListening
         * 시리얼 포트 인스턴스를 생성하고 데이터 수신 시작
         */
        public void startListening()
        {
            // Closes an already open port first, so the same port name can be opened again.
            if (_serialPort != null && _serialPort.IsOpen)
                _serialPort.Close();

            try
            {
                // Int32.Parse throws on a non-numeric bit rate. The catch below logs it and does
                // not rethrow, so callers get no failure signal.
                _serialPort = new SerialPort(Program.readIni("SETTING", "SERIAL_PORT"), Int32.Parse(Program.readIni("SETTING", "SERIAL_BIT_RATE")));
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
                _serialPort.Open();
            }
            catch (Exception ex) {
                Program.log(String.Format("시리얼 포트 오픈 실패 {0}", ex));
            }

        }

        /**
         * stopListening
         * 시리얼 포트 데이터 수신 중지
         */
        public void stopListening()
        {
            if (_serialPort != null && _serialPort.IsOpen)
                _serialPort.Close();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the explicit path unhooks the handler; both paths close and dispose the port.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _serialPort != null)
            {
                _serialPort.DataReceived -= new SerialDataReceivedEventHandler(_serialPort_DataReceived);
            }

            if (_serialPort != null)
            {
                if (_serialPort.IsOpen)
                    _serialPort.Close();
                _serialPort.Dispose();
            }
        }
    }
}
