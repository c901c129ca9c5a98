using System;
using System.Linq;
using System.Threading.Tasks;
using BrabeMex.Startup;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

namespace CreatorSpace
{
    // The catalogue side of the bubble: what it spawns, who first spawned it, and the scale sent
    // with it.
    public partial class SelectionBubble
    {
        public VXRLSpawnableInfo Info { get; private set; }

        /// <summary>
        /// Called by the client that spawned the bubble: every client (and each that joins later)
        /// sets the bubble up and makes its spawnable. extraData is the typed data handed to the
        /// spawnable's peers.
        /// </summary>
        public void InitBubble(string combinedID, (string DeviceFingerprint, string UserID) creator, bool spawnLocked, string prettyName, (Type type, object[] data)[] extraData)
        {
            extraData ??= Array.Empty<(Type, object[])>();
            // Types travel by name; a type that is unknown here is sent as empty and dropped.
            string[] types = extraData.Select(d => d.type?.AssemblyQualifiedName ?? string.Empty).ToArray();
            object[][] data = extraData.Select(d => d.data ?? Array.Empty<object>()).ToArray();
            photonView.RPC(nameof(RPC_InitBubble), RpcTarget.AllBuffered, combinedID, creator.DeviceFingerprint ?? string.Empty, creator.UserID ?? string.Empty, spawnLocked, prettyName ?? string.Empty, types, data);
        }

        [PunRPC]
        async void RPC_InitBubble(string combinedID, string creatorDevice, string creatorUser, bool locked, string prettyName, string[] types, object[][] data)
        {
            SetSpawnState(prettyName, (creatorDevice, creatorUser), locked);
            if (!OfficialSpawnableListHolder.Spawnables.TryGetValue(combinedID, out var info))
            {
                Debug.LogError($"SelectionBubble {name}: spawnable {combinedID} is not in the catalogue");
                return;
            }
            Info = info;
            GameObject spawnable = await MakeSpawnable(info);
            if (!this) return;
            var spawnData = types.Select((t, i) => (string.IsNullOrEmpty(t) ? null : Type.GetType(t), data[i]));
            Register(spawnable, spawnData);
        }

        async Task<GameObject> MakeSpawnable(VXRLSpawnableInfo info)
        {
            await info.Download();
            if (!this) return null;
            GameObject prefab = info.GetPrefab();
            if (!prefab)
            {
                Debug.LogError($"SelectionBubble {name}: no prefab for spawnable {info.CombinedID}");
                return null;
            }
            return Instantiate(prefab, transform);
        }

        void Start()
        {
            // The spawner sends the scale a layout or node gave the object to the other clients.
            Telegram.Register("sync_scale", photonView, new Action<Vector3, Vector3>((scale, _) =>
            {
                if (Spawnable) Spawnable.transform.localScale = scale;
                else NewScale = scale;
            }));
        }

        /// <summary>
        /// Whether this user first spawned the object: the same account, or with no account the
        /// same device.
        /// </summary>
        public bool IsOriginalCreator()
        {
            if (!string.IsNullOrEmpty(OriginalCreator.UserID) && !string.IsNullOrEmpty(VXRAccount.NexusUserId))
                return OriginalCreator.UserID == VXRAccount.NexusUserId;
            return OriginalCreator.DeviceFingerprint == VXRLDeviceManager.DeviceFingerprint;
        }
    }
}
