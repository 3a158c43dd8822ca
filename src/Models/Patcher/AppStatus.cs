namespace GameLauncher.Models.Patcher;

/// <summary>
/// Description of the game's status
/// </summary>
public enum AppStatus
{
    /// <summary>
    /// The game is checking for updates...
    /// </summary>
    checkingForUpdates,

    /// <summary>
    /// The game is already updated! You can play it.
    /// </summary>
    play,

    /// <summary>
    /// The patcher run into an error.
    /// </summary>
    failed,

    /// <summary>
    /// The patcher is downloading the update.
    /// </summary>
    downloadingUpdate,

    /// <summary>
    /// The patcher has paused updating the game.
    /// </summary>
    downloadingPaused,

    /// <summary>
    /// The patcher is patching the game files.
    /// </summary>
    patching,

    /// <summary>
    /// The patcher has stopped and is holding the game files waiting for the player to update
    /// </summary>
    readyToUpdate,
    
    /// <summary>
    /// The game hasn't been installed, it's required to install the game to play it.
    /// </summary>
    requireInstall,
    
    /// <summary>
    /// The game's version info file only contains a link, the game is only available for play (repairing and updating not available)
    /// </summary>
    isLinkOnly,

    /// <summary>
    /// The patcher is verifying the game files.
    /// </summary>
    verifyingFiles,

    /// <summary>
    /// The game is continuously being played.
    /// </summary>
    playing,

    /// <summary>
    /// The game is disabled, the launch button will not be available to continue.
    /// </summary>
    disabled,

    /// <summary>
    /// The game is on maintenance mode which prevents the player from playing until the maintenance is over.
    /// </summary>
    maintenanceMode,

    /// <summary>
    /// The game has been locked until the player logs in. You are required to login to play!
    /// </summary>
    locked,

    /// <summary>
    /// The active cloud save tier does not grant this app.
    /// </summary>
    tierLocked,

    /// <summary>
    /// The patcher is installing the game for the first time.
    /// </summary>
    installingGame
}
