/*
 * Declares two callback sets: mod.io calls and events as JSON, and WebView download hooks for
 * target path, progress, completion and failure.
 */
using Newtonsoft.Json.Linq;

namespace GameLauncher.Services.Mods;

public interface IModioBridgeHandler
{
    void OnModioCall(string functionName, JArray args);

    void OnModioEvent(JObject data);
}

public interface IWebViewDownloadHandler
{
    string? GetDownloadTargetPath(string suggestedFileName);

    void OnDownloadCompleted(string filePath);

    void OnDownloadFailed(string reason);

    void OnDownloadProgress(string fileName, double percent);
}
