/*
 * On enable, the master client sends a buffered SetEvidence telegram, so every client, including
 * ones joining later, has each spawn table place its evidence. LazyRegister connects that telegram
 * name to SetEvidence.
 */
using System;
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class ForensicsLabManager : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private LabEvidenceSpawnTable[] spawnTables;

    private void OnEnable()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            SetEvidenceNetworked();
        }
    }

    private void SetEvidenceNetworked()
    {
        photonView.SendTelegram(nameof(SetEvidence), RpcTarget.AllBuffered);
    }
    
    private void SetEvidence()
    {
        foreach (var spawnTable in spawnTables)
        {
            spawnTable.SetEvidence();
        }
    }

    public void LazyRegister()
    {
        Telegram.Register("SetEvidence", photonView, new Action(SetEvidence));
    }
}
