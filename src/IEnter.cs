/*
 * Declares one parameterless Enter method for implementers to expose.
 */
namespace Elvanex.Launcher
{
    public interface IEnter
    {
        void Enter();
    }
}
