using System;
using System.Net;
using System.Text.RegularExpressions;
using AccessCheck;
using AdysTech.CredentialManager;
using Firebase.Auth;
using UnityEngine.UI;
using Xunit;

namespace Elvanex.Launcher.Tests
{
    public class AccountTests : LauncherTest
    {
        /// <summary>
        /// Gives null once the launcher forgets the user, as the tests expect after log out and
        /// after going back from verification to login.
        /// </summary>
        private static NetworkCredential Saved =>
            CredentialManager.GetCredentials(FirebaseAuthManager.firebaseCredentialsName, CredentialType.Generic);

        /// <summary>
        /// The Login/ prefix picks the Login screen's fields, since the Register screen has fields
        /// of the same names.
        /// </summary>
        private void LogIn(string email, string password) =>
            Do($"type Login/usernameField {email}", $"type Login/passwordField {password}", "click loginButton");

        /// <summary>Signs a verified user in, the access check answering paid without prototype access.</summary>
        private void LogInPaid(string email, string password)
        {
            // The account is verified, because an unverified sign-in stops at EmailVerification,
            // as the resend test shows.
            Accounts((email, password, true));
            // Set before the start, so the check that follows sign-in lets the user through to
            // Landing instead of signing them out.
            CheckAuthFromToken.SetAnswer(true, false);
            StartAtLogin();
            LogIn(email, password);
            RunUntil(ScreenType.Landing);
        }

        [Fact]
        public void RegisterCreatesTheAccountAndPollsUntilVerified()
        {
            StartAtLogin();
            Do("click registerButton", "type Register/usernameField ann@example.com", "type Register/passwordField secret1", "click Register/registerButton");
            RunUntil(ScreenType.EmailVerification);
            Assert.Contains("Verification email sent to: ann@example.com", Log.ToString());
            // The password is saved as soon as the account is registered, before the address is
            // verified.
            Assert.Equal("secret1", Saved.Password);

            // Flips the stored accounts to verified, so a later poll of the EmailVerification
            // screen finds the address verified.
            VerifyAccounts();
            RunUntil(() => Log.ToString().Contains("Email verified."));
            // The base constructor left the answer unpaid, so the now verified user is refused and
            // shown the access error.
            RunUntilError("You do not have access to the alpha or prototypes.");
        }

        [Fact]
        public void EmailVerificationResendsAndGoesBackToLogin()
        {
            Accounts(("bob@example.com", "secret2", false));
            StartAtLogin();
            LogIn("bob@example.com", "secret2");
            RunUntil(ScreenType.EmailVerification);
            Do("click resendEmailButton");
            RunUntil(() => Log.ToString().Contains("Verification email sent to: bob@example.com"));

            Do("click EmailVerification/enterLoginButton");
            Assert.Equal(ScreenType.Login, Screen);
            Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
            Assert.Null(Saved);
            // Going back must also stop the polling: the check messages are counted, 1.5 seconds
            // of frames run, and the count must not have grown.
            int checks = Regex.Matches(Log.ToString(), "Checking for email verification").Count;
            var later = DateTime.UtcNow.AddSeconds(1.5);
            RunUntil(() => DateTime.UtcNow > later);
            Assert.Equal(checks, Regex.Matches(Log.ToString(), "Checking for email verification").Count);
        }

        [Fact]
        public void LoginSavesCredentialsAndPaidUserWithoutPrototypesSeesAlphaOnly()
        {
            LogInPaid("cat@example.com", "secret3");
            Assert.Equal("cat@example.com", Saved.UserName);
            Assert.True(Active("Alpha"));
            Assert.False(Active("Prototypes"));
        }

        [Fact]
        public void AccessCheckSignsUnpaidUsersOutAndShowsPrototypesToThoseWithAccess()
        {
            Accounts(("dan@example.com", "secret4", true));
            StartAtLogin();
            LogIn("dan@example.com", "secret4");
            // Under the default unpaid answer the sign-in ends with the access error, back on
            // Login and signed out.
            RunUntilError("You do not have access to the alpha or prototypes.");
            Assert.Equal(ScreenType.Login, Screen);
            Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);

            // Giving prototype access lets the same credentials reach Landing with the Prototypes
            // card shown.
            CheckAuthFromToken.SetAnswer(true, true);
            LogIn("dan@example.com", "secret4");
            RunUntil(ScreenType.Landing);
            Assert.True(Active("Prototypes"));
        }

        [Fact]
        public void SavedCredentialsSignInAtStart()
        {
            Accounts(("eve@example.com", "secret5", true));
            CredentialManager.SaveCredentials(FirebaseAuthManager.firebaseCredentialsName,
                new NetworkCredential("eve@example.com", "secret5"), CredentialType.Generic);
            CheckAuthFromToken.SetAnswer(true, false);
            // No typing happens; the credentials saved above sign the user in, after the launcher
            // has first shown Login, or StartAtLogin would time out.
            StartAtLogin();
            RunUntil(ScreenType.Landing);

            // a new start finds the user still signed in
            StartAtLogin();
            RunUntil(ScreenType.Landing);
        }

        [Fact]
        public void ResetPasswordSendsTheMailAndReturnsToLogin()
        {
            Accounts(("fay@example.com", "secret6", true));
            StartAtLogin();
            Do("click forgotPasswordButton", "type emailField fay@example.com", "click resetPasswordButton");
            // The confirmation comes through the error text, and the launcher is back on Login.
            RunUntilError("Password reset email sent to: fay@example.com");
            Assert.Equal(ScreenType.Login, Screen);
        }

        [Fact]
        public void LogOutForgetsTheUser()
        {
            LogInPaid("gus@example.com", "secret7");
            // Waits until Landing shows the signed-in address, so the change back to the
            // placeholder below is visible.
            RunUntil(() => Text("loggedInUserText") == "gus@example.com");

            Do("click logOutButton");
            Assert.Equal(ScreenType.Login, Screen);
            Assert.Null(Saved);
            Assert.Equal("No user!", Text("loggedInUserText"));
        }

        [Fact]
        public void AuthErrorsShowInTheErrorTextAndTheButtonsComeBack()
        {
            Accounts(("hal@example.com", "secret8", false));
            StartAtLogin();
            // Three bad logins: an empty email, an unknown address and a wrong password. Each must
            // show the error by name and leave the login button clickable again.
            foreach (var (email, password, error) in new[]
            {
                ("", "secret8", "MissingEmail"), ("nobody@example.com", "secret8", "UserNotFound"), ("hal@example.com", "wrong", "WrongPassword")
            })
            {
                LogIn(email, password);
                RunUntilError(error);
                Assert.True(Object("loginButton").GetComponent<Button>().interactable);
            }

            // Registering an address that is already in the accounts file fails, and the Register
            // button comes back.
            Do("click registerButton", "type Register/usernameField hal@example.com", "type Register/passwordField secret8", "click Register/registerButton");
            RunUntilError("EmailAlreadyInUse");
            Assert.True(Object("Register/registerButton").GetComponent<Button>().interactable);

            // Goes back to Login, opens the reset form and asks for an address that has no
            // account.
            Do("click Register/enterLoginButton", "click forgotPasswordButton", "type emailField nobody@example.com", "click resetPasswordButton");
            RunUntilError("UserNotFound");
            Assert.True(Object("resetPasswordButton").GetComponent<Button>().interactable);
        }
    }
}
