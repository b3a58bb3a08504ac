// Stands in for the accounting program's COM server FibuNT (ProgID FibuNT.Mandant, CLSID
// 5C918D20-4120-101C-93C6-0000E8A00140): a mandant's login, its INI settings, vouchers, bookings,
// open items, personal accounts and accounts, kept in the plain file fibu.json in the mandant folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FibuNT
{
    [Guid("5C918D20-4120-101C-93C6-0000E8A00140")]
    [ProgId("FibuNT.Mandant")]
    public class Mandant : fibusdk.OMandant
    {
        public const string FileName = "fibu.json";
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
        private string _filePath;

        internal MandantData Data { get; private set; }

        public string Name => Data.Name;
        public DateTime DatumAnfang => Data.DatumAnfang;
        public string PfadVorjahr => Data.PfadVorjahr;

        /// <summary>
        /// 0 = logged in; 1 = no mandant data in the folder; 2 = wrong password; 3 = unknown login type.
        /// </summary>
        public short Login(short typ, object pfad, object passwort)
        {
            var filePath = Path.Combine(pfad as string ?? "", FileName);
            if (!File.Exists(filePath))
                return 1;

            var data = JsonSerializer.Deserialize<MandantData>(File.ReadAllText(filePath));
            if (!string.Equals(data.Passwort ?? "", passwort as string ?? "", StringComparison.OrdinalIgnoreCase))
                return 2;
            if (typ < 0 || typ > 3)
                return 3;

            _filePath = filePath;
            Data = data;
            return 0;
        }

        public short Logout()
        {
            Data = null;
            return 0;
        }

        public string IniLesen(short sektion, short key)
        {
            return Data.Ini.TryGetValue($"{sektion}/{key}", out var value) ? value : "";
        }

        public bool IniSchreiben(short sektion, short key, string text)
        {
            Data.Ini[$"{sektion}/{key}"] = text ?? "";
            Save();
            return true;
        }

        public object NeuBeleg() => new Beleg();
        public object NeuBuchung() => new Buchung { Owner = this };
        public object NeuOP() => new OpSet { Owner = this };
        public object NeuPK() => new PkSet { Owner = this };
        public object NeuKonto() => new Konto { Owner = this };

        internal void Save()
        {
            File.WriteAllText(_filePath, JsonSerializer.Serialize(Data, JsonOptions));
        }

        /// <summary>
        /// Moves a cursor over records in key order: wie 0 reads the first record at or after the
        /// preset key, wie 3 the next one (the first at or after the key right after SetIndex).
        /// Returns 0 while a record is read, 4 at the end.
        /// </summary>
        internal static short Read<T>(List<T> ordered, Func<T, bool> atOrAfterKey, short wie, ref int position, Action<T> copy)
        {
            position = wie == 3 && position >= 0 ? position + 1 : ordered.FindIndex(r => atOrAfterKey(r));
            if (position < 0 || position >= ordered.Count)
                return 4;

            copy(ordered[position]);
            return 0;
        }
    }

    /// <summary>
    /// The content of fibu.json. INI keys are "section/key", e.g. "600/11".
    /// </summary>
    public class MandantData
    {
        public string Name { get; set; }
        public string Passwort { get; set; }
        public DateTime DatumAnfang { get; set; }
        public string PfadVorjahr { get; set; }
        public Dictionary<string, string> Ini { get; set; } = new Dictionary<string, string>();
        public List<Beleg> Belege { get; set; } = new List<Beleg>();
        public List<OpSet> OffenePosten { get; set; } = new List<OpSet>();
        public Dictionary<int, string> Personenkonten { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// Account number → currency id; empty for the home currency.
        /// </summary>
        public Dictionary<string, string> Konten { get; set; } = new Dictionary<string, string>();
    }

    public class Beleg : fibusdk.Beleg
    {
        private Beleg _stored;

        public int BelegNr { get; set; }
        public string LastUserChanged { get; set; }
        public List<FibuNT.Buchung> Buchungen { get; set; } = new List<FibuNT.Buchung>();

        public short AnzBuchungen() => (short)Buchungen.Count;

        public object Buchung(short index) => Buchungen[index];

        /// <summary>
        /// The bookings read are those of the file, so a changed DocId is kept by Ersetzen.
        /// </summary>
        public short Lesen(int belegNr, object mandant)
        {
            _stored = ((Mandant)mandant).Data.Belege.FirstOrDefault(b => b.BelegNr == belegNr);
            BelegNr = belegNr;
            LastUserChanged = _stored?.LastUserChanged;
            Buchungen = _stored?.Buchungen ?? new List<FibuNT.Buchung>();
            return (short)(_stored == null ? 1 : 0);
        }

        public short Ersetzen(object mandant)
        {
            if (_stored == null)
                return 1;

            _stored.LastUserChanged = LastUserChanged;
            ((Mandant)mandant).Save();
            return 0;
        }
    }

    public class Buchung : fibusdk.Buchung
    {
        private short _index;
        private int _position = -1;

        [JsonIgnore] internal Mandant Owner { get; set; }

        public int BelegNr { get; set; }
        public decimal Betrag { get; set; }
        public decimal BetragFW { get; set; }
        public string LastUserChanged { get; set; }
        public string Code { get; set; }
        public DateTime Datum { get; set; }
        public bool IstHaben { get; set; }
        public bool IstErsteBOP { get; set; }
        public string KontoNr { get; set; }
        public string OpNr { get; set; }
        public int PkNr { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// 0 Fibu, 1 Debitoren, 2 Kreditoren, 3 others.
        /// </summary>
        public short Ursprung { get; set; }
        public string DocId { get; set; }

        /// <summary>
        /// Index 3 orders the bookings by OpNr from the preset OpNr on; every other index by voucher.
        /// </summary>
        public short SetIndex(short code)
        {
            _index = code;
            _position = -1;
            return 0;
        }

        public short LesenRel(short wie)
        {
            var key = OpNr ?? "";
            var all = Owner.Data.Belege.OrderBy(b => b.BelegNr).SelectMany(b => b.Buchungen.Select(x => { x.BelegNr = b.BelegNr; return x; }));
            var ordered = (_index == 3 ? all.OrderBy(b => b.OpNr ?? "", StringComparer.Ordinal) : all).ToList();
            return Mandant.Read(ordered, b => _index != 3 || string.CompareOrdinal(b.OpNr ?? "", key) >= 0, wie, ref _position, CopyFrom);
        }

        private void CopyFrom(Buchung b)
        {
            (BelegNr, Betrag, BetragFW, LastUserChanged, Code, Datum, IstHaben, IstErsteBOP) = (b.BelegNr, b.Betrag, b.BetragFW, b.LastUserChanged, b.Code, b.Datum, b.IstHaben, b.IstErsteBOP);
            (KontoNr, OpNr, PkNr, Text, Ursprung, DocId) = (b.KontoNr, b.OpNr, b.PkNr, b.Text, b.Ursprung, b.DocId);
        }
    }

    public class OpSet : fibusdk.OpSet
    {
        private int _position = -1;

        [JsonIgnore] internal Mandant Owner { get; set; }

        public decimal BetragFaktura { get; set; }
        public decimal BetragFakturaFW { get; set; }
        public DateTime Datum { get; set; }
        public string OpNr { get; set; }
        public int PkNr { get; set; }
        public short ZahlungslaufNr { get; set; }
        public decimal LzBetrag { get; set; }

        public short Lesen(string opNr)
        {
            var op = Owner.Data.OffenePosten.FirstOrDefault(o => o.OpNr == opNr);
            if (op == null)
                return 1;

            CopyFrom(op);
            return 0;
        }

        /// <summary>
        /// Index 0 orders the open items by payment run from the preset ZahlungslaufNr on.
        /// </summary>
        public short SetIndex(short code)
        {
            _position = -1;
            return 0;
        }

        public short LesenRel(short wie)
        {
            var key = ZahlungslaufNr;
            var ordered = Owner.Data.OffenePosten.OrderBy(o => o.ZahlungslaufNr).ThenBy(o => o.OpNr, StringComparer.Ordinal).ToList();
            return Mandant.Read(ordered, o => o.ZahlungslaufNr >= key, wie, ref _position, CopyFrom);
        }

        private void CopyFrom(OpSet o)
        {
            (BetragFaktura, BetragFakturaFW, Datum, OpNr, PkNr, ZahlungslaufNr, LzBetrag) = (o.BetragFaktura, o.BetragFakturaFW, o.Datum, o.OpNr, o.PkNr, o.ZahlungslaufNr, o.LzBetrag);
        }
    }

    public class PkSet : fibusdk.PkSet
    {
        internal Mandant Owner { get; set; }

        public string Bezeichnung { get; set; }

        public short Lesen(int pkNr)
        {
            Bezeichnung = Owner.Data.Personenkonten.TryGetValue(pkNr, out var name) ? name : null;
            return (short)(Bezeichnung == null ? 1 : 0);
        }
    }

    public class Konto : fibusdk.Konto
    {
        internal Mandant Owner { get; set; }

        public string FwID { get; set; }

        public short Lesen(string kontoNr)
        {
            FwID = Owner.Data.Konten.TryGetValue(kontoNr ?? "", out var fwId) ? fwId : null;
            return (short)(FwID == null ? 1 : 0);
        }
    }
}
