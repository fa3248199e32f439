// Stand-in for the serial event thread of Windows' SerialPort. Mono on Linux never raises
// SerialPort.DataReceived, so this thread raises it for the port of a USBAnschluss: while the port
// is open and bytes wait, it calls the port's OnDataReceived, and the form's own handler parses the
// reply as on Windows.
namespace Briromex.Stubs
{
    using System;
    using System.IO.Ports;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    public sealed class SerialEvent : IDisposable
    {
        private readonly SerialPort port;
        private readonly MethodInfo onDataReceived;
        private readonly object[] args;
        private volatile bool bStop;

        public SerialEvent(Form usbAnschluss)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            port = (SerialPort)usbAnschluss.GetType().GetField("serialPort1", flags).GetValue(usbAnschluss);
            onDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", flags, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            args = new object[] { Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), flags, null,
                new object[] { SerialData.Chars }, null) };
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            while (!bStop)
            {
                try
                {
                    if (port.IsOpen && port.BytesToRead > 0)
                    {
                        onDataReceived.Invoke(port, args);
                    }
                }
                catch
                {
                }

                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            bStop = true;
        }
    }
}
