/*
 * Window transparency style: plain transparent (0) or acrylic blur (1).
 */
namespace GameLauncher.Models.Patcher.Manifest;

public enum WindowTransparencyMode
{
    Transparent = 0,
    AcrylicBlur = 1
}
