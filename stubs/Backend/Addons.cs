// Stand-in for the backend's add-on services: DLC lists and DLC builds, player tiers, cloud saves (versions kept
// in memory, zips moved through one-time URLs on this server), launch tokens and launcher session analytics.
// Program.Create maps these; the data comes from data/ (dlc.json per DLC, launchers/{lid}/tiers.json, the manifest).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

public sealed class Addons(Store store)
{
    sealed class SaveVersion
    {
        public long Id, Size;
        public int Number;
        public string Hash = "";
        public DateTimeOffset CreatedAt = DateTimeOffset.UtcNow;
        public DateTimeOffset? ClientTs;
        public string? Machine, AppVersion;
        public byte[]? Data;
    }

    /// <summary>One player's saves for one app: completed versions, uploads begun but not completed, the head.</summary>
    sealed class SaveSlot
    {
        public readonly List<SaveVersion> Versions = [], Pending = [];
        public long? Head;
    }

    readonly ConcurrentDictionary<(long App, string User), SaveSlot> _saves = new();
    readonly ConcurrentDictionary<string, (SaveSlot Slot, SaveVersion V)> _uploads = new();
    readonly ConcurrentDictionary<string, byte[]> _downloads = new();
    long _nextVersionId;

    public static void Map(WebApplication app, RouteGroupBuilder api, Store store)
    {
        var a = new Addons(store);

        // ---- DLC: data/users/{user}/Apps/{app}/Dlcs/{dlcId}/{dlc.json, Builds/{build}/{version.txt, files/}} ----
        app.MapGet("/users/{user}/Apps/{appId:long}/Dlcs/{dlcId:long}/Builds/{buildId:long}/files/VersionInfo.info", (HttpContext c, string user, long appId, long dlcId, long buildId) =>
            Program.VersionInfo(c, store, $"users/{user}/Apps/{appId}/Dlcs/{dlcId}/Builds/{buildId}"));
        api.MapGet("/apps/{appId:long}/dlcs", (HttpContext c, long appId) => a.LinkedApp(c, appId, out var la) ?? Results.Json(Program.Wrap(a.Dlcs(c, la!))));

        // ---- Player tiers: tiers.json members (by e-mail); overlays for the manifest's tier-locked environments ----
        api.MapGet("/launchers/{lid:long}/tiers/me", (HttpContext c, long lid) =>
        {
            var (id, m) = store.LauncherByKey(c);
            if (m == null || id != lid) return Results.Json(Program.Wrap(null, 401, "Invalid X-API-KEY"), statusCode: 401);
            var u = store.UserOf(c);
            if (u == null || u.Anonymous) return Results.Json(Program.Wrap(new { tiers = Array.Empty<object>(), environments = Array.Empty<object>() }));
            var mine = (store.Json($"launchers/{lid}/tiers.json", c)?["tiers"]?.AsArray() ?? []).Where(t =>
                t?["members"]?.AsArray().Any(e => string.Equals((string?)e, u.Email, StringComparison.OrdinalIgnoreCase)) == true).ToList();
            var names = mine.Select(t => (string)t!["name"]!).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var envs = m["linkedApps"]!.AsArray().SelectMany(x => x!["app"]!["environments"]!.AsArray()).Where(e => (bool?)e!["isTierLocked"] == true).Select(e =>
            {
                var required = e!["requiredTierNames"]?.AsArray().Select(n => (string)n!).ToList() ?? [];
                bool locked = !required.Any(names.Contains);
                return new { environmentId = (long)e["id"]!, isTierLocked = locked, requiredTierNames = required, tierLockReason = locked ? (string?)e["tierLockReason"] : null };
            });
            return Results.Json(Program.Wrap(new { tiers = mine.Select(t => new { id = (long)t!["id"]!, name = (string)t["name"]!, priority = (int)t["priority"]! }), environments = envs }));
        });

        // ---- Launch token for the signed-in (non-guest) player ----
        api.MapPost("/launchers/{lid:long}/launch-token", (HttpContext c, long lid) =>
            store.LauncherByKey(c).Id == lid && store.UserOf(c) is { Anonymous: false }
                ? Results.Json(Program.Wrap(new { token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32)), expiresAt = DateTimeOffset.UtcNow.AddMinutes(5) }))
                : Results.Json(Program.Wrap(null, 401, "Invalid session"), statusCode: 401));

        // ---- Launcher session events (kept like the other analytics, under the app they name) ----
        api.MapPost("/Launchers/Analytics/send/session", async (HttpContext c) =>
        {
            if (store.LauncherIdByClient(c.Request.Headers["X-API-KEY"]) == null) return Results.Unauthorized();
            var body = await Program.Body(c);
            if (string.IsNullOrEmpty((string?)body?["sessionId"]) || (string?)body!["eventType"] is not ("launcher-start" or "game-start" or "game-stop" or "launcher-end"))
                return Results.Json(Program.Wrap(null, 400, "sessionId and a known eventType are required"), statusCode: 400);
            store.Record("launcher/session", (long?)body["appId"], body);
            return Results.Json(Program.Wrap(null));
        });

        // ---- Cloud saves under /api/apps/{appId}/cloud-saves (Bearer); zips through /cloud-blobs/{token} ----
        var cs = api.MapGroup("/apps/{appId:long}/cloud-saves");
        cs.MapGet("/status", (HttpContext c, long appId) => a.Saves(c, appId, (s, quota, _) => Results.Json(Program.Wrap(Status(s, quota)))));
        cs.MapPost("/uploads", async (HttpContext c, long appId) =>
        {
            var b = await Program.Body(c) ?? new JsonObject();
            return a.Saves(c, appId, (s, quota, keep) =>
            {
                long size = (long?)b["sizeBytes"] ?? 0;
                string? hash = (string?)b["contentHash"];
                if (size <= 0 || string.IsNullOrEmpty(hash)) return Fail(400, "CLOUD_SAVES.INVALID_REQUEST", "sizeBytes and contentHash are required");
                if (size > quota) return Fail(413, "CLOUD_SAVES.TOO_LARGE", "The save is larger than the quota");
                var head = s.Versions.FirstOrDefault(v => v.Id == s.Head);
                if (head != null && (bool?)b["force"] != true && (long?)b["baseVersionId"] != head.Id)
                    return Results.Json(new { isSuccess = false, statusCode = 409, result = (object?)null, errorCode = "CLOUD_SAVES.CONFLICT",
                        errorMessages = new[] { "The cloud has a newer save" }, conflictHead = Version(head, s) }, statusCode: 409);
                // What stays after this upload completes and the oldest versions are pruned.
                if (size + s.Versions.OrderByDescending(v => v.Number).Take(keep - 1).Sum(v => v.Size) > quota)
                    return Fail(403, "CLOUD_SAVES.QUOTA_EXCEEDED", "Cloud save quota exceeded");
                var nv = new SaveVersion
                {
                    Id = Interlocked.Increment(ref a._nextVersionId), Size = size, Hash = hash.ToLowerInvariant(), Machine = (string?)b["machineName"],
                    AppVersion = (string?)b["appVersion"], ClientTs = DateTimeOffset.TryParse((string?)b["clientTimestampUtc"], out var t) ? t : null
                };
                s.Pending.Add(nv);
                string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
                a._uploads[token] = (s, nv);
                return Results.Json(Program.Wrap(new { versionId = nv.Id, uploadUrl = $"{Program.Root(c, false)}/cloud-blobs/{token}" }));
            });
        });
        cs.MapPost("/uploads/{versionId:long}/complete", (HttpContext c, long appId, long versionId) => a.Saves(c, appId, (s, quota, keep) =>
        {
            if (s.Pending.FirstOrDefault(v => v.Id == versionId) is not { } v) return Fail(404, "CLOUD_SAVES.NOT_FOUND", "No such upload");
            if (v.Data == null) return Fail(400, "CLOUD_SAVES.UPLOAD_MISSING", "The zip was not uploaded");
            s.Pending.Remove(v);
            v.Number = s.Versions.Select(x => x.Number).DefaultIfEmpty(0).Max() + 1;
            s.Versions.Add(v);
            s.Head = v.Id;
            while (s.Versions.Count > keep) s.Versions.Remove(s.Versions.Where(x => x.Id != s.Head).MinBy(x => x.Number)!);
            return Results.Json(Program.Wrap(Status(s, quota)));
        }));
        cs.MapDelete("/uploads/{versionId:long}", (HttpContext c, long appId, long versionId) => a.Saves(c, appId, (s, _, _) =>
        {
            if (s.Pending.FirstOrDefault(v => v.Id == versionId) is not { } v) return Fail(404, "CLOUD_SAVES.NOT_FOUND", "No such upload");
            s.Pending.Remove(v);
            foreach (var u in a._uploads.Where(u => u.Value.V == v)) a._uploads.TryRemove(u.Key, out _);
            return Results.Json(Program.Wrap(true));
        }));
        cs.MapGet("/download", (HttpContext c, long appId, long? versionId) => a.Saves(c, appId, (s, _, _) =>
        {
            if (s.Versions.FirstOrDefault(v => v.Id == (versionId ?? s.Head)) is not { } v) return Fail(404, "CLOUD_SAVES.NOT_FOUND", "No such save version");
            string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
            a._downloads[token] = v.Data!;
            return Results.Json(Program.Wrap(new { versionId = v.Id, downloadUrl = $"{Program.Root(c, false)}/cloud-blobs/{token}", sizeBytes = v.Size }));
        }));
        cs.MapPost("/versions/{versionId:long}/restore", (HttpContext c, long appId, long versionId) => a.Saves(c, appId, (s, quota, _) =>
        {
            if (s.Versions.All(v => v.Id != versionId)) return Fail(404, "CLOUD_SAVES.NOT_FOUND", "No such save version");
            s.Head = versionId;
            return Results.Json(Program.Wrap(Status(s, quota)));
        }));
        // One-time URLs: an upload URL is spent by a PUT whose size and MD5 match what was announced; a download URL by its GET.
        app.MapPut("/cloud-blobs/{token}", async (HttpContext c, string token) =>
        {
            if (!a._uploads.TryGetValue(token, out var up)) return Results.NotFound();
            using var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            byte[] data = ms.ToArray();
            if (data.Length != up.V.Size || Convert.ToHexStringLower(MD5.HashData(data)) != up.V.Hash) return Results.BadRequest("Size or hash differs from the announced upload");
            lock (up.Slot) up.V.Data = data;
            a._uploads.TryRemove(token, out _);
            return Results.Ok();
        });
        app.MapGet("/cloud-blobs/{token}", (string token) => a._downloads.TryRemove(token, out var data) ? Results.File(data, "application/zip") : Results.NotFound());
    }

    /// <summary>Null when the X-API-KEY names a launcher that links the app, else the error answer.</summary>
    IResult? LinkedApp(HttpContext c, long appId, out JsonNode? app)
    {
        var (_, m) = store.LauncherByKey(c);
        app = m?["linkedApps"]?.AsArray().Select(x => x?["app"]).FirstOrDefault(x => (long?)x?["id"] == appId);
        return m == null ? Results.Json(Program.Wrap(null, 401, "Invalid X-API-KEY"), statusCode: 401)
            : app == null ? Results.Json(Program.Wrap(null, 404, "App not found"), statusCode: 404) : null;
    }

    List<JsonNode> Dlcs(HttpContext c, JsonNode app)
    {
        string rel = $"users/{app["userId"]}/Apps/{app["id"]}/Dlcs", root = Program.Root(c, false);
        if (store.Path(rel) is not { } dir || !Directory.Exists(dir)) return [];
        return Directory.EnumerateDirectories(dir).Select(Path.GetFileName).Order(StringComparer.Ordinal)
            .Select(id => (Id: id!, Dlc: store.Json($"{rel}/{id}/dlc.json", c))).Where(d => d.Dlc != null).Select(d =>
            {
                var builds = d.Dlc!["builds"]?.AsObject();
                d.Dlc.AsObject().Remove("builds");
                d.Dlc["environments"] = new JsonArray(app["environments"]!.AsArray().Where(e => builds?[e!["id"]!.ToString()] != null).Select(e =>
                {
                    long build = (long)builds![e!["id"]!.ToString()]!;
                    string brel = $"{rel}/{d.Id}/Builds/{build}", version = store.BuildVersion(brel);
                    long size = store.Path(brel + "/files") is { } f && Directory.Exists(f) ? Directory.EnumerateFiles(f, "*", SearchOption.AllDirectories).Sum(x => new FileInfo(x).Length) : 0;
                    return (JsonNode)new JsonObject
                    {
                        ["environmentId"] = (long)e["id"]!, ["environmentName"] = (string?)e["name"], ["dlcBuildId"] = build, ["patchVersion"] = version,
                        ["customVersion"] = version, ["buildBaseUrl"] = $"{root}/{brel}/files", ["uncompressedFileSizeInBytes"] = size
                    };
                }).ToArray());
                return d.Dlc;
            }).ToList();
    }

    /// <summary>Checks key, session, the app's cloudSavesEnabled and (buy-to-play) ownership, then runs f on the player's slot under its lock.</summary>
    IResult Saves(HttpContext c, long appId, Func<SaveSlot, long, int, IResult> f)
    {
        if (LinkedApp(c, appId, out var app) is { } error) return error;
        if (store.UserOf(c) is not { Anonymous: false } u) return Fail(401, "CLOUD_SAVES.INVALID_SESSION", "Invalid session");
        if ((bool?)app!["addonServicesSettings"]?["cloudSavesEnabled"] != true) return Fail(403, "CLOUD_SAVES.DISABLED", "Cloud saves are off for this game");
        if ((bool?)app["monetizationSettings"]?["isBuyToPlay"] == true && store.Grants.GetValueOrDefault(u.Id)?.Any(g =>
                JsonSerializer.SerializeToNode(g) is { } n && (long?)n["appId"] == appId && n["dlcId"] == null) != true)
            return Fail(403, "CLOUD_SAVES.NOT_ENTITLED", "You do not own this game");
        var settings = app["cloudSaveSettings"];
        var slot = _saves.GetOrAdd((appId, u.Id), _ => new SaveSlot());
        lock (slot) return f(slot, (long?)settings?["perPlayerQuotaBytes"] ?? 209715200, Math.Max(1, (int?)settings?["maxVersionsToKeep"] ?? 5));
    }

    static object Version(SaveVersion v, SaveSlot s) => new
    {
        id = v.Id, versionNumber = v.Number, sizeBytes = v.Size, contentHash = v.Hash, createdAt = v.CreatedAt,
        clientTimestampUtc = v.ClientTs, machineName = v.Machine, appVersion = v.AppVersion, isHead = v.Id == s.Head
    };

    static object Status(SaveSlot s, long quota) => new
    {
        head = s.Versions.FirstOrDefault(v => v.Id == s.Head) is { } h ? Version(h, s) : null,
        versions = s.Versions.OrderByDescending(v => v.Number).Select(v => Version(v, s)).ToList(),
        usedBytes = s.Versions.Sum(v => v.Size), perPlayerQuotaBytes = quota
    };

    static IResult Fail(int status, string code, string message) =>
        Results.Json(new { isSuccess = false, statusCode = status, result = (object?)null, errorCode = code, errorMessages = new[] { message } }, statusCode: status);
}
