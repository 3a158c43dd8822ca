/*
 * Moves an image cache file, a manifest cache file and a News folder from the directory returned
 * by GetAppDataDirectory to new places, then deletes leftover files and a News folder from the
 * directory returned by GetCacheDirectory. The work runs in a fixed order: two file moves, the
 * directory move, then the cleanup. Each helper catches and logs its own exceptions, so one failed
 * item does not stop the others. An existing target is never overwritten; the old copy is deleted
 * instead, so a second run finds nothing left to do.
 */
using System;
using System.IO;

namespace GameLauncher.Helpers
{
    /// <summary>
    /// Migrates old cache and data files to the new AppData structure
    /// </summary>
    public static class DataMigration
    {
        /// <summary>
        /// Migrate old data files to the new AppData directory structure
        /// </summary>
        public static void MigrateOldDataIfNeeded()
        {
            // This outer catch mainly covers exceptions from building the paths, since each helper
            // handles its own errors.
            try
            {
                var oldCacheDir = Models.Utility.GetAppDataDirectory();

                // Migrate image cache
                var oldImageCache = Path.Combine(oldCacheDir, "ImageCache.xml");
                // The file is renamed as well as moved, from ImageCache.xml to
                // Images/image_cache.xml under the cache directory.
                var newImageCache = Path.Combine(
                    Models.Utility.GetAppDataCacheDirectory(),
                    "Images",
                    "image_cache.xml");
                MigrateFile(oldImageCache, newImageCache);

                // Migrate manifest cache
                var oldManifestCache = Path.Combine(oldCacheDir, "manifest_cache.json");
                var newManifestCache = Path.Combine(
                    Models.Utility.GetDataDirectory(),
                    "manifest_cache.json");
                MigrateFile(oldManifestCache, newManifestCache);

                // Migrate news cache
                var oldNewsCache = Path.Combine(oldCacheDir, "News");
                // The News folder follows the same rules as the files but with directory checks.
                MigrateDirectory(oldNewsCache, Path.Combine(Models.Utility.GetAppDataCacheDirectory(), "News"));

                // Cleanup old cache location
                CleanupOldTempCache();

                // This line is printed even if single items failed, because the helpers only log
                // their failures.
                Console.WriteLine("[MIGRATION] Data migration completed");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MIGRATION] Error during data migration: {ex.Message}");
            }
        }

        /// <summary>
        /// There are three cases. If only the old file exists, it is moved with FileMove, passing
        /// false as the third argument. If both files exist, the old one is deleted and the new one
        /// is kept. If the old file is missing, nothing happens.
        /// </summary>
        private static void MigrateFile(string oldPath, string newPath)
        {
            try
            {
                if (File.Exists(oldPath) && !File.Exists(newPath))
                {
                    // Move via FileSafety
                    if (Utilities.FileSafety.FileMove(oldPath, newPath, false))
                    {
                        Console.WriteLine($"[MIGRATION] Migrated file from {oldPath} to {newPath}");
                    }
                    else
                    {
                        // A failed move leaves the old file where it is, so the next call tries
                        // again.
                        Console.WriteLine($"[MIGRATION] Failed to migrate file {oldPath}");
                    }
                }
                else if (File.Exists(oldPath) && File.Exists(newPath))
                {
                    // Both exist, delete the old one
                    if (Utilities.FileSafety.FileDelete(oldPath))
                    {
                        Console.WriteLine($"[MIGRATION] Deleted old file: {oldPath}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MIGRATION] Error migrating file {oldPath}: {ex.Message}");
            }
        }

        /// <summary>
        /// This uses the same three cases as MigrateFile. If RecursiveMove reports failure, the
        /// method tries DirectoryCopy instead.
        /// </summary>
        private static void MigrateDirectory(string oldPath, string newPath)
        {
            try
            {
                if (Directory.Exists(oldPath) && !Directory.Exists(newPath))
                {
                    // Recursive move, fallback to copy
                    if (Utilities.FileSafety.RecursiveMove(oldPath, newPath))
                    {
                        Console.WriteLine($"[MIGRATION] Migrated directory from {oldPath} to {newPath}");
                    }
                    else
                    {
                        // Fallback to copy + delete
                        Console.WriteLine($"[MIGRATION] Failed to migrate directory, attempting copy...");
                        // If the copy fails, nothing more happens and the old folder stays. The
                        // result of the delete after a good copy is ignored. If that delete fails,
                        // both folders exist, and the next run removes the old one through the
                        // second branch.
                        if (Utilities.FileSafety.DirectoryCopy(oldPath, newPath))
                        {
                            Console.WriteLine($"[MIGRATION] Copied directory from {oldPath} to {newPath}");
                            Utilities.FileSafety.DirectoryDelete(oldPath);
                        }
                    }
                }
                else if (Directory.Exists(oldPath) && Directory.Exists(newPath))
                {
                    // Both exist, delete the old one
                    if (Utilities.FileSafety.DirectoryDelete(oldPath))
                    {
                        Console.WriteLine($"[MIGRATION] Deleted old directory: {oldPath}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MIGRATION] Error migrating directory {oldPath}: {ex.Message}");
            }
        }

        /// <summary>
        /// This works on a different directory from the one the migration reads from, so it deletes
        /// only and copies nothing.
        /// </summary>
        private static void CleanupOldTempCache()
        {
            try
            {
                var tempCacheDir = Models.Utility.GetCacheDirectory();
                if (Directory.Exists(tempCacheDir))
                {
                    // Delete old cache files
                    string[] oldFiles = { "ImageCache.xml", "image_cache.xml", "manifest_cache.json", "settings.json", "apps.json", ".guestid" };
                    // Every name in this list is deleted if present, including settings.json,
                    // apps.json and .guestid, which the method does not move anywhere first.
                    foreach (var file in oldFiles)
                    {
                        var filePath = Path.Combine(tempCacheDir, file);
                        if (File.Exists(filePath))
                        {
                            if (Utilities.FileSafety.FileDelete(filePath))
                            {
                                Console.WriteLine($"[MIGRATION] Deleted old temp file: {filePath}");
                            }
                        }
                    }

                    // Delete old News cache folder
                    var oldNewsCache = Path.Combine(tempCacheDir, "News");
                    // The whole folder is deleted here without any check against the migrated News
                    // folder.
                    if (Directory.Exists(oldNewsCache))
                    {
                        if (Utilities.FileSafety.DirectoryDelete(oldNewsCache))
                        {
                            Console.WriteLine($"[MIGRATION] Deleted old temp News folder: {oldNewsCache}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MIGRATION] Error cleaning up old temp cache: {ex.Message}");
            }
        }
    }
}
