using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using TelegramSystem;


// This Script allows networking GameObject SetActive() across clients
// Add a PhotonView and this to an object, then add other GameObjects to toggle
[RequireComponent(typeof(PhotonView))]
public class NetworkToggleGameObject : MonoBehaviour, ILazyTelegram
{
    [SerializeField]
    private PhotonView photonView;

    public List<GameObject> objectsToToggle;

    private const string TelegramName = "NetworkToggleGameObject_ToggleObjects";

    /// <summary>
    /// Falls back to this object's PhotonView, which RequireComponent ensures exists.
    /// </summary>
    private void Awake()
    {
        if (photonView == null)
        {
            Debug.LogWarning($"Reference to PhotonView is Null... {this}");
            photonView = GetComponent<PhotonView>();
        }
    }

    public void ToggleObjects()
    {
        foreach (GameObject obj in objectsToToggle)
        {
            // Each object flips its own state, so objects that start differently stay opposite.
            obj.SetActive(!obj.activeSelf);
        }
    }

    public void ToggleObjectsOnNetwork()
    {
        // Buffered, so players who join later receive every toggle too.
        photonView.SendTelegram(TelegramName, RpcTarget.AllBuffered);
    }

    public void LazyRegister()
    {
        Telegram.Register(TelegramName, photonView, () => { ToggleObjects(); });
    }
}
