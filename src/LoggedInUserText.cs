/*
 * Shows the signed-in user's email in the attached text. The text updates only when Auth raises
 * StateChanged, so Auth must be initialized before Start.
 */
using System;
using TMPro;
using UnityEngine;

namespace Elvanex.Launcher
{
    public class LoggedInUserText : MonoBehaviour
    {
        private TMP_Text text;
        
        private void Start()
        {
            text = GetComponent<TMP_Text>();
            FirebaseAuthManager.Instance.Auth.StateChanged += Auth_StateChanged;
        }

        private void Auth_StateChanged(object sender, EventArgs e)
        {
            if (FirebaseAuthManager.Instance.Auth.CurrentUser != null)
            {
                // A user without an email clears the text, and having no user shows "No user!".
                text.text = FirebaseAuthManager.Instance.Auth.CurrentUser.Email ?? "";
            }
            else
            {
                text.text = "No user!";
            }
        }
    }
}
