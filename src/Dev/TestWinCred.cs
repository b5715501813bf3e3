/*
 * Development behaviour that round-trips a generic credential named "test". It deletes any old
 * entry, saves a new one, reads it back and logs the password.
 */
using System.Net;
using AdysTech.CredentialManager;
using UnityEngine;

namespace Elvanex.Launcher.Dev
{
    public class TestWinCred : MonoBehaviour
    {
        private void Start()
        {
            try
            {
                CredentialManager.RemoveCredentials("test", CredentialType.Generic);
            }
            catch
            {
            }
            
            CredentialManager.SaveCredentials("test", new NetworkCredential("test", "it works! hurrah!"),
                CredentialType.Generic);
            Debug.Log(CredentialManager.GetCredentials("test", CredentialType.Generic).Password);
        }
    }
}
