/*
 * Local HTTP server for service tests. It picks a free loopback port, listens there with
 * HttpListener, and sets LauncherSettings overrides so the launcher's clients send their requests
 * to it. A background loop records each request (method, path with query, body and Authorization
 * header) in Requests. It serves paths under /blobs/ from the in-memory Blobs store and hands
 * every other path to the route function for a status and JSON body. Dispose clears the BackendUrl
 * override and closes the listener, which ends the loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Tests.Services;

/// <summary>
/// HttpListener on 127.0.0.1 answering through a route function; also points the launcher's
/// BackendUrl override at itself.
/// </summary>
public sealed class LoopbackBackend : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<string, string, string, (int Status, string Body)> _route;
    public string BaseUrl { get; }
    public ConcurrentBag<(string Method, string Path, string Body, string? Auth)> Requests { get; } = new();
    public ConcurrentDictionary<string, byte[]> Blobs { get; } = new();

    public LoopbackBackend(Func<string, string, string, (int Status, string Body)> route)
    {
        _route = route;
        // Binding a TcpListener to port 0 lets the OS choose a free port, which is read and then
        // released so HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        // The overrides are set in the constructor, so they apply as soon as the instance exists.
        LauncherSettings.SetOverride("BackendUrl", BaseUrl);
        LauncherSettings.SetOverride("ClientId", "test-client");
        LauncherSettings.SetOverride("LauncherId", "5");
        _ = Task.Run(LoopAsync);
    }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once the listener is closed; returning on that ends the loop.
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            var path = ctx.Request.Url!.PathAndQuery;
            using var ms = new MemoryStream();
            // The body is read into memory once and used for the request record, the blob store
            // and the route.
            await ctx.Request.InputStream.CopyToAsync(ms);
            Requests.Add((ctx.Request.HttpMethod, path, Encoding.UTF8.GetString(ms.ToArray()), ctx.Request.Headers["Authorization"]));

            byte[] payload;
            if (path.StartsWith("/blobs/"))
            {
                // Presigned-URL stand-in: PUT stores the bytes, GET returns them.
                if (ctx.Request.HttpMethod == "PUT") { Blobs[path] = ms.ToArray(); payload = Array.Empty<byte>(); }
                else payload = Blobs.TryGetValue(path, out var b) ? b : Array.Empty<byte>();
                ctx.Response.StatusCode = 200;
            }
            else
            {
                var (status, body) = _route(ctx.Request.HttpMethod, path, Encoding.UTF8.GetString(ms.ToArray()));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                payload = Encoding.UTF8.GetBytes(body);
            }
            await ctx.Response.OutputStream.WriteAsync(payload);
            // Closing the response sends it. Requests are handled one after another, since the
            // loop waits for this one to finish before taking the next.
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        LauncherSettings.SetOverride("BackendUrl", null);
        _listener.Close();
    }
}

[CollectionDefinition("Backend", DisableParallelization = true)]
public class BackendCollection { }
