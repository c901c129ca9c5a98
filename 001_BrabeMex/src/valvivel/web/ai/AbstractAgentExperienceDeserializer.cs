using UnityEngine;

namespace valvivel.web.ai
{
    /// <summary>
    /// Base of the components that load an experience of type T into the scene's agents; while one
    /// is present, the AgentManager leaves the experience to it instead of fetching its own.
    /// </summary>
    public abstract class AbstractAgentExperienceDeserializer<T> : MonoBehaviour
    {
        public static AbstractAgentExperienceDeserializer<T> Instance { get; private set; }

        protected virtual void Awake()
        {
            Instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
