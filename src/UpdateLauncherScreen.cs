/*
 * Downloads the launcher updater to the temp folder, starts it and quits. The button hides while
 * the download runs and reappears if it fails, so the user can try again.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Elvanex.Launcher
{
    public class UpdateLauncherScreen : MonoBehaviour, IEnter
    {

        [SerializeField] private Button updateButton;

        public void Enter()
        {
            updateButton.gameObject.SetActive(true);

            updateButton.onClick.AddListener(() => DownloadUpdaterAndLaunch());
        }

        private void DownloadUpdaterAndLaunch()
        {
            updateButton.gameObject.SetActive(false);

            StartCoroutine(DownloadUpdaterAndLaunchRoutine());
        }

        private IEnumerator DownloadUpdaterAndLaunchRoutine()
        {
            var task = RemoteBuild.DownloadUpdater(App.UpdaterPath());

            yield return new WaitUntil(() => task.IsCompleted);

            if (task.IsFaulted)
            {
                Debug.LogError(task.Exception);
                updateButton.gameObject.SetActive(true);

                yield break;
            }

            Debug.Log("Downloaded launcher updater.");

            string currentDirectory = Directory.GetCurrentDirectory();
            // The working directory is passed quoted as the single argument, so a path with spaces
            // reaches the updater whole; the launcher then quits.
            Process.Start(App.UpdaterPath(), $"\"{currentDirectory}\"");
            Application.Quit();
        }
    }
}
