/*
 * Extension methods that send a per-object telegram from a PhotonView, either to an RpcTarget
 * group or to a single Player. Each refuses to send outside a room. It then appends "_" and the
 * view's ViewID to the name and hands off to Telegram.InternalSendDoNotUse.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace TelegramSystem
{
    /// <summary>
    /// This class behaves somewhat like a namespace
    /// </summary>
    public static class PhotonViewExtension
    {
        public static void SendTelegram(this PhotonView owner, string telegramName, RpcTarget target, params object[] data)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError("Not in Room! Cannot send telegram!");
                VXRLDebugLogger.Logger?.Log("Not in Room! Cannot send telegram!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                return;
            }

            // The suffix makes the key match the one Telegram.Register stores for this view. For
            // example, "Reset" on ViewID 1001 becomes "Reset_1001".
            telegramName += "_" + owner.ViewID;
            Telegram.InternalSendDoNotUse(telegramName, owner.ViewID, target, data);
        }

        public static void SendTelegram(this PhotonView owner, string telegramName, Player target, params object[] data)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError("Not in Room! Cannot send telegram!");
                VXRLDebugLogger.Logger?.Log("Not in Room! Cannot send telegram!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                return;
            }

            // This is the same key building as the RpcTarget form. Only the target type differs,
            // and InternalSendDoNotUse switches on that type.
            telegramName += "_" + owner.ViewID;
            Telegram.InternalSendDoNotUse(telegramName, owner.ViewID, target, data);
        }

    }
}
