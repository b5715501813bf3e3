/*
 * Builds every filesystem path the launcher uses from a build type: the per-build install folder
 * under the local application data folder, and the downloaded zip and updater executable in the
 * temp folder. The build type's enum name is appended to each base name, so each build type gets
 * its own folder and zip.
 */
using System.IO;
using UnityEngine;

namespace Elvanex.Launcher
{
    public static class App
    {
        public const string DownloadName = "elvanex-build";
        public const string InstallDirectory = "Elvanex";
        public const string ExeName = "Elvanex.exe";
        public const string UpdaterName = "ElvanexLauncherUpdater.exe";

        public static string DefaultInstallPath(BuildType buildType)
        {
            string localAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            // The enum's ToString is used here, so renaming a BuildType member moves its install
            // folder.
            string buildDirName = $"{InstallDirectory}{buildType}";
            return Path.Combine(localAppDataPath, buildDirName);
        }

        public static string DownloadPath(BuildType buildType)
        {
            string zipName = $"{DownloadName}{buildType}.zip";
            return Path.Combine(Path.GetTempPath(), zipName);
        }

        public static string UpdaterDirectory()
        {
            return Path.GetTempPath();
        }

        public static string UpdaterPath()
        {
            return Path.Combine(UpdaterDirectory(), UpdaterName);
        }

        public static string ExePath(BuildType buildType)
        {
            return Path.Combine(DefaultInstallPath(buildType), ExeName);
        }
    }
}
