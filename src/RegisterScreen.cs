/*
 * Registration form that passes the raw field texts to FirebaseAuthManager.AttemptRegistration, or
 * returns to the login screen. Both buttons disable themselves on click so a double click cannot
 * send two requests. Enter re-enables them whenever the screen is shown, including when
 * ExceptionManager re-enters it after an error.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class RegisterScreen : MonoBehaviour, IEnter
    {
        [SerializeField] private TMPro.TMP_InputField usernameField;
        [SerializeField] private TMPro.TMP_InputField passwordField;
        [SerializeField] private Button registerButton;
        [SerializeField] private Button enterLoginButton;

        public void Enter()
        {
            registerButton.interactable = true;
            enterLoginButton.interactable = true;
        }

        private void Awake()
        {
            registerButton.onClick.AddListener(() =>
            {
                registerButton.interactable = false;

                FirebaseAuthManager.Instance.AttemptRegistration(usernameField.text, passwordField.text);
            });

            enterLoginButton.onClick.AddListener(() =>
            {
                enterLoginButton.interactable = false;

                AppScreenController.Instance.EnterScreen(ScreenType.Login);
            });
        }
    }
}
