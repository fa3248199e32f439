using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Briromex.Stubs;
using Briromex.USBKommunikation;
using Xunit;

namespace Tests
{
    // Through USBAnschluss over the pty to the board stand-in that run.sh starts with stubs/board.txt.
    public class USBAnschlussTests : IDisposable
    {
        private readonly USBAnschluss usb = new USBAnschluss();
        private readonly SerialEvent serialEvent;

        public USBAnschlussTests()
        {
            // The form is shown first so that it has a window handle; the log lines arrive through
            // Invoke, which needs one.
            usb.Show();
            serialEvent = new SerialEvent(usb);
        }

        public void Dispose()
        {
            usb.USBComPortSchliesen();
            serialEvent.Dispose();
            usb.Dispose();
        }

        private static string Port(string strName)
        {
            return Environment.GetEnvironmentVariable(strName) ?? throw new InvalidOperationException(strName + " is not set: run ./run.sh test");
        }

        private string[] Log(string strName)
        {
            return ((TextBox)usb.Controls.Find(strName, true)[0]).Lines.Where(l => l != "").ToArray();
        }

        [Fact]
        public void PortOpensAndCloses()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            usb.Daten_AnschlussOffen = true;
            Assert.True(usb.Daten_Verbunden);
            usb.Daten_AnschlussOffen = false;
            Assert.False(usb.Daten_AnschlussOffen);
            usb.Daten_AnschlussOffen = true;
            usb.USBComPortSchliesen();
            Assert.False(usb.Daten_Verbunden);
        }

        [Fact]
        public void PortThatDoesNotExistStaysClosedAndTheRequestReturns()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            Assert.True(usb.USBEEPROMneuLadenFremdeAdresse(102));
            // The successful request above sets the answer flag. After a missing device is opened,
            // the next request must return rather than wait, and must not report that earlier
            // answer.
            usb.USBInitialisieren("/dev/kein-COM9");
            usb.Daten_AnschlussOffen = true;
            usb.USBEigeneAdresse();
            Assert.False(usb.Daten_Verbunden);
            // no answer flag left over from the earlier request
            Assert.False(usb.Daten_NeueAntwort);
        }

        [Fact]
        public void OwnValuesAreRead()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            usb.USBEigeneAdresse();
            usb.USBEigenenBetriebsmode();
            usb.USBEigeneTemperatur();
            usb.USBEigeneSpannung();
            usb.USBEigeneDrehzahl();
            usb.USBEigenePWM();
            usb.USBEigenenFehlercode();
            usb.USBEigenerRelaisstatus();
            usb.USBEigenesEEPROMlesen(2);

            // The error code 'A' is compared as the int 65, because the array is an int[].
            Assert.Equal(new[] { 1, 3, -215, 23950, 1480, 750, 'A', 10, 1000 }, new[] { usb.Daten_EigeneAdresse,
                usb.Daten_EigenerBetriebsmode, usb.Daten_EigeneTemperatur, usb.Daten_EigeneSpannung, usb.Daten_EigeneDrehzahl,
                usb.Daten_EigenePWM, usb.Daten_EigenerFehlercode, usb.Daten_EigenerRelaisstatus, usb.Daten_EigenerEEPROMWert });
        }

        [Fact]
        public void OwnCommandsAreConfirmedAndChangeTheBoard()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            // The board answers this write with only its checksum byte, which is enough to set
            // Daten_NeueAntwort.
            usb.USBEigenesEEPROMschreiben(5, 31415);
            Assert.True(usb.Daten_NeueAntwort);
            usb.USBEigenesEEPROMlesen(5);
            Assert.Equal(31415, usb.Daten_EigenerEEPROMWert);

            usb.USBEigenesEEPROMneuLaden();
            Assert.True(usb.Daten_NeueAntwort);

            usb.USBEigenePWMsenden(600, 10);
            Assert.True(usb.Daten_NeueAntwort);
            usb.USBEigenePWM();
            Assert.Equal(600, usb.Daten_EigenePWM);

            usb.USBEigeneRelaisSchalten(2, 1, 0);
            Assert.True(usb.Daten_NeueAntwort);
            usb.USBEigenerRelaisstatus();
            // The relay status is the board's digit string read as a number: "10" with relay 2 set
            // to 1 becomes "11", so 11.
            Assert.Equal(11, usb.Daten_EigenerRelaisstatus);

            // back to the starting state that the other tests read
            usb.USBEigenePWMsenden(750, 0);
            usb.USBEigeneRelaisSchalten(2, 0, 0);
        }

        [Fact]
        public void BusScanGivesTheAddressesOnTheRingBus()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            int[] iAdressen;
            usb.USBBusScan(out iAdressen);
            // The board sends its ring-bus addresses in ascending order, 101 then 102, padded with
            // zeros to 16 two-byte entries; the expected array is that list back to front.
            Assert.Equal(new int[14].Concat(new[] { 102, 101 }), iAdressen);

            // a stray byte before the reply: the addresses are read from the frame start
            usb.USBInitialisieren(Port("USB_PORT_STOER"));
            usb.USBBusScan(out iAdressen);
            Assert.Equal(new int[14].Concat(new[] { 102, 101 }), iAdressen);
        }

        [Fact]
        public void OtherAddressesOnTheRingBus()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            usb.USBEEPROMlesenFremdeAdresse(101, 1);
            Assert.Equal(1234, usb.Daten_FremderEEPROMWert);

            usb.USBEEPROMschreibenFremdeAdresse(101, 7, 4321);
            Assert.True(usb.Daten_NeueAntwort);
            usb.USBEEPROMlesenFremdeAdresse(101, 7);
            Assert.Equal(4321, usb.Daten_FremderEEPROMWert);

            Assert.True(usb.USBEEPROMneuLadenFremdeAdresse(102));

            usb.USBPWMsetzenFremdeAdresse(102, 333, 10);
            Assert.True(usb.Daten_NeueAntwort);
            int[] iDaten;
            usb.USBRingbusdatenFremdeAdresse(102, out iDaten);
            // Eighteen values are expected: PWM 333 as high byte 1 and low byte 77, the 15 bytes
            // 20 to 34, and a trailing 0.
            Assert.Equal(new[] { 333 >> 8, 333 & 0xff }.Concat(Enumerable.Range(20, 15)).Concat(new[] { 0 }), iDaten);

            // a stray byte before the reply: the data are read from the frame start
            usb.USBInitialisieren(Port("USB_PORT_STOER"));
            usb.USBRingbusdatenFremdeAdresse(102, out iDaten);
            // The stray-byte board keeps its own state, so its PWM is still 250 and the 333 set on
            // the other board does not show.
            Assert.Equal(new[] { 0, 250 }.Concat(Enumerable.Range(20, 15)).Concat(new[] { 0 }), iDaten);
        }

        [Fact]
        public void RawFramesReachTheBoard()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            usb.USBEigeneAdresse(); // nothing awaited after a finished reply
            // The first character C is the payload length in hex, 12. The board stores 77 at
            // EEPROM address 8, and USBSendString adds '>' and the XOR checksum, as the log check
            // shows.
            usb.USBSendString("CEPW00800077");
            usb.USBEigenesEEPROMlesen(8);
            Assert.Equal(77, usb.Daten_EigenerEEPROMWert);
            Assert.Contains(">CEPW00800077" + (char)('E' ^ 'P' ^ 'W' ^ '0' ^ '0' ^ '8' ^ '0' ^ '0' ^ '0' ^ '7' ^ '7'), Log("textBoxSend"));

            usb.USBSendString(Encoding.ASCII.GetBytes("CEPW00800078"));
            usb.USBEigenesEEPROMlesen(8);
            Assert.Equal(78, usb.Daten_EigenerEEPROMWert);
        }

        [Fact]
        public void SilentBoardTimesOutAfterFiveTries()
        {
            usb.USBInitialisieren(Port("USB_PORT_STUMM"));
            usb.USBEigeneAdresse();
            Assert.True(usb.Daten_Timeout);
            Assert.False(usb.Daten_NeueAntwort);
            // 'A' ^ 'D' ^ 'R' is 0x57, 'W', so each of the five tries logs the same frame.
            Assert.Equal(Enumerable.Repeat(">4ADRW", 5), Log("textBoxSend"));
        }

        [Fact]
        public void LogWindowShowsFramesAndHidesWhileThePortWorks()
        {
            usb.USBInitialisieren(Port("USB_PORT"));
            usb.USBEigeneTemperatur();
            usb.USBBusScan(out _);
            // the reply's log line comes through Invoke from the serial event thread
            for (int i = 0; i < 100 && Log("textBoxEmpfang").Length < 2; i++)
            {
                // DoEvents lets the queued Invoke calls run; the loop gives up after 100 × 10 ms,
                // about one second.
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            // 'T' ^ 'M' ^ 'P' is 0x49, 'I'. The reply is logged without its '<', with checksum 'b'
            // taken over 'T' through '5', while the binary bus-scan reply is logged as the word
            // Busscan.
            Assert.Equal(new[] { ">4TMPI", ">8BusScan" + (char)('B' ^ 'u' ^ 's' ^ 'S' ^ 'c' ^ 'a' ^ 'n') }, Log("textBoxSend"));
            Assert.Equal(new[] { "9TMP-0215b", "Busscan" }, Log("textBoxEmpfang"));

            ((Button)usb.Controls.Find("button1", true)[0]).PerformClick();
            // Button1 hides the log window by making it fully transparent, and the next request
            // still gets its answer.
            Assert.Equal(0, usb.Opacity);
            usb.USBEigeneDrehzahl();
            Assert.Equal(1480, usb.Daten_EigeneDrehzahl);
        }

        [Fact]
        public void XoderCheck()
        {
            // In "7ADR001f", A ^ D ^ R ^ 0 ^ 0 ^ 1 is 0x66, 'f', so the check passes; changing one
            // digit breaks it.
            Assert.True(usb.USBXoderCheck("7ADR001f", 1, 7));
            Assert.False(usb.USBXoderCheck("7ADR002f", 1, 7));
            // 'E' ^ 'R' ^ 'R' ^ 'y' is 0x3c, which the string overload expects as '@'
            Assert.True(usb.USBXoderCheck("5ERRy@", 1, 5));
            Assert.False(usb.USBXoderCheck("5ERRy<", 1, 5));
            // 0x10 ^ 0x2c is 0x3c. The byte overload expects it unchanged, not mapped to 0x40 as
            // the string overload does.
            Assert.True(usb.USBXoderCheck(new byte[] { 0x3c, 0x61, 0x10, 0x2c, 0x3c }, 2, 3));
            Assert.False(usb.USBXoderCheck(new byte[] { 0x3c, 0x61, 0x10, 0x2c, 0x40 }, 2, 3));
        }
    }
}
