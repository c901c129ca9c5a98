/*
 * Lazily creates one shared MonoBehaviour on its own GameObject, kept across scene loads in play
 * mode and hidden and unsaved outside it.
 */
using UnityEngine;

public sealed class CoroutineRunner : MonoBehaviour
{
    private static CoroutineRunner _instance;
    public static CoroutineRunner Instance
    {
        get
        {
            if (_instance != null) return _instance;

            var go = new GameObject("CoroutineRunner");
            // DontDestroyOnLoad only works in play mode, so outside it hide flags keep the object
            // out of the hierarchy and out of scene saves.
            if (Application.isPlaying)
                DontDestroyOnLoad(go);
            else
                go.hideFlags = HideFlags.HideAndDontSave;

            _instance = go.AddComponent<CoroutineRunner>();
            return _instance;
        }
    }
}
