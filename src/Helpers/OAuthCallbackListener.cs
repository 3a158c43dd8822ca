/*
 * Runs a small loopback HTTP server on a raw TcpListener that waits for the browser redirect at
 * the end of an OAuth sign-in, and returns the full callback URL. WaitForCallbackAsync starts the
 * listener and accepts connections in a background loop. Each connection goes to
 * HandleTcpCallbackAsync, which reads the request line, sends back an HTML page, and completes the
 * shared TaskCompletionSource when the query holds an error, a code or an access token. A request
 * with none of these gets a page whose script moves the URL fragment into the query and reloads,
 * so the data arrives in a second request. Cancellation, Stop or Dispose end the listening. The
 * waiter gets null on cancellation or failure.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using GameLauncher.Models.Patcher.Manifest;

namespace GameLauncher.Helpers
{
    public class OAuthCallbackListener : IDisposable
    {
        /// <summary>
        /// Bound to IPAddress.Loopback, so only connections from this machine reach it.
        /// </summary>
        private readonly TcpListener _tcpListener;
        /// <summary>
        /// The first TrySet call completes it and later ones do nothing. It is created once in the
        /// constructor, so a second wait on the same instance sees the first outcome.
        /// </summary>
        private readonly TaskCompletionSource<string> _callbackReceivedSource;
        /// <summary>
        /// Used only for the title shown on the response pages; when it is null the pages use "Game
        /// Launcher".
        /// </summary>
        private readonly LauncherManifestJSON? _manifest;
        private readonly int _port;
        private bool _disposed;
        /// <summary>
        /// Volatile because Stop writes it from whichever thread calls Stop, while the background
        /// loop's exception filter reads it.
        /// </summary>
        private volatile bool _stopped;

        public OAuthCallbackListener(string listenerPrefix, LauncherManifestJSON? manifest = null)
        {
            try
            {
                App.LogErrorToFile($"[OAuthCallback] Constructor called with prefix: {listenerPrefix}");

                _port = 54321;
                if (Uri.TryCreate(listenerPrefix, UriKind.Absolute, out var uri))
                {
                    _port = uri.Port;
                }

                _manifest = manifest;
                _tcpListener = new TcpListener(IPAddress.Loopback, _port);
                _callbackReceivedSource = new TaskCompletionSource<string>();

                App.LogErrorToFile($"[OAuthCallback] TcpListener created on port {_port}");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OAuthCallback] Constructor error: {ex.Message}\n{ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Starts the listener and waits for the OAuth callback
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for cleanup</param>
        /// <returns>The full callback URL (including query), or null if cancelled or failed</returns>
        public async Task<string?> WaitForCallbackAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                App.LogErrorToFile($"[OAuthCallback] WaitForCallbackAsync called, starting TcpListener on port {_port}...");

                // Stop sets this flag, including from the finally block of an earlier call, so it
                // is cleared here; otherwise the first error in this run would be taken as a
                // deliberate stop.
                _stopped = false;
                _tcpListener.Start();

                App.LogErrorToFile($"[OAuthCallback] TcpListener started successfully on http://localhost:{_port}/");

                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                // Cancelling completes the task as cancelled, so the await below throws and the
                // method returns null. It also stops the listener, so a pending accept fails and
                // the loop exits.
                linkedCts.Token.Register(() =>
                {
                    App.LogErrorToFile("[OAuthCallback] Cancellation requested, stopping listener");
                    _callbackReceivedSource.TrySetCanceled();
                    Stop();
                });

                App.LogErrorToFile("[OAuthCallback] Starting background listener task...");

                _ = Task.Run(async () =>
                {
                    try
                    {
                        App.LogErrorToFile("[OAuthCallback] Listener loop started");

                        while (!linkedCts.Token.IsCancellationRequested)
                        {
                            try
                            {
                                App.LogErrorToFile("[OAuthCallback] Waiting for TCP connection...");

                                var acceptTask = _tcpListener.AcceptTcpClientAsync();
                                // Task.Delay(-1, token) completes only when the token is
                                // cancelled, so WhenAny returns either for a new connection or for
                                // cancellation.
                                var completedTask = await Task.WhenAny(acceptTask, Task.Delay(-1, linkedCts.Token));

                                if (completedTask != acceptTask)
                                {
                                    break;
                                }

                                var client = await acceptTask;
                                App.LogErrorToFile($"[OAuthCallback] TCP connection received from {client.Client.RemoteEndPoint}");

                                // Each connection is handled on its own task, so an idle one does
                                // not hold up the next. A request without callback data gets a page.
                                _ = Task.Run(async () =>
                                {
                                    // The client is disposed only after the handler has sent its
                                    // response and waited its 500 ms delay.
                                    using (client)
                                    {
                                        await HandleTcpCallbackAsync(client);
                                    }
                                });

                                // Stop once a connection has supplied the result. One still being
                                // handled ends the loop through Stop, which breaks the next accept.
                                if (_callbackReceivedSource.Task.IsCompleted)
                                {
                                    break;
                                }
                            }
                            catch (SocketException socketEx) when (socketEx.SocketErrorCode == SocketError.Interrupted)
                            {
                                App.LogErrorToFile("[OAuthCallback] Listener was stopped (expected)");
                                break;
                            }
                            catch (Exception) when (_stopped)
                            {
                                App.LogErrorToFile("[OAuthCallback] Listener was stopped (expected)");
                                break;
                            }
                            catch (Exception) when (linkedCts.Token.IsCancellationRequested)
                            {
                                App.LogErrorToFile("[OAuthCallback] Listener cancelled");
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Any other error is only logged and the loop accepts again, so
                                // one failed accept does not end the wait.
                                App.LogErrorToFile($"[OAuthCallback] Error accepting connection: {ex.Message}\n{ex.StackTrace}");
                            }
                        }

                        App.LogErrorToFile("[OAuthCallback] Listener loop ended");
                        // If a handler has already set a result, this does nothing. Otherwise the
                        // waiter is released with a cancellation. After that, a handler still
                        // running can no longer set its result.
                        _callbackReceivedSource.TrySetCanceled();
                    }
                    catch (Exception listenerEx)
                    {
                        App.LogErrorToFile($"[OAuthCallback] Listener task error: {listenerEx.Message}\n{listenerEx.StackTrace}");
                        // An unexpected loop error reaches the await below as an exception, and
                        // the general catch turns it into null.
                        _callbackReceivedSource.TrySetException(listenerEx);
                    }
                }, linkedCts.Token);

                App.LogErrorToFile("[OAuthCallback] Background task started, waiting for callback...");
                // Waits until a handler sets the result or an error, the caller cancels, or the
                // loop ends.
                var result = await _callbackReceivedSource.Task;
                // The query and fragment are cut off before logging, so codes and tokens are not
                // written to the log.
                App.LogErrorToFile($"[OAuthCallback] Callback completed: {WithoutQuery(result)}");
                return result;
            }
            catch (OperationCanceledException)
            {
                App.LogErrorToFile("[OAuthCallback] Waiting for callback was cancelled");
                // This also covers the loop ending without a result, because a cancelled
                // TaskCompletionSource throws TaskCanceledException, which derives from
                // OperationCanceledException.
                return null;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OAuthCallback] Error in WaitForCallbackAsync: {ex.GetType().Name} - {ex.Message}\n{ex.StackTrace}");
                return null;
            }
            finally
            {
                App.LogErrorToFile("[OAuthCallback] WaitForCallbackAsync finally block, stopping listener");
                // Runs for every outcome, so the port is released after each wait.
                Stop();
            }
        }

        /// <summary>
        /// Stops the TCP listener
        /// </summary>
        public void Stop()
        {
            try
            {
                _stopped = true;
                // Any exception from stopping is swallowed, so the cancellation callback, the
                // finally block and Dispose can all call Stop in any order.
                _tcpListener.Stop();
            }
            catch (Exception)
            {
            }
        }

        private static string WithoutQuery(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            int queryIndex = url.IndexOfAny(new[] { '?', '#' });
            return queryIndex >= 0 ? url.Substring(0, queryIndex) : url;
        }

        /// <summary>
        /// Handles the TCP connection directly, parsing the HTTP request and returning a response page
        /// </summary>
        private async Task HandleTcpCallbackAsync(TcpClient client)
        {
            try
            {
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // The first line looks like "GET /callback?code=abc HTTP/1.1". An empty line
                    // or a closed stream ends the connection with no response.
                    var requestLine = await reader.ReadLineAsync();
                    if (string.IsNullOrEmpty(requestLine))
                    {
                        return;
                    }

                    // In the example, parts[1] is "/callback?code=abc". A line with fewer than two
                    // parts is dropped without a response.
                    var parts = requestLine.Split(' ');
                    if (parts.Length < 2)
                    {
                        return;
                    }

                    var requestPath = parts[1];
                    App.LogErrorToFile($"[OAuthCallback] Request path: {WithoutQuery(requestPath)}");

                    string? headerLine;
                    // Reads and discards the headers up to the blank line or the end of the
                    // stream. Only the request target is used, and no body is read.
                    do
                    {
                        headerLine = await reader.ReadLineAsync();
                    } while (headerLine != null && !string.IsNullOrEmpty(headerLine));

                    var queryString = "";
                    var questionMarkIndex = requestPath.IndexOf('?');
                    if (questionMarkIndex >= 0)
                    {
                        // The query keeps its leading '?'; HttpUtility.ParseQueryString skips it
                        // when parsing.
                        queryString = requestPath.Substring(questionMarkIndex);
                    }

                    string callbackUrl = $"http://localhost:{_port}{requestPath}";
                    App.LogErrorToFile($"[OAuthCallback] Full callback URL: {WithoutQuery(callbackUrl)}");

                    // This check comes first, so a query with both error= and code= is handled as
                    // an error. The error URL still becomes the result, so the caller can read the
                    // error from it.
                    if (!string.IsNullOrEmpty(queryString) && queryString.Contains("error="))
                    {
                        App.LogErrorToFile($"[OAuthCallback] Received OAuth error in query: {queryString}");

                        var queryParams = HttpUtility.ParseQueryString(queryString);
                        string errorCode = queryParams["error"] ?? "Unknown error";
                        string errorDescription = queryParams["error_description"] ?? "Authentication failed";

                        App.LogErrorToFile($"[OAuthCallback] Error: {errorCode}, Description: {errorDescription}");

                        string errorHtml = GetErrorHtml(errorCode, errorDescription);
                        await SendHttpResponse(stream, errorHtml);

                        App.LogErrorToFile("[OAuthCallback] Error response sent, signaling completion with error URL");
                        _callbackReceivedSource.TrySetResult(callbackUrl);
                        return;
                    }

                    // These are substring tests on the raw query, not on parsed parameter names;
                    // "?code=abc" and "?access_token=t" both count as success.
                    if (!string.IsNullOrEmpty(queryString) &&
                        (queryString.Contains("access_token") || queryString.Contains("code=")))
                    {
                        var hasCode = queryString.Contains("code=");
                        var hasToken = queryString.Contains("access_token");

                        App.LogErrorToFile($"[OAuthCallback] Received OAuth callback (hasCode: {hasCode}, hasToken: {hasToken})");

                        var successHtml = GetSuccessHtml();
                        App.LogErrorToFile($"[OAuthCallback] Success HTML loaded, size: {successHtml.Length} chars");

                        await SendHttpResponse(stream, successHtml);

                        App.LogErrorToFile("[OAuthCallback] Success response sent, signaling completion");
                        _callbackReceivedSource.TrySetResult(callbackUrl);
                        return;
                    }

                    // When neither case matched, no result is set and the loop keeps accepting.
                    // Browsers do not send the part after '#', so tokens returned in a fragment
                    // only arrive once this page's script requests them again in the query.
                    var htmlResponse = GetTokenExtractionHtmlResponse();
                    await SendHttpResponse(stream, htmlResponse);
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OAuthCallback] Error handling TCP callback: {ex.Message}\n{ex.StackTrace}");
                // A failure while handling one connection fails the whole wait, and
                // WaitForCallbackAsync then returns null.
                _callbackReceivedSource.TrySetException(ex);
            }
        }

        /// <summary>
        /// Writes a minimal HTTP/1.1 response. Content-Length is the UTF-8 byte count, not the
        /// character count, which matters for the emoji in the error page; "Connection: close"
        /// tells the browser not to reuse the socket.
        /// </summary>
        private async Task SendHttpResponse(NetworkStream stream, string html, int statusCode = 200)
        {
            try
            {
                var htmlBytes = Encoding.UTF8.GetBytes(html);
                // Any status other than 200 gets the text "Error".
                var statusText = statusCode == 200 ? "OK" : "Error";

                var responseBuilder = new StringBuilder();
                responseBuilder.AppendLine($"HTTP/1.1 {statusCode} {statusText}");
                responseBuilder.AppendLine("Content-Type: text/html; charset=utf-8");
                responseBuilder.AppendLine($"Content-Length: {htmlBytes.Length}");
                responseBuilder.AppendLine("Cache-Control: no-cache, no-store, must-revalidate");
                responseBuilder.AppendLine("Connection: close");
                responseBuilder.AppendLine();

                var headerBytes = Encoding.UTF8.GetBytes(responseBuilder.ToString());
                await stream.WriteAsync(headerBytes, 0, headerBytes.Length);
                await stream.WriteAsync(htmlBytes, 0, htmlBytes.Length);
                await stream.FlushAsync();

                // Keeps the connection open for 500 ms after the flush before the caller's using
                // blocks close the stream and client.
                await Task.Delay(500);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The script turns the fragment into a query, e.g. "#access_token=t&amp;type=bearer"
        /// reloads "/callback?access_token=t&amp;type=bearer" on the same origin. With no fragment
        /// it replaces the page with an error message and sends no second request.
        /// </summary>
        private string GetTokenExtractionHtmlResponse()
        {
            return @"
<!DOCTYPE html>
<html>
<head>
    <title>Processing Authentication...</title>
    <style>
        body {
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Oxygen, Ubuntu, Cantarell, sans-serif;
            display: flex;
            justify-content: center;
            align-items: center;
            height: 100vh;
            margin: 0;
            background: linear-gradient(135deg, #667eea 0%, #764ba2 100%);
            color: white;
        }
        .container {
            text-align: center;
            padding: 3rem;
            background: rgba(255, 255, 255, 0.1);
            border-radius: 1rem;
            backdrop-filter: blur(10px);
            box-shadow: 0 8px 32px 0 rgba(31, 38, 135, 0.37);
        }
        .loader {
            border: 4px solid rgba(255, 255, 255, 0.3);
            border-top: 4px solid white;
            border-radius: 50%;
            width: 40px;
            height: 40px;
            animation: spin 1s linear infinite;
            margin: 0 auto 1rem auto;
        }
        @keyframes spin {
            0% { transform: rotate(0deg); }
            100% { transform: rotate(360deg); }
        }
        h1 {
            margin: 0 0 1rem 0;
            font-size: 1.5rem;
        }
        p {
            margin: 0;
            opacity: 0.9;
            font-size: 0.875rem;
        }
    </style>
    <script>
        window.onload = function() {
            var hash = window.location.hash.substring(1);
            if (hash) {
                var params = new URLSearchParams(hash);
                var callbackUrl = window.location.origin + window.location.pathname + '?' + params.toString();
                window.location.href = callbackUrl;
            } else {
                document.body.innerHTML = ""<div class='container'><h1>Authentication Error</h1><p>No authentication tokens received.</p></div>"";
            }
        };
    </script>
</head>
<body>
    <div class='container'>
        <div class='loader'></div>
        <h1>Processing Authentication...</h1>
        <p>Please wait while we complete your sign-in.</p>
    </div>
</body>
</html>";
        }

        /// <summary>
        /// Reads the embedded success page and replaces every {LAUNCHER_TITLE} and
        /// {LAUNCHER_INITIALS} in it. A missing resource or any read error gives the built-in
        /// fallback page.
        /// </summary>
        private string GetSuccessHtml()
        {
            try
            {
                App.LogErrorToFile("[OAuthCallback] Loading embedded HTML template...");

                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "GameLauncher.Assets.HTML.OAuthSuccess.html";

                using var stream = assembly.GetManifestResourceStream(resourceName);
                if (stream == null)
                {
                    App.LogErrorToFile($"[OAuthCallback] Embedded HTML template not found: {resourceName}");
                    App.LogErrorToFile($"[OAuthCallback] Available resources: {string.Join(", ", assembly.GetManifestResourceNames())}");
                    return GetFallbackSuccessHtml();
                }

                App.LogErrorToFile("[OAuthCallback] Embedded HTML template found, reading content...");
                using var reader = new StreamReader(stream);
                var htmlContent = reader.ReadToEnd();

                App.LogErrorToFile($"[OAuthCallback] HTML content loaded, length: {htmlContent.Length} chars");

                var launcherTitle = _manifest?.Title ?? "Game Launcher";
                var launcherInitials = GetLauncherInitials(launcherTitle);

                htmlContent = htmlContent.Replace("{LAUNCHER_TITLE}", launcherTitle);
                htmlContent = htmlContent.Replace("{LAUNCHER_INITIALS}", launcherInitials);

                App.LogErrorToFile($"[OAuthCallback] HTML template customized for launcher: {launcherTitle}");
                return htmlContent;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OAuthCallback] Error loading HTML template: {ex.Message}");
                return GetFallbackSuccessHtml();
            }
        }

        /// <summary>
        /// Examples: "Game Launcher" gives "GL" from the first letters of the first two words,
        /// "Nova" gives "NO", "A" gives "A", and a blank title gives "GL".
        /// </summary>
        private string GetLauncherInitials(string launcherTitle)
        {
            if (string.IsNullOrWhiteSpace(launcherTitle))
            {
                return "GL";
            }

            string[] words = launcherTitle.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (words.Length >= 2)
            {
                return $"{words[0][0]}{words[1][0]}".ToUpper();
            }

            // A single word gives its first one or two characters, upper-cased with the current
            // culture.
            return launcherTitle.Substring(0, Math.Min(2, launcherTitle.Length)).ToUpper();
        }

        private string GetFallbackSuccessHtml()
        {
            // The fallback page closes itself after 3 seconds.
            var launcherTitle = _manifest?.Title ?? "Game Launcher";
            return @"<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8'>
    <title>Authentication Successful</title>
    <style>
        body {
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
            display: flex;
            justify-content: center;
            align-items: center;
            height: 100vh;
            margin: 0;
            background: #0f0f0f;
            color: white;
        }
        .container { text-align: center; padding: 3rem; }
        h1 { margin: 1rem 0; }
    </style>
</head>
<body>
    <div class='container'>
        <h1>✓ Authentication Successful!</h1>
        <p>You have successfully signed in to " + launcherTitle + @"</p>
        <p>This window will close automatically...</p>
        <script>setTimeout(() => window.close(), 3000);</script>
    </div>
</body>
</html>";
        }

        private string GetErrorHtml(string errorCode, string errorDescription)
        {
            var launcherTitle = _manifest?.Title ?? "Game Launcher";
            // "USER_BANNED" in any case picks the ban title and icon. The error code itself is not
            // shown on the page.
            var isBanErrorHtml = errorCode.Equals("USER_BANNED", StringComparison.OrdinalIgnoreCase);

            string title = isBanErrorHtml ? "Account Banned" : "Authentication Failed";
            string icon = isBanErrorHtml ? "🚫" : "⚠️";

            // The description and title are HTML-encoded before they go in; doubled braces in this
            // interpolated string produce literal CSS braces.
            return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8'>
    <title>{title}</title>
    <style>
        body {{
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
            display: flex;
            justify-content: center;
            align-items: center;
            height: 100vh;
            margin: 0;
            background: linear-gradient(135deg, #1a1a2e 0%, #16213e 100%);
            color: white;
        }}
        .container {{
            text-align: center;
            padding: 3rem;
            background: rgba(255, 255, 255, 0.05);
            border-radius: 1rem;
            backdrop-filter: blur(10px);
            box-shadow: 0 8px 32px rgba(0, 0, 0, 0.3);
            border: 1px solid rgba(255, 255, 255, 0.1);
            max-width: 400px;
        }}
        .icon {{
            font-size: 4rem;
            margin-bottom: 1rem;
        }}
        h1 {{
            margin: 0 0 1rem 0;
            color: #ff6b6b;
            font-size: 1.5rem;
        }}
        p {{
            margin: 0.5rem 0;
            opacity: 0.9;
            line-height: 1.5;
        }}
        .error-description {{
            color: #ffd93d;
            font-weight: 500;
            margin: 1rem 0;
        }}
        .close-note {{
            margin-top: 1.5rem;
            font-size: 0.85rem;
            opacity: 0.7;
        }}
        .launcher-title {{
            margin-top: 1.5rem;
            font-size: 0.75rem;
            opacity: 0.5;
        }}
    </style>
</head>
<body>
    <div class='container'>
        <div class='icon'>{icon}</div>
        <h1>{title}</h1>
        <p class='error-description'>{WebUtility.HtmlEncode(errorDescription)}</p>
        <p class='close-note'>You can close this window and return to the launcher.</p>
        <p class='launcher-title'>{WebUtility.HtmlEncode(launcherTitle)}</p>
        <script>setTimeout(() => window.close(), 5000);</script>
    </div>
</body>
</html>";
        }

        /// <summary>
        /// Safe to call more than once. After Stop, a pending wait ends through the loop's stop
        /// filter and its final TrySetCanceled, so it returns null.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            Stop();
            _disposed = true;
        }
    }
}
