/*
 * Maps build types and the current mode to Firebase Storage buckets and object names, then reads
 * version metadata or downloads those objects to local files. Each lookup goes through
 * BuildCloudStorage.GetReference, and the bucket is chosen from CurrentMode at the time of the
 * call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Storage;

namespace Elvanex.Launcher
{
    public static class RemoteBuild
    {
        public enum Mode
        {
            Staging,
            Production
        }

        /// <summary>
        /// Shared mutable setting read by the bucket methods; if left unset it holds the enum's
        /// zero value, Staging.
        /// </summary>
        public static Mode CurrentMode;

        public const string BuildName = "elvanex-build-latest";
        public const string LauncherName = "elvanex-launcher-latest";
        public const string UpdaterName = "ElvanexLauncherUpdater.exe";

        /// <summary>
        /// Example: Alpha gives "elvanex-build-latestAlpha.zip", because the enum name is appended
        /// with no separator.
        /// </summary>
        public static string BuildFilename(BuildType buildType) => $"{BuildName}{buildType}.zip";

        public static string LauncherFilename() => $"{LauncherName}.zip";

        public static string BuildBucket(BuildType buildType)
        {
            string name;
            switch (buildType)
            {
                case BuildType.Alpha:
                    name = "elvanex-build-alpha";
                    break;
                case BuildType.Prototypes:
                    name = "elvanex-build-prototypes";
                    break;
                // Values outside the two known types return an empty bucket name without the
                // staging suffix.
                default:
                    return "";
            }

            // Example: Prototypes in Staging gives "elvanex-build-prototypes-staging"; in
            // Production the suffix is left off.
            if (CurrentMode == Mode.Staging)
            {
                name += "-staging";
            }
            
            return name;
        }

        public static string LauncherBucket()
        {
            var name = "elvanex-launcher";

            if (CurrentMode == Mode.Staging)
            {
                name += "-staging";
            }
            
            return name;
        }

        public static string UpdaterBucket()
        {
            var name = "elvanex-launcher-updater";
            if (CurrentMode == Mode.Staging)
            {
                name += "-staging";
            }
            
            return name;
        }

        /// <summary>
        /// The version comes from the stored object's metadata, so no file is downloaded to learn
        /// it.
        /// </summary>
        public static async Task<string> GetLatestBuildVersion(BuildType buildType)
        {
            var reference = BuildCloudStorage.GetReference(BuildBucket(buildType), BuildFilename(buildType));
            return await CheckLatestVersion(reference);
        }

        public static async Task<string> GetLatestLauncherVersion()
        {
            var reference = BuildCloudStorage.GetReference(LauncherBucket(), LauncherFilename());
            return await CheckLatestVersion(reference);
        }

        private static async Task<string> CheckLatestVersion(StorageReference reference)
        {
            var metadataTask = reference.GetMetadataAsync();
            await metadataTask;
            
            if (metadataTask.IsFaulted)
            {
                throw new Exception($"Unable to retrieve latest version: {metadataTask.Exception}");
            }

            // The version string is whatever the uploader stored under the custom metadata key
            // Version.
            return metadataTask.Result.GetCustomMetadata("Version");
        }

        public static async Task DownloadUpdater(string downloadPath)
        {
            // The updater is fetched by a fixed file name, with no progress handler or
            // cancellation token.
            await Download(BuildCloudStorage.GetReference(UpdaterBucket(), UpdaterName), downloadPath);
        }

        /// <summary>
        /// The cancellation token is passed straight through, so a caller can abort a build
        /// download partway through.
        /// </summary>
        public static async Task DownloadLatestBuild(BuildType buildType, 
            string downloadPath, 
            StorageProgress<DownloadState> progressHandler, 
            CancellationToken cancellationToken = default)
        {
            await Download(BuildCloudStorage.GetReference(BuildBucket(buildType), BuildFilename(buildType)),
                downloadPath, progressHandler, cancellationToken);
        }

        public static async Task DownloadLatestLauncher(string downloadPath, 
            StorageProgress<DownloadState> progressHandler, 
            CancellationToken cancellationToken = default)
        {
            await Download(BuildCloudStorage.GetReference(LauncherBucket(), LauncherFilename()), downloadPath,
                progressHandler, cancellationToken);
        }

        private static async Task Download(StorageReference reference, string downloadPath,
            StorageProgress<DownloadState> progressHandler = default, CancellationToken cancellationToken = default)
        {
            // GetFileAsync writes the object to downloadPath, reporting through progressHandler
            // and honouring cancellationToken when they are given.
            await reference.GetFileAsync(downloadPath, progressHandler, cancellationToken);
        }
    }
}
