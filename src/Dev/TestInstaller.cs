/*
 * Development behaviour that unpacks the configured zip into the configured directory on a
 * background task. It logs the percentage each frame while the task runs.
 */
using System.Collections;
using UnityEngine;

namespace Elvanex.Launcher.Dev
{
    public class TestInstaller : MonoBehaviour
    {
        [SerializeField]
        private string build;
        
        [SerializeField]
        private string directory;

        private IEnumerator Start()
        {
            var progress = new Progress();

            // Extraction runs off the main thread so frames keep rendering and the loop below can
            // report progress.
            var task = new System.Threading.Tasks.Task(() =>
            {
                Extractor.Extract(build, directory, progress);
            });
            task.Start();
            
            while (!task.IsCompleted && !task.IsFaulted)
            {
                // Example: a Percent of 0.423 prints as "42%".
                Debug.Log($"{progress.Percent * 100:F0}%");
                yield return null;
            }

            if (task.IsFaulted)
            {
                Debug.LogError(task.Exception);
            }
            else
            {
                Debug.Log("Extract successful!");
            }
        }
    }
}
