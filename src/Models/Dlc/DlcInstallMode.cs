/*
 * Whether a DLC installs into a subfolder or independently.
 */
namespace GameLauncher.Models.Dlc;

public enum DlcInstallMode
{
    Subfolder,
    Independent
}
