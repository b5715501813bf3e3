/*
 * Downloads the zip for a build type and then hands over to the installing screen. Initialize
 * starts a coroutine that first asks RemoteBuild for the latest version string, then downloads the
 * build to the temp path from App while Firebase Storage progress callbacks drive the bar and
 * text. If either step fails, the error goes to ExceptionManager and the routine ends there. On
 * success the installing screen is entered with the build type and the version fetched before the
 * download.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Storage;
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class DownloadingScreen : MonoBehaviour
    {
        [SerializeField] private Button cancel;
        [SerializeField] private TMPro.TextMeshProUGUI progressText;
        [SerializeField] private Image progressBar;

        /// <summary>
        /// This is non-null only from the start of the download until the routine ends; Cancel and
        /// OnDestroy use it to stop the download.
        /// </summary>
        CancellationTokenSource source;
        Task downloadTask;

        private void Awake()
        {
            cancel.onClick.AddListener(() => Cancel());
        }

        public void Initialize(BuildType buildType)
        {
            StartCoroutine(DownloadRoutine(buildType));
        }

        IEnumerator DownloadRoutine(BuildType buildType)
        {
            var getLatestVersionTask = RemoteBuild.GetLatestBuildVersion(buildType);

            progressBar.fillAmount = 0f;
            progressText.text = "Contacting server...";

            yield return new WaitUntil(() => getLatestVersionTask.IsCompleted);

            if (getLatestVersionTask.IsFaulted)
            {
                ExceptionManager.Instance.ShowException(getLatestVersionTask.Exception.Message);
                Debug.LogError(getLatestVersionTask.Exception);
                yield break;
            }

            // The version is read before downloading and passed on to InstallingScreen together
            // with the zip.
            string version = getLatestVersionTask.Result;

            var downloadProgress = new StorageProgress<DownloadState>(
                state => {
                    UpdateProgress(state.BytesTransferred, state.TotalByteCount);
                }
            );

            source = new CancellationTokenSource();
            downloadTask = RemoteBuild.DownloadLatestBuild(buildType, App.DownloadPath(buildType), downloadProgress, source.Token);

            yield return new WaitUntil(() => downloadTask.IsCompleted);

            if (downloadTask.IsFaulted)
            {
                ExceptionManager.Instance.ShowException(downloadTask.Exception.Message);
                Debug.LogError(downloadTask.Exception);
            }
            else
            {
                AppScreenController.Instance
                    .EnterScreen<InstallingScreen>(ScreenType.Installing)
                    .Initialize(buildType, version);
            }

            source = null;
        }

        private void UpdateProgress(long bytesTransferred, long totalByteCount)
        {
            // A zero total gives 0 instead of dividing by zero.
            float percent = totalByteCount == 0 ? 0f : (float)bytesTransferred / totalByteCount;
            progressBar.fillAmount = percent;

            // Convert to MB
            float mbytesTransferred = bytesTransferred / 1000f / 1000f;
            float mbytesTotal = totalByteCount / 1000f / 1000f;
            progressText.text = $"{mbytesTransferred:0.00}MB / {mbytesTotal:0.00}MB";
        }

        private void Cancel()
        {
            if (source != null)
            {
                source.Cancel();
            }
            downloadTask = null;

            AppScreenController.Instance.EnterScreen(ScreenType.Landing);
        }

        private void OnDestroy()
        {
            if (source != null)
            {
                source.Cancel();
            }
        }
    }
}
