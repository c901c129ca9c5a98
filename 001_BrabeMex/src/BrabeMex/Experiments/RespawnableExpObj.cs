/*
 * Marks an experiment object so the host terminal can restore it, and records what a respawn
 * needs: the prefab path, replication data and start pose. Start builds these from the Spawnable
 * and the GrabbableNetworkController. When the object is destroyed on the master client it passes
 * them to ExperimentHostTerminal, and the fall and pickup notifications are sent to the master
 * client to add or remove it from the terminal's fallen list.
 */
using Photon.Pun;
using BrabeMex.Fluids;
using TelegramSystem;
using UnityEngine;

namespace BrabeMex.Experiments
{
    /// <summary>
    /// Referenced by the ExperimentHostTerminal to respawn an object if it is destroyed
    /// </summary>
    public class RespawnableExpObj : MonoBehaviourPun,ILazyTelegram
    {
        [SerializeField] private Spawnable spawnable;
        private GrabbableNetworkController _gnc;

        [HideInInspector] public string InstName;
        [HideInInspector] public string[] RespawnData;
        /// <summary>
        /// Checked by the terminal: created objects are never respawned or gathered.
        /// </summary>
        [HideInInspector] public bool WasCreated;
        /// <summary>
        /// Checked by the terminal: only fabricated objects are removed by
        /// DestroyFabricatedObjects.
        /// </summary>
        [HideInInspector] public bool WasFabricated;
        [HideInInspector] public Vector3 StartPos;
        [HideInInspector] public Quaternion StartRot;

        public void LazyRegister() => Telegram.Register("fallen_object", photonView, new System.Action<bool>(FallenObjectRPC));

        private void Start()
        {
            _gnc = GetComponent<GrabbableNetworkController>();
            // If either reference is missing, the respawn fields stay unset and only an error is
            // logged.
            if (!spawnable)
            {
                Debug.LogError($"{gameObject} is missing a spawnable reference in the RespawnExpObj component");
                return;
            }
            if (!_gnc)
            {
                Debug.LogError($"{gameObject} is missing a GNC reference in the RespawnExpObj component");
                return;
            }

            // The path passed to PhotonNetwork.Instantiate when the terminal respawns this object.
            InstName = spawnable.directory + spawnable.toCreate.name;
            // Reagents with a FluidContainer replay as {"Fluid", their single fluid}, unknown
            // metals as their current type name, and anything else uses the Spawnable's
            // replication data.
            RespawnData = spawnable.toCreate.name switch
            {
                "Reagent" when TryGetComponent(out FluidContainer fluidContainer) => new[] { "Fluid", fluidContainer.singleFluid },
                "UnknownMetal" when TryGetComponent(out UnknownMetal unknownMetal) => new[] {unknownMetal.GetCurrType.ToString()},
                _ => spawnable.replicationData
            };
            // The start pose comes from the grab controller, and it is where a respawn or gather
            // puts the object back.
            StartPos = _gnc.GetStartPos;
            StartRot = _gnc.GetStartRot;
        }

        public void FellOnGround()
        {
            // Sent only to the master client, since only the master's terminal keeps the fallen
            // list.
            photonView.SendTelegram("fallen_object",RpcTarget.MasterClient,true);
        }

        public void TakenOffGround()
        {
            photonView.SendTelegram("fallen_object",RpcTarget.MasterClient,false);
        }

        private void OnDestroy()
        {
            // Only the master client records the loss, so the terminal's destroyed list is not
            // filled on other clients.
            if (PhotonNetwork.LocalPlayer?.IsMasterClient == true )
            {
                if (WasCreated == false && this)
                    ExperimentHostTerminal.Instance.AddDestroyedObject(this);
            }
        }

        /// <summary>
        /// Runs on the master client: true adds this object to the fallen list and false removes
        /// it.
        /// </summary>
        private void FallenObjectRPC(bool add)
        {
            if (add)
            {
                ExperimentHostTerminal.Instance.AddFallenObject(this);
            }
            else
            {
                ExperimentHostTerminal.Instance.RemoveFallenObject(this);
            }
        }
    }
}
