using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// Rotation and pulse settings for a placeholder 3D avatar while it loads in
    /// </summary>
    public class LoadingPlaceholderAnimation : MonoBehaviour
    {
        /// <summary>
        /// Rotation speed, with pulse speed and scale amount, for the placeholder shown during
        /// loading.
        /// </summary>
        public float rotationSpeed = 100f;
        public float pulseSpeed = 1f;
        public float pulseAmount = 0.2f;
        
        private float baseScale;
        private float time;
    }
}
