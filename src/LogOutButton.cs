/*
 * Makes the Button on the same object sign out; FirebaseAuthManager.Instance must exist by Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class LogOutButton : MonoBehaviour 
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(FirebaseAuthManager.Instance.SignOut);
        }
    }
}
