using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using AccessCheck;
using Elvanex.Launcher.Example;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elvanex.Launcher.Tests
{
    /// <summary>
    /// Each test runs on a new scene of the example, with the storage folder, local application data and temp folder
    /// in a fresh folder, the console captured and the access check answering unpaid.
    /// </summary>
    public abstract class LauncherTest : IDisposable
    {
        /// <summary>
        /// A shell script that touches a file named after itself plus .ran, so a test can see that
        /// it ran.
        /// </summary>
        protected const string Game = "#!/bin/sh\ntouch \"$0.ran\"\n";
        /// <summary>
        /// Started once for all tests; its result is handed to Scene.Build on every start.
        /// </summary>
        private static readonly string accessCheck = CheckAuthFromToken.Start();
        /// <summary>
        /// Read once, before any constructor changes TMPDIR, so each test folder is made under the
        /// real temp directory and not inside an earlier test's deleted folder.
        /// </summary>
        private static readonly string tempRoot = Path.GetTempPath();
        private readonly TextWriter console = Console.Out;
        private readonly string currentDirectory = Directory.GetCurrentDirectory();
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(tempRoot, "launcher-test-" + Guid.NewGuid().ToString("N"))).FullName;
        protected readonly StringWriter Log = new StringWriter();

        protected LauncherTest()
        {
            foreach (var (variable, folder) in new[] { ("XDG_DATA_HOME", "local"), ("TMPDIR", "temp"), ("FIREBASE_STORAGE_DIR", "storage") })
                Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(Dir, folder)).FullName);
            // Resets the answer to unpaid, since an earlier test may have changed it.
            CheckAuthFromToken.SetAnswer(false, false);
            // The synchronized wrapper makes writes to Log thread-safe.
            Console.SetOut(TextWriter.Synchronized(Log));
        }

        public void Dispose()
        {
            // Engine, console and directory are restored before the folder is deleted.
            Engine.Reset();
            Console.SetOut(console);
            Directory.SetCurrentDirectory(currentDirectory);
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
                // a canceled download may still be closing its file
            }
        }

        protected string InstallPath => App.DefaultInstallPath(BuildType.Alpha);

        protected static ScreenType? Screen => AppScreenController.Instance.CurrentScreen?.ScreenType;

        /// <summary>Puts the launcher's version object into storage (none for null), then builds and loads the scene.</summary>
        protected void Start(string launcherVersion = Scene.Version, RemoteBuild.Mode mode = RemoteBuild.Mode.Production)
        {
            // The launcher bucket gets an empty file whose metadata holds the version; a version
            // other than the scene's, such as 2.0.0, leads to UpdateLauncher.
            if (launcherVersion != null) Publish(mode == RemoteBuild.Mode.Staging ? "elvanex-launcher-staging" : "elvanex-launcher",
                "elvanex-launcher-latest.zip", new byte[0], launcherVersion);
            Scene.Build(accessCheck, mode);
            Engine.Load();
        }

        protected void StartAtLogin()
        {
            Start();
            RunUntil(ScreenType.Login);
        }

        /// <summary>Opens Landing as a paid sign-in would, and waits for the Alpha card's check.</summary>
        protected void EnterLanding()
        {
            AppScreenController.Instance.EnterScreen(ScreenType.Landing);
            // The Alpha card hides its check view once the check is done.
            RunUntil(() => !Active("Alpha/checkForUpdatesView"));
        }

        protected string Publish(string bucket, string name, byte[] data, string version = null)
        {
            string path = Path.Combine(Dir, "storage", bucket, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            // The metadata is a side file named by appending .metadata.json, holding JSON like
            // {"Version":"1"}.
            if (version != null) File.WriteAllText(path + ".metadata.json", JsonSerializer.Serialize(new { Version = version }));
            return path;
        }

        protected void PublishAlpha(byte[] zip, string version) =>
            Publish("elvanex-build-alpha", "elvanex-build-latestAlpha.zip", zip, version);

        /// <summary>A zip whose files keep their run bit.</summary>
        protected static byte[] Zip(params (string name, string content)[] files)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the stream usable after the archive is disposed, and disposing
            // writes the zip's central directory, so ToArray has to come after the using block.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (var (name, content) in files)
                {
                    var entry = zip.CreateEntry(name, CompressionLevel.NoCompression);
                    // The upper 16 bits hold the Unix mode: octal 100755 (33261) is a regular file
                    // with rwxr-xr-x.
                    entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
                    using (var writer = new StreamWriter(entry.Open())) writer.Write(content);
                }
            return stream.ToArray();
        }

        /// <summary>Installs the game as the Installing screen does.</summary>
        protected string Install(string version)
        {
            string zip = Path.Combine(Dir, "game.zip");
            // Always installs a fresh copy of the plain game, whatever was published, under the
            // given version; the zip path is returned for reuse.
            File.WriteAllBytes(zip, Zip((App.ExeName, Game)));
            LocalBuild.Install(zip, InstallPath, version, new Progress());
            return zip;
        }

        protected void Accounts(params (string email, string password, bool verified)[] accounts)
        {
            string path = Path.Combine(Dir, "local", "FirebaseAuthStandIn", "accounts.json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(new
            {
                Accounts = accounts.Select(a => new { Email = a.email, Password = a.password, Verified = a.verified })
            }));
        }

        /// <summary>Marks every address verified, as the README tells a user to.</summary>
        protected void VerifyAccounts()
        {
            string path = Path.Combine(Dir, "local", "FirebaseAuthStandIn", "accounts.json");
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"Verified\": false", "\"Verified\": true"));
        }

        protected void RunUntil(Func<bool> condition)
        {
            // After ten seconds the test fails, and the message carries the captured console.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out. The console said:\n" + Log);
                Engine.Frame();
                // The short sleep lets background work and wall-clock timers move between frames.
                Thread.Sleep(5);
            }
        }

        protected void RunUntil(ScreenType screen) => RunUntil(() => Screen == screen);

        protected void RunUntilError(string text) => RunUntil(() => Text("ExceptionManager/text") == text);

        protected static void Do(params string[] commands)
        {
            foreach (var command in commands) Engine.Command(command);
        }

        /// <summary>
        /// Single fails the test when the path matches no object or more than one.
        /// </summary>
        protected static GameObject Object(string path) => Engine.Find(path, true).Single();

        protected static string Text(string path) => Object(path).GetComponent<TMP_Text>().text;

        protected static bool Active(string path) => Object(path).activeInHierarchy;

        /// <summary>
        /// Only non-public instance fields are found; a public or unknown name gives null from
        /// GetField and a NullReferenceException.
        /// </summary>
        protected static void Set(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
