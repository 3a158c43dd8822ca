/*
 * Event data that carries one AppIconControl to event handlers.
 */
using System;

namespace GameLauncher.Views.App;

public class GameControlEventArgs : EventArgs
{
    /// <summary>
    /// Public setter lets the control be replaced after construction.
    /// </summary>
    public AppIconControl GameControl { get; set; }

    public GameControlEventArgs(AppIconControl gameControl)
    {
        GameControl = gameControl;
    }
}
