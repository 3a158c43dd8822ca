/*
 * Single-game or multi-game launcher mode, with explicit values 0 and 1.
 */
namespace GameLauncher.Models.Patcher.Manifest;

public enum LauncherType
{
    SingleGame = 0,
    MultiGame = 1
}
