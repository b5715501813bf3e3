/*
 * Login form whose sign-in, register and forgot-password buttons each disable themselves on click;
 * Enter re-enables them. Sign-in passes the raw field texts to FirebaseAuthManager. This screen
 * moves on only when the auth manager raises OnCurrentUserVerified, which opens the landing
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class LoginScreen : MonoBehaviour, IEnter
    {
        [SerializeField] private TMPro.TMP_InputField usernameField;
        [SerializeField] private TMPro.TMP_InputField passwordField;
        [SerializeField] private Button loginButton;
        [SerializeField] private Button registerButton;
        [SerializeField] private Button forgotPasswordButton;

        public void Enter()
        {
            loginButton.interactable = true;
            registerButton.interactable = true;
            forgotPasswordButton.interactable = true;
        }

        private void Awake()
        {
            loginButton.onClick.AddListener(() =>
            {
                loginButton.interactable = false;

                FirebaseAuthManager.Instance.AttemptSignIn(usernameField.text, passwordField.text);
            });

            registerButton.onClick.AddListener(() =>
            {
                registerButton.interactable = false;

                AppScreenController.Instance.EnterScreen(ScreenType.Register);
            });

            forgotPasswordButton.onClick.AddListener(() =>
            {
                forgotPasswordButton.interactable = false;

                AppScreenController.Instance.EnterScreen(ScreenType.ResetPassword);
            });

            // The subscription is never removed, so any later verified sign-in switches to the
            // landing screen, even while another screen is showing.
            FirebaseAuthManager.Instance.OnCurrentUserVerified += OnUserSignedIn;
        }

        private void OnUserSignedIn()
        {
            AppScreenController.Instance.EnterScreen(ScreenType.Landing);
        }
    }
}
