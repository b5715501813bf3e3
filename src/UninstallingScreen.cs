/*
 * Removes the install folder for a build type on a background task, then returns to the landing
 * screen. If the folder does not exist, nothing is deleted. If deletion fails, the error is shown
 * through ExceptionManager. The landing screen is entered either way, and its panels then re-read
 * what is installed.
 */
using System.IO;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class UninstallingScreen : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI progressText;
        [SerializeField] private Image progressBar;

        public void Initialize(BuildType buildType)
        {
            StartCoroutine(UninstallRoutine(buildType));
        }

        IEnumerator UninstallRoutine(BuildType buildType)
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
                }
            }

            AppScreenController.Instance.EnterScreen(ScreenType.Landing);
        }
    }
}
