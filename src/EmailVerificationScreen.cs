/*
 * Shown while an email address awaits verification. Each button disables itself on click to block
 * repeat presses, and Enter re-enables both whenever the screen is shown again. Going back to
 * login first stops the verification check and signs out, and only then switches screens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class EmailVerificationScreen : MonoBehaviour, IEnter
    {
        [SerializeField] private Button resendEmailButton;
        [SerializeField] private Button enterLoginButton;

        public void Enter()
        {
            enterLoginButton.interactable = true;
            resendEmailButton.interactable = true;
        }

        private void Awake()
        {
            resendEmailButton.onClick.AddListener(() =>
            {
                resendEmailButton.interactable = false;

                FirebaseAuthManager.Instance.AttemptSendEmailVerification();
            });

            enterLoginButton.onClick.AddListener(() =>
            {
                enterLoginButton.interactable = false;

                FirebaseAuthManager.Instance.StopCheckingForEmailVerification();
                FirebaseAuthManager.Instance.SignOut();

                AppScreenController.Instance.EnterScreen(ScreenType.Login);
            });
        }
    }
}
