/*
 * Prepares a scene for the Creator Toolkit when it initializes. Every Canvas in the scene moves to
 * the WorldGUI layer and gets a tracked-device raycaster if it already has a GraphicRaycaster. The
 * optional ambient AudioSource is routed to the Music mixer group. The main BrabeMex prefab and
 * the network operations prefab are spawned as children of this object, each receiving a
 * PhotonView id from AssignNextViewId. Prefabs and the mixer group come from CreatorToolkitLinks,
 * and each missing piece is logged and skipped without stopping the others.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;
using BrabeMex.CreatorToolkit;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Sets up all the main functionality required for the Creator Toolkit system to work.
    /// 
    /// Put this script on an object in the scene (Scene Settings) then adjust the main settings in the Inspector.
    /// Has to be on an object in the scene for functionality.
    /// </summary>
    public class VXRL_CTK_SceneSettings : CreatorToolkitBehaviour
    {
        private const string WorldGuiLayerName = "WorldGUI";

        [SerializeField]
        private AudioSource ambientAudio;

        public override int InitializationOrder => 0;

        protected override void OnInitializeToolkit()
        {
            // Canvas setup needs no links, so it runs before the load and whatever the load
            // returns.
            SetUpCanvases();

            CreatorToolkitLinks links = CreatorToolkitLinks.Load();

            SetUpAmbientAudio(links);
            SetUpSpawnedPrefabs(links);
        }
        #region Ambient Audio

        private void SetUpAmbientAudio(CreatorToolkitLinks links)
        {
            // Routes the ambient audio into the Music mixer group.
            if (ambientAudio == null)
            {
                return;
            }

            // A null links asset is logged the same way as a missing group.
            AudioMixerGroup group = links != null ? links.MusicMixerGroup : null;

            if (group == null)
            {
                Debug.LogError("Creator Toolkit could not find the BrabeMex Music mixer group.", this);
                return;
            }

            ambientAudio.outputAudioMixerGroup = group;
        }

        #endregion

        #region World Canvases

        // Places every Canvas under the scene's root objects on the WorldGUI layer and gives those with a
        // GraphicRaycaster a TrackedDeviceGraphicRaycaster as well.
        private void SetUpCanvases()
        {
            // NameToLayer returns -1 when the project has no layer with that name, and nothing is
            // changed then.
            int worldGuiLayer = LayerMask.NameToLayer(WorldGuiLayerName);

            if (worldGuiLayer < 0)
            {
                Debug.LogError("Creator Toolkit could not find the WorldGUI layer.", this);
                return;
            }

            UnityEngine.SceneManagement.Scene scene = gameObject.scene;

            // An invalid scene has no roots to search, so setup stops.
            if (!scene.IsValid())
            {
                return;
            }

            GameObject[] roots = scene.GetRootGameObjects();

            foreach (GameObject root in roots)
            {
                // Passing true includes inactive canvases. A nested canvas is visited on its own
                // as well as inside its parent's hierarchy, which only repeats the same layer
                // setting.
                foreach (Canvas canvas in root.GetComponentsInChildren<Canvas>(true))
                {
                    SetUpCanvas(canvas, worldGuiLayer);
                }
            }
        }

        private static void SetUpCanvas(Canvas canvas, int worldGuiLayer)
        {
            SetLayerRecursively(canvas.gameObject, worldGuiLayer);

            // A canvas without a GraphicRaycaster only gets the layer. One that already has a
            // TrackedDeviceGraphicRaycaster is left as it is, so repeated setup never adds a
            // second one.
            if (!canvas.TryGetComponent(out GraphicRaycaster _))
            {
                return;
            }

            if (canvas.TryGetComponent(out TrackedDeviceGraphicRaycaster _))
            {
                return;
            }

            canvas.gameObject.AddComponent<TrackedDeviceGraphicRaycaster>();
        }

        /// <summary>
        /// Sets the whole subtree depth-first, including inactive children.
        /// </summary>
        private static void SetLayerRecursively(GameObject current, int layer)
        {
            current.layer = layer;

            Transform transform = current.transform;

            for (int i = 0; i < transform.childCount; i++)
            {
                SetLayerRecursively(transform.GetChild(i).gameObject, layer);
            }
        }

        #endregion

        private void SetUpSpawnedPrefabs(CreatorToolkitLinks links)
        {
            GameObject vxrPrefab = links != null ? links.BrabeMexPrefab : null;
            CreatorToolkitNetworkOperations networkPrefab = links != null ? links.NetworkOpsPrefab : null;

            if (vxrPrefab == null)
            {
                Debug.LogError("Creator Toolkit could not find the ===BrabeMex=== prefab.", this);
            }
            if (networkPrefab == null)
            {
                Debug.LogError("Creator Toolkit could not find the Network Op prefab.", this);
            }
            // Each missing prefab is logged separately. Spawning is skipped only when both are
            // missing.
            if (vxrPrefab == null && networkPrefab == null)
            {
                return;
            }

            CreatorToolkitInitialization.InitializeUnderSafetyParent(transform, safetyParent =>
            {
                if (vxrPrefab != null)
                {
                    SpawnBrabeMex(vxrPrefab);
                }

                if (networkPrefab != null)
                {
                    SpawnNetworkOps(networkPrefab.gameObject);
                }
            });
        }

        private void SpawnBrabeMex(GameObject prefab)
        {
            GameObject instance = Instantiate(prefab, transform);
            // The search includes inactive children. Without a Telegram, the instance stays but no
            // view id is assigned.
            TelegramSystem.Telegram telegram = instance.GetComponentInChildren<TelegramSystem.Telegram>(true);

            if (telegram == null)
            {
                Debug.LogError("Creator Toolkit could not find Telegram on the ===BrabeMex=== prefab.", this);
                return;
            }

            CreatorToolkitInitialization.AssignNextViewId(telegram.GetComponent<Photon.Pun.PhotonView>());
        }

        private void SpawnNetworkOps(GameObject prefab)
        {
            GameObject instance = Instantiate(prefab, transform);
            // GetComponent looks only at the instance root, so AssignNextViewId receives null if
            // the root has no PhotonView.
            CreatorToolkitInitialization.AssignNextViewId(instance.GetComponent<Photon.Pun.PhotonView>());
        }
    }
}
