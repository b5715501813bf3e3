/*
 * Tests the launcher's start. The launcher version published in storage decides between Login and
 * UpdateLauncher, staging mode shows its label, and the update button downloads and runs the
 * updater with the launcher's directory.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace Elvanex.Launcher.Tests
{
    public class StartTests : LauncherTest
    {
        [Fact]
        public void SameLauncherVersionOpensLogin()
        {
            StartAtLogin();
            Assert.Equal("Davilauncher 1.0.0", Text("Launcher/versionText"));
            Assert.False(Active("stagingText"));
        }

        [Fact]
        public void StagingModeReadsStagingBucketsAndShowsLabel()
        {
            Start(mode: RemoteBuild.Mode.Staging);
            RunUntil(ScreenType.Login);
            Assert.True(Active("stagingText"));
        }

        [Fact]
        public void OtherLauncherVersionOpensUpdateLauncherAndNoneLogsAnError()
        {
            Start("2.0.0");
            RunUntil(ScreenType.UpdateLauncher);

            Directory.Delete(Path.Combine(Dir, "storage", "elvanex-launcher"), true);
            // With the launcher bucket gone, the start logs the version error and opens no screen.
            Start(null);
            RunUntil(() => Log.ToString().Contains("Error: Unable to retrieve remote launcher version."));
            Assert.Null(Screen);
        }

        [Fact]
        public void UpdateLauncherStartsTheUpdaterWithTheLauncherDirectoryAndQuits()
        {
            Start("2.0.0");
            RunUntil(ScreenType.UpdateLauncher);
            Do("click updateButton");
            // No updater is published yet, so the update fails and the button comes back.
            RunUntil(() => Active("UpdateLauncher/updateButton"));

            // The updater script writes its first argument into a .ran file, which must hold the
            // current directory and a newline.
            string updater = Publish("elvanex-launcher-updater", App.UpdaterName, Encoding.ASCII.GetBytes("#!/bin/sh\necho \"$1\" > \"$0.ran\"\n"));
            File.SetUnixFileMode(updater, (UnixFileMode)Convert.ToInt32("755", 8));
            Do("click updateButton");
            RunUntil(() => Engine.HasQuit);
            string ran = App.UpdaterPath() + ".ran";
            RunUntil(() => File.Exists(ran) && File.ReadAllText(ran) == Directory.GetCurrentDirectory() + "\n");
        }
    }
}
