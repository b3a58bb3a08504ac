using FibuNT;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Accounting.Pelriro;
using System.Text.Json;
using Xunit;

namespace Archivar.Tests.Accounting
{
    /// <summary>
    /// AccountingInfo on a mandant folder of the accounting program's stand-in (stubs/FibuNT).
    /// </summary>
    public class AccountingInfoTests
    {
        private readonly AccountingInfo _accounting = new AccountingInfo();

        private static string CreateMandant(string password, Action<MandantData> fill = null)
        {
            // Each call gets its own folder under a fresh GUID, so tests never share a mandant
            // file.
            var path = Path.Combine(Path.GetTempPath(), "Pelriro", "Mandanten", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            var data = new MandantData { Name = "Muster AG", Passwort = password, DatumAnfang = new DateTime(2024, 1, 1) };
            // Key 600/11 is read back as EffectiveFilingPath and 600/13 as OldMandantId.
            data.Ini["600/11"] = Path.Combine(path, "Ablage");
            data.Ini["600/13"] = "OLD-7";
            // The flags map in order to Kreditors, Debitors and Fibu: "True|False|True" gives
            // creditors and ledger on, debtors off.
            data.Ini["600/17"] = "True|False|True";
            fill?.Invoke(data);
            File.WriteAllText(Path.Combine(path, Mandant.FileName), JsonSerializer.Serialize(data));
            return path;
        }

        private static MandantData ReadMandant(string path) =>
            JsonSerializer.Deserialize<MandantData>(File.ReadAllText(Path.Combine(path, Mandant.FileName)));

        /// <summary>
        /// A creditor invoice: voucher 120 with open item R-55 of "Lieferant GmbH" in EUR.
        /// </summary>
        private static void AddCreditorInvoice(MandantData data)
        {
            // Ursprung 2 on the first open-item booking is what the test expects to make voucher
            // 120 a creditor (Kreditors) invoice.
            data.Belege.Add(new Beleg { BelegNr = 120, Buchungen = {
                new Buchung { Ursprung = 2, OpNr = "R-55", IstErsteBOP = true, KontoNr = "2000", Code = "V1", Betrag = 107.5m } } });
            // The vendor comes from person account 31 of this open item, the invoice date from its
            // Datum and the currency from account 2000.
            data.OffenePosten.Add(new OpSet { OpNr = "R-55", PkNr = 31, BetragFaktura = 107.5m, BetragFakturaFW = 100m, Datum = new DateTime(2024, 3, 4) });
            data.Personenkonten[31] = "Lieferant GmbH";
            data.Konten["2000"] = "EUR";
        }

        [Fact]
        public void MandantSettingsSavedReadBackTheSameAndTheOldIdMoves()
        {
            var path = CreateMandant("geheim");

            var info = _accounting.GetMandantInfo(path, "geheim");
            Assert.Equal("Muster AG", info.Name);
            Assert.Equal(Path.Combine(path, "Ablage"), info.EffectiveFilingPath);
            Assert.Equal("OLD-7", info.OldMandantId);
            Assert.True(info.ApprovalSageAccountsInfo.Kreditors && !info.ApprovalSageAccountsInfo.Debitors && info.ApprovalSageAccountsInfo.Fibu);
            Assert.Equal(_accounting.GetIdFromMandantPath(path), info.Id);

            info.FilingPath = Path.Combine(path, "Neu");
            info.PrivateFilingPath = Path.Combine(path, "Privat");
            info.IsOcrOpeningActive = true;
            info.IsArchivingActive = true;
            info.IsMandantApprovalInactive = true;
            info.IsMandantPreApprovalActive = true;
            info.ApprovalSageAccountsInfo = new ApprovalPelriroAccountsInfo(false, true, false);
            _accounting.SaveMandantInfo(info);

            var read = _accounting.GetMandantInfo(path, "geheim");
            Assert.Equal(info.FilingPath, read.FilingPath);
            Assert.Equal(info.PrivateFilingPath, read.PrivateFilingPath);
            Assert.True(read.IsOcrOpeningActive && read.IsArchivingActive && read.IsMandantApprovalInactive && read.IsMandantPreApprovalActive);
            // IncludeCommentState is never set above, so it must read back false.
            Assert.False(read.IncludeCommentState);
            Assert.True(!read.ApprovalSageAccountsInfo.Kreditors && read.ApprovalSageAccountsInfo.Debitors && !read.ApprovalSageAccountsInfo.Fibu);

            // Clearing empties the old id but keeps its value under Ini key 600/99.
            _accounting.ClearSageMandantId(read);
            Assert.Equal("", _accounting.GetMandantInfo(path, "geheim").OldMandantId);
            Assert.Equal("OLD-7", ReadMandant(path).Ini["600/99"]);
        }

        [Fact]
        public void AFailedLoginIsReported()
        {
            var path = CreateMandant("geheim");

            // A wrong password throws a plain Exception. A folder without a mandant file throws
            // FileNotFoundException instead.
            var ex = Assert.Throws<Exception>(() => _accounting.GetMandantInfo(path, "falsch"));
            Assert.Contains("Login fehlgeschlagen", ex.Message);
            Assert.Throws<FileNotFoundException>(() => _accounting.GetMandantInfo(path + "-fehlt", "geheim"));
        }

        [Fact]
        public async Task LedgerInvoiceDataAndLinkOfAVoucher()
        {
            // An empty password must still log in.
            var path = CreateMandant("", AddCreditorInvoice);
            var info = _accounting.GetMandantInfo(path, "");

            var state = await _accounting.GetDocumentAccountStateAsync(info, "120", info.ApprovalSageAccountsInfo);
            Assert.Equal(PelriroBuchungType.Kreditors, state.Type);
            Assert.False(state.HasErrors);
            Assert.True(state.CheckAccountState(info.ApprovalSageAccountsInfo));

            var invoice = await _accounting.GetInvoiceDocumentInformationAsync(info, "120", state.Type);
            Assert.Equal(120, invoice.DocumentNr);
            Assert.Equal("R-55", invoice.InvoiceNr);
            Assert.Equal("Lieferant GmbH", invoice.Vendor);
            Assert.Equal(new DateTime(2024, 3, 4), invoice.InvoiceDate);
            Assert.Equal("EUR", invoice.Currency);
            Assert.Equal("V1", invoice.Code);

            // Stores the voucher number as DocId of its booking and records the current Windows
            // user as the last one to change it.
            _accounting.CheckAndSetDocIdIfNotExists(path, "", "120");
            var voucher = ReadMandant(path).Belege.Single();
            Assert.Equal("120", voucher.Buchungen.Single().DocId);
            Assert.Equal(Environment.UserName, voucher.LastUserChanged);
        }

        [Fact]
        public async Task AVoucherThatDoesNotExist()
        {
            var path = CreateMandant("", AddCreditorInvoice);
            var info = _accounting.GetMandantInfo(path, "");

            // No ledger holds it: no state, so that the archiving reports it as not found.
            Assert.Null(await _accounting.GetDocumentAccountStateAsync(info, "999", info.ApprovalSageAccountsInfo));
            Assert.Null(await _accounting.GetInvoiceDocumentInformationAsync(info, "999", PelriroBuchungType.Kreditors));
            // A number that doesn't parse gives a state with errors, not null.
            Assert.True((await _accounting.GetDocumentAccountStateAsync(info, "12a", info.ApprovalSageAccountsInfo)).HasErrors);

            // An unknown voucher leaves every DocId unset.
            _accounting.CheckAndSetDocIdIfNotExists(path, "", "999");
            Assert.Null(ReadMandant(path).Belege.Single().Buchungen.Single().DocId);
        }

        [Fact]
        public void IdsAndFilingPathsOfAReceipt()
        {
            // A trailing separator is ignored. A parent folder named Pelriro stays part of the id,
            // while any other parent is dropped.
            Assert.Equal("Pelriro" + Path.DirectorySeparatorChar + "ABC", _accounting.GetIdFromMandantPath(Path.Combine("srv", "daten", "Pelriro", "ABC") + Path.DirectorySeparatorChar));
            Assert.Equal("ABC", _accounting.GetIdFromMandantPath(Path.Combine("srv", "daten", "ABC")));

            var filing = Directory.CreateTempSubdirectory().FullName;
            var privat = Directory.CreateTempSubdirectory().FullName;
            Assert.False(PelriroFilingHelper.IsFileStored("120", filing, privat));
            Assert.Null(PelriroFilingHelper.GetEffectiveFilePath("120", filing, privat));

            // true selects the private folder, and the file is named after the voucher: "120"
            // gives 120.pdf.
            var destination = PelriroFilingHelper.GetEffectiveDestinationPath(true, "120", filing, privat);
            Assert.Equal(Path.Combine(privat, "120.pdf"), destination);
            File.WriteAllText(destination, "%PDF");
            Assert.True(PelriroFilingHelper.IsFileStored("120", filing, privat));
            Assert.True(PelriroFilingHelper.IsPrivateFile("120", privat));
            Assert.Equal(destination, PelriroFilingHelper.GetEffectiveFilePath("120", filing, privat));
            // Pre-approval files sit in the filing folder as <number>_Archivar-Vorgenehmigung.pdf,
            // here 77.
            Assert.Equal(Path.Combine(filing, "77_Archivar-Vorgenehmigung.pdf"), PelriroFilingHelper.GetEffectivePreApprovalFilePath(77, filing));
        }
    }
}
