/*
 * Raises onTrigger through Trigger, which does nothing while the GameObject is inactive in the
 * hierarchy. The Button attribute lets Trigger be pressed from the inspector, and Awake caches the
 * sibling PhotonView.
 */
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class MonoEffect : MonoBehaviour
{
    private PhotonView photonView;
    public UnityEvent onTrigger;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    [Button]
    [ExecuteAlways]
    public void Trigger()
    {
        if (!gameObject.activeInHierarchy) { return; }
        onTrigger?.Invoke();
    }

    private void TriggerRPC()
    {
        onTrigger?.Invoke();
    }
}
