// Stand-in for the PelnoTra web portal: the PHP scripts that the app's SessionManager calls
// (getUser.php, getCheckPageEntities.php, putServiceLog.php ...). It answers them on loopback
// only, from the data of seed.json (loaded at start and kept in memory), and computes every reply
// from that data and the request.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Net;
using Microsoft.AspNetCore.StaticFiles;

namespace PelnoTra.Server
{
    public static class PortalServer
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the portal without starting it. With "--urls http://127.0.0.1:0" Kestrel picks a
        /// free port; after StartAsync, app.Urls holds the bound address.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            foreach (string url in builder.Configuration["urls"].Split(';'))
            {
                string host = new Uri(url.Replace("*", "0.0.0.0").Replace("+", "0.0.0.0")).Host;
                if (host != "localhost" && !(IPAddress.TryParse(host.Trim('[', ']'), out IPAddress ip) && IPAddress.IsLoopback(ip)))
                {
                    throw new ArgumentException("The portal stand-in listens on loopback only: " + url);
                }
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(new Portal(Path.Combine(AppContext.BaseDirectory, "seed.json")));

            WebApplication app = builder.Build();
            Portal portal = app.Services.GetRequiredService<Portal>();
            app.MapGet("/files/{id:long}/{name}", (long id, string name) =>
            {
                byte[] data = portal.FileBytes(id);
                if (data == null) { return Results.NotFound(); }
                if (!new FileExtensionContentTypeProvider().TryGetContentType(name, out string type)) { type = "application/octet-stream"; }
                return Results.File(data, type);
            });
            app.MapMethods("/{script}", new[] { "GET", "POST" }, portal.Handle);
            return app;
        }
    }
}
