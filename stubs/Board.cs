// Stand-in for the fan/motor controller board on the USB serial link (a device: not rebuilt). It sits
// on one end of a socat pty pair and answers the requests of the board protocol from its own state;
// writes change that state. A frame that it does not know, or with a wrong checksum, gets no answer.
// Start: mono Board.exe DEVICE [FILE | key=value]...   (later arguments win)
// State keys: adresse, mode, temperatur, spannung, drehzahl, pwm, fehler (one character), relais
// (one digit per relay), eeprom.A; for another address H on the ring bus fremd.H.pwm, fremd.H.eeprom.A
// and fremd.H.ringbus (15 bytes; its ring-bus data is its PWM, high byte first, then these bytes);
// stumm=1 makes a silent board; stoerzeichen=C sends the character C before each reply (a stray byte
// on the line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

static class Board
{
    static readonly Dictionary<string, string> state = new Dictionary<string, string>();

    static void Main(string[] args)
    {
        foreach (string arg in args.Skip(1))
            foreach (string line in arg.Contains("=") ? new[] { arg } : File.ReadAllLines(arg))
                if (line.Contains("=") && !line.StartsWith("#"))
                    state[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);

        // Two streams: Mono's FileStream opened for both writes its read buffer back on a pty.
        using (var port = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
        using (var ausgang = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
        {
            for (int b = port.ReadByte(); b >= 0; b = port.ReadByte())
            {
                if (b != '>')
                    continue;
                b = port.ReadByte();
                int iLaenge = "0123456789ABCDEF".IndexOf((char)b);
                if (iLaenge < 2)
                    continue;
                var payload = new StringBuilder().Append((char)b);
                while (payload.Length < iLaenge)
                    payload.Append((char)port.ReadByte());
                int chx = payload.ToString().Skip(1).Aggregate(0, (x, c) => x ^ c);
                if (chx == 0x3e)
                    chx = 0x40;
                byte[] antwort = port.ReadByte() == chx && Get("stumm") != "1" ? Antwort(payload.ToString(), (byte)chx) : null;
                if (antwort != null)
                {
                    if (state.ContainsKey("stoerzeichen"))
                        antwort = Encoding.ASCII.GetBytes(state["stoerzeichen"]).Concat(antwort).ToArray();
                    ausgang.Write(antwort, 0, antwort.Length);
                    ausgang.Flush();
                }
            }
        }
    }

    static string Get(string key)
    {
        string value;
        return state.TryGetValue(key, out value) ? value : "0";
    }

    static int Zahl(string key)
    {
        return int.Parse(Get(key));
    }

    static int[] FremdeAdressen()
    {
        return state.Keys.Where(k => k.StartsWith("fremd.")).Select(k => int.Parse(k.Split('.')[1])).Distinct().OrderBy(a => a).ToArray();
    }

    // The state's prefix for another address on the ring bus; nobody there throws.
    static string Fremd(string h)
    {
        int a = int.Parse(h);
        if (!FremdeAdressen().Contains(a))
            throw new KeyNotFoundException(h);
        return "fremd." + a + ".";
    }

    // '<' + reply + XOR of the reply after its first character; 0x3c goes out as 0x40.
    static byte[] Text(string reply)
    {
        int chx = reply.Skip(1).Aggregate(0, (x, c) => x ^ c);
        return Encoding.ASCII.GetBytes("<" + reply + (char)(chx == 0x3c ? 0x40 : chx));
    }

    // '<' + header + data + XOR of the bytes from index 2 on.
    static byte[] Binaer(string header, IEnumerable<int> data)
    {
        var bytes = Encoding.ASCII.GetBytes("<" + header).Concat(data.Select(d => (byte)d)).ToList();
        bytes.Add(bytes.Skip(2).Aggregate((byte)0, (x, d) => (byte)(x ^ d)));
        return bytes.ToArray();
    }

    static byte[] Antwort(string p, byte chx)
    {
        try
        {
            switch (p.Substring(0, 4))
            {
                case "4ADR": return Text("7ADR" + Zahl("adresse").ToString("000"));
                case "4BTR": return Text("5BTR" + Zahl("mode").ToString("0"));
                case "4RST": return Text("6RST" + Get("relais"));
                case "4ERR": return Text("5ERR" + Get("fehler"));
                case "4TMP": return Text("9TMP" + (Zahl("temperatur") < 0 ? "-" : "+") + Math.Abs(Zahl("temperatur")).ToString("0000"));
                case "4DRZ": return Text("9DRZ" + Zahl("drehzahl").ToString("00000"));
                case "4SPG": return Text("9SPG" + Zahl("spannung").ToString("00000"));
                case "4PWM": return Text("8PWM" + Zahl("pwm").ToString("0000"));
                case "7EPR": return Text("9EPR" + Zahl("eeprom." + int.Parse(p.Substring(4, 3))).ToString("00000"));
                case "4EPA": return new[] { chx };
                case "CEPW":
                    state["eeprom." + int.Parse(p.Substring(4, 3))] = int.Parse(p.Substring(7, 5)).ToString();
                    return new[] { chx };
                case "BPWM":
                    state["pwm"] = int.Parse(p.Substring(4, 4)).ToString();
                    return new[] { chx };
                case "9REL":
                    char[] relais = Get("relais").ToCharArray();
                    relais[p[4] - '1'] = p[5];
                    state["relais"] = new string(relais);
                    return new[] { chx };
                case "8Bus":
                    int[] adressen = FremdeAdressen().Concat(new int[16]).Take(16).ToArray();
                    return Binaer("aBus", adressen.SelectMany(a => new[] { a >> 8, a & 0xff }));
                case "CDat":
                    string fremd = Fremd(p.Substring(9, 3));
                    int[] daten = Get(fremd + "ringbus").Split(',').Select(int.Parse).Concat(new int[15]).Take(15).ToArray();
                    return Binaer("NDaten", new[] { Zahl(fremd + "pwm") >> 8, Zahl(fremd + "pwm") & 0xff }.Concat(daten));
                case "AEPR":
                    int wert = Zahl(Fremd(p.Substring(4, 3)) + "eeprom." + int.Parse(p.Substring(7, 3)));
                    return Binaer("9DDat", new[] { 4, 4, wert >> 8, wert & 0xff });
                case "FEPW":
                    state[Fremd(p.Substring(4, 3)) + "eeprom." + int.Parse(p.Substring(7, 3))] = int.Parse(p.Substring(10, 5)).ToString();
                    return Text("9DDat\x04\x04OK");
                case "7EPA":
                    Fremd(p.Substring(4, 3));
                    return Text("9DDat\x04\x04OK");
                case "EPWM":
                    state[Fremd(p.Substring(4, 3)) + "pwm"] = int.Parse(p.Substring(7, 4)).ToString();
                    return Text("9DDat\x04\x04OK");
            }
        }
        catch (Exception)
        {
        }

        return null;
    }
}
