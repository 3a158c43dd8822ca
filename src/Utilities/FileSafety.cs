using System;
using System.IO;

namespace GameLauncher.Utilities
{
    /// <summary>
    /// File and folder operations that report failure as false instead of throwing, for code
    /// (data migration) that must never stop the launcher.
    /// </summary>
    public static class FileSafety
    {
        /// <summary>
        /// Moves a folder with everything in it, merging into an existing target (files there are
        /// replaced). Falls back to copy and delete across volumes.
        /// </summary>
        public static bool RecursiveMove(string source, string destination)
        {
            try
            {
                if (!Directory.Exists(source)) return false;
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination))!);
                    try
                    {
                        Directory.Move(source, destination);
                        return true;
                    }
                    catch (IOException)
                    {
                        // Another volume: copy and delete below.
                    }
                }

                bool ok = true;
                Directory.CreateDirectory(destination);
                foreach (string file in Directory.GetFiles(source))
                {
                    ok &= FileMove(file, Path.Combine(destination, Path.GetFileName(file)), true);
                }
                foreach (string dir in Directory.GetDirectories(source))
                {
                    ok &= RecursiveMove(dir, Path.Combine(destination, Path.GetFileName(dir)));
                }
                return ok && DirectoryDelete(source);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FileSafety] Move {source} -> {destination} failed: {ex.Message}");
                return false;
            }
        }

        public static bool FileMove(string source, string destination, bool overwrite)
        {
            try
            {
                string? dir = Path.GetDirectoryName(Path.GetFullPath(destination));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.Move(source, destination, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FileSafety] Move {source} -> {destination} failed: {ex.Message}");
                return false;
            }
        }

        public static bool FileDelete(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FileSafety] Delete {path} failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Copies a folder tree, overwriting files that exist in the target.
        /// </summary>
        public static bool DirectoryCopy(string source, string destination)
        {
            try
            {
                if (!Directory.Exists(source)) return false;
                Directory.CreateDirectory(destination);
                foreach (string file in Directory.GetFiles(source))
                {
                    File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
                }
                bool ok = true;
                foreach (string dir in Directory.GetDirectories(source))
                {
                    ok &= DirectoryCopy(dir, Path.Combine(destination, Path.GetFileName(dir)));
                }
                return ok;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FileSafety] Copy {source} -> {destination} failed: {ex.Message}");
                return false;
            }
        }

        public static bool DirectoryDelete(string path)
        {
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FileSafety] Delete {path} failed: {ex.Message}");
                return false;
            }
        }
    }
}
