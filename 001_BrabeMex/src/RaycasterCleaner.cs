/*
 * Singleton that, on request, waits 5 seconds and then destroys every raycaster of one type,
 * GraphicRaycaster for PC or TrackedDeviceGraphicRaycaster for VR, including those on inactive
 * objects, and then disables the platform detector. Each scene load turns that detector back on so
 * it can run again in the new scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;

public class RaycasterCleaner: MonoBehaviour
{
    [SerializeField] UniversalPlatformDetector universalPlatformDetector;
    #region singleton
    public static RaycasterCleaner Instance;
    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }

        // Only the surviving instance subscribes; duplicates return before this.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        if(universalPlatformDetector != null)
        {
            universalPlatformDetector.enabled = true;
        }
    }
    #endregion

    public void RemovePCRaycasters()
    {
        StartCoroutine(RemoveRaycasters<GraphicRaycaster>());
       
    }

    public void RemoveVRRaycasters()
    {
       StartCoroutine(RemoveRaycasters<TrackedDeviceGraphicRaycaster>());
    }

    IEnumerator RemoveRaycasters<T>() where T : Component
    {

        // The 5 second delay gives objects created after the call time to appear before the
        // search.
        yield return new WaitForSeconds(5);
        T[] components = FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (T component in components)
        {
            // Destroys only the raycaster component; its GameObject and canvas remain.
            Destroy(component);

        }


        if (universalPlatformDetector != null)
        {
            universalPlatformDetector.enabled = false;
        }
    }
}
