// Stand-in: the vendor's web API that EBISAccessUtil calls, as an ASP.NET Core minimal API on
// loopback. Real state in memory (EbisState), catalogue from ebis.json. Not the real service.
// Usage: dotnet run --project stubs/EbisServer -- --urls http://127.0.0.1:5080
//        [--data path/to/ebis.json] [--printers path/to/printers.json]
// The app's base URL (NORDEREX_EBIS_URL) is then http://127.0.0.1:5080/application/.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.EbisServer
{
    public static class Program
    {
        /// <summary>
        /// Path of the API under the server; the app's base URL ends in "/application/".
        /// </summary>
        public const string ApiPath = "/application/api/v1";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server from command-line style arguments: --urls, --data, --printers.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            // Field names go out exactly as written ("offer_type", "isRegistered").
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

            var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "ebis.json");
            var printersFile = builder.Configuration["printers"] ?? DefaultPrintersFile();
            builder.Services.AddSingleton(new EbisState(Path.GetFullPath(dataFile), Path.GetFullPath(printersFile)));

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                if (string.IsNullOrWhiteSpace(context.Request.Headers["X-API-Key"]))
                {
                    await Error(401, "E001", "X-API-Key header is missing").ExecuteAsync(context);
                    return;
                }
                await next(context);
            });
            MapRoutes(app);
            return app;
        }

        private static void MapRoutes(WebApplication app)
        {
            app.MapGet(ApiPath + "/urls", (HttpRequest request) =>
            {
                var baseUrl = request.Scheme + "://" + request.Host + ApiPath;
                var urls = new Dictionary<string, string>
                {
                    ["GetUrlList"] = "/urls",
                    ["GetAppVersion"] = "/app-version",
                    ["RegisterApplicationId"] = "/applications",
                    ["SupportedDeviceList"] = "/models",
                    ["GetSku"] = "/models/{model}/skus",
                    ["GetPinCode"] = "/applications/{application_id}/pincode",
                    ["GetRegisteredDevices"] = "/applications/{application_id}/devices",
                    ["RegisterDevice"] = "/applications/{application_id}/devices",
                    ["DeleteDevice"] = "/applications/{application_id}/devices/{sn}",
                    ["RegisterNotificationId"] = "/applications/{application_id}/notification-id",
                    ["GetCoupons"] = "/applications/{application_id}/coupons",
                    ["GetOfferAgree"] = "/applications/{application_id}/offer-agreements",
                    ["RegisterOfferAgree"] = "/applications/{application_id}/offer-agreements",
                };
                return Results.Json(new { urls = urls.Select(u => new { name = u.Key, url = baseUrl + u.Value }) });
            });

            app.MapGet(ApiPath + "/app-version", (EbisState state) => Results.Json(state.AppVersion));

            app.MapPost(ApiPath + "/applications", async (HttpRequest request, EbisState state) =>
            {
                var body = await ReadJson(request);
                var id = Text(body, "id");
                if (string.IsNullOrEmpty(id))
                {
                    return Error(400, "E002", "id is missing");
                }
                if (!state.RegisterApp(id, Text(body, "country")))
                {
                    return Error(400, "E009", "application id is already registered");
                }
                return Results.Ok();
            });

            app.MapGet(ApiPath + "/models", (string country, EbisState state) =>
                string.IsNullOrEmpty(country) ? Error(400, "E002", "country is missing") : Results.Json(new { models = state.SupportedModels(country) }));

            app.MapGet(ApiPath + "/models/{model}/skus", (string model, string country, EbisState state) =>
            {
                if (string.IsNullOrEmpty(country))
                {
                    return Error(400, "E002", "country is missing");
                }
                var skus = state.Skus(model, country);
                return skus == null ? Error(404, "E004", "no SKU list for this model and country") : Results.Json(skus);
            });

            app.MapPost(ApiPath + "/applications/{appId}/pincode", (string appId, EbisState state) =>
                ForApp(state, appId, () => Results.Json(new { pin = state.NewPin(appId) })));

            app.MapGet(ApiPath + "/applications/{appId}/devices", (string appId, EbisState state) =>
                ForApp(state, appId, () => Results.Json(new { devices = state.RegisteredDevices(appId) })));

            app.MapPost(ApiPath + "/applications/{appId}/devices", async (string appId, HttpRequest request, EbisState state) =>
            {
                var sn = Text(await ReadJson(request), "sn");
                return ForApp(state, appId, () =>
                {
                    if (string.IsNullOrEmpty(sn))
                    {
                        return Error(400, "E002", "sn is missing");
                    }
                    switch (state.RegisterDevice(appId, sn))
                    {
                        case EbisState.RegisterResult.UnknownDevice:
                            return Error(404, "E004", "device is not known to the service");
                        case EbisState.RegisterResult.NoPin:
                            return Error(400, "E010", "no PIN was issued to this application id");
                        default:
                            return Results.Ok();
                    }
                });
            });

            app.MapDelete(ApiPath + "/applications/{appId}/devices/{sn}", (string appId, string sn, EbisState state) =>
                ForApp(state, appId, () => state.DeleteDevice(appId, sn) ? Results.Ok() : Error(404, "E004", "device is not registered to this application id")));

            app.MapPost(ApiPath + "/applications/{appId}/notification-id", async (string appId, HttpRequest request, EbisState state) =>
            {
                var token = Text(await ReadJson(request), "token");
                return ForApp(state, appId, () =>
                {
                    if (string.IsNullOrEmpty(token))
                    {
                        return Error(400, "E002", "token is missing");
                    }
                    state.SetPushToken(appId, token);
                    return Results.Ok();
                });
            });

            app.MapGet(ApiPath + "/applications/{appId}/coupons", (string appId, EbisState state) =>
                ForApp(state, appId, () => Results.Json(new { coupons = state.Coupons(appId) })));

            app.MapGet(ApiPath + "/applications/{appId}/offer-agreements", (string appId, EbisState state) =>
                ForApp(state, appId, () => Results.Json(new { agreements = state.Agreements(appId) })));

            app.MapPost(ApiPath + "/applications/{appId}/offer-agreements", async (string appId, HttpRequest request, EbisState state) =>
            {
                var list = (await ReadJson(request) as JsonObject)?["agreements"] as JsonArray;
                return ForApp(state, appId, () =>
                {
                    if (list == null)
                    {
                        return Error(400, "E002", "agreements are missing");
                    }
                    var agreements = new List<KeyValuePair<string, bool>>();
                    foreach (var item in list)
                    {
                        var type = Text(item, "offer_type");
                        if (string.IsNullOrEmpty(type) || !((item as JsonObject)?["agreed"] is JsonValue agreed && agreed.TryGetValue(out bool value)))
                        {
                            return Error(400, "E002", "agreements are malformed");
                        }
                        agreements.Add(new KeyValuePair<string, bool>(type, value));
                    }
                    state.SetAgreements(appId, agreements);
                    return Results.Ok();
                });
            });
        }

        private static IResult ForApp(EbisState state, string appId, Func<IResult> handler)
        {
            return state.IsKnownApp(appId) ? handler() : Error(404, "E003", "application id is not registered");
        }

        /// <summary>
        /// The error body EBISAccessUtil reads: {"code": "...", "message": "..."}.
        /// </summary>
        private static IResult Error(int status, string code, string message)
        {
            return Results.Json(new { code, message }, statusCode: status);
        }

        private static async Task<JsonNode> ReadJson(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Text(JsonNode node, string name)
        {
            return (node as JsonObject)?[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        /// <summary>
        /// The printer stand-in's data file beside this project: ../Printer/printers.json.
        /// </summary>
        private static string DefaultPrintersFile()
        {
            var projectDir = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "ProjectDir")?.Value ?? Directory.GetCurrentDirectory();
            return Path.Combine(projectDir, "..", "Printer", "printers.json");
        }
    }
}
