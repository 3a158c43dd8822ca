namespace GameLauncher.ViewModels.UI
{
    /// <summary>
    /// Controls the visibility and arrangement of Play buttons
    /// </summary>
    public enum PlayButtonDisplayMode
    {
        /// <summary>
        /// Standard mode: 1 button only
        /// </summary>
        SinglePlayButton,
        
        /// <summary>
        /// One button with dropdown arrow
        /// </summary>
        SinglePlayButtonWithDropdown,
        
        /// <summary>
        /// Double button: both buttons visible side by side
        /// </summary>
        DoublePlayButton
    }
}
