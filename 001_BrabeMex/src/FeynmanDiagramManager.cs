using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using TelegramSystem;

/// <summary>
/// Owns the boards in the scene. It throttles their proximity polling and resets them across the
/// network.
/// </summary>
public class FeynmanDiagramManager : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private List<FeynmanDiagram> activeDiagrams = new List<FeynmanDiagram>(); // All active diagrams
    [SerializeField] private GameObject diagramPrefab;

    bool isResetting = false;
    private readonly List<FeynmanDiagram> replacedDiagrams = new List<FeynmanDiagram>(); // Diagrams being replaced by a reset

    private float lastProximityUpdateTime = 0f; // Store last update time
    private const float PROXIMITY_UPDATE_INTERVAL = 0.1f; // Update every 0.1s

    private void Start()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("FeynmanDiagram", diagramPrefab);


    }

    #region Diagram Methods
    /// <summary>
    /// This method cleanly resets all Feynman diagrams in the scene by destroying their networked objects and respawning fresh copies at their original positions and rotations ensuring no leftover pieces and a consistent setup.
    /// </summary>
    public void ResetAllDiagramsNetworked()
    {
        // Only the master client can start a reset. The message then runs the reset on
        // every client currently in the room.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        isResetting = true;
        photonView.SendTelegram("ResetAllDiagrams", Photon.Pun.RpcTarget.All);
    }

    private void ResetAllDiagrams()
    {
        isResetting = true;

        // Only the master client destroys and respawns; the networked copies reach the others.
        if (!PhotonNetwork.IsMasterClient)
        {
            replacedDiagrams.AddRange(activeDiagrams);
            activeDiagrams.Clear();
            return;
        }

        // A copy is taken because the list is cleared before the respawn loop. Destroyed objects
        // still expose their transforms for the rest of this frame.
        FeynmanDiagram[] allDiagramsToDestroy = activeDiagrams.ToArray();
        foreach (FeynmanDiagram diagram in allDiagramsToDestroy)
        {
            PhotonNetwork.Destroy(diagram.gameObject);
        }
        activeDiagrams.Clear();

        foreach (FeynmanDiagram oldDiagram in allDiagramsToDestroy)
        {
            // The prefab name must match the one registered in Start.
            GameObject newDiagramObj = PhotonNetwork.Instantiate("FeynmanDiagram", oldDiagram.transform.position, oldDiagram.transform.rotation);
            FeynmanDiagram diagram = newDiagramObj.GetComponent<FeynmanDiagram>();
            activeDiagrams.Add(diagram);
        }


        // Buffered, so late joiners also finish with isResetting cleared.
        photonView.SendTelegram("DoneResetting", Photon.Pun.RpcTarget.AllBuffered);
    }

    private void DoneResetting()
    {
        isResetting = false;

        if (!PhotonNetwork.IsMasterClient)
        {
            foreach (FeynmanDiagram diagram in FindObjectsOfType<FeynmanDiagram>())
            {
                if (!replacedDiagrams.Contains(diagram) && !activeDiagrams.Contains(diagram))
                {
                    activeDiagrams.Add(diagram);
                }
            }
            replacedDiagrams.Clear();
        }
    }

    
    private void Update()
    {
        // Polls every 0.1 s instead of every frame. Highlight and snap targets can therefore lag
        // up to 0.1 s behind the hand.
        if (Time.time - lastProximityUpdateTime >= PROXIMITY_UPDATE_INTERVAL) // performance optimization
        {
            // Update proximity checks
            for (int i = 0; i < activeDiagrams.Count; i++)
            {
                activeDiagrams[i].UpdateProximity();
            }

            lastProximityUpdateTime = Time.time;
        }
    }
    #endregion

    public void LazyRegister()
    {
        // This will be called once when everything is initialized and ready. Register functions here
        Telegram.Register("ResetAllDiagrams", photonView, (System.Action)ResetAllDiagrams);
        Telegram.Register("DoneResetting", photonView, (System.Action)DoneResetting);
    }
}
