// Stand-in for the cloud relay server (a host): runs the relay hub at /relay on 127.0.0.1 only.
using System.Net;

namespace RelayServer;

public static class RelayHost
{
    /// <summary>Builds the relay on 127.0.0.1 at the given port (0 picks a free one).</summary>
    public static WebApplication Build(int port)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<RelayState>();
        var app = builder.Build();
        app.MapHub<RelayHub>("/relay");
        return app;
    }

    /// <summary>Usage: RelayServer [port], default 5080.</summary>
    public static Task Main(string[] args) => Build(args.Length > 0 ? int.Parse(args[0]) : 5080).RunAsync();
}
