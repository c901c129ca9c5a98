    /*
     * Stores the ordered level templates; an index outside the list throws.
     */
    using System.Collections.Generic;
    using UnityEngine;

    public class LevelDatabase : MonoBehaviour
    {
        [SerializeField] private List<LevelConfig> levels = new();

        public LevelConfig GetTemplate(int index) => levels[index];
    }
