using System;
using Photon.Pun;
using Photon.Voice.Unity;
using ExitGames.Client.Photon;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Applies a single ping interval to the PUN peer and to every voice connection's peer in the
/// scene.
/// </summary>
public class NetworkIntervalCustomizer : MonoBehaviourPunCallbacks
{
    [Tooltip("Use this to manually customize the Ping Interval, which dictates how often Photon checks in with the server. Defaults to 1 second")] [SerializeField]
    private int punPingIntervalMs = 1000;
    [SerializeField] private bool doOnConnected = true;

    private PhotonPeer peer;
    private VoiceConnection[] voiceConnections = Array.Empty<VoiceConnection>();

    override public void OnConnected()
    {
        base.OnConnected();
        if(doOnConnected)
            SetPing();
    }

    [Button]
    public void SetPing()
    {
        // Null before PUN has a client. SetPing can then be retried from the inspector button.
        peer = PhotonNetwork.NetworkingClient?.LoadBalancingPeer;

        if (peer == null)
        {
            Debug.LogWarning("[NetworkIntervalCustomizer] PUN peer not ready yet.");
            return;
        }

        Debug.Log($"[NetworkIntervalCustomizer] PUN peer found. UsedProtocol={peer.UsedProtocol}, TransportProtocol={peer.TransportProtocol}, TimePingInterval={peer.TimePingInterval}, ServerAddress={peer.ServerAddress}");
        peer.TimePingInterval = punPingIntervalMs;

        RefreshVoiceConnections();

        // We could, in theory, connect to several different servers for different things (WebRTC Client, Photon Client, etc) at the same
        // time, but it seems really unlikely to me that we would have multiple connections to a single Photon server. That means that
        // this next part here is completely useless but should we ever have/need multiple connections to the same server, we would need
        // to double check this part to make sure things play nice. :)
        for (var i = 0; i < voiceConnections.Length; i++)
        {
            var voiceConnection = voiceConnections[i];
            if (voiceConnection == null || voiceConnection.Client == null || voiceConnection.Client.LoadBalancingPeer == null)
                continue;

            var loadBalancingPeer = voiceConnection.Client.LoadBalancingPeer;
            Debug.Log($"[NetworkIntervalCustomizer] VOICE PUN peer found. UsedProtocol={loadBalancingPeer.UsedProtocol}, TransportProtocol={loadBalancingPeer.TransportProtocol}, TimePingInterval={loadBalancingPeer.TimePingInterval}, ServerAddress={loadBalancingPeer.ServerAddress}");
            loadBalancingPeer.TimePingInterval = punPingIntervalMs;
            Debug.Log($"[NetworkIntervalCustomizer] Set {loadBalancingPeer} VoiceConnection TimePingInterval to {loadBalancingPeer.TimePingInterval} ms");
        }

        Debug.Log($"[NetworkIntervalCustomizer] Set PUN TimePingInterval to {peer.TimePingInterval} ms");
    }

    private void RefreshVoiceConnections()
    {
        // Includes inactive objects, so disabled voice connections get the interval too.
        voiceConnections = FindObjectsByType<VoiceConnection>(FindObjectsInactive.Include, FindObjectsSortMode.None);
    }
}
