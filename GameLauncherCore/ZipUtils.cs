using System.IO.Compression;

namespace GameLauncherCore;

/// <summary>Zips a folder's contents and unpacks a zip into a folder.</summary>
public static class ZipUtils
{
    /// <summary>Writes every file under <paramref name="sourceDirectory"/> (relative paths, no root folder) to a new zip, replacing an existing one.</summary>
    public static void CompressFolder(string sourceDirectory, string zipPath)
    {
        string? parent = Path.GetDirectoryName(Path.GetFullPath(zipPath));
        if (parent != null) Directory.CreateDirectory(parent);
        if (File.Exists(zipPath)) File.Delete(zipPath);
        ZipFile.CreateFromDirectory(sourceDirectory, zipPath, CompressionLevel.Optimal, includeBaseDirectory: false);
    }

    /// <summary>Extracts the zip into <paramref name="targetDirectory"/>, overwriting files of the same name.</summary>
    public static void DecompressFolder(string zipPath, string targetDirectory)
    {
        Directory.CreateDirectory(targetDirectory);
        ZipFile.ExtractToDirectory(zipPath, targetDirectory, overwriteFiles: true);
    }
}
