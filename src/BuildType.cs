/*
 * Selects which build channel is looked up, downloaded or installed.
 */
namespace Elvanex.Launcher
{
    public enum BuildType
    {
        Alpha,
        Prototypes
    }
}
