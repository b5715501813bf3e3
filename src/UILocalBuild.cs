/*
 * Panel for one build type on the landing screen; it chooses whether the install, play or update
 * view is shown. Awake wires the buttons once, or shows only the unavailable view when the
 * serialized available flag is off. Initialize runs on every landing entry and hides the panel if
 * the user lacks access, then reads the locally installed version. With no install, the install
 * view shows at once; an installed build shows the checking view until a coroutine compares it
 * with the remote version. Play shows only when the two strings are equal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class UILocalBuild : MonoBehaviour
    {
        [SerializeField] private BuildType buildType;
        [SerializeField] private bool available;

        [Header("Views")]
        [SerializeField] private GameObject manageViews;
        [SerializeField] private GameObject unavailableView;
        [SerializeField] private GameObject checkForUpdatesView;
        [SerializeField] private GameObject installView;
        [SerializeField] private GameObject playView;
        [SerializeField] private GameObject updateView;

        [Header("References")]
        [SerializeField] private TMPro.TextMeshProUGUI buildTypeText;
        [SerializeField] private TMPro.TextMeshProUGUI versionText;
        [SerializeField] private TMPro.TextMeshProUGUI updateVersionText;
        [SerializeField] private Button playButton;
        [SerializeField] private Button installButton;
        [SerializeField] private Button uninstallButton;
        [SerializeField] private Button updateUninstallButton;
        [SerializeField] private Button updateButton;

        /// <summary>
        /// Both flags are reset at the start of Initialize, so each landing entry asks again for
        /// the remote version of an installed build.
        /// </summary>
        bool hasCheckedLatest;
        bool upToDate;

        private void Awake()
        {
            buildTypeText.text = buildType.ToString();

            if (!available)
            {
                manageViews.SetActive(false);
                unavailableView.SetActive(true);

                return;
            }

            unavailableView.SetActive(false);

            playButton.onClick.AddListener(() =>
            {
                // Launches the executable at the fixed install path for this build type.
                LocalBuild.Run(App.ExePath(buildType));
            });

            // Updating goes through the same install screen as a fresh install, and
            // InstallingScreen removes the old folder before extracting.
            updateButton.onClick.AddListener(() =>
            {
                AppScreenController.Instance
                    .EnterScreen<InstallScreen>(ScreenType.Install)
                    .Initialize(buildType);
            });

            installButton.onClick.AddListener(() =>
            {
                AppScreenController.Instance
                    .EnterScreen<InstallScreen>(ScreenType.Install)
                    .Initialize(buildType);
            });

            uninstallButton.onClick.AddListener(() =>
            {
                AppScreenController.Instance
                    .EnterScreen<UninstallingScreen>(ScreenType.Uninstalling)
                    .Initialize(buildType);
            });

            updateUninstallButton.onClick.AddListener(() =>
            {
                AppScreenController.Instance
                    .EnterScreen<UninstallingScreen>(ScreenType.Uninstalling)
                    .Initialize(buildType);
            });
        }

        public void Initialize(bool enabled)
        {
            hasCheckedLatest = false;
            upToDate = false;

            if (!enabled)
            {
                gameObject.SetActive(false);

                return;
            }

            // An unavailable panel keeps the view set in Awake and skips the version check.
            if (!available)
            {
                return;
            }

            gameObject.SetActive(true);
            checkForUpdatesView.SetActive(true);
            manageViews.SetActive(false);

            // EnableUI asks IsExistingInstall again, so the views reflect what is on disk when the
            // check finishes.
            bool isInstalled = LocalBuild.IsExistingInstall(buildType, out string currentVersion);

            if (isInstalled)
            {
                versionText.text = currentVersion;
                updateVersionText.text = currentVersion;
            }

            if (!isInstalled || hasCheckedLatest)
            {
                EnableUI();
            }
            else
            {
                StartCoroutine(CheckLatestRoutine(currentVersion));
            }
        }

        private void EnableUI()
        {
            checkForUpdatesView.SetActive(false);
            manageViews.SetActive(true);

            bool isInstalled = LocalBuild.IsExistingInstall(buildType, out string currentVersion);
            installView.SetActive(!isInstalled);
            // For example, an installed build whose remote check failed leaves upToDate false and
            // shows the update view rather than play.
            playView.SetActive(isInstalled && upToDate);
            updateView.SetActive(isInstalled && !upToDate);
        }

        private IEnumerator CheckLatestRoutine(string currentVersion)
        {
            var checkVersionTask = RemoteBuild.GetLatestBuildVersion(buildType);

            yield return new WaitUntil(() => checkVersionTask.IsCompleted);

            // This is set even on failure, in which case upToDate stays false and the update view
            // is shown.
            hasCheckedLatest = true;

            if (checkVersionTask.IsFaulted)
            {
                Debug.LogError(checkVersionTask.Exception);
            }
            else
            {
                Debug.Log($"{buildType} comparing remote version {checkVersionTask.Result} against local version {currentVersion}.");

                // This is plain string equality, so any difference, such as "1.2" against "1.2.0",
                // counts as needing an update.
                upToDate = currentVersion == checkVersionTask.Result;
            }

            EnableUI();
        }
    }
}
