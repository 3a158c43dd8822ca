/*
 * Holds one DLC entry for display and decides whether an installed DLC has an update by comparing
 * version tags number by number. HasUpdate needs IsInstalled, a non-empty remote VersionTag and a
 * newer tag than the inherited LocalVersionTag. IsVersionTagNewer does that comparison using the
 * digit runs that ExtractNumbers pulls from each tag. The writable UI state (downloading,
 * expanded, installed, progress) raises change notifications, so bound views refresh when it
 * changes.
 */
using System;
using GameLauncher.Localization;
using ReactiveUI;

namespace GameLauncher.Models.Dlc;

/// <summary>
/// Información de un DLC para mostrar en el formulario.
/// </summary>
public class DlcInfo : DlcDto
{
    public string Id { get; set; } = string.Empty;
    public string GameId { get; set; } = string.Empty;
    public string VersionTag { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string StatusText { get; private set; } = string.Empty;
    public string BuildVersionText { get; private set; } = string.Empty;
    public string SizeText { get; private set; } = string.Empty;
    public bool IsIndependentMode { get; private set; }
    public string SizeBytes { get; set; } = string.Empty;
    public string IconUrl { get; set; } = string.Empty;

    // Estados de UI
    private bool _isDownloading;
    public bool IsDownloading
    {
        get => _isDownloading;
        set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
    }

    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    public bool HasDescription => !string.IsNullOrEmpty(Description);

    /// <summary>
    /// HasUpdate is recomputed on every read and raises no change notification of its own, so
    /// bindings see it change only when they re-read it.
    /// </summary>
    public bool HasUpdate => IsInstalled && !string.IsNullOrEmpty(VersionTag) && IsVersionTagNewer(VersionTag, LocalVersionTag);

    /// <summary>
    /// Compares digit runs left to right and pads the shorter list with zeros: "1.2.10" against
    /// "1.2.9" gives 10 &gt; 9 and true, while "1.2" against "1.2.0" stays equal and gives false.
    /// An empty local tag, a case-insensitive exact match, or a tag with no digits gives false.
    /// </summary>
    private static bool IsVersionTagNewer(string remote, string local)
    {
        if (string.IsNullOrEmpty(local)) return false;
        if (string.Equals(remote, local, StringComparison.OrdinalIgnoreCase)) return false;

        var remoteNumbers = ExtractNumbers(remote);
        var localNumbers = ExtractNumbers(local);

        if (remoteNumbers.Length == 0 || localNumbers.Length == 0) return false;

        for (var i = 0; i < Math.Max(remoteNumbers.Length, localNumbers.Length); i++)
        {
            var r = i < remoteNumbers.Length ? remoteNumbers[i] : 0;
            var l = i < localNumbers.Length ? localNumbers[i] : 0;

            if (r > l) return true;
            if (r < l) return false;
        }

        return false;
    }

    /// <summary>
    /// Splits the text into runs of consecutive digits, so "v1.10-b3" yields [1, 10, 3]. A run too
    /// large for int fails TryParse and is skipped rather than stopping the scan.
    /// </summary>
    private static int[] ExtractNumbers(string text)
    {
        var numbers = new System.Collections.Generic.List<int>();
        var current = string.Empty;

        foreach (var c in text)
        {
            if (char.IsDigit(c))
            {
                current += c;
            }
            else if (!string.IsNullOrEmpty(current))
            {
                if (int.TryParse(current, out var num))
                {
                    numbers.Add(num);
                }

                current = string.Empty;
            }
        }

        // Flushes the last run when the text ends in a digit, since the loop only adds a run on
        // reaching a non-digit.
        if (!string.IsNullOrEmpty(current) && int.TryParse(current, out var lastNum))
        {
            numbers.Add(lastNum);
        }

        return numbers.ToArray();
    }

    private bool _isInstalled;

    public bool IsInstalled
    {
        get => _isInstalled;
        set => this.RaiseAndSetIfChanged(ref _isInstalled, value);
    }

    private double _downloadProgress;
    public double DownloadProgress
    {
        get => _downloadProgress;
        set => this.RaiseAndSetIfChanged(ref _downloadProgress, value);
    }
}
