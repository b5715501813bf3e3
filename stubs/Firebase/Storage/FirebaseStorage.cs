// Stand-in for Firebase Storage (Firebase.Storage): a working replacement on a local folder, named by the environment
// variable FIREBASE_STORAGE_DIR (by default stubs/storage under the current directory). Bucket gs://B is its folder B,
// object F the file B/F, and the object's custom metadata the JSON object in the side file B/F.metadata.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public sealed class FirebaseStorage
    {
        private readonly string bucket;

        private FirebaseStorage(string bucket)
        {
            this.bucket = bucket;
        }

        public static FirebaseStorage GetInstance(string url) => new FirebaseStorage(url.Substring("gs://".Length).TrimEnd('/'));

        public StorageReference RootReference => new StorageReference(Path.Combine(
            Environment.GetEnvironmentVariable("FIREBASE_STORAGE_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "stubs", "storage"),
            bucket));
    }

    public sealed class StorageReference
    {
        private const int ChunkSize = 64 * 1024;
        private readonly string path;

        internal StorageReference(string path)
        {
            this.path = path;
        }

        public StorageReference Child(string name) => new StorageReference(Path.Combine(path, name));

        public Task<StorageMetadata> GetMetadataAsync() => Task.Run(() =>
        {
            // A missing object faults the task with FileNotFoundException, unlike Firebase, which
            // faults it with a StorageException whose error code says the object was not found.
            if (!File.Exists(path)) throw new FileNotFoundException($"Object does not exist at location: {path}");
            string side = path + ".metadata.json";
            return new StorageMetadata(File.Exists(side)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(side))
                : new Dictionary<string, string>());
        });

        /// <summary>Copies the object to the path in chunks, as a download would, reporting each one.</summary>
        public async Task GetFileAsync(string destinationFilePath, StorageProgress<DownloadState> progressHandler, CancellationToken cancelToken)
        {
            using (var source = File.OpenRead(path))
            using (var destination = File.Create(destinationFilePath))
            {
                var buffer = new byte[ChunkSize];
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancelToken)) > 0)
                {
                    await Task.Delay(1, cancelToken);
                    await destination.WriteAsync(buffer, 0, read, cancelToken);
                    progressHandler?.Report(new DownloadState(destination.Length, source.Length));
                }
            }
            // Copies the source's Unix file mode onto the downloaded file, which a real Firebase
            // download does not do.
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(destinationFilePath, File.GetUnixFileMode(path));
        }
    }

    public sealed class StorageMetadata
    {
        private readonly Dictionary<string, string> custom;

        internal StorageMetadata(Dictionary<string, string> custom)
        {
            this.custom = custom;
        }

        public string GetCustomMetadata(string key) => custom.TryGetValue(key, out var value) ? value : null;
    }

    public sealed class DownloadState
    {
        internal DownloadState(long bytesTransferred, long totalByteCount)
        {
            BytesTransferred = bytesTransferred;
            TotalByteCount = totalByteCount;
        }

        public long BytesTransferred { get; }
        public long TotalByteCount { get; }
    }

    public class StorageProgress<T> : IProgress<T>
    {
        private readonly Action<T> handler;

        public StorageProgress(Action<T> handler)
        {
            this.handler = handler;
        }

        public void Report(T value) => handler(value);
    }
}
