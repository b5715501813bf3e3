/*
 * Installs a downloaded build on background tasks while a coroutine reports progress. An existing
 * install folder is removed first, and a failure there ends the routine before extraction.
 * Extraction unpacks the zip at App.DownloadPath into the install path and passes the version
 * along. Each frame the loop copies the shared Progress counts into the bar and text. Success
 * returns to the landing screen, and failure is reported through ExceptionManager.
 */
using System.IO;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class InstallingScreen : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI progressText;
        [SerializeField] private Image progressBar;

        public void Initialize(BuildType buildType, string version)
        {
            StartCoroutine(InstallRoutine(buildType, version));
        }

        IEnumerator InstallRoutine(BuildType buildType, string version)
        {
            if (Directory.Exists(App.DefaultInstallPath(buildType)))
            {
                Task task = new Task(() => LocalBuild.Uninstall(App.DefaultInstallPath(buildType)));
                task.Start();

                progressText.text = "Uninstalling existing game...";

                yield return new WaitUntil(() => task.IsCompleted);

                if (task.IsFaulted)
                {
                    ExceptionManager.Instance.ShowException(task.Exception.Message);
                    Debug.LogError(task.Exception);
                    yield break;
                }
            }

            Progress progress = new Progress();
            Task installTask = new Task(() => LocalBuild.Install(App.DownloadPath(buildType), App.DefaultInstallPath(buildType), version, progress));
            installTask.Start();

            // A faulted task also counts as completed, so the loop ends in either case, and the
            // last values read before completion stay on screen.
            while (!installTask.IsCompleted && !installTask.IsFaulted)
            {
                progressBar.fillAmount = progress.Percent;
                progressText.text = $"{progress.Completed} / {progress.Total} files extracted";

                yield return null;
            }

            if (installTask.IsFaulted)
            {
                ExceptionManager.Instance.ShowException(installTask.Exception.Message);
                Debug.LogError(installTask.Exception);
            }
            else if (installTask.IsCompleted)
            {
                Debug.Log("Done install!");
                AppScreenController.Instance.EnterScreen(ScreenType.Landing);
            }
        }
    }
}
