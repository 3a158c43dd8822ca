using System.Net;
using System.Net.Sockets;
using GameLauncherCore.DownloadMonitor.Models;

namespace GameLauncherCore.DownloadMonitor.Services;

/// <summary>Decides whether a failed fetch should fall back to the next source.</summary>
public static class MirrorEligibilityClassifier
{
    public static MirrorAttemptOutcome Classify(Exception ex, CancellationToken cancellationToken)
    {
        if (ex is OperationCanceledException)
            // A cancel nobody asked for is a timeout.
            return cancellationToken.IsCancellationRequested ? MirrorAttemptOutcome.Cancelled : MirrorAttemptOutcome.Eligible;

        if (ex is HttpRequestException http)
        {
            if (http.StatusCode is not { } status) return MirrorAttemptOutcome.Eligible; // no answer: connection failed
            int code = (int)status;
            return code >= 500 || status is HttpStatusCode.NotFound or HttpStatusCode.RequestTimeout
                       or HttpStatusCode.TooManyRequests or HttpStatusCode.Gone
                ? MirrorAttemptOutcome.Eligible
                : MirrorAttemptOutcome.NotEligible;
        }

        // Bad content (hash or size mismatch) and dropped connections.
        if (ex is InvalidDataException or SocketException || ex is IOException { InnerException: SocketException })
            return MirrorAttemptOutcome.Eligible;
        if (ex is HttpIOException) return MirrorAttemptOutcome.Eligible;

        return MirrorAttemptOutcome.NotEligible;
    }
}
