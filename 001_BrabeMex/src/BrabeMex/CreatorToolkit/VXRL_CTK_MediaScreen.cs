/*
 * Spawns the shared MediaScreen prefab from CreatorToolkitLinks as a child of this object, at this
 * object's position and rotation. It then passes the inspector's image and background choices to
 * the prefab's MediaScreenSpawnpoint. Nothing is spawned when the links asset or the prefab is
 * absent. A spawned copy that has no spawnpoint component is destroyed again.
 */
using UnityEngine;
using BrabeMex.CreatorToolkit;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Creator Toolkit wrapper for the shared MediaScreen object.
    /// </summary>
    public class VXRL_CTK_MediaScreen : CreatorToolkitBehaviour
    {
        [SerializeField]
        private bool useCustomImage;

        [SerializeField]
        private Sprite customImage;

        [SerializeField]
        private bool disableBackground;

        public override int InitializationOrder => 200;

        protected override void OnInitializeToolkit()
        {
            CreatorToolkitLinks links = CreatorToolkitLinks.Load();
            GameObject mediaScreenPrefab = links != null ? links.MediaScreenPrefab : null;

            if (mediaScreenPrefab == null)
            {
                Debug.LogError("Creator Toolkit could not find the MediaScreen prefab.", this);
                return;
            }

            // Instantiation happens inside the callback handed to InitializeUnderSafetyParent, so
            // everything below runs only when that helper invokes the callback.
            CreatorToolkitInitialization.InitializeUnderSafetyParent(transform, safetyParent =>
            {
                GameObject mediaScreen = Instantiate(mediaScreenPrefab, transform.position, transform.rotation, transform);
                global::MediaScreens.MediaScreenSpawnpoint spawnpoint = mediaScreen.GetComponent<global::MediaScreens.MediaScreenSpawnpoint>();

                if (spawnpoint == null)
                {
                    Debug.LogError("MediaScreen prefab is missing its MediaScreenSpawnpoint component.", this);
                    Destroy(mediaScreen);
                    return;
                }

                spawnpoint.SetUpForCreatorToolkit(useCustomImage, customImage, disableBackground);
            });
        }
    }
}
