/*
 * Connects the participant logic to Telegram messaging. It registers the three message keys on
 * this photonView and sends the base class's requests through photonView.SendTelegram, either to
 * the other clients or to the master client. The key strings must match those that the base class
 * passes to RPCToOthers and RPCToMaster.
 */
using TelegramSystem;

namespace BrabeMex.AI
{
    public class PlayerConversationParticipantManager : PlayerConversationParticipantManagerBase, ILazyTelegram
    {
        public void LazyRegister()
        {
            // Each handler receives the sender's actor number as its int argument.
            Telegram.Register("RequestBecomeSpeaker", photonView, new System.Action<int>(RequestBecomeSpeaker));
            Telegram.Register("on_other_user_enter", photonView, new System.Action<int>(OnOtherUserEnter));
            Telegram.Register("on_other_user_exit", photonView, new System.Action<int>(OnOtherUserExit));
        }

        protected override void RPCToOthers(string key, int param)
        {
            photonView.SendTelegram(key, Photon.Pun.RpcTarget.Others, param);
        }

        protected override void RPCToMaster(string key, int param)
        {
            photonView.SendTelegram(key, Photon.Pun.RpcTarget.MasterClient, param);
        }
    }
}
