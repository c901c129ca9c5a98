/*
 * Places the evidence from one evidence box onto a row of lab tables. The master client triggers
 * the fill on enable through a buffered telegram, so all clients run the same fill. Each item
 * without dontShowInLab goes to the first table that is not full. Because spawnTableIndex
 * persists, later items never go back to earlier tables.
 */
using System;
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class ForensicsLabTableManager : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private LabSpawnTable[] spawnTables;
    [SerializeField] private ForensicsEvidenceBox respectiveEvidenceBox;

    private int spawnTableIndex;
    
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
        for (int i = 0; i < respectiveEvidenceBox.evidenceInBox.Count; i++)
        {
            if (respectiveEvidenceBox.evidenceInBox[i].dontShowInLab) continue;
            
            var evidence = respectiveEvidenceBox.evidenceInBox[i].gameObject;
            // Moves past every full table in turn, and stops once no table has room left.
            while (spawnTableIndex < spawnTables.Length && spawnTables[spawnTableIndex].isFullOfEvidence)
            {
                spawnTableIndex++;
            }
            // Once every table is full, the remaining items in the box are left unplaced.
            if (spawnTableIndex >= spawnTables.Length) break;
            spawnTables[spawnTableIndex].SetEvidence(evidence);
        }
    }

    public void LazyRegister()
    {
        Telegram.Register("SetEvidence", photonView, new Action(SetEvidence));
    }
}
