using Estrada;
using UnityEngine;
using UnityEngine.UI;

namespace MediaScreens
{
    public class MediaScreenSpawnpoint : MonoBehaviour
    {
        public GameObject screenOffDisplay;
        [SerializeField] Image screenOffDisplayImage;
        [SerializeField] Image logoImage;
        [SerializeField] bool dontSpawn;

        bool _hasSpawned;

        // With the creator toolkit, keep references to things external but we still want to control them.
        public void SetUpForCreatorToolkit(bool useCustomImage, Sprite customImage, bool disableBackground)
        {
            if (disableBackground && screenOffDisplayImage != null)
                screenOffDisplayImage.enabled = false;

            if (useCustomImage && logoImage != null)
                logoImage.sprite = customImage;
        }

        void OnEnable() // Just in time instantiate
        {
            if (dontSpawn)
                return;

            if (_hasSpawned)
                return;

            var mlPrefab = Resources.Load<GameObject>("media_screen_internal");
            // Nothing is marked spawned when the prefab is missing, so the next enable tries
            // again.
            if (mlPrefab == null)
                return;

            var instance = GameObject.Instantiate(mlPrefab, transform);

            if (screenOffDisplay != null) // put internal object in right sibling order (so it works internally when toggled)
            {
                var index = screenOffDisplay.transform.GetSiblingIndex();
                // Taking the display's index moves the display one place later, so the screen sits
                // directly before it. This only orders them if the display is a child of this
                // transform.
                instance.transform.SetSiblingIndex(index);
            }

            _hasSpawned = true;
        }
    }
}
