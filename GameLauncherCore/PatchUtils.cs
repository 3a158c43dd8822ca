using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace GameLauncherCore;

/// <summary>Settings the patcher reads while it runs.</summary>
public static class PatchParameters
{
    private static long _maxBandwidth;

    /// <summary>Download cap in bytes per second shared by all transfers; 0 means unlimited. Read on every chunk.</summary>
    public static long MaxBandwidthBytesPerSecond
    {
        get => Interlocked.Read(ref _maxBandwidth);
        set => Interlocked.Exchange(ref _maxBandwidth, Math.Max(0, value));
    }
}

/// <summary>A version stamp read from an installation; invalid when missing or blank.</summary>
public readonly struct VersionCode
{
    private readonly string? _value;

    public VersionCode(string? value) => _value = value?.Trim();

    public bool IsValid => !string.IsNullOrEmpty(_value);

    public override string ToString() => _value ?? string.Empty;
}

/// <summary>Version files, hashing and process helpers of the patcher.</summary>
public static class PatchUtils
{
    /// <summary>The project whose stamp a finished download writes (InstalledVersionReader reads "App").</summary>
    internal const string DefaultVersionHolder = "App";

    private static readonly XmlSerializer VersionInfoSerializer = new(typeof(VersionInfo));
    private static FileStream? _instanceLock;

    /// <summary>Path of the stamp file holding the installed version of <paramref name="project"/> (AppInfo.IsValidGameInstallation looks for App_version.data).</summary>
    internal static string GetVersionFilePath(string directory, string project) =>
        Path.Combine(directory, project + "_version.data");

    /// <summary>Reads the version stamp a completed download wrote into <paramref name="directory"/>.</summary>
    public static VersionCode GetVersion(string directory, string project)
    {
        string path = GetVersionFilePath(directory, project);
        return File.Exists(path) ? new VersionCode(File.ReadAllText(path)) : default;
    }

    internal static void SetVersion(string directory, string project, string version) =>
        File.WriteAllText(GetVersionFilePath(directory, project), version);

    /// <summary>
    /// The installed version of <paramref name="project"/> in <paramref name="directory"/>; with no
    /// directory, the version of the running program (informational version without build metadata).
    /// </summary>
    public static string GetCurrentAppVersion(string? directory, string? project)
    {
        if (!string.IsNullOrEmpty(directory))
            return GetVersion(directory, project ?? DefaultVersionHolder).ToString();

        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        string? info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrEmpty(info))
        {
            int plus = info.IndexOf('+');
            return plus >= 0 ? info[..plus] : info;
        }
        return assembly.GetName().Version?.ToString() ?? string.Empty;
    }

    /// <summary>Where the self-patcher ships: the SelfPatcher folder beside the running program.</summary>
    public static string GetDefaultSelfPatcherExecutablePath(string executableName) =>
        Path.Combine(AppContext.BaseDirectory, "SelfPatcher", executableName);

    /// <summary>XxHash64 of the file's content as 16 lowercase hex digits.</summary>
    public static string XxHash64(FileInfo file)
    {
        using var stream = file.OpenRead();
        var hash = new System.IO.Hashing.XxHash64();
        hash.Append(stream);
        return hash.GetCurrentHashAsUInt64().ToString("x16");
    }

    internal static async Task<string> XxHash64Async(string path, CancellationToken ct)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16, useAsync: true);
        var hash = new System.IO.Hashing.XxHash64();
        await hash.AppendAsync(stream, ct);
        return hash.GetCurrentHashAsUInt64().ToString("x16");
    }

    /// <summary>Parses VersionInfo XML; null when the text is not a VersionInfo document.</summary>
    public static VersionInfo? DeserializeXMLToVersionInfo(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml)) return null;
        try
        {
            using var reader = XmlReader.Create(new StringReader(xml.TrimStart('\uFEFF')),
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            return VersionInfoSerializer.Deserialize(reader) as VersionInfo;
        }
        catch (InvalidOperationException) { return null; }
        catch (XmlException) { return null; }
    }

    /// <summary>Writes <paramref name="info"/> as VersionInfo XML to <paramref name="path"/>, creating its folder.</summary>
    public static void SerializeVersionInfoToXML(VersionInfo info, string path)
    {
        string? dir = Path.GetDirectoryName(Path.GetFullPath(path));
        if (dir != null) Directory.CreateDirectory(dir);
        using var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true });
        VersionInfoSerializer.Serialize(writer, info);
    }

    /// <summary>
    /// Takes this user's launcher instance lock (a file under the temp folder held open exclusively
    /// for the life of the process). Returns true when another running instance holds it; a lock
    /// left by a process that has ended is released by the OS and taken over.
    /// </summary>
    public static bool SmartSingleInstanceCheck()
    {
        if (_instanceLock != null) return false;
        string name = (Assembly.GetEntryAssembly()?.GetName().Name ?? "GameLauncher") + "." + Environment.UserName + ".instance.lock";
        try
        {
            _instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), name), FileMode.OpenOrCreate,
                FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
            return false;
        }
        catch (IOException)
        {
            return true;
        }
    }
}
