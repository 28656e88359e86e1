// Stand-in of the app's web API: one JSON document in memory, GET walks it, POST routes change it.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

public class Api
{
    // Subtrees whose lists hold students (delete_student removes the student from all of them).
    static readonly string[] StudentLists = { "students", "activities/track", "scratch/tracking", "scratch/results" };

    readonly JsonNode _doc;
    readonly SemaphoreSlim _gate = new(1, 1);
    readonly Dictionary<int, (string Name, byte[] Bytes)> _files = new();

    Api(string json) => _doc = JsonNode.Parse(json);

    public static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--data");
        string file = i >= 0 && i + 1 < args.Length ? args[i + 1] : Path.Combine(AppContext.BaseDirectory, "data.json");
        var app = Build(args, File.ReadAllText(file));
        app.Start();
        Console.WriteLine("Web API stand-in on " + string.Join(", ", app.Urls) + " with " + file);
        app.WaitForShutdown();
    }

    // Starts the server on url (port 0 picks a free one: read app.Urls) with the data of a JSON file.
    public static WebApplication Start(string url, string dataFile) => StartJson(url, File.ReadAllText(dataFile));

    // Same, with the JSON text of the data itself.
    public static WebApplication StartJson(string url, string json)
    {
        var app = Build(new[] { "--urls", url }, json);
        app.Start();
        return app;
    }

    static WebApplication Build(string[] args, string json)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 64_000_000);
        var app = builder.Build();
        new Api(json).Map(app);
        return app;
    }

    void Map(WebApplication app)
    {
        app.Use(async (ctx, next) =>
        {
            string path = ctx.Request.Path.Value ?? "";
            bool open = path == "/login" || path.StartsWith("/media/") || path.StartsWith("/files/");
            await _gate.WaitAsync();
            try
            {
                if (!open && User(ctx) == null)
                {
                    ctx.Response.StatusCode = 401;
                    await ctx.Response.WriteAsJsonAsync(new { state = "error", result = "invalid token" });
                    return;
                }
                await next();
            }
            finally { _gate.Release(); }
        });

        app.MapPost("/login", Login);
        app.MapMethods("/token/check", new[] { "GET", "POST" }, () => Json(new JsonObject { ["valid"] = true, ["version"] = _doc["version"]?.DeepClone() }));

        foreach (var (op, value) in new[] { ("activate", 1), ("deactivate", 0) })
        {
            app.MapPost($"/activities/{op}/{{id}}", (string id) =>
                Done((At("activities") as JsonObject ?? new JsonObject()).Where(p => p.Key != "track").Sum(p => Each(p.Value, id, o => o["state"] = value))));
            app.MapPost($"/scratch/{op}/{{id}}", (string id) => Done(Each(_doc["students"], id, o => o["is_scratch"] = value)));
            app.MapPost($"/scratch/{op}_results", () =>
            {
                Each(At("scratch/results/results"), null, o => o["statu"] = value);
                return Done(1);
            });
        }

        app.MapPost("/delete_student/{id}", (string id) => Done(StudentLists.Sum(root => Remove(At(root), id))));
        app.MapPost("/scratch/done", async (HttpRequest req) =>
            Done(Each(At("scratch/videos"), await BodyId(req), o => o["isDone"] = 1)));
        app.MapPost("/scratch/delete", async (HttpRequest req) =>
        {
            string id = await BodyId(req);
            var file = At("scratch/file") as JsonObject;
            if (id == null || id == "0" || file?["id"]?.ToString() != id) return Done(0);
            _files.Remove(int.Parse(id));
            file["id"] = 0;
            file["url"] = "";
            file.Remove("name");
            return Done(1);
        });
        app.MapPost("/scratch/upload", Upload);

        // An unknown short code is answered without a video, which the QR readers read as an invalid code.
        app.MapGet("/verify_qr_video/{code}", (string code) => Json(At("verify_qr_video/" + code) ?? new JsonObject()));
        app.MapGet("/media/{name}", (string name) =>
            _doc["media"]?[name] is JsonValue v ? Results.Text(v.ToString(), "text/plain") : Results.NotFound());
        app.MapGet("/files/{id:int}/{name}", (int id) =>
            _files.TryGetValue(id, out var f) ? Results.File(f.Bytes, "application/octet-stream", f.Name) : Results.NotFound());
        app.MapGet("/{**path}", (string path) =>
        {
            var node = At(path ?? "");
            if (node is JsonObject o && o.ContainsKey("_")) node = o["_"];
            return node == null ? Results.NotFound() : Json(node);
        });
    }

    static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(Plain), "application/json");

    static IResult Done(int changed) => changed > 0
        ? Json(new JsonObject { ["state"] = "success" })
        : Results.Json(new { state = "error", result = "not found" }, statusCode: 404);

    JsonObject User(HttpContext ctx)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ")) return null;
        string token = auth[7..].Trim();
        return Users().FirstOrDefault(u => token != "" && u["token"]?.ToString() == token);
    }

    IEnumerable<JsonObject> Users() => (_doc["users"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

    async Task<IResult> Login(HttpRequest req)
    {
        JsonObject body = await Body(req);
        if (body == null) return Results.Json(new { token = "error" }, statusCode: 400);
        string email = body["email"]?.ToString(), password = body["password"]?.ToString();
        var user = Users().FirstOrDefault(u => u["email"]?.ToString() == email && u["password"]?.ToString() == password);
        if (user == null) return Json(new JsonObject { ["token"] = "invalid" });
        if (string.IsNullOrEmpty(user["token"]?.ToString())) user["token"] = Guid.NewGuid().ToString("N");
        return Json(new JsonObject { ["token"] = user["token"].ToString(), ["grade"] = user["grade"]?.ToString(), ["name"] = user["name"]?.ToString() });
    }

    async Task<IResult> Upload(HttpRequest req)
    {
        var file = req.HasFormContentType ? (await req.ReadFormAsync()).Files["projects"] : null;
        if (file == null) return Results.Json(new { state = "error", result = "Aucun fichier reçu." }, statusCode: 400);
        using var mem = new MemoryStream();
        await file.CopyToAsync(mem);
        var entry = At("scratch/file") as JsonObject;
        if (entry == null) (_doc["scratch"] ??= new JsonObject())["file"] = entry = new JsonObject();
        int.TryParse(entry["id"]?.ToString(), out int old);
        _files.Remove(old);
        int id = Math.Max(_files.Keys.DefaultIfEmpty(0).Max(), old) + 1;
        string name = Path.GetFileName(file.FileName);
        _files[id] = (name, mem.ToArray());
        entry["id"] = id;
        entry["name"] = name;
        entry["url"] = $"/files/{id}/{Uri.EscapeDataString(name)}";
        return Json(new JsonObject { ["state"] = "success", ["id"] = id });
    }

    // The request body as a JSON object: a JSON body, or the fields of a form.
    static async Task<JsonObject> Body(HttpRequest req)
    {
        if (req.HasFormContentType)
        {
            var form = await req.ReadFormAsync();
            var obj = new JsonObject();
            foreach (var f in form) obj[f.Key] = f.Value.ToString();
            return obj;
        }
        try { return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) as JsonObject; }
        catch (JsonException) { return null; }
    }

    static async Task<string> BodyId(HttpRequest req) => (await Body(req))?["id"]?.ToString();

    // Walks a slash path through the document: object keys, or indexes of arrays. Null if absent.
    JsonNode At(string path)
    {
        JsonNode node = _doc;
        foreach (string key in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            node = node switch
            {
                JsonObject o => o.TryGetPropertyValue(key, out var child) ? child : null,
                JsonArray a => int.TryParse(key, out int i) && i >= 0 && i < a.Count ? a[i] : null,
                _ => null
            };
            if (node == null) return null;
        }
        return node;
    }

    static bool HasId(JsonNode node, string id) => node is JsonObject o && o["id"]?.ToString() == id;

    // Calls act on every object under node whose "id" is id (every object directly in a list when id is null).
    static int Each(JsonNode node, string id, Action<JsonObject> act)
    {
        int n = 0;
        var children = node switch
        {
            JsonObject o => o.Select(p => p.Value),
            JsonArray a => a.AsEnumerable(),
            _ => Enumerable.Empty<JsonNode>()
        };
        foreach (var child in children.ToList())
        {
            if (id == null ? node is JsonArray && child is JsonObject : HasId(child, id))
            {
                act((JsonObject)child);
                n++;
            }
            else n += Each(child, id, act);
        }
        return n;
    }

    // Removes every object under node whose "id" is id.
    static int Remove(JsonNode node, string id)
    {
        int n = 0;
        if (node is JsonArray a)
        {
            for (int i = a.Count - 1; i >= 0; i--)
                if (HasId(a[i], id)) { a.RemoveAt(i); n++; }
                else n += Remove(a[i], id);
        }
        else if (node is JsonObject o)
        {
            foreach (var (key, child) in o.ToList())
                if (HasId(child, id)) { o.Remove(key); n++; }
                else n += Remove(child, id);
        }
        return n;
    }
}
