/*
 * Manages a build on disk: it detects an install, extracts a build and records its version,
 * launches an executable and removes known files. An install counts as present only when the
 * default path holds both App.ExeName and the version file, which Install writes after extraction
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Elvanex.Launcher
{
    public static class LocalBuild
    {
        private const string versionTextFileName = "davi.version";
        
        public static void Run(string path)
        {
            // Starts the file at path as a new process and returns without waiting for that
            // process.
            System.Diagnostics.Process.Start(path);
        }

        public static bool IsExistingInstall(BuildType buildType, out string version)
        {
            if (Directory.Exists(App.DefaultInstallPath(buildType)))
            {
                
                // Only the top level of the folder is searched, and the file name must match
                // exactly, including case.
                if (Directory.GetFiles(App.DefaultInstallPath(buildType)).
                    FirstOrDefault(f => Path.GetFileName(f) == App.ExeName) != null)
                {
                    var path = Path.Combine(App.DefaultInstallPath(buildType), versionTextFileName);
                    if (File.Exists(path))
                    {
                        // The version is the file's full text, including any trailing newline it
                        // contains.
                        version = File.ReadAllText(path);
                        return true;
                    }
                }
            }
            
            version = null;
            return false;
        }

        public static void Install(string zipPath, string targetDirectory, string version, Progress progress)
        {
            Extractor.Extract(zipPath, targetDirectory, progress);
            // The version is written only after Extract returns, so a version recorded here
            // follows a completed extraction.
            File.WriteAllText(Path.Combine(targetDirectory, versionTextFileName), version);
        }

        public static void Uninstall(string installPath)
        {
            if (!Directory.Exists(installPath))
            {
                throw new Exception();
            }
            
            // Only the names listed in installFiles and installDirectories are deleted, and only
            // at the top level, so other files in the folder remain.
            foreach (var file in Directory.GetFiles(installPath))
            {
                var fileName = Path.GetFileName(file);

                if (installFiles.Contains(fileName))
                {
                    File.Delete(file);
                }
            }

            foreach (var dir in Directory.GetDirectories(installPath))
            {
                var directoryName = Path.GetFileName(dir);

                if (installDirectories.Contains(directoryName))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// The list includes the version file, so uninstalling also removes the marker that
        /// IsExistingInstall checks.
        /// </summary>
        private static readonly string[] installFiles =
        {
            "baselib.dll", 
            "Elvanex.exe",
            "GameAssembly.dll", 
            "UnityCrashHandler64.exe", 
            "UnityPlayer.dll", 
            "WinPixEventRuntime.dll",
            versionTextFileName
        };
        
        private static readonly string[] installDirectories =
        {
            "Elvanex_Data"
        };
    }
}
