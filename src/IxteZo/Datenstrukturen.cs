/*
 * Declares two value-type records: one with port names, addresses and device settings, and one
 * with a configuration path, a language and status flags. Both hold data only, with no methods and
 * no state shared between them.
 */
using Briromex.USBKommunikation;
using System.IO.Ports;
using System.Windows.Forms;

namespace IxteZo
{
    public struct ZenbezoDaten
    {
        /// <summary>
        /// The array fields are null in a default instance, and copying the struct copies only
        /// their references, so both copies share the same array contents.
        /// </summary>
        public string[] strPorts;
        public string strUSBPort;
        public int iEigeneAdresse;
        public int[] iVorhandeneAdressen;
        //Lokale Adresse
        public bool bLokal;

        public int iGewaehlteAdresse;

        //Für Buserkennung
        public int[] iRingbusdatenFremdeAdressen;

        public bool bWerkskonfiguration;
        public int iFirmwareversion;

        public bool bSteuerspannung;

        public int iAnzahlGeraete;
    }

    public struct Variablen
    {
        public string strKonfigurationsdatei;
        public bool bEinstellungenOK;
        public bool bStart;
        public bool bDatenAuslesen;
        public bool bEEPROMAuslesen;
        public bool bDatenLaden;
        public bool bVerbunden;
        public string strSprache;
        public int iAdresseKonfiguration;
        public bool bSammelstoermeldung;
    }
}
