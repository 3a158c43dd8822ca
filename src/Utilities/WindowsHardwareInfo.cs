/*
 * Reads OS, CPU, memory, GPU and drive figures on Windows, mostly from HKEY_LOCAL_MACHINE through
 * the Read helper, plus two kernel32 calls and DriveInfo. The public methods share no state and
 * need no call order. Each returns null parts where a key, value or call comes up empty. Registry
 * values are matched by their stored type (string, DWORD as int, QWORD as long, binary as byte[]),
 * so a value of another type also yields null.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace GameLauncher.Utilities
{
    /// <summary>
    /// Hardware/OS probes for the analytics survey, read from the registry and kernel32 (no WMI).
    /// Windows only; a value that cannot be read comes back null.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class WindowsHardwareInfo
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string CpuKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string DisplayClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// Opens the key read-only on each call and disposes it at once; a missing key or value
        /// gives null instead of an exception.
        /// </summary>
        private static object? Read(string key, string name)
        {
            using var k = Registry.LocalMachine.OpenSubKey(key);
            return k?.GetValue(name);
        }

        /// <summary>ProductName, e.g. "Windows 11 Pro" (Windows 11 still stores "Windows 10" there).</summary>
        public static string? GetOsName()
        {
            var name = Read(CurrentVersionKey, "ProductName") as string;
            // Only the name string is patched: on build 22000 or later "Windows 10 Pro" becomes
            // "Windows 11 Pro", and older builds keep the stored name.
            if (name != null && Environment.OSVersion.Version.Build >= 22000)
                name = name.Replace("Windows 10", "Windows 11");
            return name;
        }

        /// <summary>major.minor.build.UBR, e.g. "10.0.22631.4169".</summary>
        public static string? GetOsVersion()
        {
            var v = Environment.OSVersion.Version;
            // UBR is a DWORD, read as int; when it is missing, the framework's own version string
            // is returned instead.
            return Read(CurrentVersionKey, "UBR") is int ubr ? $"{v.Major}.{v.Minor}.{v.Build}.{ubr}" : v.ToString();
        }

        /// <summary>Feature release, e.g. "23H2" (older builds only have ReleaseId, e.g. "1909").</summary>
        public static string? GetOsDisplayVersion() =>
            (Read(CurrentVersionKey, "DisplayVersion") ?? Read(CurrentVersionKey, "ReleaseId")) as string;

        /// <summary>
        /// Values come from the first processor's key only; the strings are trimmed, and a ~MHz
        /// value that is not a DWORD gives null.
        /// </summary>
        public static (string? name, string? vendor, int? mhz) GetCpuInfo() =>
            ((Read(CpuKey, "ProcessorNameString") as string)?.Trim(),
             (Read(CpuKey, "VendorIdentifier") as string)?.Trim(),
             Read(CpuKey, "~MHz") is int mhz ? mhz : null);

        /// <summary>Counts the processor-core records of GetLogicalProcessorInformationEx.</summary>
        public static int? GetPhysicalCoreCount()
        {
            uint length = 0;
            // This first call has no buffer and only reports the byte length needed; a length of 0
            // means nothing usable came back.
            GetLogicalProcessorInformationEx(RelationProcessorCore, IntPtr.Zero, ref length);
            if (length == 0)
                return null;
            IntPtr buffer = Marshal.AllocHGlobal((int)length);
            try
            {
                if (!GetLogicalProcessorInformationEx(RelationProcessorCore, buffer, ref length))
                    return null;
                // Each record is one core, and its Size field at offset 4 steps to the next
                // record: two 48-byte records in a 96-byte buffer are counted at offsets 0 and 48,
                // and offset 96 ends the loop.
                int count = 0;
                // Each record starts with Relationship (int) and Size (uint).
                for (int offset = 0; offset < length; offset += Marshal.ReadInt32(buffer, offset + 4))
                    count++;
                return count > 0 ? count : null;
            }
            finally { Marshal.FreeHGlobal(buffer); }
        }

        /// <summary>
        /// Integer division drops any remainder, e.g. 16777216 KB gives 16384 MB; the result is
        /// null when the call fails.
        /// </summary>
        public static long? GetTotalMemoryMb() =>
            GetPhysicallyInstalledSystemMemory(out ulong kb) ? (long)(kb / 1024) : null;

        /// <summary>The display adapter with the most video memory, from its driver's registry key.</summary>
        public static (string? name, string? vendor, long? vramMb, string? driver) GetGpuInfo()
        {
            using var cls = Registry.LocalMachine.OpenSubKey(DisplayClassKey);
            if (cls == null)
                return (null, null, null, null);

            (string? name, string? vendor, long? vramMb, string? driver) best = (null, null, null, null);
            // Starting below zero lets the first named adapter win even when no memory size is
            // found, so a name can come back with a null vramMb.
            long bestBytes = -1;
            foreach (var sub in cls.GetSubKeyNames().Where(n => n.Length == 4 && n.All(char.IsDigit)))
            {
                using var k = cls.OpenSubKey(sub);
                if (k?.GetValue("DriverDesc") is not string name)
                    continue;
                // Newer drivers store a QWORD, older ones a DWORD or 4 raw bytes.
                long bytes = k.GetValue("HardwareInformation.qwMemorySize") switch
                {
                    long q => q,
                    _ => k.GetValue("HardwareInformation.MemorySize") switch
                    {
                        int d => (uint)d,
                        byte[] b when b.Length >= 4 => BitConverter.ToUInt32(b, 0),
                        _ => 0
                    }
                };
                // A DWORD is cast to uint first, so int -2147483648 counts as 2147483648 bytes
                // (2048 MB). Strict comparison keeps the earlier subkey on a tie.
                if (bytes > bestBytes)
                {
                    bestBytes = bytes;
                    best = (name, k.GetValue("ProviderName") as string, bytes > 0 ? bytes / (1024 * 1024) : null, k.GetValue("DriverVersion") as string);
                }
            }
            return best;
        }

        /// <summary>Size and free space (GB, one decimal) and kind (Fixed, Removable, Network...) of the drive holding path.</summary>
        public static (double? totalGb, double? freeGb, string? type) GetDriveInfo(string path)
        {
            // A relative path resolves against the current directory before its root is taken; a
            // path with no root gives all nulls.
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root))
                return (null, null, null);
            var drive = new DriveInfo(root);
            // A drive that is not ready still reports its type, but no sizes.
            if (!drive.IsReady)
                return (null, null, drive.DriveType.ToString());
            const double GB = 1024d * 1024 * 1024;
            // Sizes are binary gigabytes rounded to one decimal: 500107862016 bytes is 465.76 GB,
            // returned as 465.8.
            return (Math.Round(drive.TotalSize / GB, 1), Math.Round(drive.AvailableFreeSpace / GB, 1), drive.DriveType.ToString());
        }

        /// <summary>
        /// Relationship value passed to both GetLogicalProcessorInformationEx calls in
        /// GetPhysicalCoreCount.
        /// </summary>
        private const int RelationProcessorCore = 0;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetLogicalProcessorInformationEx(int relationshipType, IntPtr buffer, ref uint returnedLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes);
    }
}
