/*
 * Callbacks for a timed run's start, each tick with progress, and finish, all carrying a
 * multiplier.
 */
namespace Tickable
{
    public interface ITickReceiver
    {
        void OnTick(float time, float progress, float multiplier);
        void OnStart(float multiplier);
        void OnFinished(float time, float multiplier);
    }
}
