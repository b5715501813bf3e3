/*
 * Tests the Alpha build card and the install, download, cancel, uninstall and play flows. It also
 * covers the error text timer, the dialog, the spinner and the dev scripts. Builds are published
 * into the storage folder with PublishAlpha. Install puts a game in place directly for setups that
 * don't need the download. The UI is driven with command strings and by running frames until a
 * screen or text changes. Set reaches private fields of components to force cases that the scene
 * alone can't produce.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Elvanex.Launcher.Dev;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Elvanex.Launcher.Tests
{
    public class BuildTests : LauncherTest
    {
        [Fact]
        public void LandingCardsShowUnavailableInstallPlayOrUpdateView()
        {
            PublishAlpha(Zip((App.ExeName, Game)), "2");
            StartAtLogin();
            // Nothing is installed yet, so the card offers Install.
            EnterLanding();
            Assert.True(Active("Alpha/manageViews/installView"));
            Assert.False(Active("Alpha/manageViews/playView"));

            // The installed version equals the published 2, so the card shows Play with that
            // version.
            Install("2");
            EnterLanding();
            Assert.True(Active("Alpha/manageViews/playView"));
            Assert.Equal("2", Text("Alpha/manageViews/playView/versionText"));

            // The installed 1 is older than the published 2, so the card shows Update with the
            // installed version.
            Install("1");
            EnterLanding();
            Assert.True(Active("Alpha/manageViews/updateView"));
            Assert.Equal("1", Text("Alpha/manageViews/updateView/updateVersionText"));

            StartAtLogin();
            // Clearing the card's private available flag on a fresh scene, then entering Landing
            // directly, must show the unavailable view in place of the manage views.
            Set(Object("Alpha").GetComponent<UILocalBuild>(), "available", false);
            AppScreenController.Instance.EnterScreen(ScreenType.Landing);
            Assert.True(Active("Alpha/unavailableView"));
            Assert.False(Active("Alpha/manageViews"));
        }

        [Fact]
        public void InstallScreenShowsThePathAndGoesBackOrOn()
        {
            StartAtLogin();
            EnterLanding();
            Do("click installView/installButton");
            Assert.Equal(ScreenType.Install, Screen);
            // The default path lies under the local folder that the base constructor set as
            // XDG_DATA_HOME.
            Assert.Equal(Path.Combine(Dir, "local", "ElvanexAlpha"), Text("installPath"));

            Do("click Install/backButton");
            Assert.Equal(ScreenType.Landing, Screen);
            // The card's Install button only opens the Install screen; that screen's own button
            // starts the download.
            Do("click installView/installButton", "click Install/installButton");
            Assert.Equal(ScreenType.Downloading, Screen);
        }

        [Fact]
        public void InstallDownloadsExtractsAndOffersPlay()
        {
            // The level file is stored uncompressed, so the download has a real size to report in
            // MB.
            PublishAlpha(Zip((App.ExeName, Game), ("Elvanex_Data/level", new string('x', 300_000))), "1");
            Directory.CreateDirectory(InstallPath);
            // A stale file in the target folder must be gone after the install, so the install
            // replaces the folder rather than adding to it.
            File.WriteAllText(Path.Combine(InstallPath, "UnityPlayer.dll"), "old");
            StartAtLogin();
            EnterLanding();

            Do("click installView/installButton", "click Install/installButton");
            // Checked before any frame runs, while nothing has been received yet.
            Assert.Equal("Contacting server...", Text("Downloading/progressText"));
            var extracting = new List<string>();
            RunUntil(() =>
            {
                // Sampled every frame because the Installing text only shows during extraction and
                // has moved on once Landing is reached.
                extracting.Add(Text("Installing/progressText"));
                return Screen == ScreenType.Landing;
            });
            Assert.Equal("0.30MB / 0.30MB", Text("Downloading/progressText"));
            Assert.Equal(1f, Object("Downloading/progressBar").GetComponent<Image>().fillAmount);
            // The zip has two entries, so a sample such as "2 / 2 files extracted" must appear.
            Assert.Contains(extracting, text => Regex.IsMatch(text, @"^\d / \d files extracted$"));

            string exe = Path.Combine(InstallPath, App.ExeName);
            // The run bit that Zip sets on each entry must survive extraction.
            Assert.True(File.GetUnixFileMode(exe).HasFlag(UnixFileMode.UserExecute));
            Assert.True(File.Exists(Path.Combine(InstallPath, "Elvanex_Data", "level")));
            Assert.False(File.Exists(Path.Combine(InstallPath, "UnityPlayer.dll")));
            RunUntil(() => Active("Alpha/manageViews/playView"));
            Assert.Equal("1", Text("Alpha/manageViews/playView/versionText"));
        }

        [Fact]
        public void MissingBuildCancelAndBadZipInstallNothing()
        {
            StartAtLogin();
            EnterLanding();
            Do("click installView/installButton", "click Install/installButton");
            // Nothing is published yet, so the download fails with the storage's missing-object
            // error, which cancel dismisses.
            RunUntil(() => Text("ExceptionManager/text").Contains("Object does not exist"));
            Do("click cancel");

            // About 6 MB, so the download is still running when cancel is clicked.
            byte[] big = Zip((App.ExeName, Game), ("Elvanex_Data/level", new string('x', 6_000_000)));
            PublishAlpha(big, "1");
            Do("click installView/installButton", "click Install/installButton");
            RunUntil(() => Text("Downloading/progressText").Contains("MB /"));
            Do("click cancel");
            Assert.Equal(ScreenType.Landing, Screen);
            var later = DateTime.UtcNow.AddSeconds(0.5);
            RunUntil(() => DateTime.UtcNow > later);
            // After half a second more of frames the partial file is still shorter than the zip,
            // which shows that the download really stopped.
            Assert.True(new FileInfo(App.DownloadPath(BuildType.Alpha)).Length < big.Length);
            Assert.True(Active("Alpha/manageViews/installView"));

            // Three bytes that are not a zip: the download succeeds, the extraction fails with an
            // error, and no game file is left.
            PublishAlpha(new byte[] { 1, 2, 3 }, "1");
            Do("click installView/installButton", "click Install/installButton");
            RunUntil(ScreenType.Installing);
            RunUntil(() => Text("ExceptionManager/text") != "");
            Assert.False(File.Exists(Path.Combine(InstallPath, App.ExeName)));
        }

        [Fact]
        public void UninstallRemovesTheBuildFromPlayAndUpdateViews()
        {
            PublishAlpha(Zip((App.ExeName, Game)), "1");
            // Version 1 equals the published one and shows Play, while version 0 is older and
            // shows Update; each screen's uninstall button must remove the game.
            foreach (var (version, button) in new[] { ("1", "playView/uninstallButton"), ("0", "updateView/updateUninstallButton") })
            {
                Install(version);
                StartAtLogin();
                EnterLanding();
                Do("click " + button);
                RunUntil(() => Screen == ScreenType.Landing && Active("Alpha/manageViews/installView"));
                Assert.False(File.Exists(Path.Combine(InstallPath, App.ExeName)));
            }

            // A file that can't be deleted: immutable for root, in a read-only folder for other users
            Install("1");
            void Lock(bool locked)
            {
                // chattr +i makes the exe immutable even for root, and the octal 555 mode keeps
                // other users from deleting entries in the folder; false undoes both with -i and
                // 755.
                Process.Start("chattr", (locked ? "+i " : "-i ") + App.ExePath(BuildType.Alpha)).WaitForExit();
                File.SetUnixFileMode(InstallPath, (UnixFileMode)Convert.ToInt32(locked ? "555" : "755", 8));
            }
            Lock(true);
            try
            {
                StartAtLogin();
                EnterLanding();
                Do("click playView/uninstallButton");
                // The failed uninstall still returns to Landing, now with an access-denied
                // message.
                RunUntil(() => Screen == ScreenType.Landing && Text("ExceptionManager/text").Contains("denied"));
            }
            finally
            {
                // Unlocking in finally lets Dispose delete the test folder even when the test
                // fails.
                Lock(false);
            }
        }

        [Fact]
        public void PlayStartsTheInstalledGame()
        {
            PublishAlpha(Zip((App.ExeName, Game)), "1");
            Install("1");
            StartAtLogin();
            EnterLanding();
            Do("click playButton");
            // The Game script touches a file named after itself plus .ran, so its presence proves
            // the launcher ran the exe.
            RunUntil(() => File.Exists(App.ExePath(BuildType.Alpha) + ".ran"));
        }

        [Fact]
        public void ErrorTextReentersTheScreenAndClearsAfterFiveSecondsOrAtAScreenChange()
        {
            StartAtLogin();
            // Disabled first, so the test can see that showing an error turns the button back on.
            Object("loginButton").GetComponent<Button>().interactable = false;
            ExceptionManager.Instance.ShowException("Boom");
            RunUntilError("Boom");
            Assert.True(Object("loginButton").GetComponent<Button>().interactable);
            var shown = DateTime.UtcNow;
            RunUntilError("");
            // The text must clear on its own 4.9 to 6 seconds after it appeared.
            Assert.InRange((DateTime.UtcNow - shown).TotalSeconds, 4.9, 6);

            ExceptionManager.Instance.ShowException("Again");
            RunUntilError("Again");
            // A screen change clears the text at once, without waiting for the timer.
            Do("click registerButton");
            Assert.Equal("", Text("ExceptionManager/text"));
        }

        [Fact]
        public void DialogShowsItsTextsAndContinues()
        {
            StartAtLogin();
            bool continued = false;
            // EnterScreen<DialogScreen> hands back the screen component, so Initialize can set its
            // texts and its button's action.
            AppScreenController.Instance.EnterScreen<DialogScreen>(ScreenType.Dialog).Initialize("Title", "Content", "OK", () => continued = true);
            Assert.Equal(new[] { "Title", "Content", "OK" }, new[] { "Dialog/title", "Dialog/content", "Dialog/button/label" }.Select(Text));
            Do("click Dialog/button");
            Assert.True(continued);
        }

        [Fact]
        public void SpinTurnsItsObjectEachFrame()
        {
            StartAtLogin();
            AppScreenController.Instance.EnterScreen(ScreenType.Downloading);
            var spinner = Object("Downloading/spinner").transform;
            Engine.Frame();
            float first = -180f * Time.deltaTime;
            Assert.Equal(first, spinner.eulerAngles.z);
            Engine.Frame();
            // Each frame turns the spinner by -180 times that frame's deltaTime, for example -2.88
            // and then -5.76 at 0.016 s. The first value is compared exactly, and the sum only to
            // three places because float addition rounds.
            Assert.Equal(first - 180f * Time.deltaTime, spinner.eulerAngles.z, 3);
        }

        [Fact]
        public void DevScriptsEachWorkOnAnObjectOfTheirOwn()
        {
            PublishAlpha(Zip((App.ExeName, Game)), "7.3");
            string zip = Install("7.3");
            // The current directory is changed for the dev scripts and put back by Dispose.
            Directory.SetCurrentDirectory(Dir);
            Engine.Reset();
            Dev<TestLatestVersionChecker>();
            Dev<TestDownloadBuild>();
            var installer = Dev<TestInstaller>();
            Set(installer, "build", zip);
            Set(installer, "directory", Path.Combine(Dir, "extracted"));
            Set(Dev<TestLocalBuild>(), "getLocalBuild", true);
            Dev<TestWinCred>();
            // Load comes after the private fields are set, so the scripts start with the build
            // zip, the target folder and the getLocalBuild flag in place.
            Engine.Load();

            var expected = new[] { "7.3", "Successfully downloaded build.", "Extract successful!", "Currently installed version is 7.3.", "it works! hurrah!" };
            // Each expected text must be a whole line of the log, in any order.
            RunUntil(() => expected.All(Log.ToString().Split('\n').Contains));
            // A bare percentage line shows the download reported progress.
            Assert.Matches(@"\n\d+%\n", Log.ToString());
            Assert.True(File.Exists(Path.Combine(Dir, "extracted", App.ExeName)));
        }

        /// <summary>
        /// Each dev script gets a new object named after its type.
        /// </summary>
        private static T Dev<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();
    }
}
