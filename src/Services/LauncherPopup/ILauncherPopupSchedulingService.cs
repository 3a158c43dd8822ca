/*
 * Decides whether a popup should appear, using per-popup shown and dismissed marks that async load
 * and save calls persist.
 */
using System.Threading.Tasks;
using GameLauncher.Models.LauncherPopup;

namespace GameLauncher.Services.LauncherPopup
{
    public interface ILauncherPopupSchedulingService
    {
        Task LoadAsync();

        Task SaveAsync();

        bool ShouldShowPopup(LauncherPopupManifestItem popup);

        void MarkShown(LauncherPopupManifestItem popup);

        void MarkDismissed(LauncherPopupManifestItem popup);
    }
}
