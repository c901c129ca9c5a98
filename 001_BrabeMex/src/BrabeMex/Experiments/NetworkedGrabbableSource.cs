/*
 * Keeps one networked object waiting at a spawn point. When the slot is empty, the master client
 * instantiates the prefab and broadcasts SpawnNewObject, so every client parents the object to the
 * spawn point and listens for its grab. Grabbing that object broadcasts GrabAndRemoveObject. This
 * reparents the object, removes the listener, notifies its ISourceGrabbable parts and empties the
 * slot, so the master spawns the next one.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.Experiments
{
    public class NetworkedGrabbableSource : MonoBehaviourPun, ILazyTelegram
    {
        [SerializeField]
        private string sourceDirectory;
        [SerializeField]
        private GameObject sourcePrefab;
        [SerializeField]
        private Transform spawnPoint;
        
        private GameObject _currentObject;
        private Collider _collider;

        private void Awake()
        {
            // The prefab is registered under the same directory-plus-name path that Update passes
            // to PhotonNetwork.Instantiate.
            if (sourcePrefab != null)
                PhotonNetwork.PrefabPool.RegisterPrefab(sourceDirectory + sourcePrefab.name, sourcePrefab);

            _collider = GetComponent<Collider>();
        }

        public void LazyRegister()
        {
            Telegram.Register("GrabAndRemoveObject", photonView, new System.Action<int>(GrabAndRemoveObject));
            Telegram.Register("SpawnNewObject", photonView, new System.Action<int>(SpawnNewObject));
        }

        private void Update()
        {
            if (!PhotonNetwork.IsMasterClient || _currentObject is not null)
                return;

            GameObject instance = PhotonNetwork.Instantiate(sourceDirectory + sourcePrefab.name, spawnPoint.position, spawnPoint.rotation);
            
            // Set only on the master, which created the instance.
            if (instance.TryGetComponent(out RespawnableExpObj respawnable))
                respawnable.WasCreated = true;

            photonView.SendTelegram("SpawnNewObject", RpcTarget.All, instance.GetPhotonView().ViewID);
        }

        public void GrabTube(Hand h, Grabbable g)
        {
            // Only the object still waiting in the slot counts; grabbing anything else does
            // nothing.
            if (g.gameObject == _currentObject)
                photonView.SendTelegram("GrabAndRemoveObject", RpcTarget.All, g.gameObject.GetPhotonView().ViewID);
        }

        private void GrabAndRemoveObject(int id)
        {
            GameObject gameObject = PhotonNetwork.GetPhotonView(id).gameObject;

            // Moves the object beside the source instead of under the spawn point, so it stops
            // following the spawn point.
            gameObject.transform.parent = transform.parent;

            if (gameObject.HasGrabbable(out var grabbable))
                grabbable.onGrab?.RemoveListener(GrabTube);

            foreach (var target in gameObject.GetComponentsInChildren<ISourceGrabbable>())
            {
                target.OnGrabbedFromSource(this);
            }
            
            _currentObject = null;
        }

        private void SpawnNewObject(int id)
        {
            GameObject gameObject = PhotonNetwork.GetPhotonView(id).gameObject;
            
            gameObject.transform.parent = spawnPoint;
            
            if (gameObject.HasGrabbable(out var grabbable))
                grabbable.onGrab?.AddListener(GrabTube);
            
            _currentObject = gameObject;
        }
        
        void OnCollisionEnter(Collision collision)
        {
            // The waiting object sits at the spawn point, so collisions between it and the
            // source's own collider are turned off.
            if (_currentObject == collision.gameObject) 
                Physics.IgnoreCollision(collision.collider, _collider);
        }
    }
}
