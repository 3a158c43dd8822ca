// Stand-in for every server the launcher talks to: the backend API (manifest, news, popups, analytics,
// licensing, profile), the launcher and user CDN hosts (status JSON, game builds), a GoTrue-like Supabase
// auth under /auth/v1 and mod.io under /modio/g-{gameId}/v1. It serves the files under data/ and keeps
// what clients post in memory. Start: dotnet Backend.dll [--urls http://127.0.0.1:PORT] [--data DIR]
// [--login] (login addon on) [--test-endpoints] (the /test/* calls tests use to grant or publish).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.IO.Hashing;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Backend;

public static class Program
{
    public static Task Main(string[] args) => Create(args).RunAsync();

    /// <summary>Builds the app (not started); tests call StartAsync on it.</summary>
    public static WebApplication Create(string[] args)
    {
        bool loginOn = args.Contains("--login"), testEndpoints = args.Contains("--test-endpoints");
        var builder = WebApplication.CreateBuilder(args.Where(a => a is not ("--login" or "--test-endpoints")).ToArray());
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        string data = Path.GetFullPath(builder.Configuration["data"]
            ?? (Directory.Exists("data") ? "data" : Path.Combine(AppContext.BaseDirectory, "data")));
        var app = builder.Build();
        var store = new Store(data, app.Logger);
        store.LoadSessions();
        var log = app.Logger;

        // /mirror/... serves the same tree, so SystemMirrorHostUrl and BuildUrls mirrors have a second origin.
        app.Use((c, next) =>
        {
            if (c.Request.Path.StartsWithSegments("/mirror", out var rest)) { c.Request.PathBase = "/mirror"; c.Request.Path = rest; }
            return next();
        });
        app.UseRouting();

        // ---- CDN: launcher status, game builds ----
        LauncherBuilds.Map(app, store); // status.json with its newer launcher build's zip (LauncherBuilds.cs)
        app.MapGet("/users/{user}/Apps/{appId:long}/Builds/{buildId:long}/VersionInfo.info", (HttpContext c, string user, long appId, long buildId) =>
            VersionInfo(c, store, $"users/{user}/Apps/{appId}/Builds/{buildId}", buildId));
        app.MapGet("/users/{**path}", (string path) => store.File("users/" + path));

        // ---- News images (data/news/images), referenced from the news files as {host}/news/images/x.png ----
        app.MapGet("/news/images/{name}", (string name) =>
            store.Path("news/images/" + name) is { } p && System.IO.File.Exists(p) ? Results.File(p, "image/png") : Results.NotFound());

        // ---- Backend API under /api ----
        var api = app.MapGroup("/api");
        api.MapGet("/health", () => Results.Json(new { status = "ok", time = DateTimeOffset.UtcNow }));
        api.MapGet("/Launchers/{file}", (HttpContext c, string file) =>
        {
            var (lid, manifest) = store.LauncherByKey(c);
            if (manifest == null) return Results.Json(Wrap(null, 401, "Invalid X-API-KEY"), statusCode: 401);
            store.ApplyServeTime(manifest, lid, Root(c, false), Root(c, true), loginOn);
            // The two file names the launcher asks for are kept in the manifest file and not sent.
            string? v1 = (string?)manifest["manifestFileName"], v2 = (string?)manifest["manifestFileNameV2"];
            manifest.AsObject().Remove("manifestFileName"); manifest.AsObject().Remove("manifestFileNameV2");
            return file == v2 ? Results.Json(Wrap(manifest)) : file == v1 ? Results.Json(manifest) : Results.NotFound();
        });
        api.MapGet("/News/manifest/{envId:long}", (HttpContext c, long envId, string? language) =>
        {
            if (store.LauncherByKey(c).Manifest == null) return Results.Unauthorized();
            var news = store.Json($"news/{envId}.{language}.json", c) ?? store.Json($"news/{envId}.json", c);
            if (news == null) return Results.NotFound();
            // The launcher gives every story the manifest's id and posts views and likes under it.
            news["analytics"] = JsonSerializer.SerializeToNode(store.NewsStats((long?)news["id"] ?? envId, null), JsonSerializerOptions.Web);
            return Results.Json(news);
        });
        api.MapPost("/news/analytics/track-view", async (HttpContext c) =>
        {
            var body = await Body(c);
            long id = (long?)body?["NewsId"] ?? 0;
            if (id <= 0) return Results.Json(Wrap(null, 400, "NewsId is required"), statusCode: 400);
            string viewer = store.UserOf(c)?.Id ?? (string?)body!["GuestId"] ?? c.Connection.RemoteIpAddress?.ToString() ?? "anonymous";
            store.Views.GetOrAdd(id, _ => new ConcurrentBag<string>()).Add(viewer);
            return Results.Json(Wrap(new { success = true, analytics = store.NewsStats(id, viewer), message = "View tracked" }));
        });
        api.MapPost("/news/analytics/track-like", async (HttpContext c) =>
        {
            var body = await Body(c);
            long id = (long?)body?["NewsId"] ?? 0;
            string? who = store.UserOf(c)?.Id ?? (string?)body?["UserId"] ?? (string?)body?["GuestId"];
            if (id <= 0 || string.IsNullOrEmpty(who)) return Results.Json(Wrap(null, 400, "NewsId and a user or guest id are required"), statusCode: 400);
            var likes = store.Likes.GetOrAdd(id, _ => new ConcurrentDictionary<string, bool>());
            bool liked = likes.TryRemove(who, out _) ? false : likes.TryAdd(who, true);
            return Results.Json(Wrap(new { success = true, analytics = store.NewsStats(id, who), message = liked ? "Liked" : "Unliked" }));
        });
        api.MapGet("/news/analytics/{id:long}/analytics", (HttpContext c, long id) => Results.Json(Wrap(store.NewsStats(id, store.UserOf(c)?.Id))));
        api.MapGet("/launcherpopup/manifest/{lid:long}", (HttpContext c, long lid) =>
            store.LauncherByKey(c).Id != lid ? Results.Unauthorized() : (store.Json($"launchers/{lid}/popups.json", c) is { } p ? Results.Json(p) : Results.NotFound()));
        api.MapGet("/analytics/public/live-status/{appId:long}", (string? clientId, long appId) =>
        {
            if (store.LauncherIdByClient(clientId) == null) return Results.Unauthorized();
            // Players = distinct sessions/users that sent analytics for this app in the last 15 minutes.
            var since = DateTimeOffset.UtcNow.AddMinutes(-15);
            int players = store.Received.Where(r => r.AppId == appId && r.Time > since)
                .Select(r => (string?)r.Body?["sessionId"] ?? (string?)r.Body?["userId"] ?? (string?)r.Body?["guestId"]).Where(s => s != null).Distinct().Count();
            return Results.Json(Wrap(new { value = players, online = true }));
        });
        // Analytics and telemetry sinks: every post is kept (see /test/received).
        api.MapPost("/Launchers/Analytics/send/{kind}", (HttpContext c, string kind) => store.Sink(c, "launcher/" + kind, null));
        api.MapPost("/apps/{appId:long}/analytics/send/{kind}", (HttpContext c, long appId, string kind) => store.Sink(c, "app/" + kind, appId));
        api.MapPost("/telemetry/mirror", (Delegate)((HttpContext c) => store.Sink(c, "telemetry/mirror", null)));

        // Licensing: ownership only from grants made by a test; redeem refuses every key.
        api.MapPost("/Licensing/my-entitlements", async (HttpContext c) =>
        {
            var user = store.LauncherByKey(c).Manifest == null ? null : store.SessionUser((string?)(await Body(c))?["accessToken"]);
            if (user == null || user.Anonymous) return Results.Json(new { isSuccess = false, errorCode = "LICENSING.INVALID_SESSION", errorMessages = new[] { "Invalid session" } }, statusCode: 401);
            return Results.Json(new { isSuccess = true, result = store.Grants.GetValueOrDefault(user.Id)?.ToArray() ?? [] });
        });
        api.MapPost("/Licensing/redeem", async (HttpContext c) =>
        {
            var body = await Body(c);
            var user = store.LauncherByKey(c).Manifest == null ? null : store.SessionUser((string?)body?["accessToken"]);
            if (user == null || user.Anonymous) return Results.Json(new { isSuccess = false, errorCode = "LICENSING.INVALID_SESSION", errorMessages = new[] { "Invalid session" } }, statusCode: 401);
            store.Record("licensing/redeem", null, body);
            return Results.Json(new { isSuccess = false, errorCode = "LICENSING.INVALID_KEY", errorMessages = new[] { "This key is not valid." } }, statusCode: 400);
        });

        // Player profile and custom username (30-day cooldown, unique, 3-20 of [A-Za-z0-9_]).
        api.MapGet("/launchers/{lid:long}/profile", (HttpContext c) => store.UserOf(c) is { } u ? Results.Json(Wrap(Store.Profile(u))) : Results.Unauthorized());
        api.MapPut("/launchers/{lid:long}/profile/username", async (HttpContext c) =>
        {
            if (store.UserOf(c) is not { } u || u.Anonymous) return Results.Json(Wrap(null, 401, "Not signed in"), statusCode: 401);
            var body = await Body(c);
            store.Record("profile/username", null, body);
            string name = ((string?)body?["username"] ?? "").Trim();
            string? error = store.UsernameProblem(name, u)
                ?? (u.UsernameChangedAt is { } t && t.AddDays(30) > DateTimeOffset.UtcNow ? "You can change your username once every 30 days" : null);
            if (error != null) return Results.Json(Wrap(new { customUsername = u.CustomUsername, nextChangeAllowedAt = u.UsernameChangedAt?.AddDays(30), errorMessage = error }, 400, error), statusCode: 400);
            u.CustomUsername = name; u.UsernameChangedAt = DateTimeOffset.UtcNow;
            return Results.Json(Wrap(new { customUsername = name, nextChangeAllowedAt = u.UsernameChangedAt.Value.AddDays(30), errorMessage = (string?)null }));
        });
        api.MapGet("/launchers/{lid:long}/profile/username/check", (string? username) =>
        {
            string? error = store.UsernameProblem((username ?? "").Trim(), null);
            return Results.Json(Wrap(new { username, isAvailable = error == null, message = error ?? "Available" }));
        });
        // Managed access (email whitelist) from data/launchers/{lid}/managed-access.json.
        api.MapPost("/launchers/{lid:long}/managed-access/check-email", async (HttpContext c, long lid) =>
        {
            string email = (string?)(await Body(c))?["email"] ?? "";
            var cfg = store.Json($"launchers/{lid}/managed-access.json", c);
            bool on = (bool?)cfg?["enabled"] ?? false;
            bool listed = cfg?["emails"]?.AsArray().Any(e => string.Equals((string?)e, email, StringComparison.OrdinalIgnoreCase)) ?? false;
            return Results.Json(Wrap(new { email, isWhitelisted = !on || listed, note = on ? (listed ? "Listed" : "Not on the access list") : "Managed access is off" }));
        });

        // ---- OAuth sign-in (authorize URL, redirect with a code): OAuth.cs ----
        var oauth = OAuth.Map(app, api, store);

        // ---- Supabase (GoTrue-like) auth: every call needs the manifest's anon key as "apikey". ----
        var auth = app.MapGroup("/auth/v1").AddEndpointFilter(async (ctx, next) =>
            ctx.HttpContext.Request.Headers["apikey"] == store.AnonKey() ? await next(ctx)
                : AuthError(401, "no_api_key", "Invalid API key"));
        // The settings are fixed: email and anonymous sign-in are on, sign-up is allowed and mail
        // is auto-confirmed, whatever data/ holds. A GoTrue server reports the providers and
        // options it was configured with.
        auth.MapGet("/settings", () => Results.Json(new { external = new { email = true, anonymous_users = true }, disable_signup = false, mailer_autoconfirm = true }));
        auth.MapPost("/signup", async (HttpContext c) =>
        {
            var body = await Body(c) ?? new JsonObject();
            string? email = ((string?)body["email"])?.Trim(), password = (string?)body["password"];
            if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(password))
                return Results.Json(store.NewSession(store.AddUser(null, null, null, true)));   // guest (anonymous)
            if (string.IsNullOrEmpty(email) || !email.Contains('@')) return AuthError(400, "validation_failed", "Unable to validate email address: invalid format");
            if ((password ?? "").Length < 6) return AuthError(422, "weak_password", "Password should be at least 6 characters.");
            if (store.FindUser(email) != null) return AuthError(422, "user_already_exists", "User already registered");
            var user = store.AddUser(email, password, (string?)body["data"]?["username"], false);
            log.LogInformation("[auth] signed up {Email} ({Id})", email, user.Id);
            return Results.Json(store.NewSession(user));
        });
        auth.MapPost("/token", async (HttpContext c, string? grant_type) =>
        {
            var body = await Body(c) ?? new JsonObject();
            Account? user;
            if (grant_type == "password")
            {
                // SupabaseAuthService sends "phone" for an identifier without '@': it is looked up as a username.
                user = store.FindUser((string?)body["email"] ?? (string?)body["phone"] ?? (string?)body["identifier"] ?? (string?)body["username"] ?? "");
                if (user == null || user.Password != (string?)body["password"]) return AuthError(400, "invalid_credentials", "Invalid login credentials");
            }
            else if (grant_type == "refresh_token")
            {
                // A refresh token works once here. TakeRefresh removes it on first use, with no
                // reuse window. GoTrue by default accepts a just-used refresh token again for a
                // short interval.
                user = store.TakeRefresh((string?)body["refresh_token"]);
                if (user == null) return AuthError(400, "refresh_token_not_found", "Invalid Refresh Token: Refresh Token Not Found");
            }
            else if (grant_type == "pkce")
            {
                user = oauth.TakeCode((string?)body["auth_code"]);
                if (user == null) return AuthError(404, "flow_state_not_found", "invalid flow state, no valid flow state found");
            }
            else return AuthError(400, "unsupported_grant_type", "unsupported_grant_type");
            return user.Banned ? AuthError(400, "user_banned", "User is banned") : Results.Json(store.NewSession(user));
        });
        auth.MapPost("/recover", async (HttpContext c) => { store.SendOtp((string?)(await Body(c))?["email"], "recovery"); return Results.Json(new { }); });
        auth.MapPost("/otp", async (HttpContext c) =>
        {
            var body = await Body(c);
            string? email = (string?)body?["email"];
            if (store.FindUser(email ?? "") == null && (bool?)body?["create_user"] != true) return AuthError(400, "otp_disabled", "Signups not allowed for otp");
            if (store.FindUser(email ?? "") == null) store.AddUser(email, null, null, false);
            store.SendOtp(email, "magiclink");
            return Results.Json(new { });
        });
        auth.MapPost("/verify", async (HttpContext c) =>
        {
            var body = await Body(c);
            // The body's type field is not read. One stored code per lower-cased address serves
            // both the recovery and the magic-link mail. GoTrue's verify checks the code against
            // the type sent with it.
            var user = store.CheckOtp((string?)body?["email"], (string?)body?["token"]);
            if (user == null) return AuthError(403, "otp_expired", "Token has expired or is invalid");
            return user.Banned ? AuthError(400, "user_banned", "User is banned") : Results.Json(store.NewSession(user));
        });
        auth.MapGet("/user", (HttpContext c) => store.UserOf(c) is { } u ? Results.Json(Store.UserJson(u)) : AuthError(401, "bad_jwt", "invalid JWT"));
        auth.MapPut("/user", async (HttpContext c) =>
        {
            if (store.UserOf(c) is not { } u) return AuthError(401, "bad_jwt", "invalid JWT");
            var body = await Body(c);
            if ((string?)body?["password"] is { } pw)
            {
                if (pw.Length < 6) return AuthError(422, "weak_password", "Password should be at least 6 characters.");
                if (pw == u.Password) return AuthError(422, "same_password", "New password should be different from the old password.");
                u.Password = pw;
            }
            if ((string?)body?["data"]?["username"] is { } n) u.Username = n;
            return Results.Json(Store.UserJson(u));
        });
        auth.MapPost("/logout", (HttpContext c) => { store.Logout(c); return Results.NoContent(); });

        // ---- mod.io: /modio/g-{gameId}/v1/... (the client's https://g-{gameId}.modapi.io/v1/...) ----
        var modio = app.MapGroup("/modio/g-{gid:long}/v1/games/{gameId:long}");
        modio.AddEndpointFilter(async (ctx, next) =>
        {
            var c = ctx.HttpContext;
            var game = store.Json($"modio/{c.Request.RouteValues["gameId"]}/game.json", c);
            if (game == null) return Results.Json(new { error = new { code = 404, message = "Game not found" } }, statusCode: 404);
            if (!c.Request.Path.Value!.EndsWith("/download") && c.Request.Query["api_key"] != (string?)game["api_key"])
                return Results.Json(new { error = new { code = 401, message = "Invalid api_key" } }, statusCode: 401);
            return await next(ctx);
        });
        modio.MapGet("", (HttpContext c, long gameId) =>
        {
            var game = store.Json($"modio/{gameId}/game.json", c)!;
            game.AsObject().Remove("api_key");
            return Results.Json(game);
        });
        modio.MapGet("/mods", (HttpContext c, long gameId) =>
        {
            var mods = store.ModIds(gameId).Select(id => store.Mod(c, gameId, id)).Where(m => m != null).ToList();
            // Every mod whose mod.json and files folder both exist comes back in one page, in
            // directory order, so result_count always equals result_total. Query parameters that
            // mod.io honours, such as _limit, _offset, _sort and field filters, are ignored here.
            return Results.Json(new { data = mods, result_count = mods.Count, result_total = mods.Count });
        });
        modio.MapGet("/mods/{modId:long}", (HttpContext c, long gameId, long modId) =>
            store.Mod(c, gameId, modId) is { } m ? Results.Json(m) : Results.Json(new { error = new { code = 404, message = "Mod not found" } }, statusCode: 404));
        modio.MapGet("/mods/{modId:long}/files/{fileId:long}/download", (long gameId, long modId) =>
            store.ModZip(gameId, modId) is { } z ? Results.File(z, "application/zip", $"mod_{modId}.zip") : Results.NotFound());
        app.MapGet("/modio/hub/{gameId:long}", (HttpContext c, long gameId) => Results.Content(
            "<html><body><h1>Mods</h1><ul>" + string.Concat(store.ModIds(gameId).Select(id => store.Mod(c, gameId, id)).Where(m => m != null)
                .Select(m => $"<li>{System.Net.WebUtility.HtmlEncode((string?)m!["name"])} ({m["modfile"]?["version"]})</li>")) + "</ul></body></html>", "text/html"));

        // ---- DLC, tiers, cloud saves, launch token, session analytics: Addons.cs ----
        Addons.Map(app, api, store);

        // ---- test-only calls (only with --test-endpoints) ----
        if (testEndpoints)
        {
            app.MapPost("/test/entitlements", async (HttpContext c) =>
            {
                var body = await Body(c);
                var user = store.FindUser((string?)body?["email"] ?? "");
                if (user == null) return Results.NotFound();
                store.Grants.GetOrAdd(user.Id, _ => new ConcurrentBag<object>()).Add(new
                {
                    appId = (long?)body!["appId"] ?? 0, dlcId = (long?)body["dlcId"], source = "test",
                    targetTitle = (string?)body["targetTitle"] ?? "", grantedAt = DateTimeOffset.UtcNow
                });
                return Results.Ok();
            });
            app.MapPost("/test/environments/{envId:long}/build/{buildId:long}", (long envId, long buildId) => { store.EnvBuilds[envId] = buildId; return Results.Ok(); });
            app.MapGet("/test/received", (string? kind) => Results.Json(store.Received.Where(r => kind == null || r.Kind == kind)));
            app.MapGet("/test/otp", (string email) => store.Otps.TryGetValue(email.ToLowerInvariant(), out var o) ? Results.Text(o.Code) : Results.NotFound());
        }
        log.LogInformation("Serving {Data}", data);
        return app;
    }

    /// <summary>VersionInfo XML made now from {rel}/files/ (size, XxHash64, download base), version from {rel}/version.txt.</summary>
    /// A game build's version is "{customVersion}.{buildId}": the launcher reads the build id from the last segment.
    internal static IResult VersionInfo(HttpContext c, Store store, string rel, long? buildId = null)
    {
        string? dir = store.Path(rel + "/files");
        if (dir == null || !Directory.Exists(dir)) return Results.NotFound();
        string primary = $"{Root(c, false)}/{rel}/files/", mirror = $"{Root(c, true)}/{rel}/files/";
        bool viaMirror = c.Request.PathBase.HasValue;
        var xml = new XElement("VersionInfo",
            new XElement("Version", buildId is { } id ? $"{store.BuildVersion(rel)}.{id}" : store.BuildVersion(rel)),
            new XElement("BaseDownloadURL", viaMirror ? mirror : primary),
            new XElement("MirrorBaseDownloadURLs", new XElement("string", viaMirror ? primary : mirror)),
            new XElement("Files", Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => (Rel: System.IO.Path.GetRelativePath(dir, f).Replace('\\', '/'), Full: f))
                .OrderBy(f => f.Rel, StringComparer.Ordinal)
                .Select(f => new XElement("VersionItem", new XElement("Path", f.Rel),
                    new XElement("Size", new FileInfo(f.Full).Length), new XElement("Hash", Store.XxHash(f.Full))))));
        return Results.Text(xml.ToString(), "application/xml");
    }

    internal static string Root(HttpContext c, bool mirror) => $"{c.Request.Scheme}://{c.Request.Host}{(mirror ? "/mirror" : "")}";

    internal static object Wrap(object? result, int status = 200, params string[] errors) =>
        new { statusCode = status, isSuccess = status < 400, result, errorMessages = errors };

    internal static IResult AuthError(int status, string code, string msg) =>
        Results.Json(new { code = status, error_code = code, msg, error = code, error_description = msg }, statusCode: status);

    internal static async Task<JsonNode?> Body(HttpContext c)
    {
        try { return await JsonNode.ParseAsync(c.Request.Body); } catch (JsonException) { return null; }
    }
}

public sealed class Account
{
    public string Id = Guid.NewGuid().ToString();
    public string? Email, Password, Username, CustomUsername;
    public bool Banned, Anonymous;
    public DateTimeOffset CreatedAt = DateTimeOffset.UtcNow;
    public DateTimeOffset? UsernameChangedAt;
}

public sealed record NewsStatsDto(int TotalViews, int UniqueViewers, int TotalLikes, int TotalComments, bool HasViewed, bool HasLiked, int UserComments);

public sealed record Received(string Kind, long? AppId, DateTimeOffset Time, JsonNode? Body);

/// <summary>Files under data/ plus everything clients posted, in memory.</summary>
public sealed class Store(string data, ILogger log)
{
    public readonly ConcurrentQueue<Received> Received = new();
    public readonly ConcurrentDictionary<long, ConcurrentBag<string>> Views = new();
    public readonly ConcurrentDictionary<long, ConcurrentDictionary<string, bool>> Likes = new();
    public readonly ConcurrentDictionary<string, ConcurrentBag<object>> Grants = new();
    public readonly ConcurrentDictionary<long, long> EnvBuilds = new();
    public readonly ConcurrentDictionary<string, (string Code, DateTimeOffset Expires)> Otps = new();
    readonly ConcurrentDictionary<string, (Account User, DateTimeOffset Expires)> _sessions = new();
    readonly ConcurrentDictionary<string, Account> _refresh = new();
    List<Account>? _accounts;

    public string? Path(string rel)
    {
        string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(data, rel));
        return full.StartsWith(data + System.IO.Path.DirectorySeparatorChar) ? full : null;
    }

    public IResult File(string rel) => Path(rel) is { } p && System.IO.File.Exists(p) ? Results.File(p, "application/octet-stream", enableRangeProcessing: true) : Results.NotFound();

    /// <summary>A JSON file with "{host}" replaced by this server's address and "{md:name}" by data/news/articles/name.</summary>
    public JsonNode? Json(string rel, HttpContext c)
    {
        if (Path(rel) is not { } p || !System.IO.File.Exists(p)) return null;
        string text = System.IO.File.ReadAllText(p).Replace("{host}", $"{c.Request.Scheme}://{c.Request.Host}");
        text = System.Text.RegularExpressions.Regex.Replace(text, "\"\\{md:([\\w.-]+)\\}\"", m =>
            JsonSerializer.Serialize(System.IO.File.ReadAllText(Path("news/articles/" + m.Groups[1].Value)!)));
        return JsonNode.Parse(text);
    }

    public static string XxHash(string file) => XxHash64.HashToUInt64(System.IO.File.ReadAllBytes(file)).ToString("x16");

    public string BuildVersion(string rel) => Path(rel + "/version.txt") is { } v && System.IO.File.Exists(v) ? System.IO.File.ReadAllText(v).Trim() : "1.0.0";

    // ---- launcher lookup by X-API-KEY (= the manifest's clientId) ----
    public long? LauncherIdByClient(string? clientId) =>
        string.IsNullOrEmpty(clientId) ? null : Directory.EnumerateDirectories(System.IO.Path.Combine(data, "launchers"))
            .Select(d => (Id: long.Parse(System.IO.Path.GetFileName(d)), M: JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(d, "manifest.json")))))
            .Where(x => (string?)x.M?["clientId"] == clientId).Select(x => (long?)x.Id).FirstOrDefault();

    public (long Id, JsonNode? Manifest) LauncherByKey(HttpContext c) =>
        LauncherIdByClient(c.Request.Headers["X-API-KEY"]) is long id ? (id, Json($"launchers/{id}/manifest.json", c)) : (0, null);

    public string? AnonKey() => (string?)JsonNode.Parse(System.IO.File.ReadAllText(Directory.EnumerateFiles(System.IO.Path.Combine(data, "launchers"), "manifest.json", SearchOption.AllDirectories).First()))
        ?["addonServicesSettings"]?["authenticationSettings"]?["supabaseAnonKey"];

    /// <summary>Fills each environment's appBuild from the build folders (version, VersionInfo URL and its mirror).</summary>
    public void ApplyServeTime(JsonNode m, long lid, string root, string mirror, bool loginOn)
    {
        if (loginOn) m["addonServicesSettings"]!["loginSystemEnabled"] = true;
        foreach (var la in m["linkedApps"]!.AsArray())
        {
            var a = la!["app"]!;
            foreach (var env in a["environments"]!.AsArray())
            {
                long envId = (long)env!["id"]!;
                if (EnvBuilds.TryGetValue(envId, out long b)) env["appBuildId"] = b;
                if ((long?)env["appBuildId"] is not long buildId) continue;
                string rel = $"users/{a["userId"]}/Apps/{a["id"]}/Builds/{buildId}";
                env["appBuild"] = new JsonObject
                {
                    ["id"] = buildId, ["appId"] = (long)a["id"]!, ["customVersion"] = BuildVersion(rel),
                    ["buildUrl"] = $"{root}/{rel}/VersionInfo.info",
                    ["buildUrls"] = new JsonArray($"{root}/{rel}/VersionInfo.info", $"{mirror}/{rel}/VersionInfo.info")
                };
            }
        }
    }

    public async Task<IResult> Sink(HttpContext c, string kind, long? appId)
    {
        if (LauncherIdByClient(c.Request.Headers["X-API-KEY"]) == null) return Results.Unauthorized();
        JsonNode? body;
        try { body = await JsonNode.ParseAsync(c.Request.Body); }
        catch (JsonException) { return Results.BadRequest(); }
        Record(kind, appId, body);
        return Results.Json(new { statusCode = 200, isSuccess = true, result = (object?)null, errorMessages = Array.Empty<string>() });
    }

    public void Record(string kind, long? appId, JsonNode? body) => Received.Enqueue(new(kind, appId, DateTimeOffset.UtcNow, body));

    public NewsStatsDto NewsStats(long id, string? who)
    {
        var views = Views.GetValueOrDefault(id)?.ToArray() ?? [];
        var likes = Likes.GetValueOrDefault(id);
        return new(views.Length, views.Distinct().Count(), likes?.Count ?? 0, 0,
            who != null && views.Contains(who), who != null && likes?.ContainsKey(who) == true, 0);
    }

    // ---- accounts and sessions ----
    List<Account> Accounts()
    {
        lock (this)
            return _accounts ??= JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(data, "auth/users.json")))!.AsArray()
                .Select(u => new Account
                {
                    Id = (string)u!["id"]!, Email = (string?)u["email"], Password = (string?)u["password"], Username = (string?)u["username"],
                    CustomUsername = (string?)u["customUsername"], Banned = (bool?)u["banned"] ?? false
                }).ToList();
    }

    public Account? FindUser(string idOrEmail)
    {
        lock (this)
            return Accounts().FirstOrDefault(a => !a.Anonymous && (string.Equals(a.Email, idOrEmail, StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.Username, idOrEmail, StringComparison.OrdinalIgnoreCase)));
    }

    public Account AddUser(string? email, string? password, string? username, bool anonymous)
    {
        var a = new Account { Email = email, Password = password, Username = username, Anonymous = anonymous };
        lock (this) Accounts().Add(a);
        return a;
    }

    public object NewSession(Account u)
    {
        // The access token is 64 random hex characters, where GoTrue issues a signed JWT. It
        // carries no claims and is recognised only by lookup in _sessions, through SessionUser or
        // UserOf.
        string access = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32)), refresh = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        var expires = DateTimeOffset.UtcNow.AddHours(1);
        _sessions[access] = (u, expires);
        _refresh[refresh] = u;
        SaveSessions();
        return new { access_token = access, token_type = "bearer", expires_in = 3600, expires_at = expires.ToUnixTimeSeconds(), refresh_token = refresh, user = UserJson(u) };
    }

    public Account? TakeRefresh(string? token)
    {
        if (token == null || !_refresh.TryRemove(token, out var u)) return null;
        SaveSessions();
        return u;
    }

    public Account? SessionUser(string? token) =>
        token != null && _sessions.TryGetValue(token, out var s) && s.Expires > DateTimeOffset.UtcNow && !s.User.Banned ? s.User : null;

    public Account? UserOf(HttpContext c) =>
        SessionUser(c.Request.Headers.Authorization.ToString() is { } h && h.StartsWith("Bearer ") ? h[7..] : null);

    public void Logout(HttpContext c)
    {
        if (UserOf(c) is not { } u) return;
        foreach (var s in _sessions.Where(s => s.Value.User == u)) _sessions.TryRemove(s.Key, out _);
        foreach (var r in _refresh.Where(r => r.Value == u)) _refresh.TryRemove(r.Key, out _);
        SaveSessions();
    }

    // Sessions outlive a restart, as on a real auth server: tokens, refresh tokens and expiry are kept in
    // auth/sessions.json under the data folder (ignored by git), with the account each was made for.
    string SessionsFile => System.IO.Path.Combine(data, "auth/sessions.json");

    void SaveSessions()
    {
        static JsonObject Who(Account u) => new() { ["id"] = u.Id, ["email"] = u.Email, ["username"] = u.Username, ["anonymous"] = u.Anonymous };
        lock (_sessions)
            System.IO.File.WriteAllText(SessionsFile, new JsonObject
            {
                ["sessions"] = new JsonArray(_sessions.Select(s => (JsonNode)new JsonObject { ["token"] = s.Key, ["expires"] = s.Value.Expires.ToUnixTimeSeconds(), ["user"] = Who(s.Value.User) }).ToArray()),
                ["refresh"] = new JsonArray(_refresh.Select(r => (JsonNode)new JsonObject { ["token"] = r.Key, ["user"] = Who(r.Value) }).ToArray())
            }.ToJsonString());
    }

    public void LoadSessions()
    {
        if (!System.IO.File.Exists(SessionsFile)) return;
        var saved = JsonNode.Parse(System.IO.File.ReadAllText(SessionsFile))!;
        foreach (var s in saved["sessions"]!.AsArray())
            _sessions[(string)s!["token"]!] = (Known(s["user"]!), DateTimeOffset.FromUnixTimeSeconds((long)s["expires"]!));
        foreach (var r in saved["refresh"]!.AsArray())
            _refresh[(string)r!["token"]!] = Known(r["user"]!);

        // An account of users.json, else the guest or signed-up account the session was made for, back in memory.
        Account Known(JsonNode u)
        {
            lock (this)
            {
                if (Accounts().FirstOrDefault(a => a.Id == (string)u["id"]!) is { } known) return known;
                var a = AddUser((string?)u["email"], null, (string?)u["username"], (bool)u["anonymous"]!);
                a.Id = (string)u["id"]!;
                return a;
            }
        }
    }

    /// <summary>Makes a 6-digit code and prints it to the log in place of an e-mail. Unknown addresses get none (and no error).</summary>
    public void SendOtp(string? email, string purpose)
    {
        if (email == null || FindUser(email) == null) return;
        string code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        Otps[email.ToLowerInvariant()] = (code, DateTimeOffset.UtcNow.AddMinutes(10));
        log.LogWarning("[auth] {Purpose} code for {Email}: {Code}", purpose, email, code);
    }

    public Account? CheckOtp(string? email, string? code) =>
        email != null && Otps.TryGetValue(email.ToLowerInvariant(), out var o) && o.Code == code && o.Expires > DateTimeOffset.UtcNow
            && Otps.TryRemove(email.ToLowerInvariant(), out _) ? FindUser(email) : null;

    public static object UserJson(Account u) => new
    {
        id = u.Id, aud = "authenticated", role = u.Anonymous ? "anon" : "authenticated", email = u.Email ?? "", phone = "",
        email_confirmed_at = u.Anonymous ? null : (DateTimeOffset?)u.CreatedAt, created_at = u.CreatedAt, updated_at = u.CreatedAt,
        app_metadata = new { provider = u.Anonymous ? "anonymous" : "email", providers = u.Anonymous ? Array.Empty<string>() : ["email"] },
        user_metadata = new { username = u.Username, avatar_url = (string?)null },
        is_anonymous = u.Anonymous, banned_until = u.Banned ? "9999-12-31T00:00:00Z" : null
    };

    public static object Profile(Account u)
    {
        var next = u.UsernameChangedAt?.AddDays(30);
        int days = next is { } n && n > DateTimeOffset.UtcNow ? (int)Math.Ceiling((n - DateTimeOffset.UtcNow).TotalDays) : 0;
        return new { userId = u.Id, email = u.Email, username = u.Username, customUsername = u.CustomUsername, canChangeUsername = days == 0 && !u.Anonymous, daysUntilUsernameChange = days, nextChangeAllowedAt = next };
    }

    public string? UsernameProblem(string name, Account? self)
    {
        if (!System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z0-9_]{3,20}$")) return "Usernames are 3 to 20 letters, digits or underscores";
        lock (this)
            return Accounts().Any(a => a != self && (string.Equals(a.CustomUsername, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase))) ? "This username is taken" : null;
    }

    // ---- mod.io ----
    public IEnumerable<long> ModIds(long gameId) => Path($"modio/{gameId}/mods") is { } p && Directory.Exists(p)
        ? Directory.EnumerateDirectories(p).Select(d => long.TryParse(System.IO.Path.GetFileName(d), out long id) ? id : 0).Where(id => id > 0) : [];

    public JsonNode? Mod(HttpContext c, long gameId, long modId)
    {
        var mod = Json($"modio/{gameId}/mods/{modId}/mod.json", c);
        if (mod == null || ModZip(gameId, modId) is not { } zip) return null;
        long fileId = (long?)mod["modfile_id"] ?? modId;
        mod["modfile"] = new JsonObject
        {
            ["id"] = fileId, ["version"] = (string?)mod["version"], ["filesize"] = zip.Length,
            ["filehash"] = new JsonObject { ["md5"] = Convert.ToHexStringLower(MD5.HashData(zip)) },
            ["download"] = new JsonObject { ["binary_url"] = $"{c.Request.Scheme}://{c.Request.Host}/modio/g-{gameId}/v1/games/{gameId}/mods/{modId}/files/{fileId}/download" }
        };
        return mod;
    }

    /// <summary>The mod's files/ folder as a zip, built the same way each time (fixed entry times, sorted) so its MD5 is stable.</summary>
    public byte[]? ModZip(long gameId, long modId)
    {
        if (Path($"modio/{gameId}/mods/{modId}/files") is not { } dir || !Directory.Exists(dir)) return null;
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
            {
                var e = zip.CreateEntry(System.IO.Path.GetRelativePath(dir, f).Replace('\\', '/'));
                e.LastWriteTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
                using var s = e.Open();
                s.Write(System.IO.File.ReadAllBytes(f));
            }
        return ms.ToArray();
    }
}
