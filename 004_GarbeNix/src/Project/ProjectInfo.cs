using UnityEngine;

namespace GarbeNix.Project
{
    /// <summary>
    /// All known metadata about an project and its environments.
    /// </summary>
    internal sealed class ProjectInfo : PorticoSettings
    {
        /// <summary>
        /// Set in the settings asset; feeds every activity and action id.
        /// </summary>
        [SerializeField, Tooltip("Unique ID for this project on the platform.")]
        private string _projectId;


        /// <summary>
        /// An ID unique to the current project on the GarbeNix platform.
        /// </summary>
        public string ProjectId => _projectId;


        /// <summary>
        /// Information regarding the splash screen behavior.
        /// </summary>
        public SplashScreenSettings SplashScreen => _splashScreen;


        [SerializeField, Tooltip("Show the GarbeNix splash screen on app startup.")]
        private SplashScreenSettings _splashScreen = new SplashScreenSettings { Enabled = true };


        [System.Serializable]
        internal struct SplashScreenSettings
        {
            [Tooltip("If the feature is enabled.")]
            public bool Enabled;
        }
    }
}
