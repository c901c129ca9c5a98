// Stands in for UnityEngine.AudioListener: the component that hears the scene; keeps its volume and pause.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
