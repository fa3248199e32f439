/*
 * Declares the response kinds and a value-type record that pairs one kind with flags, check
 * strings, an error counter and integer readings. It holds data only, so the order of field
 * updates rests with the code that fills it.
 */
namespace Briromex.USBKommunikation
{
    /// <summary>
    /// Diese Enumeration gibt zurück, was für ein Datensatz mit der Antwort ausgelesen werden soll
    /// </summary>
    public enum USBAntwortarten
    {
        /// <summary>
        /// As the first member, keine has the value 0, so a default USBDaten starts with Antwortart
        /// set to keine.
        /// </summary>
        keine,
        XOder,
        eigenerEEPROMWert,
        eigeneAdresse,
        eigeneDrehzahl,
        eigeneTemperatur,
        eigeneSpannung,
        eigeneFernschaltstelle,
        eigenerFehlercode,
        eigenePWM,
        eigenenBetriebsmode,
        eigenerRelaisstatus,
        AdresseDerFenschalstelle,
        AdresseDesTemperatursensors,
        AdresseDerSteuerspannung,
        femderEEPROMWert,
        femdeQuittung,
        RingdatenFremdeAdresse,
        BusScan
    }

    /// <summary>
    /// Being a struct, each assignment or by-value pass copies all fields, so edits made to a copy
    /// leave the original unchanged.
    /// </summary>
    public struct USBDaten
    {
        public USBAntwortarten Antwortart;
        public bool bNeueAntwort;
        public bool bTimeout;
        public bool bWartenSenden;

        public string strXoder;
        public string strPruefXoder;
        public int iVergleichsadresse;

        public int iFehlerZaehler;
        public bool bBeiFehlerWiederholen;

        public int iEigeneAdresse;
        public int iEigenerBetriebsmode;
        public int iEigeneTemperatur;
        public int iEigeneSpannung;
        public int iEigeneDrehzahl;
        public int iEigenePWM;
        public int iEigenerEEPROMWert;
        public int iFermderEEPROMWert;
        public int iEigenerFehlercode;
        public int iEigenerRelaisstatus;
    }
}
