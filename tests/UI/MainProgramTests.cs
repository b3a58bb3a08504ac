using Archivar.Tests.Pdf;
using Welbevik.Archivar;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Pdf.Syncfusion;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;
using Xunit;

namespace Archivar.Tests.UI;

public class MainProgramTests
{
    private readonly SyncfusionPdfHandler _pdfHandler = new SyncfusionPdfHandler(new ExceptionUtility("test"));

    [Fact]
    public async Task OpenWithCopyWorksOnTheTempWorkFile()
    {
        using var pdfs = new PdfFiles();
        var original = pdfs.Make("Beleg.pdf", 2);
        var service = new DocumentPreparingService(_pdfHandler);

        var opened = await service.PrepareAsync(new[] { original }, true);

        Assert.Equal(Path.Combine(TempFileHelper.GetDirectory(), "TempWorkFile.pdf"), opened);
        Assert.Equal(2, _pdfHandler.PagesCount(opened));
        Assert.False(service.IsPreApprovalFile);
        Assert.Equal(original, await service.PrepareAsync(new[] { original }, false));
    }

    [Fact]
    public async Task SeveralFilesAreJoinedAndAPreApprovalFileOpensAsItIs()
    {
        using var pdfs = new PdfFiles();
        var service = new DocumentPreparingService(_pdfHandler);

        var joined = await service.PrepareAsync(new[] { pdfs.Make("a.pdf", 1), pdfs.Make("b.pdf", 2) }, false);
        Assert.Equal(3, _pdfHandler.PagesCount(joined));

        var preApproval = pdfs.Make("57_Archivar-Vorgenehmigung.pdf", 1);
        Assert.Equal(preApproval, await service.PrepareAsync(new[] { preApproval }, true));
        Assert.True(service.IsPreApprovalFile);
        Assert.Equal("", await service.PrepareAsync(new string[0], true));
    }

    private class RecordingOcrDialog : IOcrProgressDialog
    {
        public List<string> Calls { get; } = new();
        public void ProcessOcr(string mandantPath) => Calls.Add(mandantPath);
    }

    [Fact]
    public void BatchOcrStartsForTheChosenPresetsMandant()
    {
        var dialog = new RecordingOcrDialog();
        var viewModel = new SectionOCRViewModel(dialog);

        Mediator.NotifyColleagues(MediatorToken.PresetSelectionChanged(), new MandantPreset { MandantPath = "/mandanten/M1" });
        viewModel.OcrCommand.Execute(null);

        Assert.Equal(new[] { "/mandanten/M1" }, dialog.Calls);
    }
}
