// Stand-in for the launcher build CDN: a newer launcher build is the folder data/launchers/{lid}/builds/{id}/,
// served as a zip (fixed entry times, so its bytes and SHA-256 never change). The status JSON's
// lastLauncherBuilds.windows gets that zip's URL, file name, SHA-256 (hex) and size when its build has a folder.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Backend;

public static class LauncherBuilds
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/launchers/{lid:long}/status.json", (HttpContext c, long lid) =>
        {
            if (store.Json($"launchers/{lid}/status.json", c) is not { } status) return Results.NotFound();
            if (status["lastLauncherBuilds"]?["windows"] is JsonObject w && (long?)w["launcherBuildId"] is long id && Zip(store, lid, id) is { } zip)
            {
                w["zipFileName"] = $"launcher_build_{id}.zip";
                w["downloadZipUrl"] = $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/launchers/{lid}/builds/{id}.zip";
                w["zipFileHash"] = Convert.ToHexStringLower(SHA256.HashData(zip));
                w["zipFileSize"] = zip.Length;
            }
            return Results.Json(status);
        });
        app.MapGet("/launchers/{lid:long}/builds/{file}", (long lid, string file) =>
            file.EndsWith(".zip") && long.TryParse(file[..^4], out long id) && Zip(store, lid, id) is { } zip
                ? Results.File(zip, "application/zip") : Results.NotFound());
    }

    /// <summary>The build folder zipped, or null when there is none.</summary>
    static byte[]? Zip(Store store, long lid, long id)
    {
        if (store.Path($"launchers/{lid}/builds/{id}") is not { } dir || !Directory.Exists(dir)) return null;
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Order())
            {
                var entry = zip.CreateEntry(Path.GetRelativePath(dir, f).Replace('\\', '/'));
                entry.LastWriteTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
                using var s = entry.Open();
                s.Write(File.ReadAllBytes(f));
            }
        return ms.ToArray();
    }
}
