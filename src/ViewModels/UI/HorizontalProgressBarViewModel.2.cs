/*
 * Holds the display state for two progress indicators, an overall bar with its own text and a
 * single-process bar, plus optional file count labels. It contains no logic: other code writes
 * these properties and a view reads them, and every setter passes through SetProperty from
 * ViewModelBase. No field has an initializer, so until set the bools are false, the strings null,
 * the floats zero and the corner radii all zero.
 */
using GameLauncher.ViewModels.Base;
using Avalonia.Controls;
using Avalonia; // For CornerRadius

namespace GameLauncher.ViewModels.UI;

public class HorizontalProgressBarViewModel : ViewModelBase
{
    private bool _overallProgressBarVisible;
    /// <summary>
    /// Stored as given, because nothing here clamps the value, so the caller must keep whatever
    /// range the view expects.
    /// </summary>
    private float _overallProgressValue;
    private CornerRadius _overallCornerRadius;
    private string _overallProgressText;
    private float _singleProcessProgressValue;
    private CornerRadius _singleProcessCornerRadius;
    private bool _singleProcessProgressBarVisible;
    private bool _fileCountsVisible;

    /// <summary>
    /// Counts are held as preformatted strings, so the caller decides the number format and
    /// wording.
    /// </summary>
    private string _filesDownloadedCount;
    private bool _filesDownloadedCountVisible;
    private string _filesProcessedCount;
    private bool _filesProcessedCountVisible;

    public string FilesDownloadedCount
    {
        get => _filesDownloadedCount;
        set => SetProperty(ref _filesDownloadedCount, value);
    }

    public bool FilesDownloadedCountVisible
    {
        get => _filesDownloadedCountVisible;
        set => SetProperty(ref _filesDownloadedCountVisible, value);
    }

    public string FilesProcessedCount
    {
        get => _filesProcessedCount;
        set => SetProperty(ref _filesProcessedCount, value);
    }

    public bool FilesProcessedCountVisible
    {
        get => _filesProcessedCountVisible;
        set => SetProperty(ref _filesProcessedCountVisible, value);
    }

    /// <summary>
    /// Kept separate from the two per-count flags, and no code here ties them together, so hiding
    /// one does not hide the others.
    /// </summary>
    public bool FileCountsVisible
    {
        get => _fileCountsVisible;
        set => SetProperty(ref _fileCountsVisible, value);
    }

    public bool OverallProgressBarVisible
    {
        get => _overallProgressBarVisible;
        set => SetProperty(ref _overallProgressBarVisible, value);
    }

    public float OverallProgressValue
    {
        get => _overallProgressValue;
        set => SetProperty(ref _overallProgressValue, value);
    }

    public CornerRadius OverallCornerRadius
    {
        get => _overallCornerRadius;
        set => SetProperty(ref _overallCornerRadius, value);
    }

    public string OverallProgressText
    {
        get => _overallProgressText;
        set => SetProperty(ref _overallProgressText, value);
    }

    public float SingleProcessProgressValue
    {
        get => _singleProcessProgressValue;
        set => SetProperty(ref _singleProcessProgressValue, value);
    }

    public CornerRadius SingleProcessCornerRadius
    {
        get => _singleProcessCornerRadius;
        set => SetProperty(ref _singleProcessCornerRadius, value);
    }

    public bool SingleProcessProgressBarVisible
    {
        get => _singleProcessProgressBarVisible;
        set => SetProperty(ref _singleProcessProgressBarVisible, value);
    }
}
