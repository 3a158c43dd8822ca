/*
 * Exposes player tiers and per-environment overlays, with initialize and refresh calls and a
 * TiersChanged event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLauncher.Services.Tiers;

public interface IPlayerTierService
{
    event System.EventHandler TiersChanged;

    IReadOnlyList<PlayerTierDto> Tiers { get; }

    PlayerEnvironmentOverlayDto GetOverlay(long environmentId);

    Task InitializeAsync();

    Task<bool> RefreshAsync();
}
