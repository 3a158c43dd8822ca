using System.Text;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Interfaces;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncherCore.DownloadMonitor.Services;
using Xunit;

namespace GameLauncher.Tests.Core;

/// <summary>Downloads of a small build from a loopback server through DownloadManager.</summary>
public sealed class DownloadManagerTests : IDisposable
{
    private readonly LoopbackBuildServer _server = new();
    private readonly string _dir = Directory.CreateTempSubdirectory("coreinst").FullName;
    private readonly string _checkpoint;
    private readonly DownloadManager _manager = new(_ => { }, 2);

    /// <summary>
    /// The checkpoint lives in a sibling folder "&lt;dir&gt;.cache" rather than inside the install
    /// folder, so Dispose has to delete both.
    /// </summary>
    public DownloadManagerTests() => _checkpoint = Path.Combine(_dir + ".cache", "checksums.json");

    private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

    private static byte[] Big(int size, byte seed) => Enumerable.Range(0, size).Select(i => (byte)(i * 7 + seed)).ToArray();

    private Task<DownloadSession> Run(VersionInfo info, DownloadManager? manager = null) =>
        (manager ?? _manager).StartDownloadFromVersionInfoAsync("1", "Game", _dir, info, _checkpoint);

    /// <summary>
    /// Polls up to 500 times at 10 ms, about five seconds, before failing the test.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 500; i++)
        {
            if (condition()) return;
            await Task.Delay(10);
        }
        Assert.Fail("condition not reached");
    }

    [Fact]
    public async Task FreshInstallFetchesEveryFileAndStampsTheVersion()
    {
        // The nested path and the space in "level one.pak" make the download escape the URL and
        // create the folders.
        var info = _server.Publish("1.0.0", ("bin/run.sh", Bytes("#!/bin/sh")), ("data/level one.pak", Big(100_000, 1)));
        DownloadSession? completed = null;
        _manager.DownloadCompleted += (_, s) => completed = s;

        var session = await Run(info);

        Assert.Same(session, completed);
        Assert.Equal(2, session.FilesDownloaded);
        Assert.Equal(Big(100_000, 1), File.ReadAllBytes(Path.Combine(_dir, "data", "level one.pak")));
        Assert.Equal("1.0.0", PatchUtils.GetVersion(_dir, "App").ToString());
        Assert.Equal(100, _manager.GetProgress().OverallProgressPercentage);
        Assert.False(_manager.IsDownloadActive);
    }

    [Fact]
    public async Task UpdateFetchesOnlyTheChangedFile()
    {
        await Run(_server.Publish("1.0.0", ("a.txt", Bytes("same")), ("b.txt", Bytes("old"))));
        // Clearing here leaves only the update's requests to compare.
        _server.Requests.Clear();

        var session = await Run(_server.Publish("1.1.0", ("a.txt", Bytes("same")), ("b.txt", Bytes("new content"))));

        Assert.Equal(new[] { "b.txt" }, _server.Requests);
        Assert.Equal(1, session.FilesDownloaded);
        Assert.Equal("new content", File.ReadAllText(Path.Combine(_dir, "b.txt")));
        Assert.Equal("1.1.0", PatchUtils.GetVersion(_dir, "App").ToString());
    }

    [Fact]
    public async Task CorruptedLocalFileIsRepaired()
    {
        var info = _server.Publish("1.0.0", ("a.txt", Bytes("good")), ("b.txt", Bytes("fine")));
        await Run(info);
        File.WriteAllText(Path.Combine(_dir, "a.txt"), "evil"); // same size, other content
        _server.Requests.Clear();

        // The size matches the published one, so only a content check can make this run fetch
        // a.txt again.
        await Run(info);

        Assert.Equal(new[] { "a.txt" }, _server.Requests);
        Assert.Equal("good", File.ReadAllText(Path.Combine(_dir, "a.txt")));
    }

    [Fact]
    public async Task DeadBaseUrlFallsBackToMirrorAndReportsIt()
    {
        var info = _server.Publish("1.0.0", ("a.txt", Bytes("hello")));
        string dead = LoopbackBuildServer.DeadUrl();
        info.MirrorBaseDownloadURLs = new List<string> { _server.BaseUrl };
        info.BaseDownloadURL = dead;
        var sink = new RecordingSink();

        // The dead base URL is tried first and the mirror second, so the sink sees one failed
        // attempt before the winner ("after 1").
        await Run(info, new DownloadManager(_ => { }, 2, sink));

        Assert.Equal("hello", File.ReadAllText(Path.Combine(_dir, "a.txt")));
        Assert.Equal(new[] { $"{dead}a.txt eligible", $"{_server.BaseUrl}a.txt success" }, sink.Attempts);
        Assert.Equal($"{_server.BaseUrl}a.txt after 1", Assert.Single(sink.Used));
    }

    [Fact]
    public async Task EverySourceFailingRaisesDownloadFailed()
    {
        var info = _server.Publish("1.0.0", ("a.txt", Bytes("hello")));
        info.Files[0].Hash = "0000000000000000"; // the server's file never matches
        Exception? failed = null;
        _manager.DownloadFailed += (_, ex) => failed = ex;

        var thrown = await Assert.ThrowsAsync<IOException>(() => Run(info));

        Assert.Same(thrown, failed);
        // A failed session must leave neither a partial file nor a version stamp.
        Assert.False(File.Exists(Path.Combine(_dir, "a.txt")));
        Assert.False(PatchUtils.GetVersion(_dir, "App").IsValid);
    }

    [Fact]
    public async Task PauseHoldsTheTransferAndResumeContinuesFromWhereItStopped()
    {
        var info = _server.Publish("1.0.0", ("big.bin", Big(400_000, 3)));
        // At 15 ms per 8 KB chunk, 400_000 bytes take about 49 chunks, roughly 735 ms. That leaves
        // time to pause after 50_000 bytes.
        _server.ChunkDelayMs = 15;
        var run = Run(info);
        await WaitUntil(() => _manager.GetProgress().BytesDownloaded > 50_000);

        await _manager.PauseAsync();
        Assert.True(_manager.IsPaused);
        // The first 150 ms lets any chunk already in flight land. The next 300 ms must then add no
        // bytes.
        await Task.Delay(150);
        long held = _manager.GetProgress().BytesDownloaded;
        await Task.Delay(300);
        Assert.Equal(held, _manager.GetProgress().BytesDownloaded);
        Assert.False(run.IsCompleted);

        // Full speed again before resuming, so the rest finishes quickly.
        _server.ChunkDelayMs = 0;
        await _manager.ResumeAsync();
        await run;

        Assert.Equal(Big(400_000, 3), File.ReadAllBytes(Path.Combine(_dir, "big.bin")));
        // The last request carries "@offset", so the resume sent a Range request instead of
        // starting again from byte zero.
        Assert.Matches(@"^big\.bin@\d+$", _server.Requests.Last());
    }

    [Fact]
    public async Task CancelStopsTheSessionAndTheNextRunResumesThePartialFile()
    {
        var info = _server.Publish("1.0.0", ("big.bin", Big(400_000, 5)));
        _server.ChunkDelayMs = 15;
        var run = Run(info);
        await WaitUntil(() => _manager.GetProgress().BytesDownloaded > 50_000);

        await _manager.CancelAsync();

        // ThrowsAny also accepts TaskCanceledException and other subclasses.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
        Assert.False(_manager.IsDownloadActive);
        Assert.False(PatchUtils.GetVersion(_dir, "App").IsValid);

        _server.ChunkDelayMs = 0;
        await Run(info);
        // The partial file from the cancelled run is continued, not fetched whole.
        Assert.Matches(@"^big\.bin@\d+$", _server.Requests.Last());
        Assert.Equal(Big(400_000, 5), File.ReadAllBytes(Path.Combine(_dir, "big.bin")));
    }

    [Fact]
    public void VersionInfoXmlRoundTrips()
    {
        const string xml = "<VersionInfo><Version>1.0.0</Version><BaseDownloadURL>http://127.0.0.1:5080/files/</BaseDownloadURL>" +
            "<MirrorBaseDownloadURLs><string>http://127.0.0.1:5081/files/</string></MirrorBaseDownloadURLs>" +
            "<Files><VersionItem><Path>bin/run.sh</Path><Size>123</Size><Hash>0123456789abcdef</Hash></VersionItem></Files></VersionInfo>";

        var parsed = PatchUtils.DeserializeXMLToVersionInfo(xml)!;
        string path = Path.Combine(_dir, "cache", "VersionInfo.info");
        PatchUtils.SerializeVersionInfoToXML(parsed, path);
        var again = PatchUtils.DeserializeXMLToVersionInfo(File.ReadAllText(path))!;

        Assert.Equal("1.0.0", again.Version);
        Assert.Equal("http://127.0.0.1:5080/files/", again.BaseDownloadURL);
        Assert.Equal(new[] { "http://127.0.0.1:5081/files/" }, again.MirrorBaseDownloadURLs);
        var file = Assert.Single(again.Files);
        Assert.Equal(("bin/run.sh", 123L, "0123456789abcdef"), (file.Path, file.Size, file.Hash));
        // XML that is not a VersionInfo gives null rather than an exception.
        Assert.Null(PatchUtils.DeserializeXMLToVersionInfo("<html>not a build</html>"));
    }

    public void Dispose()
    {
        // Stops any session still running before the server it reads from goes away. Wait is used
        // because Dispose is synchronous.
        _manager.CancelAsync().Wait();
        _server.Dispose();
        try { Directory.Delete(_dir, true); Directory.Delete(_dir + ".cache", true); } catch { }
    }

    private sealed class RecordingSink : IMirrorTelemetrySink
    {
        public List<string> Attempts { get; } = new();
        public List<string> Used { get; } = new();
        /// <summary>
        /// The "url outcome" format matches the strings expected in the mirror test.
        /// </summary>
        public void TrackAttempt(string resourceType, string url, string outcome, long latencyMs) { lock (Attempts) Attempts.Add($"{url} {outcome}"); }
        public void TrackUsed(string resourceType, string winningUrl, int attemptsBefore, long totalLatencyMs, long bytesDownloaded) =>
            Used.Add($"{winningUrl} after {attemptsBefore}");
    }
}
