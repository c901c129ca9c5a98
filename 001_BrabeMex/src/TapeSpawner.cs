/*
 * Keeps a supply of lifting tape. When an object tagged LiftingTape leaves the trigger for the
 * first time, a new networked tape is instantiated at the spawn point. Once in a room, the master
 * client sends a buffered telegram so every client registers the tape prefab under "Tape" in
 * PhotonNetwork.PrefabPool.
 */
using Autohand;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using TelegramSystem;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using BrabeMex.Misc;

public class TapeSpawner : MonoBehaviourPun, TelegramSystem.ILazyTelegram {

    [SerializeField] private TriggerDelegateObject trigger;

    [SerializeField] private GameObject tapePrefab;

    [SerializeField] private Transform tapeSpawnPoint;

    /// <summary>
    /// Tapes that have already caused a spawn, so each tape yields at most one replacement.
    /// </summary>
    List<GameObject> blackList;

    void Start() {
        StartCoroutine(WaitForConnectedThenRegister());
        blackList = new List<GameObject>();
        trigger.OnTriggerExitEvent += SpawnNewTape;
    }

    protected IEnumerator WaitForConnectedThenRegister() {
        // Waits until the client is in a room, because telegrams need one, and lets only the
        // master client send.
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        if (PhotonNetwork.IsMasterClient) {
            RegisterPrefabsNetworked();
        }
    }

    void RegisterPrefabsNetworked() {
        this.photonView.SendTelegram(nameof(RegisterPrefabs), Photon.Pun.RpcTarget.AllBuffered);

    }

    void RegisterPrefabs() {

        PhotonNetwork.PrefabPool.RegisterPrefab("Tape", tapePrefab);
    }

    void SpawnNewTape(Collider other) {
        if (other.gameObject.IsTaggedAs("LiftingTape")
            && !blackList.Contains(other.gameObject)) {
            blackList.Add(other.gameObject);
            // Runs on whichever client's trigger sees the exit. The prefab must already be
            // registered under the name "Tape".
            PhotonNetwork.PrefabPool.Instantiate("Tape", tapeSpawnPoint.position, Quaternion.identity);

        }

    }

    #region Telegrams

    public void LazyRegister() {
        Telegram.Register(nameof(RegisterPrefabs), this.photonView, RegisterPrefabs);
    }

    #endregion

}
