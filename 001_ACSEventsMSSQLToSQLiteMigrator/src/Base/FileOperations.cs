/*
 * File-system helpers: folder creation, file size, free space on the drive holding a path, and an
 * overwriting copy that reports failure through Logger and a false result instead of an exception.
 */
using System;
using System.IO;
using System.Linq;

namespace ACSEventsMSSQLToSQLiteMigratorBase
{
    public static class FileOperations
    {
        public static void EnsurePathExists(string basePath, string relativePath)
        {
            Directory.CreateDirectory(Path.Combine(basePath, relativePath));
        }

        /// <summary>
        /// Free space on the drive (mount) that holds the path.
        /// </summary>
        public static long GetFreeSpaceBytes(string path)
        {
            string fullPath = Path.GetFullPath(path);
            // The drive whose root is the longest case-insensitive prefix of the full path is
            // taken, so a path under a mounted folder picks that mount over the system root; First
            // throws when no drive root matches.
            return DriveInfo.GetDrives()
                .Where(drive => fullPath.StartsWith(drive.Name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(drive => drive.Name.Length)
                .First()
                .AvailableFreeSpace;
        }

        public static long GetFileSizeBytes(string file)
        {
            return new FileInfo(file).Length;
        }

        /// <summary>
        /// Copies over an existing file, read-only or not; a failure is logged and gives false.
        /// </summary>
        public static bool TryCopyFile(string from, string to)
        {
            try
            {
                Logger.Log($"Копирование '{from}' -> '{to}'");
                // File.Copy cannot overwrite a read-only target, so that flag is cleared first.
                if (File.Exists(to))
                    File.SetAttributes(to, File.GetAttributes(to) & ~FileAttributes.ReadOnly);

                File.Copy(from, to, true);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log($"Не удалось скопировать '{from}' -> '{to}'", e);
                return false;
            }
        }
    }
}
