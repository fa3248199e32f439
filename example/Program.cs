// The example: plays the calling program of USBAnschluss for a few seconds against the board (or the
// board stand-in of stubs/) on the port named on the command line, and prints what it reads.
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Briromex.Stubs;
using Briromex.USBKommunikation;
using IxteZo;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        var daten = new ZenbezoDaten();
        daten.strPorts = SerialPort.GetPortNames();
        daten.strUSBPort = args.Length > 0 ? args[0] : daten.strPorts[0];

        var usb = new USBAnschluss();
        usb.Show();
        using (new SerialEvent(usb))
        {
            usb.USBInitialisieren(daten.strUSBPort);
            usb.USBEigeneAdresse();
            daten.iEigeneAdresse = usb.Daten_EigeneAdresse;
            usb.USBBusScan(out daten.iVorhandeneAdressen);
            daten.iGewaehlteAdresse = Array.Find(daten.iVorhandeneAdressen, a => a != 0);
            usb.USBRingbusdatenFremdeAdresse(daten.iGewaehlteAdresse, out daten.iRingbusdatenFremdeAdressen);
            usb.USBEigeneTemperatur();
            usb.USBEigeneDrehzahl();
            usb.USBEigenePWM();

            Console.WriteLine("strPorts: " + string.Join(" ", daten.strPorts));
            Console.WriteLine("strUSBPort: " + daten.strUSBPort);
            Console.WriteLine("iEigeneAdresse: " + daten.iEigeneAdresse);
            Console.WriteLine("iVorhandeneAdressen: " + string.Join(" ", daten.iVorhandeneAdressen));
            Console.WriteLine("iGewaehlteAdresse: " + daten.iGewaehlteAdresse);
            Console.WriteLine("iRingbusdatenFremdeAdressen: " + string.Join(" ", daten.iRingbusdatenFremdeAdressen));
            Console.WriteLine("Temperatur: " + usb.Daten_EigeneTemperatur);
            Console.WriteLine("Drehzahl: " + usb.Daten_EigeneDrehzahl);
            Console.WriteLine("PWM: " + usb.Daten_EigenePWM);

            // The log window has no close box: it stays on screen for a few seconds.
            var timer = new Timer { Interval = 5000 };
            timer.Tick += (s, e) => usb.Close();
            timer.Start();
            Application.Run(usb);
        }
    }
}
