using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameLauncher.Models.Patcher;
using App = global::GameLauncher.App;

/// <summary>
/// Read-only view of the launcher's configuration sources.
///
/// <para>Lookup order is <b>runtime override &gt; launcher.config.json sidecar &gt;
/// executable trailer &gt; App.config</b>. The sidecar and the trailer are only ever read,
/// never created or modified. Keys and value types are identical across all sources.</para>
/// </summary>
public static class LauncherSettings
{
    /// <summary>
    /// Looked up only in the executable's directory, or the app base directory when that can't be
    /// resolved; it is never written.
    /// </summary>
    public const string SIDECAR_FILE_NAME = "launcher.config.json";

    /// <summary>
    /// Guards the one-time loading of the sidecar and trailer and the runtime-only
    /// override table.
    /// </summary>
    private static readonly object _gate = new();

    /// <summary>
    /// Runtime-only overrides that take precedence over every other source for the
    /// current session.
    /// </summary>
    private static readonly Dictionary<string, string> _runtimeOverrides = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Parsed sidecar values, or null when the sidecar is missing/unreadable (treated as
    /// absent).
    /// </summary>
    private static Dictionary<string, string>? _sidecarValues;

    /// <summary>
    /// True once the sidecar layer has been consulted (present or not). Lets the lazy load
    /// run exactly once per launcher lifetime without re-probing the filesystem on every Get.
    /// </summary>
    private static volatile bool _sidecarLoadAttempted;

    /// <summary>
    /// Full path the sidecar was resolved at (also when absent), for diagnostics.
    /// </summary>
    private static string? _sidecarPath;

    /// <summary>
    /// Captured parse failure, if the sidecar existed but was unreadable. Diagnostics only:
    /// a bad sidecar never throws into callers; it just means "absent".
    /// </summary>
    private static string? _sidecarError;

    /// <summary>
    /// True when a readable sidecar is in effect.
    /// </summary>
    public static bool HasSidecar
    {
        get
        {
            EnsureSidecarLoaded();
            Dictionary<string, string>? sidecar = _sidecarValues;
            // An empty but valid sidecar counts as absent here, though Get still consults its
            // (empty) dictionary.
            return sidecar != null && sidecar.Count > 0;
        }
    }

    /// <summary>
    /// Resolved sidecar path for diagnostics (resolved whether or not the file exists).
    /// </summary>
    public static string? SidecarPath
    {
        get
        {
            EnsureSidecarLoaded();
            return _sidecarPath;
        }
    }

    /// <summary>
    /// Short label of where the configuration came from: the sidecar and the executable
    /// trailer when present, plus App.config.
    /// </summary>
    public static string ConfigurationSource
    {
        get
        {
            EnsureSidecarLoaded();
            EnsureTrailerLoaded();
            List<string> dataSources = [];
            if (HasSidecar)
            {
                dataSources.Add(SIDECAR_FILE_NAME);
            }
            if (_trailerValues != null && _trailerValues.Count > 0)
            {
                dataSources.Add("executable trailer");
            }
            dataSources.Add("App.config");
            string source = string.Join(" + ", dataSources);
            // A parse error is appended so the diagnostic log shows why the sidecar was ignored.
            return _sidecarError == null
                ? source
                : source + " (sidecar present but unreadable: " + _sidecarError + ")";
        }
    }

    /// <summary>
    /// Resolves a configuration key using the documented order:
    /// runtime override &gt; launcher.config.json sidecar &gt; executable trailer &gt; App.config.
    /// Missing keys return null, exactly like <c>ConfigurationManager.AppSettings[key]</c>.
    /// </summary>
    public static string? Get(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        // Only the override table needs the lock; the sidecar and trailer dictionaries are filled
        // once and only read afterwards.
        lock (_gate)
        {
            if (_runtimeOverrides.TryGetValue(key, out string? overridden))
            {
                return overridden;
            }
        }

        EnsureSidecarLoaded();
        // Present keys win even with an empty string value, which then hides the trailer and
        // App.config entries for that key.
        if (_sidecarValues != null && _sidecarValues.TryGetValue(key, out string? sidecarValue))
        {
            return sidecarValue;
        }

        EnsureTrailerLoaded();
        if (_trailerValues != null && _trailerValues.TryGetValue(key, out string? trailerValue))
        {
            return trailerValue;
        }

        try
        {
            // A malformed App.config makes AppSettings throw; that is reduced to "not found".
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Sets a runtime-only override that takes precedence over all sources for the rest
    /// of the session. A null value clears the override.
    /// </summary>
    public static void SetOverride(string key, string? value)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        lock (_gate)
        {
            if (value == null)
            {
                // Clearing falls back to the sidecar, trailer or App.config value; SetAppSetting
                // never passes null, so its saved value stays overridden.
                _runtimeOverrides.Remove(key);
            }
            else
            {
                _runtimeOverrides[key] = value;
            }
        }
    }

    /// <summary>
    /// Loads and parses the sidecar next to the executable at most once. A missing file
    /// yields "no values"; a malformed file is logged and then ignored so a bad sidecar
    /// can never break a launch.
    /// </summary>
    private static void EnsureSidecarLoaded()
    {
        // Double-checked: the fast path avoids the lock after the first load, and the second check
        // inside the lock stops two threads from both reading the file. A call from the load
        // itself (its error log reads settings) returns at once instead of loading again.
        if (_sidecarLoadAttempted || Monitor.IsEntered(_gate))
        {
            return;
        }

        lock (_gate)
        {
            if (_sidecarLoadAttempted)
            {
                return;
            }

            try
            {
                string executableDirectory = ResolveExecutableDirectory();
                if (string.IsNullOrEmpty(executableDirectory))
                {
                    return;
                }

                _sidecarPath = Path.Combine(executableDirectory, SIDECAR_FILE_NAME);

                if (!File.Exists(_sidecarPath))
                {
                    return;
                }

                _sidecarValues = ParseSidecar(File.ReadAllText(_sidecarPath));
                Console.WriteLine($"[FLOW-1] LauncherSettings: loaded {_sidecarValues.Count} setting(s) from {SIDECAR_FILE_NAME}");
            }
            catch (Exception ex)
            {
                // A partly built result is dropped; a bad sidecar behaves as if there were none.
                _sidecarValues = null;
                _sidecarError = ex.Message;
                string message = "LauncherSettings.EnsureSidecarLoaded(): Could not read launcher.config.json - " + ex.Message;
                Console.WriteLine(message);
                // Logging is wrapped so a failing logger cannot break settings lookups.
                try { App.LogErrorToFile(message); } catch { }
            }
            finally
            {
                // Set after the attempt, failing or not, so a read is not retried on every Get
                // and other threads see the flag only once the values are in place.
                _sidecarLoadAttempted = true;
            }
        }
    }

    /// <summary>
    /// Flat string-value JSON object parser (sidecar and trailer share the format). Strings
    /// are unescaped, booleans become "true"/"false", numbers keep their raw token. Nested
    /// objects, arrays and nulls are skipped as absent.
    /// </summary>
    private static Dictionary<string, string> ParseSidecar(string json)
    {
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        using JsonDocument document = JsonDocument.Parse(json);

        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            // A top-level array or scalar parses fine but yields no settings instead of an error.
            return values;
        }

        foreach (JsonProperty property in document.RootElement.EnumerateObject())
        {
            string? scalar = property.Value.ValueKind switch
            {
                JsonValueKind.String => property.Value.GetString(),
                JsonValueKind.Number => property.Value.GetRawText(),
                JsonValueKind.True => "true",
                JsonValueKind.False => "false",
                _ => null // Nested objects / arrays / null are absent - not valid for a flat sidecar.
            };

            if (scalar != null)
            {
                // Duplicate names don't throw; the last occurrence wins, also across case
                // variants.
                values[property.Name] = scalar;
            }
        }

        return values;
    }

    /// <summary>
    /// The executable trailer marker: 15 ASCII chars + a NUL terminator = 16 bytes.
    /// </summary>
    private static readonly byte[] TrailerMarker =
        System.Text.Encoding.ASCII.GetBytes("GLC-IDENTITY-v1\0");

    /// <summary>
    /// Sanity cap on a declared trailer payload: a corrupt length must not trigger a
    /// huge read before being rejected.
    /// </summary>
    private const int TrailerMaxPayloadBytes = 1_000_000;

    /// <summary>
    /// Parsed values of the settings trailer embedded at the end of the executable, or null
    /// when no valid trailer is embedded.
    /// </summary>
    private static Dictionary<string, string>? _trailerValues;
    private static volatile bool _trailerLoadAttempted;

    /// <summary>
    /// Reads a flat JSON object embedded at the end of the executable before the
    /// int32 LE length and the ASCII marker. The file is opened with FileShare.ReadWrite.
    /// A missing, torn or oversized trailer yields "no values" and never throws into a launch.
    /// </summary>
    private static void EnsureTrailerLoaded()
    {
        if (_trailerLoadAttempted || Monitor.IsEntered(_gate))
        {
            return;
        }

        lock (_gate)
        {
            if (_trailerLoadAttempted)
            {
                return;
            }

            try
            {
                string? exePath = Environment.ProcessPath;
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
                {
                    return;
                }

                using FileStream stream = new(exePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // 16 marker bytes plus 4 length bytes give a fixed 20-byte tail.
                int trailerFixedSize = TrailerMarker.Length + 4; // marker + int32 length
                // Files shorter than that cannot hold a trailer, and the negative seeks below
                // would fail.
                if (stream.Length < trailerFixedSize)
                {
                    return;
                }

                // Marker is the LAST 16 bytes; the length sits in the 4 bytes before it.
                stream.Seek(-TrailerMarker.Length, SeekOrigin.End);
                byte[] markerBytes = new byte[TrailerMarker.Length];
                stream.ReadExactly(markerBytes);
                for (int i = 0; i < markerBytes.Length; i++)
                {
                    if (markerBytes[i] != TrailerMarker[i])
                    {
                        return; // No trailer embedded.
                    }
                }

                stream.Seek(-trailerFixedSize, SeekOrigin.End);
                byte[] lengthBytes = new byte[4];
                stream.ReadExactly(lengthBytes);
                // BitConverter uses the machine's byte order; the layout is little-endian, which
                // matches the usual x64 and ARM64 hosts.
                int payloadLength = BitConverter.ToInt32(lengthBytes, 0);
                // Checked against the cap before allocating; the size test keeps the seek inside
                // the file. Example: a 30-byte payload in a 1,000-byte file starts at offset 950.
                if (payloadLength <= 0 || payloadLength > TrailerMaxPayloadBytes
                    || payloadLength + trailerFixedSize > stream.Length)
                {
                    return; // Torn/corrupt length: treat as no trailer.
                }

                stream.Seek(-(trailerFixedSize + payloadLength), SeekOrigin.End);
                byte[] payload = new byte[payloadLength];
                stream.ReadExactly(payload);
                // Any JSON error from the payload goes to the catch and leaves the trailer absent,
                // as for the sidecar.
                _trailerValues = ParseSidecar(System.Text.Encoding.UTF8.GetString(payload));
                Console.WriteLine($"[FLOW-1] LauncherSettings: loaded {_trailerValues.Count} setting(s) from the executable trailer");
            }
            catch (Exception ex)
            {
                _trailerValues = null;
                string message = "LauncherSettings.EnsureTrailerLoaded(): Could not read the identity trailer - " + ex.Message;
                Console.WriteLine(message);
                try { App.LogErrorToFile(message); } catch { }
            }
            finally
            {
                _trailerLoadAttempted = true;
            }
        }
    }

    /// <summary>
    /// Resolves the directory holding the running executable; the app base directory stands
    /// in when the platform can't report a process path.
    /// </summary>
    private static string ResolveExecutableDirectory()
    {
        string? processPath = Environment.ProcessPath;
        if (!string.IsNullOrEmpty(processPath))
        {
            string? directory = Path.GetDirectoryName(processPath);
            if (!string.IsNullOrEmpty(directory))
            {
                return directory;
            }
        }

        // Used when the process path is unavailable or has no directory part.
        return AppContext.BaseDirectory;
    }
}
