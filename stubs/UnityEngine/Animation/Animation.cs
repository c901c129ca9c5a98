// Stands in for the legacy UnityEngine.Animation: plays its clip by name and keeps what is playing; no pose is animated.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Animation;
        string playing;

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
        public bool isPlaying { get { return playing != null; } }

        public bool Play() { return m_Animation != null && Play(m_Animation.name); }
        public bool Play(string animation)
        {
            if (m_Animation == null || m_Animation.name != animation) return false;
            playing = animation;
            return true;
        }
    }
}
