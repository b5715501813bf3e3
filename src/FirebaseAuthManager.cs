/*
 * Drives sign-in, registration, email verification, password reset and an access check against a
 * web endpoint, reporting outcomes through events and switching screens through
 * AppScreenController. Initialize must run before any other method, because every flow reads Auth.
 * Awake wires the chain: an identified user with a verified email, or a newly verified email,
 * triggers CheckVerification, while an unverified user is sent to the verification screen and
 * polled. Successful sign-ins and registrations store the email and password under
 * firebaseCredentialsName, which AttemptAutoSignIn reads and SignOut removes. Errors and
 * user-facing notices both leave through OnException as strings.
 */
using System;
using System.Collections;
using AdysTech.CredentialManager;
using Firebase;
using Firebase.Auth;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace Elvanex.Launcher
{
    public class FirebaseAuthManager : SingletonBehaviour<FirebaseAuthManager>
    {
        /// <summary>
        /// The field is serialized, so an Inspector value replaces this default; the ID token is
        /// appended to it as a query parameter.
        /// </summary>
        [SerializeField] private string accessCheckUrl = "https://auth-functions.example/checkAuthFromToken";

        /// <summary>
        /// Holds the last parsed access-check reply and keeps its default until
        /// CheckVerificationCoroutine gets a successful response.
        /// </summary>
        public Result PatreonResult { get; private set; }

        public FirebaseAuth Auth { get; private set; }
        public event Action<string> OnException;
        public event Action<FirebaseUser> OnUserIdentified;
        public event Action OnEmailVerified;
        public event Action OnCurrentUserNotVerified;
        public event Action OnCurrentUserVerified;

        private void Awake()
        {
            OnEmailVerified += CheckVerification;
            
            OnUserIdentified += (user) =>
            {
                if (user.IsEmailVerified)
                {
                    CheckVerification();
                }
                else
                {
                    AppScreenController.Instance.EnterScreen(ScreenType.EmailVerification);
                    StartCheckingForEmailVerification();
                }
            };
        }

        public void Initialize()
        {
            Auth = FirebaseAuth.DefaultInstance;
        }

        public void AttemptAutoSignIn()
        {
            // Stored credentials are the only thing that starts a sign-in here; without them
            // nothing happens, even if Auth already has a current user.
            var credentials = CredentialManager.GetCredentials(
                firebaseCredentialsName, CredentialType.Generic);

            if (Auth.CurrentUser != null && credentials != null)
            {
                // A restored session for an email other than the stored one is replaced by signing
                // in with the stored pair. A matching session is reused without a network sign-in.
                if (credentials.UserName != Auth.CurrentUser.Email)
                {
                    AttemptSignIn(credentials.UserName, credentials.Password);
                }
                else
                {
                    // Invoked without a null check, so it relies on the handler that Awake adds.
                    OnUserIdentified(Auth.CurrentUser);
                }
                
            }
            else if (credentials != null)
            {
                AttemptSignIn(credentials.UserName, credentials.Password);
            }
        }

        public void AttemptSignIn(string username, string password)
            => StartCoroutine(SignIn(username, password));
        private IEnumerator SignIn(string username, string password)
        {
            var loginTask = Auth.SignInWithEmailAndPasswordAsync(username, password);

            yield return new WaitUntil(() => loginTask.IsCompleted);

            if (loginTask.Exception != null)
            {
                // The Firebase error code is taken from the innermost exception and cast to
                // AuthError; OnException listeners receive the enum's name.
                AuthError err = (AuthError)(loginTask.Exception.GetBaseException() as FirebaseException).ErrorCode;
                Debug.Log($"Fail: {err}");
                OnException?.Invoke(err.ToString());
            }
            else
            {
                var user = loginTask.Result;
                Debug.Log($"User signed in: {user.Email}");

                // Credentials are stored only after Firebase accepts them, so AttemptAutoSignIn
                // can reuse them on the next launch.
                CredentialManager.SaveCredentials(firebaseCredentialsName, 
                    new System.Net.NetworkCredential(username, password), 
                    CredentialType.Generic);

                OnUserIdentified?.Invoke(user);
            }
        }

        public void AttemptRegistration(string username, string password)
            => StartCoroutine(RegisterAccount(username, password));
        private IEnumerator RegisterAccount(string username, string password)
        {
            // Registration does not raise OnUserIdentified; the new user moves on through the
            // verification email instead.
            var registerTask = Auth.CreateUserWithEmailAndPasswordAsync(username, password);

            yield return new WaitUntil(() => registerTask.IsCompleted);

            if (registerTask.Exception != null)
            {
                AuthError err = (AuthError)(registerTask.Exception.GetBaseException() as FirebaseException).ErrorCode;
                Debug.Log($"Fail: {err}");
                OnException?.Invoke(err.ToString());
            }
            else
            {
                var user = registerTask.Result;
                Debug.Log($"User registered in: {user.Email}");

                CredentialManager.SaveCredentials(firebaseCredentialsName, 
                    new System.Net.NetworkCredential(username, password), 
                    CredentialType.Generic);

                // A successful registration leaves the new user as Auth.CurrentUser, which
                // SendEmailVerification reads.
                AttemptSendEmailVerification();
            }
        }

        public void AttemptSendEmailVerification()
            => StartCoroutine(SendEmailVerification());
        private IEnumerator SendEmailVerification()
        {
            // Requires a signed-in user. It is captured before the wait, so the email logged
            // afterwards belongs to the same user.
            var user = Auth.CurrentUser;
            var verificationTask = user.SendEmailVerificationAsync();

            yield return new WaitUntil(() => verificationTask.IsCompleted);

            if (verificationTask.Exception != null)
            {
                AuthError err = (AuthError)(verificationTask.Exception.GetBaseException() as FirebaseException).ErrorCode;
                Debug.Log($"Fail: {err}");
                OnException?.Invoke(err.ToString());
            }
            else
            {
                Debug.Log($"Verification email sent to: {user.Email}");
                // Showing the verification screen and starting to poll matches what
                // OnUserIdentified does for an unverified user.
                AppScreenController.Instance.EnterScreen(ScreenType.EmailVerification);
                StartCheckingForEmailVerification();
            }
        }

        /// <summary>
        /// A reference for coroutine for checking if a user has verified their email after registration. Needed so that it
        /// can be stopped optionally if the user decides to abandon their account
        /// </summary>
        private Coroutine checkingForEmailVerification;

        public void StartCheckingForEmailVerification()
        {
            // Stopping first keeps a single poll running, so repeated calls do not start two loops
            // that would both raise OnEmailVerified.
            StopCheckingForEmailVerification();
            checkingForEmailVerification = StartCoroutine(CheckingForEmailVerification());
        }
        
        public void StopCheckingForEmailVerification()
        {
            if (checkingForEmailVerification != null)
            {
                StopCoroutine(checkingForEmailVerification);
            }
        }
        private IEnumerator CheckingForEmailVerification()
        {
            var user = Auth.CurrentUser;

            while (true)
            {
                // Reloading refreshes IsEmailVerified from the server. The loop ends only when
                // that value turns true or the coroutine is stopped.
                var reloadTask = user.ReloadAsync();
                yield return new WaitUntil(() => reloadTask.IsCompleted);

                Debug.Log($"Checking for email verification for {user.Email}");
                if (user.IsEmailVerified)
                {
                    Debug.Log("Email verified.");
                    OnEmailVerified?.Invoke();
                    break;
                }

                yield return new WaitForSeconds(1f);
            }
        }

        public void AttemptPasswordResetEmail(string email)
            => StartCoroutine(PasswordResetEmail(email));
        private IEnumerator PasswordResetEmail(string email)
        {
            var passwordResetTask = Auth.SendPasswordResetEmailAsync(email);

            yield return new WaitUntil(() => passwordResetTask.IsCompleted);

            if (passwordResetTask.Exception != null)
            {
                AuthError err = (AuthError)(passwordResetTask.Exception.GetBaseException() as FirebaseException).ErrorCode;
                Debug.Log($"Fail: {err}");
                OnException?.Invoke(err.ToString());
            }
            else
            {
                // The success notice also goes out through OnException, so whatever displays
                // errors shows this message before the login screen appears.
                OnException?.Invoke($"Password reset email sent to: {email}");
                Debug.Log($"Password reset email sent to: {email}");
                AppScreenController.Instance.EnterScreen(ScreenType.Login);
            }
        }

        public void SignOut()
        {
            // Removing the stored pair as well means the next AttemptAutoSignIn finds no
            // credentials and does nothing.
            Auth.SignOut();
            CredentialManager.RemoveCredentials(firebaseCredentialsName, CredentialType.Generic);
            AppScreenController.Instance.EnterScreen(ScreenType.Login);
        }

        public const string firebaseCredentialsName = "ElvanexFirebaseCredentials";

        public void CheckVerification()
        {
            StartCoroutine(CheckVerificationCoroutine());
        }

        private IEnumerator CheckVerificationCoroutine()
        {
            // With no user the check ends silently. An unverified email restarts polling, which
            // calls back here through OnEmailVerified once the email is verified.
            if (Auth.CurrentUser == null) yield break;
            if (!Auth.CurrentUser.IsEmailVerified)
            {
                StartCheckingForEmailVerification();
                yield break;
            }
            // Passing true forces a fresh ID token instead of a cached one.
            var task = Auth.CurrentUser.TokenAsync(true);
            yield return new WaitUntil(() => task.IsCompleted);
            
            if (task.IsCanceled)
            {
                Debug.LogError("TokenAsync was canceled.");
                OnCurrentUserNotVerified?.Invoke();
                yield break;
            }
            
            if (task.IsFaulted)
            {
                Debug.LogError("TokenAsync encountered an error: " + task.Exception);
                OnCurrentUserNotVerified?.Invoke();
                yield break;
            }
            
            string idToken = task.Result;

            string url = accessCheckUrl;
            
            url += "?idToken=" + idToken;
            
            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            
            // On a network or HTTP failure only the error text is reported; neither verification
            // event fires, and PatreonResult keeps its earlier value.
            if (www.result != UnityWebRequest.Result.Success)
            {   
                OnException?.Invoke(www.error);
                Debug.Log(www.error);
                yield break;
            }

            Debug.Log(www.downloadHandler.text);
            // JsonUtility fills Result fields whose names match the JSON keys exactly; a missing
            // key leaves its field at the default, for example ResultCode 0.
            PatreonResult = JsonUtility.FromJson<Result>(www.downloadHandler.text);

            // Only ResultCode 1 grants access. Any other code, including a missing one, signs the
            // user out and removes the stored credentials.
            if (PatreonResult.ResultCode == 1)
            {
                Debug.Log($"Authenticated via {PatreonResult.Authenticator} | HasPrototypeAccess {PatreonResult.HasPrototypeAccess}");
                OnCurrentUserVerified?.Invoke();
            }
            else
            {
                OnException?.Invoke("You do not have access to the alpha or prototypes.");
                OnCurrentUserNotVerified?.Invoke();
                SignOut();
            }
        }
        
        /// <summary>
        /// Shape of the access-check reply; this code only logs Authenticator and
        /// HasPrototypeAccess.
        /// </summary>
        public struct Result
        {
            public int ResultCode; 
            public string Authenticator;
            public bool HasPrototypeAccess;
        }
    }
}
