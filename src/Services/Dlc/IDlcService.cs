/*
 * Declares DLC operations keyed by app id: manifest fetch, state file save and load, and installed
 * DLC verification.
 */
using GameLauncher.Models.App;
using GameLauncher.Models.Dlc;

namespace GameLauncher.Services.Dlc;

public interface IDlcService
{
    Task<List<DlcDto>> GetDlcManifestAsync(long appId);
    string GetDlcStateFilePath(long appId);
    Task SaveDlcStateAsync(long appId, List<DlcInfo> items);
    Task<List<DlcInfo>> LoadDlcStateAsync(long appId);
    Task AutoVerifyInstalledDlcsAsync(AppInfo appInfo);
}
