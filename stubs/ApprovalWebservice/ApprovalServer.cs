// Stand-in for the approval web service of the archiving program (the server behind
// 001 Webservice), which cannot be had here. It listens on 127.0.0.1 only, takes the client's
// multipart POST with the Api-Key header and answers {"code","content"} from its own in-memory
// state (ApprovalState). It records e-mails instead of sending them (run as a program, it writes them
// to its console) and never hands out a licence.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace ApprovalWebservice
{
    public class ApprovalServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private ApprovalServer(WebApplication app)
        {
            _app = app;
        }

        public ApprovalState State { get; } = new ApprovalState();

        /// <summary>Base address the client posts to, e.g. http://127.0.0.1:5080/.</summary>
        public string Address { get; private set; }

        /// <summary>Every command received, in order (the Command field of each request).</summary>
        public List<string> Commands { get; } = new List<string>();

        /// <summary>Starts listening on 127.0.0.1; port 0 takes a free port.</summary>
        public static async Task<ApprovalServer> StartAsync(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.ClearProviders();
            var server = new ApprovalServer(builder.Build());
            server._app.MapPost("/", server.HandleAsync);
            // The link in each recorded approval e-mail: the responsible user's answer.
            server._app.MapGet("/respond", (string token, string state, string comment) =>
                server.State.Respond(token, state, comment) ? "Ihre Antwort wurde gespeichert." : "Unbekannter Link.");
            await server._app.StartAsync();
            server.Address = server._app.Urls.First() + "/";
            server.State.Address = server.Address;
            return server;
        }

        private async Task HandleAsync(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var fields = form.Keys.ToDictionary(k => k, k => form[k].ToString());
            var command = fields.GetValueOrDefault("Command") ?? "";
            lock (Commands)
            {
                Commands.Add(command);
            }
            var (code, content) = State.Execute(context.Request.Headers["Api-Key"].ToString(), command, fields);
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonSerializer.Serialize(new { code = (int)code, content }));
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        /// <summary>
        /// Runs the stand-in: --port N (default 5080), --key K for each accepted Api-Key (a licence Id),
        /// --max-users N for the number of responsible users each key may save (0: module inactive).
        /// </summary>
        public static async Task Main(string[] args)
        {
            int port = 5080, maxUsers = 10;
            var keys = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--key") keys.Add(args[i + 1]);
                else if (args[i] == "--max-users") maxUsers = int.Parse(args[i + 1]);
            }
            await using var server = await StartAsync(port);
            foreach (var key in keys)
            {
                server.State.AddAccount(key, DateTime.MaxValue, maxUsers);
            }
            server.State.EmailRecorded = e => Console.WriteLine("E-Mail an " + e.To + ": " + e.Subject + Environment.NewLine + e.Body + Environment.NewLine);
            Console.WriteLine("Approval web service stand-in listening on " + server.Address);
            // Ctrl+C or SIGTERM stops the host, which ends this wait.
            await server._app.WaitForShutdownAsync();
        }
    }
}
