/*
 * Shared progress counter: 3 of 4 completed gives a Percent of 0.75, and a Total of 0 gives 0.
 */
namespace Elvanex.Launcher
{
    public class Progress
    {
        public float Percent => Total == 0 ? 0 : (float)Completed / Total;

        public long Completed;
        public long Total;
    }
}
