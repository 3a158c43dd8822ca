using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using GameLauncherCore;

namespace GameLauncher.Tests.Core;

/// <summary>
/// Serves a folder over HTTP on 127.0.0.1 for the download tests, honouring "Range: bytes=N-",
/// optionally slowed down, and records each request as "path" or "path@offset".
/// </summary>
public sealed class LoopbackBuildServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Root { get; } = Directory.CreateTempSubdirectory("coresrv").FullName;
    public string BaseUrl { get; }
    public ConcurrentQueue<string> Requests { get; } = new();
    /// <summary>Delay after each 8 KB written; 0 serves at full speed.</summary>
    public int ChunkDelayMs { get; set; }

    public LoopbackBuildServer()
    {
        // Binding port 0 lets the OS pick a free port. The port is released again so HttpListener
        // can take it.
        BaseUrl = $"http://127.0.0.1:{FreePort()}/build/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>An address nothing listens on.</summary>
    public static string DeadUrl() => $"http://127.0.0.1:{FreePort()}/build/";

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Writes the files into the served folder and returns the matching VersionInfo.</summary>
    public VersionInfo Publish(string version, params (string Path, byte[] Content)[] files)
    {
        var info = new VersionInfo { Version = version, BaseDownloadURL = BaseUrl };
        foreach (var (path, content) in files)
        {
            string full = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllBytes(full, content);
            // The hash comes from the file as written, using the same PatchUtils function the
            // download side has.
            info.Files.Add(new VersionItem { Path = path, Size = content.Length, Hash = PatchUtils.XxHash64(new FileInfo(full)) });
        }
        return info;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once the listener is closed, which ends the loop.
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            // Each request runs on its own task, so a slowed transfer does not hold up the others.
            _ = Task.Run(() => HandleAsync(ctx));
        }
    }

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        try
        {
            // Unescaping turns "level%20one.pak" back into the file name with a space.
            string rel = Uri.UnescapeDataString(ctx.Request.Url!.AbsolutePath["/build/".Length..]);
            string full = Path.Combine(Root, rel);
            string? range = ctx.Request.Headers["Range"];
            // Only the open form "bytes=N-" parses. "bytes=100-200" fails in long.Parse, and the
            // catch aborts the response.
            long offset = range?.StartsWith("bytes=") == true ? long.Parse(range[6..].TrimEnd('-')) : 0;
            // An offset of 0 is logged as the bare path, so "bytes=0-" looks like a fresh request.
            Requests.Enqueue(offset > 0 ? $"{rel}@{offset}" : rel);
            if (!File.Exists(full)) { ctx.Response.StatusCode = 404; ctx.Response.Close(); return; }
            byte[] data = File.ReadAllBytes(full);
            if (offset > 0)
            {
                ctx.Response.StatusCode = 206;
                // For example, 400_000 bytes from 60_000 gives "bytes 60000-399999/400000" and a
                // length of 340_000.
                ctx.Response.Headers["Content-Range"] = $"bytes {offset}-{data.Length - 1}/{data.Length}";
            }
            ctx.Response.ContentLength64 = data.Length - offset;
            for (long i = offset; i < data.Length; i += 8192)
            {
                await ctx.Response.OutputStream.WriteAsync(data.AsMemory((int)i, (int)Math.Min(8192, data.Length - i)));
                if (ChunkDelayMs > 0) await Task.Delay(ChunkDelayMs);
            }
            ctx.Response.Close();
        }
        catch { ctx.Response.Abort(); }
    }

    public void Dispose()
    {
        _listener.Close();
        try { Directory.Delete(Root, true); } catch { }
    }
}
