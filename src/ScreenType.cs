/*
 * Names the launcher screens that AppScreenController.EnterScreen switches between.
 */
namespace Elvanex.Launcher
{
    public enum ScreenType
    {
        Install,
        Downloading,
        Installing,
        Login,
        Landing,
        Uninstalling,
        Register,
        EmailVerification,
        ResetPassword,
        Dialog,
        UpdateLauncher
    }
}
