/*
 * Tablet page with networked view access; its spawn, open and close hooks from
 * ISpawnableTabletPage all do nothing.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = System.Random;

public class TipsPage : MonoBehaviourPun, ISpawnableTabletPage
{
    #region ISpawnableTabletPage Members
    
    public void InitializeOnSpawn() {}
    
    public void OnPageClose() {}
    
    public void OnPageOpen() {}
    
    #endregion
}
