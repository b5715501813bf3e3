/*
 * Development behaviour that fetches the latest remote version string for the chosen build type at
 * startup. It logs that string, or logs the exception if the lookup faults.
 */
using System.Collections;
using UnityEngine;

namespace Elvanex.Launcher.Dev
{
    public class TestLatestVersionChecker : MonoBehaviour
    {
        [SerializeField]
        private BuildType buildType;
        
        private IEnumerator Start()
        {
            var task = RemoteBuild.GetLatestBuildVersion(buildType);

            yield return new WaitUntil(() => task.IsCompleted);

            if (task.IsFaulted)
            {
                Debug.LogError(task.Exception);
            }
            else
            {
                Debug.Log(task.Result);
            }
        }
    }
}
