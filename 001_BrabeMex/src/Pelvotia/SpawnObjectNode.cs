/*
 * Spawns a networked copy of a spawnable when flowed, at a position chosen by the active
 * operation. The position is the node's own bubble, a random point inside a range sphere, or a
 * vector input. Only the client that created the source instance performs the spawn. It then sends
 * the new view ID to all targets, and each receiver sets the spawned output and flows onSpawn.
 */
using CreatorSpace;
using UnityEngine;
using Photon.Pun;
using Utilities;
using Object = UnityEngine.Object;

namespace Pelvotia
{
    public class SpawnObjectNode : AbstractMultiOpNode
    {
        public FlowInputSocket spawn;
        public FlowOutputSocket onSpawn;
        public SpawnableInputSocket source;
        public SpawnableOutputSocket spawned;

        // Optional sockets (depending on op)
        public VectorInputSocket point;
        /// <summary>
        /// Sphere whose world-space bounds define the random spawn area in range mode; it is shown
        /// only while that mode is active.
        /// </summary>
        [SerializeField]
        private SphereCollider range;
        
        protected override void RegisterOperations()
        {
            AddOperation("pelvotia_op_spawn_object_here", "here", outs: new ISender[] { onSpawn, spawned }, inputs: new IReceiver[] { spawn, source });
            AddOperation("pelvotia_op_spawn_object_range", "range", outs: new ISender[] { onSpawn, spawned }, inputs: new IReceiver[] { spawn, source });
            // Only the point operation wires the vector input, which GetSpawnPoint reads in that
            // mode.
            AddOperation("pelvotia_op_spawn_object_point", "point", outs: new ISender[] { onSpawn, spawned }, inputs: new IReceiver[] { spawn, source, point });
            
            // One listener serves all three operations; the mode is read at spawn time.
            spawn.onFlow.AddListener(DoSpawn);
        }

        public override void RegisterMessages()
        {
            base.RegisterMessages();
            Peer.RegisterMessage("spawned_object", new System.Action<int>(SpawnedObjectRPC));
        }

        private void SpawnedObjectRPC(int id)
        {
            // Resolves the sent ID through the bubble registry, so the lookup relies on the new
            // object being registered on this client when the message arrives.
            spawned.SetSocketValue(SelectionBubble.Registry[id].Bubble);
            onSpawn.Flow();
        }

        private void DoSpawn()
        {
            try
            {
                var src = source.GetSocketValue();
                // An empty source input spawns nothing.
                if (src == null) return;

                // Only spawn if we created the source (prevents duplicate spawning on all clients)
                if (!Equals(src.GetInstanceCreator(), PhotonNetwork.LocalPlayer)) return;
                
                // Serializes the source before its data is copied into the spawn call.
                src.ManualSerialize();

                // The copy takes the source's rotation, scale, display name and lock flag; only
                // the position comes from the node's mode.
                var spawnParams = new CreatorRoomObjectSpawner.SpawnParams
                {
                    overridePosition = GetSpawnPoint(),
                    overrideRotation = src.transform.rotation,
                    overrideScale = src.Spawnable.transform.localScale,
                    overridePrettyName = src.overriddenPrettyName,
                    overrideSpawnLocked = src.IsLocked
                };

                // Create networked spawnable
                var bubble = CreatorRoomObjectSpawner.Instance.CreateSpawnable(src.Info.CombinedID, src.OriginalCreator, spawnParams, src.GetLayoutData());

                // Sent only by the spawning client; receivers set the spawned output from this ID.
                Peer.Send(BubbleTarget.ALL, "spawned_object", bubble.photonView.ViewID);
            }
            catch
            {
                // Intentionally swallow for node robustness
            }
        }

        /// <summary>
        /// Chooses the position by mode key; any key other than point or range falls back to the
        /// bubble's position.
        /// </summary>
        private Vector3 GetSpawnPoint()
        {
            switch (ModeKey)
            {
                case "point":
                    return point.GetSocketValue();

                case "range":
                    var center = range.transform.TransformPoint(range.center);
                    // The radius is scaled by the largest axis of the lossy scale: radius 0.5
                    // under scale (2, 1, 4) gives a world radius of 2.
                    var worldRadius = range.radius * Mathf.Max(range.transform.lossyScale.x, Mathf.Max(range.transform.lossyScale.y, range.transform.lossyScale.z));
                    return center + Random.insideUnitSphere * worldRadius;

                default: // "here"
                    return Bubble.transform.position;
            }
        }
        
        /// <summary>
        /// Keeps the range sphere visible only in range mode.
        /// </summary>
        protected override void OnOpChange() => range.gameObject.SetActive(ModeKey == "range");
    }
}
