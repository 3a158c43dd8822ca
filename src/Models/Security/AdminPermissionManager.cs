using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace GameLauncher.Models.Security
{
    using App = global::GameLauncher.App;

    /// <summary>Outcome of a write-permission check on a folder.</summary>
    public class PermissionCheckResult
    {
        public bool HasPermission { get; init; }
        /// <summary>True when only an elevated (administrator) launcher could write there.</summary>
        public bool RequiresElevation { get; init; }
        public string Message { get; init; } = "";
    }

    /// <summary>
    /// Elevation checks and the elevated relaunch. Elevation (UAC) exists only on Windows; elsewhere
    /// "administrator" means root and a relaunch as root is not offered.
    /// </summary>
    public static class AdminPermissionManager
    {
        /// <summary>Elevated token on Windows, effective uid 0 on Linux/macOS.</summary>
        public static bool IsRunningAsAdministrator() => Environment.IsPrivilegedProcess;

        /// <summary>
        /// Test-writes into the folder (or its nearest existing parent, since install folders are
        /// created later). Elevation is asked for only when the write is denied and we aren't elevated yet.
        /// </summary>
        public static PermissionCheckResult CheckUpdatePermissions(string path, string operation)
        {
            if (string.IsNullOrWhiteSpace(path))
                return new PermissionCheckResult { Message = $"No folder given to {operation}" };

            try
            {
                var dir = Path.GetFullPath(path);
                while (!Directory.Exists(dir))
                    dir = Path.GetDirectoryName(dir) ?? throw new DirectoryNotFoundException($"No existing folder above '{path}'");

                using (File.Create(Path.Combine(dir, $".write-test-{Guid.NewGuid():N}.tmp"), 1, FileOptions.DeleteOnClose)) { }
                return new PermissionCheckResult { HasPermission = true, Message = $"'{dir}' is writable" };
            }
            catch (UnauthorizedAccessException)
            {
                bool elevated = IsRunningAsAdministrator();
                return new PermissionCheckResult
                {
                    RequiresElevation = !elevated,
                    Message = elevated
                        ? $"No write access to '{path}' even as administrator; cannot {operation}"
                        : $"Administrator rights are needed to {operation} in '{path}'"
                };
            }
            catch (Exception ex)
            {
                return new PermissionCheckResult { Message = $"Cannot {operation} in '{path}': {ex.Message}" };
            }
        }

        /// <summary>
        /// Restarts the launcher elevated (UAC prompt) with "--elevated-instance" and the given
        /// arguments, then closes this instance. False when declined, failed, or not on Windows.
        /// </summary>
        public static bool RequestElevationDirectly(string operation, string arguments)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(Environment.ProcessPath))
            {
                App.LogErrorToFile($"AdminPermissionManager: elevated relaunch not available here (needed to {operation})");
                return false;
            }

            try
            {
                var process = Process.Start(new ProcessStartInfo(Environment.ProcessPath)
                {
                    Arguments = ("--elevated-instance " + arguments).Trim(),
                    WorkingDirectory = AppContext.BaseDirectory,
                    UseShellExecute = true,
                    Verb = "runas"
                });
                if (process == null)
                    return false;

                App.LogErrorToFile($"AdminPermissionManager: started elevated instance to {operation}, closing this one");
                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                    Dispatcher.UIThread.Post(() => lifetime.Shutdown(0));
                return true;
            }
            catch (Win32Exception ex)
            {
                // 1223: the user declined the UAC prompt.
                App.LogErrorToFile(ex.NativeErrorCode == 1223
                    ? $"AdminPermissionManager: elevation declined ({operation})"
                    : $"AdminPermissionManager: elevation failed ({operation}): {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// True when the executable's embedded manifest asks for requireAdministrator (Windows only).
        /// </summary>
        public static bool ExecutableRequiresAdminPrivileges(string executablePath)
        {
            if (!OperatingSystem.IsWindows() || !File.Exists(executablePath))
                return false;

            // Load as a resource-only image: nothing of the executable runs.
            IntPtr module = LoadLibraryEx(executablePath, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE | LOAD_LIBRARY_AS_IMAGE_RESOURCE);
            if (module == IntPtr.Zero)
                return false;
            try
            {
                IntPtr res = FindResource(module, (IntPtr)1, (IntPtr)RT_MANIFEST);
                if (res == IntPtr.Zero)
                    return false;
                IntPtr data = LockResource(LoadResource(module, res));
                int size = (int)SizeofResource(module, res);
                if (data == IntPtr.Zero || size == 0)
                    return false;
                var bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, size);
                return Encoding.UTF8.GetString(bytes).Contains("requireAdministrator", StringComparison.OrdinalIgnoreCase);
            }
            finally { FreeLibrary(module); }
        }

        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x2, LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x20;
        private const int RT_MANIFEST = 24;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string path, IntPtr file, uint flags);

        [DllImport("kernel32.dll")]
        private static extern IntPtr FindResource(IntPtr module, IntPtr name, IntPtr type);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadResource(IntPtr module, IntPtr resInfo);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LockResource(IntPtr resData);

        [DllImport("kernel32.dll")]
        private static extern uint SizeofResource(IntPtr module, IntPtr resInfo);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);
    }
}
