namespace GameLauncher.Services.Navigation
{
    /// <summary>
    /// Enumeration of available navigation targets
    /// </summary>
    public enum NavigationPage
    {
        /// <summary>Main patch and news page</summary>
        PatchAndNews,
        /// <summary>Game library collection page</summary>
        GameLibrary,
        /// <summary>Downloads management page</summary>
        Downloads,
        /// <summary>Embedded web view for external content</summary>
        WebView
    }
}
