using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace CYSAVO.Drones
{
    /// <summary>
    /// Swaps lesson levels together with their fog, skybox and ambient colour; the four arrays are
    /// read at the same index and must be the same length.
    /// </summary>
    public class LessonManager : MonoBehaviour
    {
        [UnityEngine.Tooltip("Contains the levels of a particular lesson.")]
        [SerializeField] protected GameObject[] levelObjects;

        [SerializeField] private GameObject currentLevelObject;

        [UnityEngine.Tooltip("Contains the skyboxes associated with the levels of a particular lesson.")]
        [SerializeField] protected Material[] levelSkyboxes;

        [UnityEngine.Tooltip("Contains the skybox colors associated with the levels of a particular lesson.")]
        [SerializeField] protected Color[] levelSkyboxColor;

        [UnityEngine.Tooltip("Contains the fog setting associated with the levels of a particular lesson.")]
        [SerializeField] protected bool[] levelHasFog;

        //Static instance of LevelManager
        public static LessonManager Manager;

        public int LevelNumber { get { return LevelNumberGet(); } }

        //The index of the current level.
        int _levelNumber = 0;

        //serializable player teleporter link reference.
        [SerializeField] private PrefabRigTeleporter PlayerTeleport;

        void Awake()
        {
            // The last LessonManager to wake becomes the static Manager that other scripts call.
            Manager = this;
        }

        private int LevelNumberGet()
        {
            return _levelNumber;
        }

        public void LoadLevel(int level)
        {
            // LevelNumber changes at once, before the coroutine has swapped the level.
            _levelNumber = level;
            StartCoroutine(SwitchLocation(level));
        }

        IEnumerator SwitchLocation(int level)
        {
            // The swap waits one teleport fade so it happens while the view is faded out.
            yield return new WaitForSeconds(LocalPlayerManager.GetInstance.Teleporter.TeleportFadeTime);

            //removes the current level object before loading the new level object.
            Destroy(currentLevelObject);

            //sets the current level object to the level object being loaded.
            currentLevelObject = Instantiate(levelObjects[level]);

            // Any index outside any of the four arrays throws here after the old level is already
            // destroyed.
            RenderSettings.fog = levelHasFog[level]; // Sets the fog value based on what is within the fog array of a lesson.
            RenderSettings.skybox = levelSkyboxes[level]; //Sets the skybox value based on what is within the skybox array of a lesson.
            RenderSettings.ambientSkyColor = levelSkyboxColor[level]; //Sets the skybox glare color of the skybox based on the values within the colors array. 

            yield return null;
        }
    }
}
