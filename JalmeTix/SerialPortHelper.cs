using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace JalmeTix
{
    /// <summary>
    /// Opens, closes and writes the terminal's serial port. Closing happens off the UI thread,
    /// since Close waits for DataReceived, whose handler may be waiting on an Invoke to the UI
    /// thread.
    /// </summary>
    public class SerialPortHelper
    {
        SerialPort port;

        public SerialPortHelper(SerialPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// Throws when the port cannot be opened. Mono never raises DataReceived, so on Mono a
        /// background thread raises it while the port is open and bytes wait.
        /// </summary>
        public bool Open()
        {
            port.Open();
            if (Type.GetType("Mono.Runtime") != null)
            {
                Thread pump = new Thread(RaiseDataReceived);
                pump.IsBackground = true;
                pump.Start();
            }
            return port.IsOpen;
        }

        private void RaiseDataReceived()
        {
            MethodInfo onDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
            try
            {
                while (port.IsOpen)
                {
                    if (port.BytesToRead > 0)
                        onDataReceived.Invoke(port, new object[] { args });
                    else
                        Thread.Sleep(5);
                }
            }
            catch
            {
                // The port was closed, or the control it reports to was disposed, while bytes
                // were being handed on.
            }
        }

        public void Close(LiteTerminal.Delegate_Close_Callback callback)
        {
            Thread closer = new Thread(delegate ()
            {
                port.Close();
                callback();
            });
            closer.IsBackground = true;
            closer.Start();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            port.Write(buffer, offset, count);
        }

        public void Write(string text)
        {
            port.Write(text);
        }
    }
}
