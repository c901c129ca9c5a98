/*
 * Relays audio node commands across the Photon room. Telegrams are registered on this object's
 * photonView, and each one carries the node ID first. The receiver looks the node up in
 * AudioNodeRegistry and calls its matching Internal method; IDs with no node are ignored. The
 * static Instance also remembers the last opened node so that opening another one can close it. If
 * no instance exists, the static helpers log an error and do nothing.
 */
using Photon.Pun;
using TelegramSystem;

public class GlobalAudioNodeManager : MonoBehaviourPun, ILazyTelegram
{
    public static GlobalAudioNodeManager Instance;
    /// <summary>
    /// -1 means no node has been opened yet; the value is not cleared when a node closes.
    /// </summary>
    private int currentAudioNode = -1;

    void Awake()
    {
        // The last instance to wake replaces any earlier one.
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void LazyRegister()
    {
        // Each delegate's parameter types must match the arguments the AudioNodeManager Handle
        // methods send, e.g. int seconds for "skip" and float for "time_change".
        Telegram.Register("play", photonView, new System.Action<int>(PlayAudio));
        Telegram.Register("pause", photonView, new System.Action<int>(PauseAudio));
        Telegram.Register("open_close", photonView, new System.Action<int, bool>(OpenClose));
        Telegram.Register("skip", photonView, new System.Action<int, int>(Skip));
        Telegram.Register("time_change", photonView, new System.Action<int, float>(TimeChange));
        Telegram.Register("mute_unmute", photonView, new System.Action<int, bool>(MuteUnmute));
    }

    public static void SendTelegram(string telegramName, RpcTarget rpcTarget, params object[] data)
    {
        if (!Instance)
        {
            UnityEngine.Debug.LogError("No Instance of GlobalAudioNodeManager");
            return;
        }
        // data arrives as the sender's params, for example (NodeID, -seconds) for a backward skip.
        Instance.photonView.SendTelegram(telegramName, rpcTarget, data);
    }

    private void PlayAudio(int nodeID)
    {
        var nodeManager = AudioNodeRegistry.Get(nodeID);
        if (nodeManager)
        {
            nodeManager.PlayAudioInternal();
        }
    }

    private void PauseAudio(int nodeID)
    {
        var nodeManager = AudioNodeRegistry.Get(nodeID);
        if (nodeManager)
        {
            nodeManager.PauseAudioInternal();
        }
    }

    private void OpenClose(int nodeID, bool open)
    {
        var nodeManager = AudioNodeRegistry.Get(nodeID);
        if (nodeManager)
        {
            nodeManager.OpenCloseInternal(open);
        }
    }

    private void Skip(int nodeID, int seconds)
    {
        var nodeManager = AudioNodeRegistry.Get(nodeID);
        if (nodeManager)
        {
            nodeManager.SkipInternal(seconds);
        }
    }

    private void TimeChange(int nodeID, float value)
    {
        var nodeManager = AudioNodeRegistry.Get(nodeID);
        if (nodeManager)
        {
            nodeManager.TimeChangeInternal(value);
        }
    }

    private void MuteUnmute(int nodeID, bool mute)
    {
        var nodeManager = AudioNodeRegistry.Get(nodeID);
        if (nodeManager)
        {
            nodeManager.MuteUnmuteInternal(mute);
        }
    }

    public static void SetCurrentAudioNode(int nodeID)
    {
        if (!Instance)
        {
            UnityEngine.Debug.LogError("No Instance of GlobalAudioNodeManager");
            return;
        }
        Instance.currentAudioNode = nodeID;
    }

    public static void StopCurrentAudio()
    {
        if (!Instance)
        {
            UnityEngine.Debug.LogError("No Instance of GlobalAudioNodeManager");
            return;
        }
        if (Instance.currentAudioNode != -1)
        {
            var nodeManager = AudioNodeRegistry.Get(Instance.currentAudioNode);
            if (nodeManager)
            {
                // Goes through HandleCloseAudioPanel rather than the Internal method, so on the
                // master the close is broadcast to every client.
                nodeManager.HandleCloseAudioPanel();
            }
        }
    }
}
