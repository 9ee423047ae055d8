// Stand-in: starts the vendor-API stand-in (Program.Build) inside the calling process, for tests.
// Not the real service.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Stubs.EbisServer
{
    /// <summary>
    /// A running server; Dispose stops it. Each host has its own state.
    /// </summary>
    public sealed class EbisServerHost : IDisposable
    {
        private readonly WebApplication mApp;

        private EbisServerHost(WebApplication app)
        {
            mApp = app;
            State = app.Services.GetRequiredService<EbisState>();
            Address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        /// <summary>
        /// Where the server listens, e.g. "http://127.0.0.1:5080" (the real port when started on 0).
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// The app's base URL for NORDEREX_EBIS_URL, e.g. "http://127.0.0.1:5080/application/".
        /// </summary>
        public string BaseUrl
        {
            get { return Address + "/application/"; }
        }

        public EbisState State { get; }

        /// <summary>
        /// Starts on url (port 0 picks a free one). Null files mean the defaults: ebis.json in the
        /// output folder and the printer stand-in's ../Printer/printers.json.
        /// </summary>
        public static EbisServerHost Start(string url = "http://127.0.0.1:0", string dataFile = null, string printersFile = null)
        {
            var args = new List<string> { "--urls", url };
            if (dataFile != null)
            {
                args.AddRange(new[] { "--data", dataFile });
            }
            if (printersFile != null)
            {
                args.AddRange(new[] { "--printers", printersFile });
            }
            var app = Program.Build(args.ToArray());
            app.StartAsync().GetAwaiter().GetResult();
            return new EbisServerHost(app);
        }

        public void Dispose()
        {
            mApp.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)mApp).Dispose();
        }
    }
}
