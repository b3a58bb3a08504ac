namespace Welbevik.Archivar.Sage50.Shared
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public class ServerPipe
    {
        private readonly string _pipeNameIn;
        private readonly string _pipeNameOut;

        public ServerPipe(string pipeNameIn, string pipeNameOut)
        {
            _pipeNameIn = pipeNameIn ?? throw new ArgumentNullException();
            _pipeNameOut = pipeNameOut ?? throw new ArgumentNullException();
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Reads lines until the writer disconnects, then reconnects by calling itself again, so
        /// the returned task never completes normally.
        /// </summary>
        public async Task Wait()
        {
            using (var pipeClient = new NamedPipeClientStream(".", _pipeNameIn, PipeDirection.In))
            {
                await Task.Run(() => { pipeClient.Connect(); });
                using (var streamReader = new StreamReader(pipeClient))
                {
                    string line;
                    while ((line = ReadLineOrEnd(streamReader)) != null)
                    {
                        if (line != null)
                        {
                            // Handlers run on the reading thread.
                            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(line.TrimEnd('\0')));
                        }
                    }
                }
            }

            await Wait();
        }

        /// <summary>
        /// On Linux a client that connects just as the last server instance closes is reset; like a broken pipe on
        /// Windows, that ends this connection, and Wait connects again.
        /// </summary>
        private static string ReadLineOrEnd(StreamReader reader)
        {
            try
            {
                return reader.ReadLine();
            }
            catch (IOException) when (!OperatingSystem.IsWindows())
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a fresh server instance per message and waits for the companion process to
        /// connect.
        /// </summary>
        public async Task Send(string message)
        {
            // After 3 seconds without a connecting client the wait is cancelled and the message is
            // dropped.
            using (var cts = new CancellationTokenSource(3000))
            {
                try
                {
                    // At most five server instances with this name may exist at once. Message mode
                    // exists on Windows only; elsewhere the pipe runs in byte mode.
                    using (var namedPipeServer =
                           new NamedPipeServerStream(_pipeNameOut, PipeDirection.Out, 5, OperatingSystem.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await namedPipeServer.WaitForConnectionAsync(cts.Token);

                        var utf8Bytes = Encoding.UTF8.GetBytes(message);
                        // The message is sent as UTF-8 with no newline or terminator.
                        namedPipeServer.Write(utf8Bytes, 0, utf8Bytes.Length);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
