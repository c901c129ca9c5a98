/*
 * Carries an experience id across scene loads. Awake keeps one instance in Instance and marks the
 * object DontDestroyOnLoad so the next scene can read the id.
 */
using UnityEngine;

namespace AIPlayer
{
    public class ExperienceRestarter : MonoBehaviour
    {
        public string experienceId;

        // Static singleton instance
        public static ExperienceRestarter Instance { get; private set; }

        private void Awake()
        {
            // Ensure only one instance exists
            if (Instance != null && Instance != this)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }

            DontDestroyOnLoad(gameObject);
        }
    }
}
