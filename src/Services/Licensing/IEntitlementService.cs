/*
 * Answers ownership checks for apps and DLCs, refreshes them, redeems license keys and raises
 * EntitlementsChanged for listeners.
 */
using System;
using System.Threading.Tasks;

namespace GameLauncher.Services.Licensing;

public interface IEntitlementService
{
    event EventHandler? EntitlementsChanged;
    bool IsAppOwned(long appId);
    bool IsDlcOwned(long dlcId);
    Task InitializeAsync();
    Task<bool> RefreshAsync();
    Task<RedeemKeyResult> RedeemKeyAsync(string licenseKey);
}
