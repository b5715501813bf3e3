/*
 * Unpacks a zip archive into a target directory and counts each entry in a shared Progress object,
 * so a caller can poll it while extraction runs. An entry that would resolve outside the target
 * stops extraction with an IOException. An exception partway through leaves the files already
 * written in place.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Elvanex.Launcher
{
    public static class Extractor
    {
        public static void Extract(string zipPath, string targetDirectory, Progress progress)
        {
            progress.Completed = 0;
            
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Read))
            {
                if (!Directory.Exists(targetDirectory))
                {
                    Directory.CreateDirectory(targetDirectory);
                }
                
                progress.Total = archive.Entries.Count;

                // The trailing separator stops a sibling such as C:\Games2 from passing the prefix
                // test for a target of C:\Games.
                var targetRoot = Path.GetFullPath(targetDirectory);
                if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    targetRoot += Path.DirectorySeparatorChar;
                }
                
                foreach (var file in archive.Entries)
                {
                    var completeFileName = Path.GetFullPath(Path.Combine(targetDirectory, file.FullName));

                    // Example: an entry named ../x.dll under C:\Games resolves to C:\x.dll, which
                    // lacks the prefix, so extraction stops.
                    if (!completeFileName.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException($"Archive entry is outside the target directory: {file.FullName}");
                    }

                    var directory = Path.GetDirectoryName(completeFileName);

                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // Directory entries have an empty Name and need only the folder created above,
                    // yet they still count toward progress.
                    if (!string.IsNullOrEmpty(file.Name))
                    {
                        file.ExtractToFile(completeFileName, true);
                    }
                    
                    progress.Completed++;
                }
            }
        }
    }
}
