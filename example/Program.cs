// The start: does what the Unity player and the launcher's scene would do. It creates the scene's objects and
// components, sets their serialized fields as Unity's loader does, starts the access-check stand-in on loopback and
// runs the engine stand-in's loop with console input.
using System;
using System.Reflection;
using AccessCheck;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Elvanex.Launcher.Example
{
    /// <summary>
    /// Stands in for the scene file: it creates the objects in hierarchy order and fills the
    /// components' private serialized fields by reflection. Engine.Load must follow Build so that
    /// OnValidate and Awake see those fields already set.
    /// </summary>
    public static class Scene
    {
        /// <summary>The launcher's version; the version object in stubs/storage says the same.</summary>
        public const string Version = "1.0.0";

        /// <summary>Builds the launcher's scene anew; Engine.Load then loads it.</summary>
        public static void Build(string accessCheckUrl, RemoteBuild.Mode mode = RemoteBuild.Mode.Production)
        {
            // Destroys every object and coroutine left from an earlier Build and clears HasQuit,
            // so Build can run again and start from an empty scene.
            Engine.Reset();

            var launcher = new GameObject("Launcher");
            var boot = launcher.AddComponent<Boot>();
            // The access-check URL goes to FirebaseAuthManager, which sits on the same Launcher
            // object as Boot.
            Set(launcher.AddComponent<FirebaseAuthManager>(), "accessCheckUrl", accessCheckUrl);
            Set(boot, "version", Version);
            Set(boot, "mode", mode);
            Set(boot, "startupScreen", ScreenType.Login);
            // Fill matches each value to a field by its object's name, so the child named
            // versionText lands in the field versionText. The staging text is passed as its
            // GameObject, so that field holds the object, not the text component.
            Fill(boot, Text(launcher, "versionText"), Text(launcher, "stagingText", "STAGING").gameObject);

            var exceptions = new GameObject("ExceptionManager");
            Fill(exceptions.AddComponent<ExceptionManager>(), Text(exceptions, "text"));

            var screens = new GameObject("Screens");
            screens.AddComponent<AppScreenController>();

            var login = Screen<LoginScreen>(screens, ScreenType.Login);
            Fill(login, Input(login, "usernameField"), Input(login, "passwordField"), Button(login, "loginButton", "Log in"),
                Button(login, "registerButton", "Register"), Button(login, "forgotPasswordButton", "Forgot password?"));

            var register = Screen<RegisterScreen>(screens, ScreenType.Register);
            Fill(register, Input(register, "usernameField"), Input(register, "passwordField"),
                Button(register, "registerButton", "Register"), Button(register, "enterLoginButton", "Back to login"));

            var verification = Screen<EmailVerificationScreen>(screens, ScreenType.EmailVerification);
            Fill(verification, Button(verification, "resendEmailButton", "Resend email"), Button(verification, "enterLoginButton", "Back to login"));

            var reset = Screen<ResetPasswordScreen>(screens, ScreenType.ResetPassword);
            Fill(reset, Input(reset, "emailField"), Button(reset, "resetPasswordButton", "Reset password"), Button(reset, "backButton", "Back"));

            var landing = Screen<LandingScreen>(screens, ScreenType.Landing);
            // Set is used here rather than Fill. The cards are named after BuildType.ToString(),
            // for example "Alpha" and "Prototypes", which differ in case from the field names
            // alpha and prototypes.
            Set(landing, "alpha", Card(landing, BuildType.Alpha));
            Set(landing, "prototypes", Card(landing, BuildType.Prototypes));
            // The log-out button and the user text are not fields of LandingScreen. Each gets its
            // own component instead, which does its work from that object.
            Button(landing, "logOutButton", "Log out").gameObject.AddComponent<LogOutButton>();
            Text(landing, "loggedInUserText").gameObject.AddComponent<LoggedInUserText>();

            var install = Screen<InstallScreen>(screens, ScreenType.Install);
            Fill(install, Text(install, "installPath"), Button(install, "installButton", "Install"), Button(install, "backButton", "Back"));

            var downloading = Screen<DownloadingScreen>(screens, ScreenType.Downloading);
            Fill(downloading, Button(downloading, "cancel", "Cancel"), Text(downloading, "progressText"), Bar(downloading, "progressBar"));
            Spinner(downloading);

            var installing = Screen<InstallingScreen>(screens, ScreenType.Installing);
            Fill(installing, Text(installing, "progressText"), Bar(installing, "progressBar"));
            Spinner(installing);

            var uninstalling = Screen<UninstallingScreen>(screens, ScreenType.Uninstalling);
            Fill(uninstalling, Text(uninstalling, "progressText"), Bar(uninstalling, "progressBar"));

            var dialog = Screen<DialogScreen>(screens, ScreenType.Dialog);
            Fill(dialog, Text(dialog, "title"), Text(dialog, "content"), Button(dialog, "button", ""));

            var updateLauncher = Screen<UpdateLauncherScreen>(screens, ScreenType.UpdateLauncher);
            Fill(updateLauncher, Button(updateLauncher, "updateButton", "Update"));
        }

        /// <summary>
        /// Builds one build card. The install, play and update views hang under manageViews, and
        /// each view's buttons and texts hang under that view. Fill still sets all of them as
        /// fields of the one UILocalBuild, because they are passed to it directly: only their names
        /// matter, not their depth in the tree.
        /// </summary>
        private static UILocalBuild Card(Component parent, BuildType buildType)
        {
            var card = Child(parent, buildType.ToString()).AddComponent<UILocalBuild>();
            Set(card, "buildType", buildType);
            Set(card, "available", true);
            var views = Child(card, "manageViews");
            var installView = Child(views, "installView");
            var playView = Child(views, "playView");
            var updateView = Child(views, "updateView");
            Fill(card, views, installView, playView, updateView,
                Text(card, "unavailableView", "Not available yet").gameObject,
                Text(card, "checkForUpdatesView", "Checking for updates...").gameObject,
                Text(card, "buildTypeText"), Text(playView, "versionText"), Text(updateView, "updateVersionText"),
                Button(installView, "installButton", "Install"), Button(playView, "playButton", "Play"),
                Button(playView, "uninstallButton", "Uninstall"), Button(updateView, "updateButton", "Update"),
                Button(updateView, "updateUninstallButton", "Uninstall"));
            return card;
        }

        /// <summary>
        /// Each screen is a child of Screens named after its ScreenType. It carries an AppScreen
        /// holding that screenType plus the screen's own component T, which is returned so the
        /// caller can Fill it.
        /// </summary>
        private static T Screen<T>(GameObject screens, ScreenType screenType) where T : Component
        {
            var screen = Child(screens, screenType.ToString());
            Set(screen.AddComponent<AppScreen>(), "screenType", screenType);
            return screen.AddComponent<T>();
        }

        private static void Spinner(Component screen) => Set(Child(screen, "spinner").AddComponent<Spin>(), "spin", new Vector3(0, 0, -180));

        /// <summary>
        /// The parent may be a GameObject or a Component. Any other Object type throws
        /// InvalidCastException, and a null parent throws NullReferenceException.
        /// </summary>
        private static GameObject Child(Object parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent((parent as GameObject)?.transform ?? ((Component)parent).transform);
            return child;
        }

        private static TextMeshProUGUI Text(Object parent, string name, string text = "")
        {
            var component = Child(parent, name).AddComponent<TextMeshProUGUI>();
            component.text = text;
            return component;
        }

        private static TMP_InputField Input(Object parent, string name) => Child(parent, name).AddComponent<TMP_InputField>();

        private static Image Bar(Object parent, string name) => Child(parent, name).AddComponent<Image>();

        private static Button Button(Object parent, string name, string label)
        {
            var button = Child(parent, name).AddComponent<Button>();
            // The label is a child text named label under the button. It is not passed to Fill, so
            // the button's owner needs no field of that name.
            Text(button, "label", label);
            return button;
        }

        /// <summary>Sets each serialized field of the component to the object of the same name.</summary>
        private static void Fill(Component component, params Object[] values)
        {
            // A null value throws NullReferenceException on value.name. Two values with the same
            // name set the same field twice, and the last one wins.
            foreach (var value in values) Set(component, value.name, value);
        }

        /// <summary>
        /// Looks up only non-public instance fields on the component's runtime type. A public
        /// field, a misspelled name, or a private field declared in a base class is not found:
        /// GetField returns null and SetValue throws NullReferenceException. A value of the wrong
        /// type throws ArgumentException.
        /// </summary>
        private static void Set(Component component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }

    public static class Program
    {
        /// <summary>
        /// The order matters. The endpoint must be up to give Build its URL. Load runs OnValidate
        /// and Awake on the objects Build made. Run then blocks until Application.Quit, taking
        /// commands from the console.
        /// </summary>
        public static void Main()
        {
            Scene.Build(CheckAuthFromToken.Start());
            Engine.Load();
            Engine.Run(Console.In);
        }
    }
}
