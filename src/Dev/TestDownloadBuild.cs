/*
 * Development behaviour that downloads the latest build of the chosen type at startup. It logs
 * byte progress as the download runs and then logs whether it succeeded.
 */
using System.Collections;
using Firebase.Storage;
using UnityEngine;

namespace Elvanex.Launcher.Dev
{
    public class TestDownloadBuild : MonoBehaviour
    {
        [SerializeField]
        private BuildType buildType;
        
        private IEnumerator Start()
        {
            var progress = new StorageProgress<DownloadState>(state =>
            {
                Debug.Log($"Progress: {state.BytesTransferred} of {state.TotalByteCount} bytes transferred.");
            });
            
            var task = RemoteBuild.DownloadLatestBuild(buildType, "builddownloadtest.zip", progress);

            // Polling IsCompleted once per frame keeps the result handling on Unity's main thread
            // instead of awaiting the task.
            yield return new WaitUntil(() => task.IsCompleted);

            if (task.IsCanceled || task.IsFaulted)
            { 
                Debug.LogError($"Failed to download build: {task.Exception}");
            }
            else
            {
                Debug.Log("Successfully downloaded build.");
            }
        }
    }
}
