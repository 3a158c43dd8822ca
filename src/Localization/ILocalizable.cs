namespace GameLauncher.Localization;

/// <summary>
/// Interface for components that support refreshing their localized content
/// </summary>
public interface ILocalizable
{
    /// <summary>
    /// Refreshes all localized content in this component
    /// </summary>
    void RefreshLocalization();
}
