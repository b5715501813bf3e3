// Stand-in for Firebase Authentication (Firebase.Auth), a sign-in service. The accounts and the signed-in user live in
// one file, FirebaseAuthStandIn/accounts.json under the user's local application data. No mail is sent: an address is
// verified by setting its account's "Verified" to true in that file, as clicking the mail's link would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public enum AuthError
    {
        MissingEmail = 1,
        MissingPassword,
        InvalidEmail,
        UserNotFound,
        WrongPassword,
        EmailAlreadyInUse
    }

    public sealed class FirebaseAuth
    {
        private EventHandler stateChanged;

        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        /// <summary>Its handlers are called when added, and at each sign-in and sign-out.</summary>
        public event EventHandler StateChanged
        {
            add
            {
                stateChanged += value;
                value(this, EventArgs.Empty);
            }
            remove => stateChanged -= value;
        }

        public FirebaseUser CurrentUser => AccountsFile.Load().SignedIn is string email ? new FirebaseUser(email) : null;

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password) => Run(file =>
        {
            Validate(email, password);
            if (file.Find(email) != null) throw Error(AuthError.EmailAlreadyInUse, "The email address is already in use by another account.");
            file.Accounts.Add(new Account { Email = email, Password = password });
            return SignIn(file, email);
        });

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password) => Run(file =>
        {
            Validate(email, password);
            var account = file.Find(email) ?? throw Error(AuthError.UserNotFound, "There is no user record corresponding to this email.");
            if (account.Password != password) throw Error(AuthError.WrongPassword, "The password is invalid.");
            return SignIn(file, account.Email);
        });

        public Task SendPasswordResetEmailAsync(string email) => Run(file =>
        {
            Validate(email, "-");
            return file.Find(email) ?? throw Error(AuthError.UserNotFound, "There is no user record corresponding to this email.");
        });

        public void SignOut()
        {
            var file = AccountsFile.Load();
            file.SignedIn = null;
            file.Save();
            stateChanged?.Invoke(this, EventArgs.Empty);
        }

        private FirebaseUser SignIn(AccountsFile file, string email)
        {
            file.SignedIn = email;
            file.Save();
            stateChanged?.Invoke(this, EventArgs.Empty);
            return new FirebaseUser(email);
        }

        private static void Validate(string email, string password)
        {
            if (string.IsNullOrEmpty(email)) throw Error(AuthError.MissingEmail, "An email address must be provided.");
            // No password length is checked here, unlike Firebase Authentication, which rejects
            // passwords shorter than six characters.
            if (string.IsNullOrEmpty(password)) throw Error(AuthError.MissingPassword, "A password must be provided.");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw Error(AuthError.InvalidEmail, "The email address is badly formatted.");
        }

        private static FirebaseException Error(AuthError error, string message) => new FirebaseException((int)error, message);

        private static Task<T> Run<T>(Func<AccountsFile, T> action)
        {
            try
            {
                return Task.FromResult(action(AccountsFile.Load()));
            }
            catch (FirebaseException e)
            {
                return Task.FromException<T>(e);
            }
        }
    }

    public sealed class FirebaseUser
    {
        internal FirebaseUser(string email)
        {
            Email = email;
            Reload();
        }

        public string Email { get; }
        public bool IsEmailVerified { get; private set; }

        public Task ReloadAsync()
        {
            Reload();
            return Task.CompletedTask;
        }

        public Task SendEmailVerificationAsync() => Task.CompletedTask;

        /// <summary>
        /// forceRefresh is ignored, and each call gives a new random 32-digit hex string. Firebase
        /// instead returns the user's signed ID token, reusing it until near expiry unless a
        /// refresh is forced.
        /// </summary>
        public Task<string> TokenAsync(bool forceRefresh) => Task.FromResult(Guid.NewGuid().ToString("N"));

        private void Reload() => IsEmailVerified = AccountsFile.Load().Find(Email)?.Verified == true;
    }

    internal sealed class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Verified { get; set; }
    }

    internal sealed class AccountsFile
    {
        public string SignedIn { get; set; }
        public List<Account> Accounts { get; set; } = new List<Account>();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FirebaseAuthStandIn", "accounts.json");

        public static AccountsFile Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<AccountsFile>(File.ReadAllText(FilePath)) : new AccountsFile();

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }

        public Account Find(string email) => Accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
    }
}
