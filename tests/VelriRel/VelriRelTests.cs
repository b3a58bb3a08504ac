/*
 * Exercises the helper library's standalone utilities for texts, contact data, numbers and dates.
 * It then checks the filing and invoicing handlers over a throwaway folder of one-character files,
 * testing only how names are matched and how documents are flagged.
 */
using velriRel.Common;
using velriRel.Entities;
using velriRel.Entities.Enums;
using velriRel.Filing;
using velriRel.Invoicing;
using Xunit;

namespace Archivar.Tests.VelriRel;

public class VelriRelTests
{
    [Fact]
    public void EnumDescriptionsComeFromTheEmbeddedResource()
    {
        // The same description also comes from the enum's TypeConverter, so anything that converts
        // the value to a string shows the same text.
        Assert.Equal("Abgeschlossen", DocumentState.Completed.GetLocalizableDescription());
        Assert.Equal("Verpasst", CallEntryType.Missed.GetLocalizableDescription());
        Assert.Equal("Abgeschlossen", System.ComponentModel.TypeDescriptor.GetConverter(typeof(DocumentState)).ConvertToString(DocumentState.Completed));
    }

    [Fact]
    public void SalutationFollowsTitle()
    {
        Assert.Equal("Herr", TitleToSalutationConverter.Convert(Title.Herr));
        Assert.Equal("Frau", TitleToSalutationConverter.Convert(Title.Frau));
        Assert.Equal("Familie", TitleToSalutationConverter.Convert(Title.Familie));
        // An undefined title value gives an empty salutation rather than an exception.
        Assert.Equal("", TitleToSalutationConverter.Convert((Title)0));
    }

    [Fact]
    public void ContactChannelsAreValidatedByKind()
    {
        Assert.True(ContactChannelValidationProcessor.Validate(ContactChannelType.BillingEmail, "rechnung@example.ch"));
        Assert.False(ContactChannelValidationProcessor.Validate(ContactChannelType.EmailWork, "079 123 45 67"));
        // Web channels accept any text, while email and phone kinds are checked for form. A phone
        // number with too few digits fails.
        Assert.True(ContactChannelValidationProcessor.Validate(ContactChannelType.Web, "anything"));
        Assert.True(ContactChannelValidationProcessor.Validate(ContactChannelType.MobileWork, "+41 79 123 45 67"));
        Assert.False(ContactChannelValidationProcessor.Validate(ContactChannelType.PhoneWork, "079 123"));
    }

    [Fact]
    public void PhoneNumbersAreFormatted()
    {
        Assert.Equal("079 123 45 67", PhoneNumberFormater.Format("0791234567"));
        Assert.Equal("+41 79 123 45 67", PhoneNumberFormater.Format("+41791234567"));
        // Two numbers separated by a slash are expected to be joined with all spaces removed, not
        // formatted.
        Assert.Equal("+41791234567+41791234568", PhoneNumberFormater.Format("+41 79 123 45 67 / +41 79 123 45 68"));
    }

    [Fact]
    public void QrBillReferenceCarriesCheckDigit()
    {
        // The number is padded to 26 digits and a check digit is appended, giving 27 digits. For 1
        // the check digit is 1, and for 123456 it is 5.
        Assert.Equal("000000000000000000000000011", QrRechnungHelper.GetReference(1));
        Assert.EndsWith("1234565", QrRechnungHelper.GetReference(123456));
        Assert.Null(QrRechnungHelper.GetReference(null));
    }

    [Fact]
    public void IsoWeekGivesMonday()
    {
        Assert.Equal(new DateTime(2021, 1, 4), CalendarHelper.FirstDateOfWeekISO8601(2021, 1));
        // A year outside the supported range gives null instead of a date.
        Assert.Null(CalendarHelper.FirstDateOfWeekISO8601(1899, 1));
    }

    [Fact]
    public void RoundsToFiveRappen()
    {
        // RoundStrict lifts the midpoint 1.025 to 1.05, Round takes 1.024 down to 1.00, and 100
        // plus 8.1 % VAT gives 108.10. All results fall on 0.05 steps.
        Assert.Equal(1.05m, MathHelper.RoundStrict(1.025m));
        Assert.Equal(1.00m, MathHelper.Round(1.024m));
        Assert.Equal(108.10m, MathHelper.GetAmountInclVat(100m, 0.081m));
    }

    [Fact]
    public void SingleOrDefaultThrowsOnSecondMatchAndNullPredicate()
    {
        // Unlike Enumerable.SingleOrDefault, this overload takes the exception message. Two
        // matches for 2 throw with exactly that text, and a null predicate throws
        // ArgumentNullException.
        var ex = Assert.Throws<InvalidOperationException>(() => new[] { 1, 2, 2 }.SingleOrDefault(x => x == 2, "twice"));
        Assert.Equal("twice", ex.Message);
        Assert.Throws<ArgumentNullException>(() => new[] { 1 }.SingleOrDefault(null, "msg"));
    }

    [Fact]
    public void FilingSearchMarksExactMatches()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        foreach (var name in new[] { "RE-42-7.pdf", "RE-42-70.pdf", "other.pdf" })
            File.WriteAllText(Path.Combine(root, "sub", name), "x");

        // The search term RE-42-7 also matches RE-42-70.pdf, but only the file whose name without
        // extension equals the term counts as exact. other.pdf is not returned at all.
        var items = new EventFilingSearchHandler(root, "sub").GetItems("RE-42-7").ToList();

        Assert.Equal(2, items.Count);
        Assert.True(items.Single(i => i.FileName == "RE-42-7.pdf").IsExactMatch);
        Assert.False(items.Single(i => i.FileName == "RE-42-70.pdf").IsExactMatch);
        // A missing subfolder gives an empty result rather than an exception.
        Assert.Empty(new EventFilingSearchHandler(root, "missing").GetItems("RE"));
    }

    /// <summary>
    /// Returns one catalog document, so the handler's output is expected to hold exactly one of
    /// them.
    /// </summary>
    private class Catalog : ICatalogDocumentsSource
    {
        public Task<IEnumerable<InvoicingCatalogDocument>> GetAsync() =>
            Task.FromResult<IEnumerable<InvoicingCatalogDocument>>(new[] { new InvoicingCatalogDocument(1) });
    }

    [Fact]
    public async Task InvoicingStrategiesFlagDocuments()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        foreach (var name in new[] { "RE-42-7.pdf", "RE-42-7.docx", "RE-42-7b.pdf" })
            File.WriteAllText(Path.Combine(root, "sub", name), "x");
        // filed.pdf is never written, and the filed document built from this path is expected to
        // be invalid.
        string filed = Path.Combine(root, "filed.pdf");

        // The values 42 and 7 match the RE-42-7 file names. The exact PDF is expected to be
        // storable, the Word file revisable and the b variant not valuable.
        var docs = (await new DocumentsHandler(42, root, "sub", DebtorInvoiceType.Schlussrechnung, 7, filed).GetDocumentsAsync(new Catalog())).ToList();

        var work = docs.OfType<InvoicingWorkDocument>().ToDictionary(d => d.Name);
        Assert.True(work["RE-42-7.pdf"].IsStorable);
        Assert.True(work["RE-42-7.docx"].IsRevisable);
        Assert.False(work["RE-42-7b.pdf"].IsValuable);
        Assert.True(docs.OfType<InvoicingCatalogDocument>().Single().IsRevisable);
        Assert.False(docs.OfType<InvoicingFiledDocument>().Single().IsValid);
    }
}
