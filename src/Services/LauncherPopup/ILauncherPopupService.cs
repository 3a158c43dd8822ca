/*
 * Fetches the popups active for a launcher id, language code and client id as a read-only list;
 * the optional token cancels the request.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Models.LauncherPopup;

namespace GameLauncher.Services.LauncherPopup
{
    public interface ILauncherPopupService
    {
        Task<IReadOnlyList<LauncherPopupManifestItem>> FetchActivePopupsAsync(
            long launcherId,
            string languageCode,
            string clientId,
            CancellationToken ct = default);
    }
}
