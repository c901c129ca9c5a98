/*
 * Routes small integer messages between networked toolkit components over one Photon view.
 * Components derived from CreatorToolkitNetworkedBehaviour register with the single
 * CreatorToolkitNetworkOperations instance during toolkit initialization and get back a list index
 * as their network id. Sending packs that id with an opcode, and sometimes an argument, into a
 * named telegram; the receiving side looks the index up again and calls the component's handler.
 * Float values use a second registry: the view's owner streams all of them through
 * OnPhotonSerializeView, while other peers submit changes by telegram. Outside a room and outside
 * offline mode, calls dispatch locally without sending anything.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Base for every toolkit component; CreatorToolkitInitialization calls InitializeToolkit in
    /// InitializationOrder order, and the guard below makes OnInitializeToolkit run at most once
    /// per instance.
    /// </summary>
    public abstract class CreatorToolkitBehaviour : MonoBehaviour, ICreatorToolkitInitialization
    {
        public abstract int InitializationOrder { get; }
        public bool ToolkitInitialized { get; private set; }

        public void InitializeToolkit()
        {
            if (ToolkitInitialized)
            {
                return;
            }

            // The flag is set before the hook runs, so a hook that throws or calls back in still
            // counts as initialized and is left out of later scene passes.
            ToolkitInitialized = true;
            OnInitializeToolkit();
        }

        protected abstract void OnInitializeToolkit();
    }

    public class CreatorToolkitNetworkOperations : MonoBehaviourPun, TelegramSystem.ILazyTelegram, IPunObservable
    {
        private const string TelegramName = "CreatorToolkitNetworkOp";
        private const string PlayerPresenceTelegramName = "CreatorToolkitPlayerPresence";
        private const string BufferedStateTelegramName = "CreatorToolkitBufferedState";
        private const string FloatSubmitTelegramName = "CreatorToolkitFloatSubmit";
        /// <summary>
        /// The index in this list is the network id, so an id sent by one peer reaches the right
        /// component only if every peer registered the same components in the same order.
        /// </summary>
        private readonly List<ICreatorToolkitNetworked> registered = new List<ICreatorToolkitNetworked>();
        private readonly List<ICreatorToolkitFloatSynced> floatSynced = new List<ICreatorToolkitFloatSynced>();
        /// <summary>
        /// Parallel to floatSynced: the same index holds the last known value for that target.
        /// </summary>
        private readonly List<float> floatValues = new List<float>();

        public static CreatorToolkitNetworkOperations Instance { get; private set; }

        /// <summary>
        /// A second instance logs and leaves Instance pointing at the first one, though it still
        /// registers its telegrams in OnEnable.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogError("Creator Toolkit found more than one NetworkOperations instance.", this);
                return;
            }

            Instance = this;
        }

        private void OnEnable()
        {
            LazyRegister();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Ids count up from zero and nothing is ever removed, so a destroyed component keeps its
        /// slot and later registrations never reuse it.
        /// </summary>
        public int Register(ICreatorToolkitNetworked target)
        {
            registered.Add(target);
            return registered.Count - 1;
        }

        public int RegisterFloat(ICreatorToolkitFloatSynced target, float initialValue)
        {
            floatSynced.Add(target);
            floatValues.Add(initialValue);
            return floatSynced.Count - 1;
        }

        public void Raise(int id, int opcode)
        {
            Raise(id, opcode, buffered: true);
        }

        /// <summary>
        /// The two-argument overload passes buffered as true; outside a room and outside offline
        /// mode nothing is sent and the call dispatches straight to the local target.
        /// </summary>
        public void Raise(int id, int opcode, bool buffered)
        {
            if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
            {
                base.photonView.SendTelegram(TelegramName,
                    buffered ? RpcTarget.AllBuffered : RpcTarget.All, id, opcode);
                return;
            }

            Dispatch(id, opcode);
        }

        /// <summary>
        /// Sends on the presence telegram and never buffers it; a non-null target sends to that one
        /// player only, otherwise the message goes to all.
        /// </summary>
        public void Raise(int id, int opcode, int argument, Player target = null)
        {
            if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
            {
                if (target != null)
                {
                    base.photonView.SendTelegram(PlayerPresenceTelegramName, target,
                        id, opcode, argument);
                }
                else
                {
                    base.photonView.SendTelegram(PlayerPresenceTelegramName,
                        RpcTarget.All, id, opcode, argument);
                }

                return;
            }

            DispatchArgument(id, opcode, argument);
        }

        /// <summary>
        /// Same payload as the argument overload but on its own telegram with AllBuffered, so state
        /// sent here is kept by Photon for players who join later.
        /// </summary>
        public void RaiseBuffered(int id, int opcode, int argument)
        {
            if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
            {
                base.photonView.SendTelegram(BufferedStateTelegramName,
                    RpcTarget.AllBuffered, id, opcode, argument);
                return;
            }

            DispatchArgument(id, opcode, argument);
        }

        /// <summary>
        /// Stores the value locally first and ignores out-of-range ids. The view's owner sends
        /// nothing here because its list goes out through OnPhotonSerializeView, while any other
        /// peer submits the value to all by telegram.
        /// </summary>
        public void ReportFloat(int floatId, float value)
        {
            if ((uint)floatId >= (uint)floatValues.Count)
            {
                return;
            }

            floatValues[floatId] = value;
            if (!PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode)
            {
                return;
            }

            if (base.photonView.IsMine)
            {
                return;
            }

            base.photonView.SendTelegram(FloatSubmitTelegramName, RpcTarget.All,
                floatId, value);
        }

        public void LazyRegister()
        {
            TelegramSystem.Telegram.Register(TelegramName, base.photonView, new Action<int, int>(Dispatch));
            TelegramSystem.Telegram.Register(PlayerPresenceTelegramName, base.photonView, new Action<int, int, int>(DispatchArgument));
            TelegramSystem.Telegram.Register(BufferedStateTelegramName, base.photonView, new Action<int, int, int>(DispatchArgument));
            TelegramSystem.Telegram.Register(FloatSubmitTelegramName, base.photonView, new Action<int, float>(ReceiveFloatSubmit));
        }

        /// <summary>
        /// Writes the count, then every value. Reading consumes all sent values even past the local
        /// count so the stream stays aligned; example: three sent and two registered here, values 0
        /// and 1 are applied and the third is read and dropped.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(floatValues.Count);
                for (int i = 0; i < floatValues.Count; i++)
                {
                    stream.SendNext(floatValues[i]);
                }
            }
            else
            {
                int count = (int)stream.ReceiveNext();
                for (int i = 0; i < count; i++)
                {
                    float value = (float)stream.ReceiveNext();
                    if ((uint)i < (uint)floatValues.Count)
                    {
                        ApplyFloat(i, value);
                    }
                }
            }
        }

        private void Dispatch(int id, int opcode)
        {
            if ((uint)id >= (uint)registered.Count)
            {
                return;
            }

            ICreatorToolkitNetworked target = registered[id];
            // Skips targets that are not Unity objects or whose object has been destroyed, so only
            // live components receive opcodes.
            if (!(target is UnityEngine.Object unity) || unity == null)
            {
                return;
            }

            target.ReceiveNetworked(opcode);
        }

        private void DispatchArgument(int id, int opcode, int argument)
        {
            if ((uint)id >= (uint)registered.Count)
            {
                return;
            }

            // Argument messages reach only CreatorToolkitNetworkedBehaviour targets; other
            // registered types are ignored.
            if (registered[id] is not CreatorToolkitNetworkedBehaviour target || target == null)
            {
                return;
            }

            target.ReceiveNetworkedArgument(opcode, argument);
        }

        private void ReceiveFloatSubmit(int floatId, float value)
        {
            if ((uint)floatId >= (uint)floatValues.Count)
            {
                return;
            }

            floatValues[floatId] = value;
            // This peer already stored the value in ReportFloat, so its own echo only updates the
            // list and does not call the target a second time.
            Player sender = TelegramSystem.Telegram.LastTelegramSender;
            if (sender != null && sender.IsLocal)
            {
                return;
            }

            ApplyFloat(floatId, value);
        }

        /// <summary>
        /// Also used for streamed values; the list is written before the liveness check, so a
        /// destroyed target's slot still tracks the latest value.
        /// </summary>
        private void ApplyFloat(int floatId, float value)
        {
            if ((uint)floatId >= (uint)floatValues.Count)
            {
                return;
            }

            floatValues[floatId] = value;
            ICreatorToolkitFloatSynced target = floatSynced[floatId];
            if (!(target is UnityEngine.Object unity) || unity == null)
            {
                return;
            }

            target.ReceiveNetworkedFloat(value);
        }
    }

    public abstract class CreatorToolkitNetworkedBehaviour : CreatorToolkitBehaviour, ICreatorToolkitNetworked
    {
        /// <summary>
        /// Stays -1 until registration succeeds; while negative, every send falls back to calling
        /// the local handler directly.
        /// </summary>
        private int networkId = -1;

        /// <summary>
        /// Sealed so subclasses cannot skip registration; their setup goes in
        /// OnInitializeNetworked, which runs only when the operations instance existed and
        /// registration happened.
        /// </summary>
        protected sealed override void OnInitializeToolkit()
        {
            CreatorToolkitNetworkOperations operations = CreatorToolkitNetworkOperations.Instance;
            if (operations == null)
            {
                Debug.LogError("Creator Toolkit NetworkOperations is missing. Networked toolkit scripts require SceneSettings to spawn it.", this);
                return;
            }

            networkId = operations.Register(this);
            OnInitializeNetworked();
        }

        protected virtual void OnInitializeNetworked()
        {
        }

        /// <summary>
        /// Without registration or an operations instance the opcode is handled locally only, with
        /// nothing buffered; otherwise it goes through Raise and comes back to OnReceiveNetworked
        /// on each receiver.
        /// </summary>
        protected void SendNetworked(int opcode, bool buffered = true)
        {
            CreatorToolkitNetworkOperations operations = CreatorToolkitNetworkOperations.Instance;
            if (networkId < 0 || operations == null)
            {
                OnReceiveNetworked(opcode);
                return;
            }

            operations.Raise(networkId, opcode, buffered);
        }

        protected void SendNetworked(int opcode, int argument, Player target = null)
        {
            CreatorToolkitNetworkOperations operations = CreatorToolkitNetworkOperations.Instance;
            if (networkId < 0 || operations == null)
            {
                OnReceiveNetworked(opcode, argument);
                return;
            }

            operations.Raise(networkId, opcode, argument, target);
        }

        /// <summary>
        /// Current replacement-style state that Photon should cache and deliver
        /// to every late joiner.
        /// </summary>
        protected void SendNetworkedState(int opcode, int argument)
        {
            CreatorToolkitNetworkOperations operations = CreatorToolkitNetworkOperations.Instance;
            if (networkId < 0 || operations == null)
            {
                OnReceiveNetworked(opcode, argument);
                return;
            }

            operations.RaiseBuffered(networkId, opcode, argument);
        }

        /// <summary>
        /// Explicit implementation, so Dispatch can reach the handler through the interface without
        /// making it public.
        /// </summary>
        void ICreatorToolkitNetworked.ReceiveNetworked(int opcode)
        {
            OnReceiveNetworked(opcode);
        }

        internal void ReceiveNetworkedArgument(int opcode, int argument)
        {
            OnReceiveNetworked(opcode, argument);
        }

        protected abstract void OnReceiveNetworked(int opcode);

        /// <summary>
        /// Empty by default, so argument messages are ignored unless a subclass overrides this.
        /// </summary>
        protected virtual void OnReceiveNetworked(int opcode, int argument)
        {
        }
    }
}
