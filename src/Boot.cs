/*
 * Runs startup. On Awake it sets the remote build mode, the frame rate and the version labels. On
 * Start it fetches the latest launcher version and compares it with the serialized version string.
 * Only an exact string match initializes authentication, shows the startup screen and tries
 * automatic sign-in. A mismatch opens the update screen, and a failed fetch only logs an error and
 * enters no screen.
 */
using System.Collections;
using UnityEngine;

namespace Elvanex.Launcher
{
    public class Boot : MonoBehaviour
    {
        [SerializeField] private string version;
        [SerializeField] private int framerate = 60;
        [SerializeField] private RemoteBuild.Mode mode;

        [Header("References")]
        [SerializeField] private GameObject stagingText;
        [SerializeField] private TMPro.TextMeshProUGUI versionText;

        [Header("Config")]
        [SerializeField] private ScreenType startupScreen;

        private void Awake()
        {
            // This is set in Awake, before the version check that Start begins, so RemoteBuild
            // already has the chosen mode when that call is made.
            RemoteBuild.CurrentMode = mode;
            Application.targetFrameRate = framerate;

            versionText.text = $"Davilauncher {version}";
            stagingText.SetActive(mode == RemoteBuild.Mode.Staging);
        }

        private void Start()
        {
            StartCoroutine(CheckLauncherUpToDate());
        }

        private IEnumerator CheckLauncherUpToDate()
        {
            var task = RemoteBuild.GetLatestLauncherVersion();

            yield return new WaitUntil(() => task.IsCompleted);

            if (task.IsFaulted)
            {
                Debug.LogError("Unable to retrieve remote launcher version.");
            }
            else
            {
                string remoteLauncherVersion = task.Result;

                if (this.version == remoteLauncherVersion)
                {
                    FirebaseAuthManager authManager = GetComponent<FirebaseAuthManager>();
                    authManager.Initialize();

                    AppScreenController.Instance.EnterScreen(startupScreen);
                    authManager.AttemptAutoSignIn();
                }
                else
                {
                    Debug.Log($"Local launcher version {this.version} is out of date compared to remote {remoteLauncherVersion}.");

                    AppScreenController.Instance.EnterScreen(ScreenType.UpdateLauncher);
                }
            }
        }
    }
}
