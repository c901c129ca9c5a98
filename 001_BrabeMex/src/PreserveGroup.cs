/*
 * Resets every RememberTransform on this object and its children whenever the component is
 * enabled.
 */
using Autohand;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreserveGroup : MonoBehaviour
{
    [SerializeField]
    private RememberTransform[] group;

    private void Awake()
    {
        // Replaces the serialized array; Awake runs before OnEnable, so the first reset sees the
        // full list.
        group = GetComponentsInChildren<RememberTransform>();
    }

    public void ResetToInitial()
    {
        foreach (var t in group)
        {
            t.ResetToInitial();
        }
    }

    void ResetToInitialRPC()
    {
        
    }


    private void OnEnable()
    {
        ResetToInitial();
    }
}
