    /*
     * Holds the serializable settings for one level: math difficulty, robot quota, payout, belt
     * speed and ramp, spawn pacing, and start and end events. Inspector attributes clamp the
     * ranges and show ramp fields only when their toggle is set.
     */
    using NaughtyAttributes;
    using UnityEngine;
    using UnityEngine.Events;

    [System.Serializable]
    public class LevelConfig
    {
        [Header("Math")]
        public AlgebraProblemGenerator.DifficultyLevel mathDifficulty;
        
        [Header("Math Progression")]
        public bool allowAnswersUpTo10;
        public bool allowNegativeAnswers;

        [Header("Win Condition")]
        [MinValue(1)] public int robotsToSpawnTotal;

        [Header("Money")]
        public int dollarWorthOfEachRobot;

        [Header("Belt Ramp (Optional)")]
        public bool rampBeltOverTime;
        
        [Header("Optional pacing")]
        public bool rampOverTime;
        /// <summary>
        /// LevelRegulator.Clone copies these references, so the runtime copy fires the same
        /// listeners as the template.
        /// </summary>
        public UnityEvent OnStartLevel;
        public UnityEvent OnEndLevel;
        
        
        
        [Header("Belt")]
        [Range(0.1f, 1.3f)] public float conveyorBeltSpeed = 0.9f;
        /// <summary>
        /// ShowIf only hides the field in the inspector; the value stays serialized either way.
        /// </summary>
        [ShowIf("rampBeltOverTime"), MinValue(0.1f)]
        public float beltRampDuration = 60f;

        [ShowIf("rampBeltOverTime"), Range(0.5f, 2f)]
        public float beltEndSpeed = 1.2f;
        
        [Header("Spawning")]
        [MinValue(0.25f)] public float spawnInterval = 6f;
        [MinValue(1)] public int maxActiveRobots = 3;

        [ShowIf("rampOverTime")] public float rampDuration = 60f;
        [ShowIf("rampOverTime")] public float endSpawnInterval = 3f;
        
    }
