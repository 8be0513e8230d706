// Stand-in for the MimeTro backend: builds the server, its routes under api/ and content/, and its seed data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace MimeTro.Server
{
    public static class ServerApp
    {
        // Builds the server (pass "--urls http://127.0.0.1:PORT" in args); the caller runs or starts it.
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new Store();
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            LoadSeed(store);

            app.MapGet("/content/{**path}", (string path) =>
                store.Files.TryGetValue(path ?? "", out var data) ? Results.File(data, "image/jpeg") : Results.NotFound());

            var gate = new SemaphoreSlim(1, 1);
            var open = app.MapGroup("/api").AddEndpointFilter((c, next) => Run(store, gate, c, next, false));
            var api = app.MapGroup("/api").AddEndpointFilter((c, next) => Run(store, gate, c, next, true));
            SecurityEndpoints.Map(open, api, store);
            MemberEndpoints.Map(api, store);
            MessageEndpoints.Map(api, store);
            FridgeEndpoints.Map(api, store);
            EventEndpoints.Map(api, store);
            HousingEndpoints.Map(api, store);
            SettingsEndpoints.Map(api, store);
            return app;
        }

        // Starts the server in-process on the given address ("http://127.0.0.1:0" picks a free port; read app.Urls).
        public static async Task<WebApplication> StartAsync(string url)
        {
            var app = Build(new[] { "--urls", url });
            await app.StartAsync();
            return app;
        }

        // One request at a time; the Token header names the user; failures become {"exception":true,"message":…}.
        static async ValueTask<object> Run(Store store, SemaphoreSlim gate, EndpointFilterInvocationContext c, EndpointFilterDelegate next, bool auth)
        {
            await gate.WaitAsync();
            try
            {
                if (auth)
                {
                    var token = c.HttpContext.Request.Headers["Token"].ToString();
                    if (string.IsNullOrEmpty(token) || !store.Tokens.TryGetValue(token, out var userId))
                        return Error("You are not logged in.", 401);
                    c.HttpContext.Items["me"] = store.User(userId);
                }
                return await next(c);
            }
            catch (Fail f)
            {
                return Error(f.Message, f.Code);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException)
            {
                return Error(e.Message, 400);
            }
            finally
            {
                gate.Release();
            }
        }

        public static IResult Error(string message, int code) =>
            Results.Json(new JsonObject { ["exception"] = true, ["message"] = message }, statusCode: code);

        public static UserRec Me(HttpContext c) => (UserRec)c.Items["me"];

        // --- reading requests ---

        public static async Task<JsonObject> Body(HttpContext c)
        {
            var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
                return new JsonObject();
            return JsonNode.Parse(text) as JsonObject ?? throw new Fail("A JSON object was expected.");
        }

        public static async Task<(List<Pic> Picture, string Text)> Upload(HttpContext c, Store store)
        {
            if (!c.Request.HasFormContentType)
                throw new Fail("A multipart form with a picture was expected.");
            var form = await c.Request.ReadFormAsync();
            var file = form.Files["picture"] ?? form.Files.FirstOrDefault();
            if (file == null)
                throw new Fail("No picture was sent.");
            using (var ms = new MemoryStream())
            {
                await file.CopyToAsync(ms);
                string text = form["text"];
                return (store.SavePicture(ms.ToArray()), string.IsNullOrWhiteSpace(text) ? null : text);
            }
        }

        public static bool Has(this JsonObject b, string key) => b.ContainsKey(key);

        public static string Str(this JsonObject b, string key)
        {
            var n = b[key];
            if (n == null || n is not JsonValue v)
                return null;
            return v.TryGetValue<string>(out var s) ? s : v.ToJsonString();
        }

        public static int? Int(this JsonObject b, string key) => IdOf(b[key]);

        // An id sent as a number, a numeric string or an object {id: …}.
        public static int? IdOf(JsonNode n)
        {
            if (n is JsonObject o)
                return IdOf(o["id"]);
            if (n is JsonValue v)
            {
                if (v.TryGetValue<int>(out var i))
                    return i;
                if (v.TryGetValue<string>(out var s) && int.TryParse(s, out i))
                    return i;
            }
            return null;
        }

        public static List<int> Ids(JsonNode n) =>
            n is JsonArray a ? a.Select(IdOf).Where(i => i.HasValue).Select(i => i.Value).Distinct().ToList() : new List<int>();

        // --- seed data ---

        // Reads seed.json; every "image"/"icon" given as a file name becomes a Picture array of a generated JPEG.
        static void LoadSeed(Store store)
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(ServerApp).Assembly.Location), "seed.json");
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            store.Seed = JsonNode.Parse(File.ReadAllText(path), null, options).AsObject();
            int count = 0;
            void Walk(JsonNode node)
            {
                if (node is JsonArray a)
                    foreach (var x in a)
                        Walk(x);
                if (node is not JsonObject o)
                    return;
                foreach (var key in o.Select(p => p.Key).ToList())
                {
                    if ((key == "image" || key == "icon") && o[key] is JsonValue v && v.TryGetValue<string>(out var uri))
                        o[key] = Store.Pics(new[] { Generate(store, uri, count++) });
                    else
                        Walk(o[key]);
                }
            }
            Walk(store.Seed);
        }

        static readonly Rgb24[] Palette = { new Rgb24(233, 84, 32), new Rgb24(76, 175, 80), new Rgb24(229, 57, 53), new Rgb24(30, 136, 229), new Rgb24(255, 193, 7) };

        static Pic Generate(Store store, string uri, int index)
        {
            using (var image = new Image<Rgb24>(256, 256, Palette[index % Palette.Length]))
            using (var ms = new MemoryStream())
            {
                image.SaveAsJpeg(ms);
                return store.PutFile(uri, ms.ToArray(), 256, 256);
            }
        }
    }
}
