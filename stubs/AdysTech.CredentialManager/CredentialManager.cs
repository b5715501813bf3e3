// Stand-in for AdysTech.CredentialManager, the Windows credential store, which these machines lack: the credentials
// are kept in one file, CredentialManagerStandIn/credentials.json under the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;

namespace AdysTech.CredentialManager
{
    /// <summary>
    /// Keeps credentials as one JSON dictionary keyed like "Generic:target", and each save or
    /// removal rereads and rewrites the whole file, whereas Windows stores each credential on its
    /// own.
    /// </summary>
    public enum CredentialType
    {
        Generic = 1
    }

    public static class CredentialManager
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CredentialManagerStandIn", "credentials.json");

        /// <returns>The saved credential, or null where there is none.</returns>
        public static NetworkCredential GetCredentials(string target, CredentialType type) =>
            Load().TryGetValue($"{type}:{target}", out var saved) ? new NetworkCredential(saved[0], saved[1]) : null;

        public static void SaveCredentials(string target, NetworkCredential credential, CredentialType type) =>
            Change(all => all[$"{type}:{target}"] = new[] { credential.UserName, credential.Password });

        public static void RemoveCredentials(string target, CredentialType type) => Change(all => all.Remove($"{type}:{target}"));

        private static Dictionary<string, string[]> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string[]>();

        private static void Change(Action<Dictionary<string, string[]>> change)
        {
            var all = Load();
            change(all);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }
}
