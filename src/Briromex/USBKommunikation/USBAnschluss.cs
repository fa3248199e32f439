/*
 * Drives a request-and-answer exchange with a device over a serial port at 57600 baud. Each
 * request is framed with a leading start character and a trailing XOR checksum, and each reply is
 * parsed into the static shared record stuctUSBDaten. A public request method first sets the
 * expected answer kind, then USBSendString opens the port if needed, writes the frame and pumps
 * the message loop until one of three things happens: serialPort1_DataReceived on its worker
 * thread sets the new-answer flag, timer1 reports a timeout, or a parser clears the kind. The
 * receive handler picks its parser by that kind, checks the checksum with USBXoderCheck, stores
 * the values and clears the kind, so later bytes are read and dropped. Callers then read results
 * through the Daten_ properties or the out arrays, and with the retry flag set by
 * USBInitialisieren a timed-out request is written up to five times.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace Briromex.USBKommunikation
{
    #region USBAnschluss
    public partial class USBAnschluss : Form
    {
        #region private Felder
        /// <summary>
        /// Static, so every instance of the form shares one record of expected answer kind, flags,
        /// checksum, retry counter and parsed values. The receive thread writes it while the
        /// sending thread polls it in its wait loop.
        /// </summary>
        private static USBDaten stuctUSBDaten = new USBDaten();
        /// <summary>
        /// Addresses from the last accepted bus scan. The receive handler fills them in reverse
        /// order, and USBBusScan copies them out only when that scan set the answer flag.
        /// </summary>
        private int[] igVorhandeneBusAdressen = new int[16];
        /// <summary>
        /// Values from the last accepted ring data answer. The parser fills indices 0 to 16,
        /// USBRingbusdatenFremdeAdresse copies out the first 18, and the last two places are not
        /// used here.
        /// </summary>
        private int[] igRingbusdatenFremdeAdresse = new int[20];

        /// <summary>
        /// Signature that SetText uses to pass itself to BeginInvoke when it is called from a
        /// thread other than the UI thread.
        /// </summary>
        private delegate void SetTextCallback(string text);
        #endregion

        #region public Eigenschaften
        /// <summary>
        /// True once the receive handler has accepted an answer for the pending request.
        /// USBSendString sets it back to false before each write, so it always refers to the latest
        /// request or its retries.
        /// </summary>
        public bool Daten_NeueAntwort
        {
            get
            {
                return stuctUSBDaten.bNeueAntwort;
            }
        }

        /// <summary>
        /// Reports only the port state. Because the request methods open the port on demand, this
        /// can turn true without an explicit open.
        /// </summary>
        public bool Daten_Verbunden
        {
            get
            {
                return serialPort1.IsOpen;
            }
        }

        /// <summary>
        /// Set by timer1_Tick when no answer came within the timer interval. It is cleared by each
        /// send that expects an answer, and left as it was by sends with kind keine.
        /// </summary>
        public bool Daten_Timeout
        {
            get
            {
                return stuctUSBDaten.bTimeout;
            }
        }

        /// <summary>
        /// Raw text of the last read made while an acknowledgement was expected. It is stored even
        /// when it did not equal the expected checksum character.
        /// </summary>
        public String Daten_Xoder
        {
            get
            {
                return stuctUSBDaten.strXoder;
            }
        }

        public int Daten_Vergleichsadresse
        {
            get
            {
                return stuctUSBDaten.iVergleichsadresse;
            }
        }

        /// <summary>
        /// Value of the three decimal digits from the last accepted '7ADR' answer, so 0 to 999 when
        /// the device sends digits.
        /// </summary>
        public int Daten_EigeneAdresse
        {
            get
            {
                return stuctUSBDaten.iEigeneAdresse;
            }
        }

        /// <summary>
        /// One decimal digit from the last accepted '5BTR' answer, 0 to 9 when the device sends a
        /// digit.
        /// </summary>
        public int Daten_EigenerBetriebsmode
        {
            get
            {
                return stuctUSBDaten.iEigenerBetriebsmode;
            }
        }

        /// <summary>
        /// Four decimal digits with a sign character from the last accepted '9TMP' answer, so the
        /// range is -9999 to 9999.
        /// </summary>
        public int Daten_EigeneTemperatur
        {
            get
            {
                return stuctUSBDaten.iEigeneTemperatur;
            }
        }

        /// <summary>
        /// Five decimal digits from the last accepted '9SPG' answer, 0 to 99999.
        /// </summary>
        public int Daten_EigeneSpannung
        {
            get
            {
                return stuctUSBDaten.iEigeneSpannung;
            }
        }

        /// <summary>
        /// Five decimal digits from the last accepted '9DRZ' answer, 0 to 99999.
        /// </summary>
        public int Daten_EigeneDrehzahl
        {
            get
            {
                return stuctUSBDaten.iEigeneDrehzahl;
            }
        }

        /// <summary>
        /// Four decimal digits from the last accepted '8PWM' answer, 0 to 9999.
        /// </summary>
        public int Daten_EigenePWM
        {
            get
            {
                return stuctUSBDaten.iEigenePWM;
            }
        }

        /// <summary>
        /// Five decimal digits from the last accepted '9EPR' answer, 0 to 99999, read as text
        /// unlike the value of another address.
        /// </summary>
        public int Daten_EigenerEEPROMWert
        {
            get
            {
                return stuctUSBDaten.iEigenerEEPROMWert;
            }
        }

        /// <summary>
        /// Two binary bytes with the high byte first from the last accepted answer to
        /// USBEEPROMlesenFremdeAdresse, so 0 to 65535. It is not decimal text.
        /// </summary>
        public int Daten_FremderEEPROMWert
        {
            get
            {
                return stuctUSBDaten.iFermderEEPROMWert;
            }
        }

        /// <summary>
        /// Holds the character code of the error character, not its digit value, because the parser
        /// stores the char without subtracting 48.
        /// </summary>
        public int Daten_EigenerFehlercode
        {
            get
            {
                return stuctUSBDaten.iEigenerFehlercode;
            }
        }

        /// <summary>
        /// Two decimal digits from the last accepted '6RST' answer, 0 to 99.
        /// </summary>
        public int Daten_EigenerRelaisstatus
        {
            get
            {
                return stuctUSBDaten.iEigenerRelaisstatus;
            }
        }

        /// <summary>
        /// Reading reports the port state. Setting true opens a closed port and swallows any open
        /// failure, so the caller must read the property again to learn whether it worked. Setting
        /// false closes the port through USBComPortSchliesen, which swallows failures as well.
        /// </summary>
        public bool Daten_AnschlussOffen
        {
            get
            {
                return serialPort1.IsOpen;
            }
            set
            {
                if (value == true)
                {
                    try
                    {
                        if (!serialPort1.IsOpen)
                        {
                            serialPort1.Open();
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        USBComPortSchliesen();
                    }
                    catch
                    {
                    }
                }

            }
        }


        #endregion

        #region Konstruktor
        public USBAnschluss()
        {
            // Builds the controls, the serial port and both timers. The port keeps its default
            // name until USBInitialisieren sets one, and timer1 gets its one-second interval here.
            InitializeComponent();
        }
        #endregion

       


        #region private Methoden
        private void SetText(string text)
        {
            // DataReceived runs on a worker thread, so the text box update is marshalled to the UI
            // thread. BeginInvoke does not wait for the UI thread, so a UI thread that closes the
            // port, which waits for the receive thread, cannot deadlock with it.
            if (this.textBoxEmpfang.InvokeRequired)
            {
                // Re-enters SetText on the UI thread, where InvokeRequired is false and the text
                // is appended.
                SetTextCallback d = new SetTextCallback(SetText);
                this.BeginInvoke(d, new object[] { text });
            }
            else
            {
                this.textBoxEmpfang.AppendText(text + Environment.NewLine);
            }
        }
        //----------------------------------------------------------------------------------------
        //Dies ist nur eine Dummy-Routine um das Programm spaeter bei bedarf umzuschalten
        //----------------------------------------------------------------------------------------
        private void button1_Click(Object sender, EventArgs e)
        {
            // Only makes the form invisible; the form, its port and its timers stay alive. In the
            // designer this button is the form's CancelButton with DialogResult Cancel, so a form
            // shown with ShowDialog also closes on this click.
            this.Opacity = 0; // hiermit kann die Anzeige bei bedarf unsichtbar gemacht werden
        }//Ende von butten1_Click
        #endregion

        #region Serieller Port
        //----------------------------------------------------------------------------------------
        //Diese Routine wird bei jedem Empfang auf der USB-Schnittstelle automatisch ausgefuehrt
        //----------------------------------------------------------------------------------------
        void serialPort1_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            // Every failure while parsing is swallowed here, including a frame too short for an
            // index or a missing start character. The pending request then ends by timeout or by a
            // cleared kind.
            try
            {


                // Any incoming data makes the next USBSendString call wait 10 ms before it writes,
                // even data that was only read and dropped.
                stuctUSBDaten.bWartenSenden = true;

                String str = "";
                // Buffer for the binary answers. Reads use the full BytesToRead count, so more
                // than 50 waiting bytes make Read throw, and the event ends in the catch with
                // those bytes consumed.
                Byte[] by = new Byte[50];
                String[] strAntwort;

                // Each case waits until at least its minimum frame length is buffered. If fewer
                // bytes are there, it returns without reading, so the next event counts the same
                // bytes again plus the new ones.
                int iLaenge = serialPort1.BytesToRead; //Datenbytes innerhalb des Ringpuffers ermitteln

                int iStart = 0;
                int i = 0;
                int iWert = 0;




                // The kind was set by the request method before it sent. A parser sets it to keine
                // once it has looked at a long enough frame, and that also ends the sender's wait
                // loop.
                switch (stuctUSBDaten.Antwortart)
                {
                    case USBAntwortarten.XOder:
                        {

                            if (iLaenge >= 1)
                            {
                                // The whole text read is kept in strXoder and later shown in the
                                // receive box, whether or not it matches.
                                str = serialPort1.ReadExisting();
                                stuctUSBDaten.strXoder = str;
                                // A match needs the text read to equal the single checksum
                                // character that USBSendString stored. A reply split over two
                                // events or carrying extra characters does not match, the kind
                                // stays set, and the request ends by timeout.
                                if (stuctUSBDaten.strXoder == stuctUSBDaten.strPruefXoder)
                                {
                                    stuctUSBDaten.bNeueAntwort = true;
                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende XOder

                    case USBAntwortarten.BusScan:
                        {

                            // 38 bytes is the smallest full frame: the start marker, four fixed
                            // bytes, 16 two-byte addresses and one checksum byte, 1 + 4 + 32 + 1.
                            if (iLaenge >= 38)
                            {
                                // Reads exactly the counted bytes into the buffer, so they are
                                // consumed even if the frame is later rejected.
                                serialPort1.Read(by, 0, iLaenge);
                                iStart = 0;
                                // Finds the first start marker. If none is found, iStart stays 0
                                // and the fixed-byte checks decide.
                                for (i = 0; i < iLaenge; i++)
                                {
                                    if (by[i] == 60)
                                    {
                                        iStart = i;
                                        break;
                                    }
                                }

                                // The checksum range starts two bytes after the marker and has
                                // length iLaenge - 2, so its last byte is at iStart + iLaenge - 1.
                                // With iStart 0 and 38 bytes, bytes 2 to 36 are XORed and compared
                                // with byte 37. On a failed check the kind stays set and the
                                // request waits for the timeout.
                                if (USBXoderCheck(by, iStart + 2, iLaenge - 2) == true)
                                {
                                    // The four bytes after the marker must equal fixed values
                                    // before the addresses are taken. Any mismatch leaves str
                                    // empty and sets no answer flag.
                                    if (by[iStart + 1] == 97)
                                    {
                                        if (by[iStart + 2] == 66)
                                        {
                                            if (by[iStart + 3] == 117)
                                            {
                                                if (by[iStart + 4] == 115)
                                                {
                                                    for (i = 0; i < 16; i++)
                                                    {
                                                        // Each address is two bytes, high byte first, read
                                                        // from the frame start iStart on. Frame bytes 5 and 6
                                                        // hold 0x01 and 0x02 gives 258. The first pair fills
                                                        // index 15, so the array is stored in reverse order.
                                                        iWert = by[iStart + 5 + i * 2];
                                                        iWert <<= 8;
                                                        iWert = iWert + by[iStart + 6 + i * 2];
                                                        igVorhandeneBusAdressen[15 - i] = iWert;
                                                    }

                                                    str = "Busscan";
                                                    stuctUSBDaten.bNeueAntwort = true;
                                                }
                                                else
                                                {
                                                    str = "";
                                                }
                                            }
                                            else
                                            {
                                                str = "";
                                            }
                                        }
                                        else
                                        {
                                            str = "";
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }
                                    // Reached only with a good checksum, and it ends the request
                                    // even when the fixed bytes did not match. In that case the
                                    // sender's loop exits at once without an answer and without a
                                    // timeout, so no retry follows and USBBusScan returns zeros.
                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende BusScan




                    case USBAntwortarten.RingdatenFremdeAdresse:
                        {
                            // 25 bytes is the smallest full frame: the marker, six fixed bytes, 17
                            // data bytes and the checksum byte, 1 + 6 + 17 + 1.
                            if (iLaenge >= 25)
                            {
                                serialPort1.Read(by, 0, iLaenge);
                                iStart = 0;
                                for (i = 0; i < iLaenge; i++)
                                {
                                    if (by[i] == 60)
                                    {
                                        iStart = i;
                                        break;
                                    }
                                }

                                // Same checksum range rule as the bus scan. With iStart 0 and 25
                                // bytes, bytes 2 to 23 are XORed and compared with byte 24.
                                if (USBXoderCheck(by, iStart + 2, iLaenge - 2) == true)
                                {
                                    // Six fixed bytes must follow the marker. Only when all of
                                    // them match are the data bytes copied and the answer flag
                                    // set.
                                    if (by[iStart + 1] == 78)
                                    {
                                        if (by[iStart + 2] == 68)
                                        {
                                            if (by[iStart + 3] == 97)
                                            {
                                                if (by[iStart + 4] == 116)
                                                {
                                                    if (by[iStart + 5] == 101)
                                                    {
                                                        if (by[iStart + 6] == 110)
                                                        {
                                                            // Each value is one byte, 0 to 255, taken from
                                                            // iStart + 7 onward into indices 0 to 16.
                                                            for (i = 0; i < 17; i++)
                                                            {
                                                                iWert = by[iStart + 7 + i];
                                                                igRingbusdatenFremdeAdresse[i] = iWert;
                                                            }

                                                            str = "Ringbusdaten";
                                                            stuctUSBDaten.bNeueAntwort = true;
                                                        }
                                                        else
                                                        {
                                                            str = "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        str = "";
                                                    }
                                                }
                                                else
                                                {
                                                    str = "";
                                                }
                                            }
                                            else
                                            {
                                                str = "";
                                            }
                                        }
                                        else
                                        {
                                            str = "";
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }
                                    // After a good checksum the kind is cleared whether or not the
                                    // fixed bytes matched, which also ends the sender's wait.
                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende RingdatenFremdeAdresse

                    case USBAntwortarten.eigeneAdresse:
                        {

                            // Nine characters are needed: the start character, '7ADR', three
                            // address digits and the checksum character.
                            if (iLaenge >= 9)
                            {
                                str = serialPort1.ReadExisting();
                                // Bytes before the first frame start are dropped and the rest is
                                // split on the frame start. Only the first piece is parsed, and any
                                // further frame in the same read is discarded.
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                // After the split the start character is gone, so eight characters
                                // remain to check. A shorter piece leaves the kind set, but its
                                // text has already been consumed by ReadExisting.
                                if (strAntwort[0].Length >= 8)
                                {
                                    str = strAntwort[0];
                                    // Checks characters 1 to 6 against character 7. The leading
                                    // length character is left out, just as USBSendString leaves
                                    // it out when it builds a request.
                                    if (USBXoderCheck(str, 1, 7) == true)
                                    {
                                        if (str.StartsWith("7ADR") == true)
                                        {
                                            // Subtracting 48 turns an ASCII digit into its value:
                                            // '7ADR042' gives 0*100 + 4*10 + 2 = 42. Characters
                                            // other than digits are not rejected and yield values
                                            // outside 0 to 9.
                                            iWert = (Convert.ToInt16(str[4]) - 48) * 100;
                                            iWert += (Convert.ToInt16(str[5]) - 48) * 10;
                                            iWert += Convert.ToInt16(str[6]) - 48;
                                            stuctUSBDaten.iEigeneAdresse = iWert;

                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    // Reached whether the checksum passed or failed on a long
                                    // enough piece. With a good checksum but another prefix, the
                                    // text stays in str and is shown, but no answer flag is set
                                    // and the wait ends without a retry.
                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende eigeneAdresse

                    case USBAntwortarten.eigenenBetriebsmode:
                        {

                            // Seven characters are needed: the start character, '5BTR', one digit
                            // and the checksum.
                            if (iLaenge >= 7)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 6)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 5) == true)
                                    {
                                        if (str.StartsWith("5BTR") == true)
                                        {
                                            // Single digit: '5BTR3' gives 3.
                                            stuctUSBDaten.iEigenerBetriebsmode = Convert.ToInt16(str[4]) - 48;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende eigenenBetriebsmode

                    case USBAntwortarten.eigenerRelaisstatus:
                        {

                            // Eight characters are needed: the start character, '6RST', two digits
                            // and the checksum.
                            if (iLaenge >= 8)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 7)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 6) == true)
                                    {
                                        if (str.StartsWith("6RST") == true)
                                        {
                                            // Two digits: '6RST12' gives 1*10 + 2 = 12.
                                            stuctUSBDaten.iEigenerRelaisstatus = (Convert.ToInt16(str[4]) - 48) * 10;
                                            stuctUSBDaten.iEigenerRelaisstatus += Convert.ToInt16(str[5]) - 48;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende eigenerRelaisstatus

                    case USBAntwortarten.eigenerFehlercode:
                        {

                            // Seven characters are needed: the start character, '5ERR', one code
                            // character and the checksum.
                            if (iLaenge >= 7)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 6)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 5) == true)
                                    {
                                        if (str.StartsWith("5ERR") == true)
                                        {
                                            // Stores the character code of str[4], not its digit
                                            // value, so '5ERR3' gives 51, while the other parsers
                                            // subtract 48.
                                            stuctUSBDaten.iEigenerFehlercode = str[4];



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende eigenerFehlervode

                    case USBAntwortarten.eigeneTemperatur:
                        {

                            // Eleven characters are needed: the start character, '9TMP', a sign
                            // character, four digits and the checksum.
                            if (iLaenge >= 11)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 10)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 9) == true)
                                    {
                                        if (str.StartsWith("9TMP") == true)
                                        {
                                            // The digits sit at positions 5 to 8, after the sign
                                            // at 4. '9TMP-0123' gives 123 and then -123, and any
                                            // character other than '-' at position 4 leaves the
                                            // value positive.
                                            iWert = (Convert.ToInt16(str[5]) - 48) * 1000;
                                            iWert += (Convert.ToInt16(str[6]) - 48) * 100;
                                            iWert += (Convert.ToInt16(str[7]) - 48) * 10;
                                            iWert += Convert.ToInt16(str[8]) - 48;
                                            if (str[4] == '-')
                                            {
                                                iWert *= -1;
                                            }

                                            stuctUSBDaten.iEigeneTemperatur = iWert;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }
                            break;
                        } //Ende eigeneTemperatur

                    case USBAntwortarten.eigeneDrehzahl:
                        {

                            // Eleven characters are needed: the start character, '9DRZ', five
                            // digits and the checksum.
                            if (iLaenge >= 11)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 10)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 9) == true)
                                    {
                                        if (str.StartsWith("9DRZ") == true)
                                        {
                                            // Five digits at positions 4 to 8: '9DRZ01500' gives
                                            // 1500.
                                            iWert = (Convert.ToInt16(str[4]) - 48) * 10000;
                                            iWert += (Convert.ToInt16(str[5]) - 48) * 1000;
                                            iWert += (Convert.ToInt16(str[6]) - 48) * 100;
                                            iWert += (Convert.ToInt16(str[7]) - 48) * 10;
                                            iWert += Convert.ToInt16(str[8]) - 48;




                                            stuctUSBDaten.iEigeneDrehzahl = iWert;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }
                            break;
                        } //Ende eigeneDrehzahl

                    case USBAntwortarten.eigenePWM:
                        {

                            // Ten characters are needed: the start character, '8PWM', four digits
                            // and the checksum.
                            if (iLaenge >= 10)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 9)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 8) == true)
                                    {
                                        if (str.StartsWith("8PWM") == true)
                                        {
                                            // Four digits at positions 4 to 7: '8PWM0255' gives
                                            // 255.
                                            iWert = (Convert.ToInt16(str[4]) - 48) * 1000;
                                            iWert += (Convert.ToInt16(str[5]) - 48) * 100;
                                            iWert += (Convert.ToInt16(str[6]) - 48) * 10;
                                            iWert += Convert.ToInt16(str[7]) - 48;

                                            stuctUSBDaten.iEigenePWM = iWert;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende eigenePWM

                    case USBAntwortarten.eigeneSpannung:
                        {

                            // Eleven characters are needed: the start character, '9SPG', five
                            // digits and the checksum.
                            if (iLaenge >= 11)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 10)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 9) == true)
                                    {
                                        if (str.StartsWith("9SPG") == true)
                                        {
                                            // Five digits at positions 4 to 8: '9SPG12000' gives
                                            // 12000.
                                            iWert = (Convert.ToInt16(str[4]) - 48) * 10000;
                                            iWert += (Convert.ToInt16(str[5]) - 48) * 1000;
                                            iWert += (Convert.ToInt16(str[6]) - 48) * 100;
                                            iWert += (Convert.ToInt16(str[7]) - 48) * 10;
                                            iWert += Convert.ToInt16(str[8]) - 48;




                                            stuctUSBDaten.iEigeneSpannung = iWert;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }
                            break;
                        } //Ende eigeneSpannung

                    case USBAntwortarten.eigenerEEPROMWert:
                        {

                            // Eleven characters are needed: the start character, '9EPR', five
                            // digits and the checksum.
                            if (iLaenge >= 11)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 10)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 9) == true)
                                    {
                                        if (str.StartsWith("9EPR") == true)
                                        {
                                            // Five digits at positions 4 to 8: '9EPR00300' gives
                                            // 300.
                                            iWert = (Convert.ToInt16(str[4]) - 48) * 10000;
                                            iWert += (Convert.ToInt16(str[5]) - 48) * 1000;
                                            iWert += (Convert.ToInt16(str[6]) - 48) * 100;
                                            iWert += (Convert.ToInt16(str[7]) - 48) * 10;
                                            iWert += Convert.ToInt16(str[8]) - 48;

                                            stuctUSBDaten.iEigenerEEPROMWert = iWert;



                                            stuctUSBDaten.bNeueAntwort = true;
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }
                            break;
                        } //Ende eigenerEEPROMWert

                    case USBAntwortarten.femderEEPROMWert:
                        {

                            // 11 bytes is the smallest full frame: the marker, six fixed bytes,
                            // two value bytes and the checksum byte.
                            if (iLaenge >= 11)
                            {
                                serialPort1.Read(by, 0, iLaenge);
                                iStart = 0;
                                for (i = 0; i < iLaenge; i++)
                                {
                                    if (by[i] == 60)
                                    {
                                        iStart = i;
                                        break;
                                    }
                                }

                                // Same checksum range rule as the bus scan. With iStart 0 and 11
                                // bytes, bytes 2 to 9 are XORed and compared with byte 10.
                                if (USBXoderCheck(by, iStart + 2, iLaenge - 2) == true)
                                {
                                    if (by[iStart + 1] == 57)
                                    {
                                        if (by[iStart + 2] == 68)
                                        {
                                            if (by[iStart + 3] == 68)
                                            {
                                                if (by[iStart + 4] == 97)
                                                {
                                                    if (by[iStart + 5] == 116)
                                                    {
                                                        // After four fixed bytes, two bytes holding the
                                                        // value 4 must follow before the value itself is
                                                        // read.
                                                        if (by[iStart + 6] == 4)
                                                        {
                                                            if (by[iStart + 7] == 4)
                                                            {
                                                                // Two bytes with the high byte first: 0x01 then 0x2C
                                                                // give 256 + 44 = 300.
                                                                iWert = by[iStart + 8];
                                                                iWert <<= 8;
                                                                iWert += by[iStart + 9];

                                                                stuctUSBDaten.iFermderEEPROMWert = iWert;
                                                                stuctUSBDaten.bNeueAntwort = true;
                                                                str = "EEPROM-Wert";
                                                            }
                                                            else
                                                            {
                                                                str = "";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            str = "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        str = "";
                                                    }
                                                }
                                                else
                                                {
                                                    str = "";
                                                }
                                            }
                                            else
                                            {
                                                str = "";
                                            }
                                        }
                                        else
                                        {
                                            str = "";
                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    // After a good checksum the kind is cleared, answered or not,
                                    // which ends the sender's wait without a retry.
                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }
                            break;
                        } //Ende femderEEPROMWert

                    case USBAntwortarten.femdeQuittung:
                        {

                            // Eleven characters are needed: the start character, '9DDat', two code
                            // characters, 'OK' and the checksum.
                            if (iLaenge >= 11)
                            {
                                str = serialPort1.ReadExisting();
                                strAntwort = str.Substring(str.IndexOf('<') + 1).Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strAntwort[0].Length >= 10)
                                {
                                    str = strAntwort[0];
                                    if (USBXoderCheck(str, 1, 9) == true)
                                    {
                                        // Five prefix characters are checked, then positions 5 and
                                        // 6 must hold the character with code 4 and positions 7
                                        // and 8 must read 'OK'. A piece with a good checksum that
                                        // fails any of these still ends the wait without a flag,
                                        // and its text is shown.
                                        if (str.StartsWith("9DDat") == true)
                                        {
                                            if (str[5] == 4)
                                            {
                                                if (str[6] == 4)
                                                {
                                                    if (str[7] == 'O')
                                                    {
                                                        if (str[8] == 'K')
                                                        {
                                                            stuctUSBDaten.bNeueAntwort = true;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        str = "";
                                    }

                                    stuctUSBDaten.Antwortart = USBAntwortarten.keine;
                                }
                            }

                            break;
                        } //Ende femdeQuittung

                    case USBAntwortarten.keine:
                        {

                            // Nothing is expected, either because no request is pending or because
                            // a parser already finished, so buffered text is read and dropped.
                            // Emptying str keeps it out of the receive box.
                            str = serialPort1.ReadExisting();

                            str = "";
                            break;
                        } //Ende keine
                } //Ende switch

                //Antwort vollstaendig uebernommen <--> Timeout wieder ausschalten
                if (stuctUSBDaten.bNeueAntwort == true)
                {
                    // The flag is reset only by the next send, so later events for an already
                    // answered request also reach here. Stopping an already stopped timer has no
                    // effect.
                    timer1.Enabled = false;
                }

                //nur bei einer erkannten String Antwort den Empfangstextbox updaten
                if (str.Length > 0)
                {
                    // str is empty whenever a parser cleared it or never set it, so only text that
                    // was read and not rejected is logged. SetText hands it to the UI thread.
                    SetText(str);
                }

            }
            catch
            {
            }

        } //Ende von serialPort1_DataReceived





        //----------------------------------------------------------------------------------------
        //Wird nach 1000ms ein Timeout erzeugt (z.B. Messgeraet antwortet nicht)
        //----------------------------------------------------------------------------------------
        private void timer1_Tick(Object sender, EventArgs e)
        {
            // Stopped first so that it fires once per armed wait. It ticks on the UI thread during
            // the DoEvents loop in USBSendString, and the flag set next makes that loop exit.
            timer1.Enabled = false;

            stuctUSBDaten.bTimeout = true; //normales Ergebnisfeld gegen Timeout ungueltig machen
        } //Ende von timer1_Tick 



        //----------------------------------------------------------------------------------------
        //Verzoegerung Routine mit Eventhandling (kann nicht direkt bei einem Event ausgeführt werden)
        //----------------------------------------------------------------------------------------
        private void Warten(int iMillisekunden)
        {
            // timer2 ticks on the UI thread, so the loop keeps pumping messages with DoEvents
            // until timer2_Tick disables it. The caller's code pauses here while other UI events
            // and timer1 still run. Interval must be at least 1.
            timer2.Interval = iMillisekunden;
            timer2.Enabled = true;
            // A busy loop that returns only after a tick, so it needs a running message loop on
            // the calling thread.
            while (timer2.Enabled == true)
            {
                Application.DoEvents();
            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Stopping the timer is the signal that Warten polls for.
            timer2.Enabled = false;
        }//Ende von timer2_tick(Warten)

        #endregion

        #region public Methoden
        //----------------------------------------------------------------------------------------
        //USB-Datenstruktur initialisieren
        //----------------------------------------------------------------------------------------
        public void USBInitialisieren(string strPort)
        {

            // The port is closed first because SerialPort does not accept a new PortName while it
            // is open.
            USBComPortSchliesen();

            serialPort1.PortName = strPort;
            // These lines only configure the port. It is opened later by the first request through
            // USBSendString, or by Daten_AnschlussOffen.
            serialPort1.BaudRate = 57600;
            serialPort1.DataBits = 8; //Es werden ASCII Zeichen verwendet
            serialPort1.StopBits = StopBits.One; //1 Stoppbit
            serialPort1.Parity = Parity.None; //keine Parität
            serialPort1.Handshake = Handshake.None; //keine Flusssteuerung


            // Enables the resend-after-timeout path in both USBSendString overloads.
            stuctUSBDaten.bBeiFehlerWiederholen = true;

        }//Ende von USBInitialisieren


        //----------------------------------------------------------------------------------------
        //USB-Anschluss schliessen
        //----------------------------------------------------------------------------------------
        public void USBComPortSchliesen()
        {
            try
            {
                // Close failures are swallowed, so callers cannot tell from the call whether the
                // port closed; Daten_AnschlussOffen reports the result.
                if (serialPort1.IsOpen)
                {
                    serialPort1.Close();
                }
            }
            catch
            {
            }

        }//Ende von USBComPortSchliesen

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Busscan
        //----------------------------------------------------------------------------------------
        public void USBBusScan(out int[] iVorhandeneBusAdressen)
        {
            // A fresh output array, so a failed scan returns 16 zeros rather than an older result.
            iVorhandeneBusAdressen = new int[16];

            String strSender;

            // In every request built here, the first character equals the length of the unframed
            // string as one hex digit, provided each number fits its format. '8BusScan' has 8
            // characters, '7EPR' plus three digits has 7, and 'CEPW' plus 3 and 5 digits has 12.
            // USBSendString leaves that character out of the checksum.
            strSender = "8BusScan";

            // The expected kind must be set before sending. The receive handler reads it to pick
            // the parser, and the send loop waits only while it is not keine.
            stuctUSBDaten.Antwortart = USBAntwortarten.BusScan;
            USBSendString(strSender);

            // USBSendString returns only after an answer, a timeout, a cleared kind or a failure.
            // The flag is true only for an answer accepted after this request's own write.
            if (stuctUSBDaten.bNeueAntwort == true)
            {
                for (int i = 0; i < 16; i++)
                {
                    iVorhandeneBusAdressen[i] = igVorhandeneBusAdressen[i];
                }
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    iVorhandeneBusAdressen[i] = 0;
                }
            }

        } //Ende USBBusScan

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigene Adresse
        //----------------------------------------------------------------------------------------
        public void USBEigeneAdresse()
        {
            String strSender;

            // The answer is parsed as '7ADR' plus three digits into the shared record. This method
            // returns nothing, so callers check Daten_NeueAntwort and then read
            // Daten_EigeneAdresse.
            strSender = "4ADR";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigeneAdresse;
            USBSendString(strSender);

        } //Ende USBEigeneAdresse

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigenen Betriebsmodus
        //----------------------------------------------------------------------------------------
        public void USBEigenenBetriebsmode()
        {
            String strSender;

            // The answer is parsed as '5BTR' plus one digit and read through
            // Daten_EigenerBetriebsmode.
            strSender = "4BTR";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigenenBetriebsmode;
            USBSendString(strSender);

        } //Ende USBEigenenBetriebsmode

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigene Temperatur
        //----------------------------------------------------------------------------------------
        public void USBEigeneTemperatur()
        {
            String strSender;

            // The answer is parsed as '9TMP' with a sign and four digits and read through
            // Daten_EigeneTemperatur.
            strSender = "4TMP";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigeneTemperatur;
            USBSendString(strSender);

        } //Ende USBEigeneTemperatur

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigene Spannung
        //----------------------------------------------------------------------------------------
        public void USBEigeneSpannung()
        {
            String strSender;

            // The answer is parsed as '9SPG' plus five digits and read through
            // Daten_EigeneSpannung.
            strSender = "4SPG";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigeneSpannung;
            USBSendString(strSender);

        } //Ende USBEigeneSpannung

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Drehzahl
        //----------------------------------------------------------------------------------------
        public void USBEigeneDrehzahl()
        {
            String strSender;

            // The answer is parsed as '9DRZ' plus five digits and read through
            // Daten_EigeneDrehzahl.
            strSender = "4DRZ";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigeneDrehzahl;
            USBSendString(strSender);

        } //Ende USBEigeneDrehzahl

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigene PWM
        //----------------------------------------------------------------------------------------
        public void USBEigenePWM()
        {
            String strSender;

            // The answer is parsed as '8PWM' plus four digits and read through Daten_EigenePWM.
            strSender = "4PWM";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigenePWM;
            USBSendString(strSender);

        } //Ende USBEigenePWM

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigenen Fehlerstaus
        //----------------------------------------------------------------------------------------
        public void USBEigenenFehlercode()
        {
            String strSender;

            // The answer is parsed as '5ERR' plus one character and read through
            // Daten_EigenerFehlercode as a character code.
            strSender = "4ERR";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigenerFehlercode;
            USBSendString(strSender);

        } //Ende USBEigenenFehlercode

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation eigenen Relaisstatus
        //----------------------------------------------------------------------------------------
        public void USBEigenerRelaisstatus()
        {
            String strSender;

            // The answer is parsed as '6RST' plus two digits and read through
            // Daten_EigenerRelaisstatus.
            strSender = "4RST";

            stuctUSBDaten.Antwortart = USBAntwortarten.eigenerRelaisstatus;
            USBSendString(strSender);

        } //Ende USBEigenenRelaisstatus

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Eigenes EEPROM-lesen
        //----------------------------------------------------------------------------------------
        public void USBEigenesEEPROMlesen(int iAdresse)
        {
            String strSender;

            // The format "000" pads to three digits, so address 5 sends '7EPR005'. A value of 1000
            // or more produces four digits.
            strSender = "7EPR" + iAdresse.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.eigenerEEPROMWert;
            USBSendString(strSender);

        } //Ende USBEigenesEEPROMlesen


        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Eigenes EEPROM-schreiben
        //----------------------------------------------------------------------------------------
        public void USBEigenesEEPROMschreiben(int iAdresse, int iWert)
        {
            String strSender;

            // 'CEPW', a three-digit address and a five-digit value: 12 and 300 give
            // 'CEPW01200300'. The expected answer is the checksum character alone, matched in the
            // XOder case.
            strSender = "CEPW" + iAdresse.ToString("000") + iWert.ToString("00000");

            stuctUSBDaten.Antwortart = USBAntwortarten.XOder;
            USBSendString(strSender);

        } //Ende USBEigenesEEPROMschreiben

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Eigenes EEPROM-neu laden
        //----------------------------------------------------------------------------------------
        public void USBEigenesEEPROMneuLaden()
        {
            String strSender;

            // The expected answer is the checksum character of '4EPA' alone, so the caller learns
            // success only through Daten_NeueAntwort.
            strSender = "4EPA";

            stuctUSBDaten.Antwortart = USBAntwortarten.XOder;
            USBSendString(strSender);

        } //Ende USBEigenesEEPROMneuLaden

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Eigene PWM senden
        //----------------------------------------------------------------------------------------
        public void USBEigenePWMsenden(int iPWM, int iSekunden)
        {
            String strSender;

            // 'BPWM', four PWM digits and three seconds digits: 255 and 10 give 'BPWM0255010'.
            strSender = "BPWM" + iPWM.ToString("0000") + iSekunden.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.XOder;
            USBSendString(strSender);

        } //Ende USBEigenePWMsenden

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation Eigenes Relais schalten
        //----------------------------------------------------------------------------------------
        public void USBEigeneRelaisSchalten(int iRelais, int iZustand, int iSekunden)
        {
            String strSender;

            // Relay and state use the format "0", so each is one digit: 2, 1 and 30 give
            // '9REL21030'.
            strSender = "9REL" + iRelais.ToString("0") + iZustand.ToString("0") + iSekunden.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.XOder;
            USBSendString(strSender);

        } //Ende USBEigeneRelaisSchalten


        //----------------------------------------------------------------------------------------
        //USB-Kommunikation von MCU0 (Raspi) EEPROM-lesen einer fremden Adresse
        //----------------------------------------------------------------------------------------
        public void USBEEPROMlesenFremdeAdresse(int iAdresseHardware, int iAdresseEEPROM)
        {
            String strSender;

            // Hardware address and EEPROM address are three digits each. The answer comes as
            // binary and lands in Daten_FremderEEPROMWert.
            strSender = "AEPR" + iAdresseHardware.ToString("000") + iAdresseEEPROM.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.femderEEPROMWert;
            USBSendString(strSender);

        }

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation von MCU0 (Raspi) EEPROM-schreiben einer fremden Adresse
        //----------------------------------------------------------------------------------------
        public void USBEEPROMschreibenFremdeAdresse(int iAdresseHardware, int iAdresseEEPROM, int iWert)
        {
            String strSender;

            // Hardware address, EEPROM address and value give 3 + 3 + 5 digits. The answer must be
            // the 'OK' acknowledgement handled in the femdeQuittung case.
            strSender = "FEPW" + iAdresseHardware.ToString("000") + iAdresseEEPROM.ToString("000") + iWert.ToString("00000");

            stuctUSBDaten.Antwortart = USBAntwortarten.femdeQuittung;
            USBSendString(strSender);

        }

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation von MCU0 (Raspi) EEPROM neu Laden einer fremden Adresse
        //----------------------------------------------------------------------------------------
        public bool USBEEPROMneuLadenFremdeAdresse(int iAdresse)
        {
            String strSender;

            // Three-digit address after '7EPA', for a 7-character request.
            strSender = "7EPA" + iAdresse.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.femdeQuittung;
            USBSendString(strSender);

            // True only when the acknowledgement passed its checksum, its prefix, both code
            // characters and 'OK'.
            return stuctUSBDaten.bNeueAntwort;
        } //Ende EEPROMneuLadenFremdeAdresse

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation von MCU0 (Raspi) Ringbusdaten von einer fremden Adresse
        //----------------------------------------------------------------------------------------
        public void USBRingbusdatenFremdeAdresse(int iAdresse, out int[] iRingbusDaten)
        {
            // 18 places are returned, while the receive handler fills only the first 17 of the
            // private array.
            iRingbusDaten = new int[18];

            String strSender;

            // 'CDatenADR' plus three digits is 12 characters, matching the leading 'C'.
            strSender = "CDatenADR" + iAdresse.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.RingdatenFremdeAdresse;
            USBSendString(strSender);

            // The data are copied only when this request was answered; otherwise the caller gets
            // zeros.
            if (stuctUSBDaten.bNeueAntwort == true)
            {
                for (int i = 0; i < 18; i++)
                {
                    iRingbusDaten[i] = igRingbusdatenFremdeAdresse[i];
                }
            }
            else
            {
                for (int i = 0; i < 18; i++)
                {
                    iRingbusDaten[i] = 0;
                }
            }

        }

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation von MCU0 (Raspi) PWM setzen einer fremden Adresse
        //----------------------------------------------------------------------------------------
        public void USBPWMsetzenFremdeAdresse(int iAdresseHardware, int iPWM, int iZeit)
        {
            String strSender;

            // 'EPWM', a three-digit address, four PWM digits and three time digits, for 14
            // characters. The expected answer is the 'OK' acknowledgement.
            strSender = "EPWM" + iAdresseHardware.ToString("000") + iPWM.ToString("0000") + iZeit.ToString("000");

            stuctUSBDaten.Antwortart = USBAntwortarten.femdeQuittung;
            USBSendString(strSender);

        }

        //----------------------------------------------------------------------------------------
        //USB-Kommunikation von Windows zum Sender und Empfang des Ergebnisses (String)
        //----------------------------------------------------------------------------------------
        public void USBSendString(string strSender)
        {
            // The receive handler sets bWartenSenden on any incoming data, so a send right after
            // receiving first waits 10 ms, pumping messages meanwhile.
            if (stuctUSBDaten.bWartenSenden)
            {
                Warten(10);
                stuctUSBDaten.bWartenSenden = false;
            }


            try
            {
                String strGesamt;



                // Folding starts at index 1, so the leading length character is left out, and a
                // string shorter than two characters throws into the catch. For '4ADR': 'A' ^ 'D'
                // ^ 'R' = 0x41 ^ 0x44 ^ 0x52 = 0x57, so the frame sent is '>4ADRW'.
                int chx = strSender[1]; //Errechnung X-Oder, ohne erstes Zeichen und letztes Zeichen
                for (int x = 2; x < strSender.Length; x++)
                {
                    chx ^= strSender[x];
                }

                // A checksum equal to 0x3e, the code of the leading '>', is replaced with 64, so
                // the last character of a frame is never the start character. USBXoderCheck makes
                // a matching swap for 0x3c.
                if (chx == 0x3e)
                {
                    chx = 64;
                }

                strGesamt = '>' + strSender + Convert.ToChar(chx);

                // Stored so the XOder case can compare an acknowledgement with this request's
                // checksum.
                stuctUSBDaten.strPruefXoder = "" + Convert.ToChar(chx);

                if (serialPort1.IsOpen == false)
                {
                    // Opens on demand. An open failure throws into the catch, which clears the
                    // answer flag and closes the port.
                    serialPort1.Open();
                }

                // Reset before writing, so a flag from an earlier request cannot be taken for this
                // request's answer.
                stuctUSBDaten.bNeueAntwort = false;
                // With kind keine the timeout flag and the timer are left alone, since nothing
                // will be waited for.
                if (stuctUSBDaten.Antwortart != USBAntwortarten.keine) stuctUSBDaten.bTimeout = false;
                if (stuctUSBDaten.Antwortart != USBAntwortarten.keine) timer1.Enabled = true; //Zeitueberwachung starten

                serialPort1.Write(strGesamt); //Gesamte Nachricht zum Sender ausgeben

                // Logged on the calling thread right after the write, before any answer arrives.
                textBoxSend.AppendText(strGesamt + Environment.NewLine); //gesendete Nachricht in Sendetextbox schreiben

                //Warten auf erste Antwort oder Timeout, keine Schleife bei USBAntwortarten.keine
                if (stuctUSBDaten.Antwortart != USBAntwortarten.keine)
                {
                    // DataReceived runs on a worker thread, and timer1 ticks only through the
                    // message loop, so DoEvents is what lets timer1_Tick set bTimeout. The loop
                    // also ends when a parser clears the kind without an answer. DoEvents
                    // dispatches user input too, so another request can be started from inside
                    // this loop.
                    while ((stuctUSBDaten.bNeueAntwort == false) && (stuctUSBDaten.bTimeout == false) && (stuctUSBDaten.Antwortart != USBAntwortarten.keine))
                    {
                        // Restarts the one-second limit whenever the timer is found stopped, so
                        // the wait does not go on without a running deadline.
                        if (timer1.Enabled == false)
                        {
                            timer1.Enabled = false;
                            timer1.Enabled = true; //Zeitueberwachung starten
                        }

                        Application.DoEvents();
                    }
                }

                //Bei erkanntem Fehlercode noch einmal senden
                if (stuctUSBDaten.bBeiFehlerWiederholen == true)
                {
                    if (stuctUSBDaten.bTimeout == true)
                    {
                        // Trace from a counter of 0: the first four timeouts raise it to 1 to 4
                        // and resend, and the fifth raises it to 5 and resets it to 0, so a
                        // request is written at most five times. Each resend is a recursive call
                        // with the same expected kind, because a timeout does not clear it.
                        stuctUSBDaten.iFehlerZaehler++;
                        if (stuctUSBDaten.iFehlerZaehler < 5)
                        {
                            USBSendString(strSender);
                        }
                        else
                        {
                            stuctUSBDaten.iFehlerZaehler = 0;
                        }
                    }
                    else
                    {
                        // Any outcome other than a timeout, whether an answer or a cleared kind,
                        // resets the count for the next request.
                        stuctUSBDaten.iFehlerZaehler = 0;
                    }
                }

            }

            catch
            {
                // The request failed, so an answer flag from an earlier request must not stand.
                stuctUSBDaten.bNeueAntwort = false;
                // Closing after a failure means the next request reopens the port through the
                // IsOpen check.
                USBComPortSchliesen();
            }

        }//Ende von USBdoSendString

        /// <summary>
        /// Byte version of the sender. It frames the bytes with 0x3e and the XOR of bytes 1 onward,
        /// waits in the same way as the string version, and logs the frame as ASCII only after the
        /// wait.
        /// </summary>
        public void USBSendString(byte[] bySender)
        {
            String str;
            int i;


            // Count() runs before the try, so a null array throws to the caller instead of being
            // swallowed.
            int iGesamtLaenge = bySender.Count();
            byte[] bySendGesamt;

            // Two extra places: one for the start byte and one for the checksum.
            bySendGesamt = new byte[iGesamtLaenge + 2];



            if (stuctUSBDaten.bWartenSenden)
            {
                Warten(10);
                stuctUSBDaten.bWartenSenden = false;
            }


            try
            {
                int iChiffre;

                // As in the string version, byte 0 is left out. An array of fewer than two bytes
                // throws inside the try, and the catch only clears the answer flag.
                iChiffre = bySender[1]; //Errechnung X-Oder, ohne erstes Zeichen und letztes Zeichen
                for (i = 2; i < iGesamtLaenge; i++)
                {
                    iChiffre ^= bySender[i];
                }

                // Same swap as the string version: a checksum equal to the start byte 0x3e is sent
                // as 64.
                if (iChiffre == 0x3e)
                {
                    iChiffre = 64;
                }

                bySendGesamt[0] = 0x3e;

                for (i = 0; i < iGesamtLaenge; i++)
                {
                    bySendGesamt[i + 1] = bySender[i];
                }

                // The XOR of byte values stays within 0 to 255, and 64 does too, so the cast loses
                // nothing.
                bySendGesamt[iGesamtLaenge + 1] = (byte)iChiffre;

                stuctUSBDaten.strPruefXoder = "" + Convert.ToChar(iChiffre);

                if (serialPort1.IsOpen == false)
                {
                    serialPort1.Open();
                }

                stuctUSBDaten.bNeueAntwort = false;
                if (stuctUSBDaten.Antwortart != USBAntwortarten.keine) stuctUSBDaten.bTimeout = false;
                if (stuctUSBDaten.Antwortart != USBAntwortarten.keine) timer1.Enabled = true; //Zeitueberwachung starten

                // Writes exactly the framed length: start byte, payload and checksum.
                serialPort1.Write(bySendGesamt, 0, iGesamtLaenge + 2); //Gesamte Nachricht zum Sender ausgeben

                //Warten auf erste Antwort oder Timeout, keine Schleife bei USBAntwortarten.keine
                if (stuctUSBDaten.Antwortart != USBAntwortarten.keine)
                {
                    while ((stuctUSBDaten.bNeueAntwort == false) && (stuctUSBDaten.bTimeout == false) && (stuctUSBDaten.Antwortart != USBAntwortarten.keine))
                    {
                        if (timer1.Enabled == false)
                        {
                            timer1.Enabled = false;
                            timer1.Enabled = true; //Zeitueberwachung starten
                        }

                        Application.DoEvents();
                    }
                }

                // ASCII decoding turns bytes above 127 into '?', so the logged text can differ
                // from the bytes sent.
                str = System.Text.Encoding.ASCII.GetString(bySendGesamt);
                textBoxSend.AppendText(str + Environment.NewLine); //gesendete Nachricht in Sendetextbox schreiben

                //Bei erkanntem Fehlercode noch einmal senden
                if (stuctUSBDaten.bBeiFehlerWiederholen == true)
                {
                    if (stuctUSBDaten.bTimeout == true)
                    {
                        stuctUSBDaten.iFehlerZaehler++;
                        if (stuctUSBDaten.iFehlerZaehler < 5)
                        {
                            // Resends the caller's unframed bytes, so the frame is rebuilt and the
                            // checksum computed again.
                            USBSendString(bySender);
                        }
                        else
                        {
                            stuctUSBDaten.iFehlerZaehler = 0;
                        }
                    }
                    else
                    {
                        stuctUSBDaten.iFehlerZaehler = 0;
                    }
                }

            }

            catch
            {
                // Unlike the string version, a failure here clears the answer flag but leaves the
                // port open.
                stuctUSBDaten.bNeueAntwort = false;
            }

        }//Ende von USBdoSendString

        /// <summary>
        /// Treats the characters from iStart up to iStart + iLaenge - 2 as data and the character
        /// at iStart + iLaenge - 1 as the checksum. The parsers pass the piece after the start
        /// character with iStart 1, so the leading length character is skipped, just as when
        /// requests are built. Positions outside the string throw, and the receive handler's catch
        /// absorbs that.
        /// </summary>
        public bool USBXoderCheck(string strDaten, int iStart, int iLaenge)
        {
            bool bAntwort = false;

            // Starting from 0 and folding every data character gives the plain XOR of the range.
            int chx = 0; //Errechnung X-Oder, ohne letztes Zeichen
            for (int x = iStart; x < iStart + iLaenge - 1; x++)
            {
                chx ^= strDaten[x];
            }

            // A computed 0x3c is compared as 64, which mirrors the sender's swap of 0x3e. 0x3c is
            // also the value the binary parsers search for as the frame start.
            if (chx == 0x3c)
            {
                chx = 64;
            }

            char cXO = strDaten[iStart + iLaenge - 1];
            // The char is compared with the int result by its numeric code.
            if (cXO == chx)
            {
                bAntwort = true;
            }

            return bAntwort;
        }

        /// <summary>
        /// Same range and checksum position as the string version, but over raw bytes. A computed
        /// 0x3c is not mapped to 64 here.
        /// </summary>
        public bool USBXoderCheck(byte[] byDaten, int iStart, int iLaenge)
        {
            bool bAntwort = false;

            int chx = 0; //Errechnung X-Oder, ohne letztes Zeichen
            for (int x = iStart; x < iStart + iLaenge - 1; x++)
            {
                chx ^= byDaten[x];
            }

            // Converting the byte to a char keeps its value 0 to 255, so the comparison is a plain
            // numeric one.
            char cXO = Convert.ToChar(byDaten[iStart + iLaenge - 1]);
            if (cXO == chx)
            {
                bAntwort = true;
            }

            return bAntwort;
        }



        #endregion
    } //Ende der Klasse
    #endregion //Ende von Region USBAnschluss


}//Ende der namespace Briromex.USBKommunikation
