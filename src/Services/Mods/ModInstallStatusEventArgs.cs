/*
 * Event payload for one mod's install: its name, current phase, optional progress percentage and
 * optional error text.
 */
using System;

namespace GameLauncher.Services.Mods
{
    public class ModInstallStatusEventArgs : EventArgs
    {
        public string ModName { get; init; } = "";
        public ModInstallPhase Phase { get; init; }
        public double? ProgressPercent { get; init; }
        public string? ErrorMessage { get; init; }
    }
}
