using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Accounting.Pelriro;
using Welbevik.Archivar.Sage50.Shared;
using Xunit;

namespace Archivar.Tests.Accounting
{
    public class AccountingPipeTests
    {
        [Fact]
        public async Task VoucherNumberAndFileSentByTheInteractorArriveAtTheInterop()
        {
            var mandantPath = Path.Combine(Path.GetTempPath(), "Pelriro", "Mandant " + Guid.NewGuid().ToString("N"));
            var voucher = new TaskCompletionSource<DocumentIdentifierEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            var file = new TaskCompletionSource<FilePathEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            var interop = new AccountingInterop();
            interop.DocumentIdentifierReceived += (s, e) => { if (e.MandantPath == mandantPath) voucher.TrySetResult(e); };
            interop.FilePathReceived += (s, e) => { if (e.MandantPath == mandantPath) file.TrySetResult(e); };

            var interactor = new ArchivarInteractor();
            await interactor.SendBeleg(mandantPath, 4711);
            Assert.Equal("4711", (await voucher.Task.WaitAsync(TimeSpan.FromSeconds(20))).DocumentIdentifier);

            // A path with ';' stays whole: only the first two separators split the message.
            await interactor.SendOpenPreApprovalFile(mandantPath, "/tmp/12;3_Archivar-Vorgenehmigung.pdf");
            Assert.Equal("/tmp/12;3_Archivar-Vorgenehmigung.pdf", (await file.Task.WaitAsync(TimeSpan.FromSeconds(20))).FilePath);
            interop.Close();
        }
    }
}
