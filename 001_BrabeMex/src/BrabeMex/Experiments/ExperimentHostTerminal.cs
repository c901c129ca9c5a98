/*
 * Gives the master client a host panel for resetting an experiment room. It records objects that
 * were destroyed, fell to the ground or were fabricated, and offers actions to respawn, return or
 * delete them. The Add and Remove methods fill three sets that the actions later read and clear,
 * reaching this component through the static Instance set in Awake. Every action first passes
 * ClickCheck, which lets only the master client through, at most once per second. Respawned
 * objects get their stored replication data through the send_data_respawn telegram, which each
 * client handles by looking up the new view ID.
 */
using NaughtyAttributes;
using Photon.Pun;
using BrabeMex.Crafting;
using BrabeMex.Misc;
using TelegramSystem;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeMex.Experiments
{
    public class ExperimentHostTerminal : MonoBehaviourPunCallbacks, ILazyTelegram
    {
        /// <summary>
        /// Static handle that RespawnableExpObj uses to report to this terminal; it is null once
        /// this component is destroyed.
        /// </summary>
        public static ExperimentHostTerminal Instance;
        
        /// <summary>
        /// Snapshot of a destroyed object, kept after the GameObject is gone, with enough to
        /// recreate it: prefab path, start pose and replication data.
        /// </summary>
        private class DestroyedObject
        {
            public string ObjName;
            public Vector3 StartPos;
            public Quaternion StartRot;
            public string[] RespawnData;
        }
        /// <summary>
        /// DestroyedObject has no equality override, so this set compares by reference and every
        /// AddDestroyedObject call adds a new entry.
        /// </summary>
        private HashSet<DestroyedObject> _destroyedObjects;
        private HashSet<RespawnableExpObj> _fallenObjects;
        private HashSet<RespawnableExpObj> _fabricatedObjects;

        [SerializeField] private AudioClip select, error;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private GameObject grid;

        /// <summary>
        /// Time.time of the last accepted click, used by ClickCheck for its one-second cooldown.
        /// </summary>
        private float _timeForCooldown;

        private void Awake() => Instance = this;
        private void OnDestroy() => Instance = null;
        /// <summary>
        /// Binds the respawn telegram to SetRespawnData on this photonView, so
        /// RespawnDestroyedObjects can push data to every client.
        /// </summary>
        public void LazyRegister() => Telegram.Register("send_data_respawn",photonView,new System.Action<int,string[]>(SetRespawnData));
        

        private void Start()
        {
            // The sets are created here rather than in Awake, so any Add call that runs before
            // Start would meet a null set.
            _destroyedObjects = new HashSet<DestroyedObject>();
            _fallenObjects = new HashSet<RespawnableExpObj>();
            _fabricatedObjects = new HashSet<RespawnableExpObj>();
        }

        public override void OnJoinedRoom()
        {
            // Non-master clients get a short notice and a hidden grid, because ClickCheck would
            // reject every one of their actions.
            if (PhotonNetwork.LocalPlayer.IsMasterClient == false)
            {
                VXRLTranslationHandler.TranslateImmediate(text, "exp_host_non_host_short");
                grid.SetActive(false);
            }
            base.OnJoinedRoom();
        }

        /// <summary>
        /// Gate for the button actions: it plays the error sound and refuses for non-masters or
        /// when under one second has passed since the last accepted click. For example, an accepted
        /// click at 10.0 followed by one at 10.6 is refused and leaves the timer at 10.0, so a
        /// click at 11.0 works.
        /// </summary>
        private bool ClickCheck()
        {
            if (PhotonNetwork.LocalPlayer.IsMasterClient == false || Time.time - _timeForCooldown < 1f)
            {
                LazySoundSystem.PlaySound(error,"default",transform.position);
                return false;
            }
            LazySoundSystem.PlaySound(select,"default",transform.position);
            _timeForCooldown = Time.time;
            return true;
        }

        public void AddDestroyedObject(RespawnableExpObj respawnable)
        {
            // Objects marked WasCreated are skipped, so only objects that belonged to the scene
            // from the start are ever respawned.
            if (respawnable.WasCreated)
            {
                Debug.Log($"{respawnable.gameObject} was created and will not be added to destroyed object list");
                return;
            }

            // Values are copied out now because the component is being destroyed and cannot be
            // read later.
            var destroyed = new DestroyedObject
            {
                ObjName = respawnable.InstName,
                StartPos = respawnable.StartPos,
                StartRot = respawnable.StartRot,
                RespawnData = respawnable.RespawnData
            };
            _destroyedObjects.Add(destroyed);
        }

        /// <summary>
        /// Duplicates and WasCreated objects are ignored, so each scene object appears at most once
        /// in the fallen set.
        /// </summary>
        public void AddFallenObject(RespawnableExpObj respawnable)
        {
            if (_fallenObjects.Contains(respawnable))
                return;
            if (respawnable.WasCreated)
            {
                Debug.Log($"{respawnable.gameObject} was created and will not be added to fallen object list");
                return;
            }
            _fallenObjects.Add(respawnable);
        }

        public void RemoveFallenObject(RespawnableExpObj respawnable)
        {
            if (_fallenObjects.Contains(respawnable))
                _fallenObjects.Remove(respawnable);
        }

        /// <summary>
        /// Only objects flagged WasFabricated are tracked, and only these can later be removed by
        /// DestroyFabricatedObjects.
        /// </summary>
        public void AddFabricatedObject(RespawnableExpObj respawnable)
        {
            if (_fabricatedObjects.Contains(respawnable))
                return;
            
            if(respawnable.WasFabricated == false)
                return;
            
            _fabricatedObjects.Add(respawnable);
        }

        /// <summary>
        /// Recreates each recorded destroyed object across the network, then empties the record so
        /// the same object is not respawned twice.
        /// </summary>
        public void RespawnDestroyedObjects()
        {
            if (ClickCheck() == false || _destroyedObjects.Count == 0)
                return;

            foreach (var obj in _destroyedObjects)
            {
                if (obj == null) 
                    continue;

                // ObjName is the resource path built by RespawnableExpObj from the spawnable
                // directory and prefab name.
                var createdObject = PhotonNetwork.Instantiate(obj.ObjName, obj.StartPos, obj.StartRot);
                
                // Data is sent only when the new object has a receiver and there is something to
                // send; it goes to all clients with the new view ID.
                if (createdObject.TryGetComponent(out IReplicatedDataReceiver receiver) && obj.RespawnData.Length != 0)
                {
                    photonView.SendTelegram("send_data_respawn",RpcTarget.All,createdObject.GetPhotonView().ViewID,obj.RespawnData);
                }
            }

            _destroyedObjects.Clear();
        }

        /// <summary>
        /// Returns fallen objects to their start pose. Objects owned locally move at once, while
        /// the rest must first have their ownership taken over.
        /// </summary>
        public async void GatherFallenObjects()
        {
            if(ClickCheck() == false)
                return;

            List<RespawnableExpObj> unattendedFallenObjects = new ();
            foreach (var fallenObj in _fallenObjects)
            {
                if(fallenObj==null)
                    continue;
                PhotonView view = fallenObj.photonView;
                if (view.IsMine)
                {
                    fallenObj.gameObject.transform.SetPositionAndRotation(fallenObj.StartPos, fallenObj.StartRot);
                }
                else
                {
                    // Objects owned by another client are moved only after ownership is won, which
                    // happens below.
                    unattendedFallenObjects.Add(fallenObj);
                }
            }
            // The set is cleared before any await, so objects that fall again during the ownership
            // wait are recorded afresh.
            _fallenObjects.Clear();

            if (unattendedFallenObjects.Count > 0)
            {
                // All ownership requests run at the same time, and the method finishes once each
                // object has been moved.
                await Task.WhenAll(unattendedFallenObjects
                    .Where(f => f != null)
                    .Select(async f =>
                    {
                        // Retry until successful
                        while (f.photonView.IsMine == false)
                        {
                            // Asks again every 0.05 s until this client owns the view; there is no
                            // limit on attempts.
                            f.photonView.RequestOwnership();
                            await Awaitable.WaitForSecondsAsync(.05f);
                        }
                    
                        // The half-second wait comes before the move, after ownership has been
                        // won.
                        await Awaitable.WaitForSecondsAsync(.5f);
                        f.gameObject.transform.SetPositionAndRotation(f.StartPos, f.StartRot);
                    
                        // Only logs a warning; the object has still been moved.
                        if (f.photonView.OwnershipTransfer != OwnershipOption.Takeover)
                        {
                            Debug.LogError($"Grabbing may not work properly on {f.gameObject.name} because its Ownership Transfer is not set to 'Takeover'");
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Network-destroys every tracked fabricated object that still exists, then clears the set.
        /// </summary>
        public void DestroyFabricatedObjects()
        {
            if (ClickCheck() == false || _fabricatedObjects.Count == 0)
                return;
            
            foreach (var obj in _fabricatedObjects.Where(r => r != null))
            {
                PhotonNetwork.Destroy(obj.gameObject);
            }
            
            _fabricatedObjects.Clear();
        }

        /// <summary>
        /// Runs on every client: it looks up the respawned object by view ID and hands the data to
        /// its IReplicatedDataReceiver.
        /// </summary>
        private static void SetRespawnData(int id, string[] data) => PhotonNetwork.GetPhotonView(id).gameObject.GetComponent<IReplicatedDataReceiver>().AcceptReplicationData(data);
    }
}
