/*
 * Keeps the list of live trays, runs their proximity checks on a fixed interval and rebuilds every
 * tray across the network on request. Trays add and remove themselves in Start and OnDestroy. A
 * reset asked for by the master reaches all clients, but only the master destroys the trays and
 * spawns replacements at the same poses; their Start then adds them back on every client.
 */
using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;

public class ParticleTrayManager : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private GameObject trayPrefab;

    [SerializeField] private List<ParticleTray> activeTrays = new List<ParticleTray>();

    private float lastProximityUpdateTime = 0f;
    private const float PROXIMITY_UPDATE_INTERVAL = 0.1f; // Update every 0.1 seconds

    private void Start()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("Tray", trayPrefab);
    }

    /// <summary>
    /// The Contains check stops a tray that the master added after spawning from being listed a
    /// second time when its own Start calls this method.
    /// </summary>
    public void AddTray(ParticleTray tray)
    {
        if (!activeTrays.Contains(tray))
            activeTrays.Add(tray);
    }

    public void RemoveTray(ParticleTray tray)
    {
        activeTrays.Remove(tray);
    }

    #region PUN2RPCS
    public void ResetAllTrays()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        photonView.SendTelegram("ResetAllTrays", RpcTarget.AllBuffered);
    }

    public void LazyRegister()
    {
        Telegram.Register("ResetAllTrays", photonView, ResetAllTraysNetworked);
    }

    private void ResetAllTraysNetworked()
    {
        // Only the master destroys and spawns the trays; the other clients' lists follow through
        // AddTray and RemoveTray.
        if (!PhotonNetwork.IsMasterClient)
            return;

        // Copying to an array keeps the old trays' poses for the respawn loop after the list is
        // cleared.
        ParticleTray[] trays = activeTrays.ToArray();

        foreach (ParticleTray t in trays)
        {
            PhotonNetwork.Destroy(t.gameObject);
        }

        activeTrays.Clear();

        foreach (ParticleTray t in trays)
        {
            GameObject newPlate = PhotonNetwork.Instantiate("Tray", t.transform.position, t.transform.rotation);
            ParticleTray tray = newPlate.GetComponent<ParticleTray>();
            activeTrays.Add(tray);
        }
    }
    #endregion

    void Update()
    {
        // Limits proximity checks to about ten per second, which at 60 fps is roughly every sixth
        // frame.
        if (Time.time - lastProximityUpdateTime >= PROXIMITY_UPDATE_INTERVAL)
        {
            for (int i = 0; i < activeTrays.Count; i++)
            {
                activeTrays[i].UpdateProximity();
            }
            lastProximityUpdateTime = Time.time;
        }
    }
}
