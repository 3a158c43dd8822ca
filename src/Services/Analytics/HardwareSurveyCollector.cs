/*
 * Gathers and caches a description of the machine's OS, CPU, memory, GPU, install drive and
 * display for an analytics survey. The UI pushes display metrics through SetDisplayInfo. Those
 * metrics appear only if they are set before the first Collect, because Collect probes once and
 * reuses that result for the rest of the process. Probe fills the cross-platform fields from the
 * runtime and adds CPU, GPU, RAM and drive details only on Windows. Callers always receive a copy
 * made by Clone, and ComputeHash turns a snapshot into a pipe-joined string that serves as its
 * change key.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GameLauncher.Models.Analytics;

namespace GameLauncher.Services.Analytics
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Collects the launcher's hardware/OS survey payload.
    /// The snapshot is probed once per launcher process and cached for later reads.
    /// </summary>
    public static class HardwareSurveyCollector
    {
        /// <summary>
        /// One lock guards both the cached snapshot and the display fields, so SetDisplayInfo and
        /// Collect never interleave.
        /// </summary>
        private static readonly object _cacheLock = new object();
        /// <summary>
        /// Null until the first Collect; after that it is never reassigned.
        /// </summary>
        private static HardwareSnapshotDto? _cached;

        // Display metrics supplied by the UI.
        private static int? _screenWidth;
        private static int? _screenHeight;
        private static int? _screenCount;
        private static int? _dpiScalingPercent;

        /// <summary>
        /// Stores the display metrics used by the next probe.
        /// </summary>
        public static void SetDisplayInfo(int? screenWidth, int? screenHeight, int? screenCount,
            int? dpiScalingPercent)
        {
            // Values stored after the first Collect are kept but never reach a snapshot, because
            // the cached one is reused.
            lock (_cacheLock)
            {
                _screenWidth = screenWidth;
                _screenHeight = screenHeight;
                _screenCount = screenCount;
                _dpiScalingPercent = dpiScalingPercent;
            }
        }

        /// <summary>
        /// Returns the hardware snapshot, probing once (OS/CPU/GPU/RAM/drive/display), then
        /// caching it for the rest of the process.
        /// </summary>
        public static HardwareSnapshotDto Collect(string? installPath)
        {
            lock (_cacheLock)
            {
                // A copy is returned so a caller changing its DTO cannot alter the cached
                // snapshot.
                if (_cached != null)
                    return Clone(_cached);

                // Probing runs inside the lock, so concurrent first callers wait and only one
                // probe happens.
                var snapshot = Probe(_screenWidth, _screenHeight, _screenCount,
                    _dpiScalingPercent, installPath);
                // The snapshot is cached even when Windows probing failed partway, so a partial
                // result is reused for the whole process.
                _cached = snapshot;
                return Clone(snapshot);
            }
        }

        /// <summary>
        /// Deterministic content key of the snapshot, built by concatenating its fields.
        /// Covers the full snapshot except free drive space.
        /// </summary>
        public static string ComputeHash(HardwareSnapshotDto snapshot)
        {
            // User/guest identity is part of the hash so a sign-in triggers a fresh send.
            string identity = !string.IsNullOrEmpty(snapshot.UserId)
                ? snapshot.UserId!
                : "GUEST_" + snapshot.GuestId;

            // Fields are joined in a fixed order; a null value appends nothing. For example, a
            // null CpuVendor leaves "||" between the CPU model and the core count.
            var sb = new StringBuilder();
            sb.Append(identity).Append('|');
            sb.Append(snapshot.OsName).Append('|');
            sb.Append(snapshot.OsVersion).Append('|');
            sb.Append(snapshot.OsBuild).Append('|');
            sb.Append(snapshot.OsDisplayVersion).Append('|');
            sb.Append(snapshot.OsArchitecture).Append('|');
            sb.Append(snapshot.OsLocale).Append('|');
            sb.Append(snapshot.CpuModel).Append('|');
            sb.Append(snapshot.CpuVendor).Append('|');
            sb.Append(snapshot.CpuPhysicalCores).Append('|');
            sb.Append(snapshot.CpuLogicalCores).Append('|');
            sb.Append(snapshot.CpuMhz).Append('|');
            sb.Append(snapshot.RamTotalMb).Append('|');
            sb.Append(snapshot.GpuName).Append('|');
            sb.Append(snapshot.GpuVendor).Append('|');
            sb.Append(snapshot.GpuVramMb).Append('|');
            sb.Append(snapshot.GpuDriverVersion).Append('|');
            sb.Append(snapshot.ScreenResolution).Append('|');
            sb.Append(snapshot.ScreenCount).Append('|');
            sb.Append(snapshot.DpiScalingPercent).Append('|');
            sb.Append(snapshot.DriveTotalGb).Append('|');
            sb.Append(snapshot.DriveType);
            // NOTE: DriveFreeGb changes daily — excluded from hash to prevent
            // a new server row every day just because free space changed slightly.

            return sb.ToString();
        }

        private static HardwareSnapshotDto Probe(int? screenWidth, int? screenHeight,
            int? screenCount, int? dpiScalingPercent, string? installPath)
        {
            // Resolution is built only when both dimensions are positive, for example 1920 and
            // 1080 give "1920x1080". A null or zero width gives null, and the invariant culture
            // keeps the digits unformatted.
            var dto = new HardwareSnapshotDto
            {
                OsArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                OsLocale = SafeLocale(),
                CpuLogicalCores = Environment.ProcessorCount > 0 ? Environment.ProcessorCount : null,
                ScreenCount = screenCount,
                DpiScalingPercent = dpiScalingPercent,
                ScreenResolution = screenWidth is > 0 && screenHeight is > 0
                    ? string.Format(CultureInfo.InvariantCulture, "{0}x{1}", screenWidth.Value, screenHeight.Value)
                    : null,
            };

            // On non-Windows systems, CPU model, GPU, RAM and drive fields stay null, and a build
            // number of 0 or less is stored as null.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                dto.OsName = RuntimeInformation.OSDescription;
                dto.OsVersion = Environment.OSVersion.Version.ToString();
                dto.OsBuild = Environment.OSVersion.Version.Build > 0
                    ? Environment.OSVersion.Version.Build : null;
                return dto;
            }

            // Windows: query the hardware info helpers
            try
            {
                // A single try covers every helper call: an exception stops the remaining calls,
                // so fields set earlier keep their values and later ones stay null.
                dto.OsName = Utilities.WindowsHardwareInfo.GetOsName();
                dto.OsVersion = Utilities.WindowsHardwareInfo.GetOsVersion();
                dto.OsBuild = Environment.OSVersion.Version.Build > 0
                    ? Environment.OSVersion.Version.Build : null;
                dto.OsDisplayVersion = Utilities.WindowsHardwareInfo.GetOsDisplayVersion();

                var (cpuName, cpuVendor, cpuMhz) = Utilities.WindowsHardwareInfo.GetCpuInfo();
                dto.CpuModel = cpuName;
                dto.CpuVendor = cpuVendor;
                dto.CpuMhz = cpuMhz;
                dto.CpuPhysicalCores = Utilities.WindowsHardwareInfo.GetPhysicalCoreCount();

                dto.RamTotalMb = Utilities.WindowsHardwareInfo.GetTotalMemoryMb();

                var (gpuName, gpuVendor, gpuVramMb, gpuDriver) = Utilities.WindowsHardwareInfo.GetGpuInfo();
                dto.GpuName = gpuName;
                dto.GpuVendor = gpuVendor;
                dto.GpuVramMb = gpuVramMb;
                dto.GpuDriverVersion = gpuDriver;

                // Drive figures come from the install path, falling back to the launcher's base
                // directory when no path is given.
                var (totalGb, freeGb, driveType) = Utilities.WindowsHardwareInfo.GetDriveInfo(
                    installPath ?? AppDomain.CurrentDomain.BaseDirectory);
                dto.DriveTotalGb = totalGb;
                dto.DriveFreeGb = freeGb;
                dto.DriveType = driveType;
            }
            catch (Exception ex)
            {
                // Failures are logged to the console and the error file, and the partly filled
                // snapshot is still returned.
                Console.WriteLine("[Analytics]: Error collecting hardware survey - " + ex.Message);
                App.LogErrorToFile($"[HardwareSurveyCollector] Probe failed: {ex.Message}");
            }

            return dto;
        }

        /// <summary>
        /// Returns the installed UI culture name, or null when that name is blank or reading it
        /// throws.
        /// </summary>
        private static string? SafeLocale()
        {
            try
            {
                var locale = CultureInfo.InstalledUICulture.Name;
                return string.IsNullOrWhiteSpace(locale) ? null : locale;
            }
            catch { return null; }
        }

        /// <summary>
        /// Copies the probed hardware and display fields into a new DTO, so every caller gets its
        /// own instance.
        /// </summary>
        private static HardwareSnapshotDto Clone(HardwareSnapshotDto source)
        {
            // Shallow copy — strings and value types only.
            return new HardwareSnapshotDto
            {
                OsName = source.OsName,
                OsVersion = source.OsVersion,
                OsBuild = source.OsBuild,
                OsDisplayVersion = source.OsDisplayVersion,
                OsArchitecture = source.OsArchitecture,
                OsLocale = source.OsLocale,
                CpuModel = source.CpuModel,
                CpuVendor = source.CpuVendor,
                CpuPhysicalCores = source.CpuPhysicalCores,
                CpuLogicalCores = source.CpuLogicalCores,
                CpuMhz = source.CpuMhz,
                RamTotalMb = source.RamTotalMb,
                GpuName = source.GpuName,
                GpuVendor = source.GpuVendor,
                GpuVramMb = source.GpuVramMb,
                GpuDriverVersion = source.GpuDriverVersion,
                ScreenResolution = source.ScreenResolution,
                ScreenCount = source.ScreenCount,
                DpiScalingPercent = source.DpiScalingPercent,
                DriveTotalGb = source.DriveTotalGb,
                DriveFreeGb = source.DriveFreeGb,
                DriveType = source.DriveType,
            };
        }
    }
}
