/*
 * Development behaviour that reports the installed version of the chosen build type from the
 * Inspector, using a checkbox as a one-shot button.
 */
using UnityEngine;

namespace Elvanex.Launcher.Dev
{
    public class TestLocalBuild : MonoBehaviour
    {
        [SerializeField]
        private BuildType buildType;
        
        [SerializeField]
        private bool getLocalBuild;
        
        private void OnValidate()
        {
            if (getLocalBuild)
            {
                if (!LocalBuild.IsExistingInstall(buildType, out var version))
                {
                    Debug.Log("No existing install.");
                }
                else
                {
                    Debug.Log($"Currently installed version is {version}.");
                }

                // Clearing the flag makes the check run once per tick of the box, not on every
                // later validation.
                getLocalBuild = false;
            }
        }
    }
}
