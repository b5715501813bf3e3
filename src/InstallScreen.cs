/*
 * Confirms an install. Initialize stores the build type and shows its install path, and the
 * install button moves to the downloading screen for that type. The back button disables itself on
 * click, and Enter re-enables it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class InstallScreen : MonoBehaviour, IEnter
    {
        [SerializeField] private TMPro.TextMeshProUGUI installPath;
        [SerializeField] private Button installButton;
        [SerializeField] private Button backButton;

        private BuildType buildType;

        private void Awake()
        {
            installButton.onClick.AddListener(() => Install());

            backButton.onClick.AddListener(() =>
            {
                backButton.interactable = false;

                AppScreenController.Instance.EnterScreen(ScreenType.Landing);
            });
        }

        public void Enter()
        {
            backButton.interactable = true;
        }

        public void Initialize(BuildType buildType)
        {
            this.buildType = buildType;
            installPath.text = App.DefaultInstallPath(buildType);
        }

        private void Install()
        {
            // Initialize must run first, or the default BuildType value is the one downloaded.
            AppScreenController.Instance.EnterScreen<DownloadingScreen>(ScreenType.Downloading).Initialize(buildType);
        }
    }
}
