/*
 * Declares a Photon callback component with no members of its own, so it only inherits the base
 * lobby and connection callbacks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using Photon.Realtime;
using BrabeMex.Startup;

namespace BrabeMex.Network
{
    public class LobbyManager : MonoBehaviourPunCallbacks, ILobbyCallbacks
    {
    }
}
