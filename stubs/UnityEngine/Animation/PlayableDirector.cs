// Stands in for UnityEngine.Playables.PlayableDirector: keeps its time; nothing is played or evaluated.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        public double time { get; set; }
        public void Play() { }
        public void Stop() { time = 0d; }
        public void Evaluate() { }
    }
}
