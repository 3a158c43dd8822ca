/*
 * Three anti-cheat sensitivity levels, ordered Low to High.
 */
namespace GameLauncher.Models.Patcher.Manifest;

public enum AntiCheatSensitivity
{
    Low,
    Medium,
    High
}
