/*
 * Stand-in for the Belbeza REST server and the coring line, on loopback, working from the users and
 * bales in its Data folder. Run: dotnet run --project stubs/Server [-- http://127.0.0.1:5080/].
 * Tests start it in-process with ServerStub.Start(url) and end it with ServerStub.Stop(app).
 * Except login, every request needs a token handed out by login (query AuthToken); other answers
 * are { status: "OK" | "error", message, list }.
 */
using System.Text.Json.Nodes;

namespace Belbeza.Server
{
    public static class ServerStub
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";

        public static void Main(string[] args)
        {
            WebApplication app = Start(args.Length > 0 ? args[0] : DefaultUrl);
            Console.WriteLine("Belbeza server stand-in listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        /// <summary>
        /// Starts the server on url (e.g. "http://127.0.0.1:5080/") with the data files of dataFolder
        /// (default: Data beside this assembly) and returns once it listens.
        /// </summary>
        public static WebApplication Start(string url, string dataFolder = null)
        {
            var store = new ServerStore(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            WebApplication app = builder.Build();

            app.Use(async (context, next) =>
            {
                if (!context.Request.Path.StartsWithSegments("/api/belbeza/GetUserInfo")
                    && !store.isToken(context.Request.Query["AuthToken"]))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsJsonAsync(answer(null, "Not logged in: please log in again", "error"));
                    return;
                }
                await next();
            });

            app.MapGet("/api/belbeza/GetUserInfo", (string username, string password) => store.login(username, password));

            app.MapGet("/api/Login/GetLoginGridListAJS", () =>
            {
                JsonArray list = store.userList();
                return new JsonObject { ["totalCount"] = list.Count, ["success"] = true, ["results"] = list };
            });

            app.MapGet("/api/belbeza/GetEGData", (string eBaleID) =>
                answer(store.findBales("bd_ebid", (eBaleID ?? "").Split(','))));
            app.MapGet("/api/belbeza/GetBaleDataByRefNo", (string lh_refno) =>
                answer(store.findBales("lh_refno", new[] { lh_refno })));
            app.MapGet("/api/belbeza/GetBaleDataByPurchaseAccount", (string lh_pcode) =>
                answer(store.findBales("lh_pcode", new[] { lh_pcode })));

            app.MapPost("/api/coreline/SendTags", (List<LineTag> tags) => answer(store.sendToLine(tags)));
            app.MapPost("/api/coreline/GetTagStatus", (List<LineTag> tags) => answer(store.lineStatus(tags)));
            app.MapPost("/api/coreline/Clear", () =>
            {
                store.clearLine();
                return answer(new JsonArray());
            });

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static void Stop(WebApplication app)
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        private static JsonObject answer(JsonArray list, string message = "", string status = "OK")
        {
            return new JsonObject { ["status"] = status, ["message"] = message, ["list"] = list };
        }
    }
}
