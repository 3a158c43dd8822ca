using System.Xml.Serialization;

namespace GameLauncherCore;

/// <summary>
/// One game build as served in VersionInfo.info: its version, where its files live and the
/// files themselves. The element names are fixed by the backend's XML.
/// </summary>
[XmlRoot("VersionInfo")]
public class VersionInfo
{
    public string Version { get; set; } = string.Empty;

    /// <summary>Base URL the file paths are appended to.</summary>
    public string BaseDownloadURL { get; set; } = string.Empty;

    /// <summary>Further bases tried in order when a file fails from <see cref="BaseDownloadURL"/>.</summary>
    public List<string> MirrorBaseDownloadURLs { get; set; } = new();

    public List<VersionItem> Files { get; set; } = new();
}

/// <summary>One file of a build: relative path with '/' separators, size in bytes, XxHash64 (16 hex digits).</summary>
public class VersionItem
{
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Hash { get; set; } = string.Empty;

    /// <summary>Bytes fetched for this file. Files are served uncompressed, so this is the size.</summary>
    [XmlIgnore]
    public long CompressedFileSize => Size;
}
