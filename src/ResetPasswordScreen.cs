/*
 * Asks FirebaseAuthManager to send a password reset email to the entered address, or returns to
 * login. Each button disables itself when clicked and is re-enabled by Enter the next time the
 * screen is shown or re-entered.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class ResetPasswordScreen : MonoBehaviour, IEnter
    {
        [SerializeField] private TMPro.TMP_InputField emailField;
        [SerializeField] private Button resetPasswordButton;
        [SerializeField] private Button backButton;

        public void Enter()
        {
            resetPasswordButton.interactable = true;
            backButton.interactable = true;
        }

        private void Awake()
        {
            resetPasswordButton.onClick.AddListener(() =>
            {
                resetPasswordButton.interactable = false;

                FirebaseAuthManager.Instance.AttemptPasswordResetEmail(emailField.text);
            });

            backButton.onClick.AddListener(() =>
            {
                backButton.interactable = false;

                AppScreenController.Instance.EnterScreen(ScreenType.Login);
            });
        }
    }
}
