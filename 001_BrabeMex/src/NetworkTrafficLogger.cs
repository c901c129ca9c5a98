/*
 * Turns on Photon's network statistics and, once every logInterval seconds, logs how many messages
 * and bytes were sent and received since the previous report. Each tick reads the cumulative
 * game-level counters, subtracts the values saved on the last tick, then keeps the new totals for
 * the next tick.
 */
using Photon.Pun;
using UnityEngine;

public class NetworkTrafficLogger : MonoBehaviour
{
    private float logInterval = 1; // Log traffic every 1 second

    private int previousOutgoingMessages;
    private int previousIncomingMessages;
    private int previousOutgoingBytes;
    private int previousIncomingBytes;

    void Start()
    {
        PhotonNetwork.NetworkStatisticsEnabled = true;
        // The first report also waits one full interval.
        InvokeRepeating(nameof(LogTrafficStats), logInterval, logInterval);
    }

    private void LogTrafficStats()
    {
        // If statistics are switched off after Start, the tick only warns.
        if (!PhotonNetwork.NetworkStatisticsEnabled)
        {
            Debug.LogWarning("Network statistics are not enabled.");
            return;
        }

        var stats = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsGameLevel;

        int currentOutgoingMessages = stats.TotalOutgoingMessageCount;
        int currentIncomingMessages = stats.TotalIncomingMessageCount;
        int currentOutgoingBytes = stats.TotalOutgoingByteCount;
        int currentIncomingBytes = stats.TotalIncomingByteCount;

        // Example: 5000 bytes sent at the last tick and 5600 now gives 600. The previous fields
        // start at zero, so the first report shows the full counters.
        int outgoingMessageDelta = currentOutgoingMessages - previousOutgoingMessages;
        int incomingMessageDelta = currentIncomingMessages - previousIncomingMessages;
        int outgoingByteDelta = currentOutgoingBytes - previousOutgoingBytes;
        int incomingByteDelta = currentIncomingBytes - previousIncomingBytes;

        previousOutgoingMessages = currentOutgoingMessages;
        previousIncomingMessages = currentIncomingMessages;
        previousOutgoingBytes = currentOutgoingBytes;
        previousIncomingBytes = currentIncomingBytes;

        Debug.LogError("[Per-Second Network Traffic] " +
                  $"Messages Sent: {outgoingMessageDelta}, " +
                  $"Messages Received: {incomingMessageDelta}, " +
                  $"Bytes Sent: {outgoingByteDelta} bytes, " +
                  $"Bytes Received: {incomingByteDelta} bytes");
    }
}
