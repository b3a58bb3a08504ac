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
            Assert.Equal("4711", (await Receive(voucher, () => interactor.SendBeleg(mandantPath, 4711))).DocumentIdentifier);

            // A path with ';' stays whole: only the first two separators split the message.
            var filePath = "/tmp/12;3_Archivar-Vorgenehmigung.pdf";
            Assert.Equal(filePath, (await Receive(file, () => interactor.SendOpenPreApprovalFile(mandantPath, filePath))).FilePath);
            interop.Close();
        }

        [Fact]
        public async Task SendingWithNoListenerGivesUpAfterItsTimeout()
        {
            var pipe = new ServerPipe(string.Empty, "archivar-test-" + Guid.NewGuid().ToString("N"));

            await pipe.Send("SetBeleg;M;1").WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// The pipe is per user: a listener of another test run of this user may take a message, so
        /// it is sent again until this one has it.
        /// </summary>
        private static async Task<T> Receive<T>(TaskCompletionSource<T> received, Func<Task> send)
        {
            for (var i = 0; i < 10 && !received.Task.IsCompleted; i++)
            {
                await send().WaitAsync(TimeSpan.FromSeconds(10));
                await Task.WhenAny(received.Task, Task.Delay(1000));
            }

            return await received.Task.WaitAsync(TimeSpan.FromSeconds(1));
        }
    }
}
