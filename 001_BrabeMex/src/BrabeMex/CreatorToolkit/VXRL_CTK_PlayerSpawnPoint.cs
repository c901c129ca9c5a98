/*
 * Spawns the VXRLPlayerSpawnPoint prefab at this object's position and rotation, and copies the
 * inspector movement settings into it before it becomes active. The prefab is instantiated under a
 * temporary inactive object and configured through ApplyMovement. It is then detached to the scene
 * root, and the temporary object is destroyed.
 */
using System;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Creator Toolkit wrapper for VXRLPlayerSpawnPoint.
    /// Places a player spawn point at the object, and allows you to define starting move speed, climbability, and teleport distance.
    /// Leave Teleport Dist Multi at 1 to keep it the scale as the scene. 2 would double it.
    /// </summary>
    public class VXRL_CTK_PlayerSpawnPoint : CreatorToolkitBehaviour
    {
        [Serializable]
        public struct MovementOptions
        {
            public float WalkSpeed;
            public float MaxStepHeight;
            public float MaxSlopeAngle;
            public float TeleportDistMultiplier;
        }

        [SerializeField]
        private MovementOptions movementOptions = new MovementOptions
        {
            WalkSpeed = 1.75f,
            MaxStepHeight = 0.3f,
            MaxSlopeAngle = 30f,
            TeleportDistMultiplier = 1f
        };

        /// <summary>
        /// Returns a copy, because MovementOptions is a struct; changing the returned value does
        /// not change this component.
        /// </summary>
        public MovementOptions Movement => movementOptions;

        public override int InitializationOrder => 200;

        protected override void OnInitializeToolkit()
        {
            CreatorToolkitLinks links = CreatorToolkitLinks.Load();
            GameObject spawnPrefab = links != null ? links.PlayerSpawnPrefab : null;

            if (spawnPrefab == null)
            {
                Debug.LogError("Creator Toolkit could not find the VXRLPlayerSpawnPoint prefab.", this);
                return;
            }

            // Build the spawn under an inactive parent so Awake cannot register the spawner before its settings are applied.
            GameObject construction = new GameObject("Creator Toolkit Spawn Setup");
            construction.SetActive(false);

            // Instantiating under the inactive parent leaves the spawn inactive in the hierarchy,
            // so its Awake waits until it is reparented.
            GameObject spawnPoint = Instantiate(spawnPrefab, transform.position, transform.rotation, construction.transform);
            VXRLPlayerSpawnPoint spawn = spawnPoint.GetComponent<VXRLPlayerSpawnPoint>();

            if (spawn == null)
            {
                Debug.LogError("VXRLPlayerSpawnPoint prefab is missing its VXRLPlayerSpawnPoint component.", this);
                Destroy(spawnPoint);
                Destroy(construction);
                return;
            }

            spawn.EnableCreatorSpaceFunctionality = true;
            ApplyMovement(spawn);

            // Passing true keeps the world position and rotation set at instantiation. Moving to
            // the root makes the spawn active in the hierarchy, which is when its Awake runs, now
            // with the settings applied. The later Destroy of the temporary object no longer
            // affects the spawn, because the spawn is no longer its child.
            spawnPoint.transform.SetParent(null, true);
            Destroy(construction);
        }

        private void ApplyMovement(VXRLPlayerSpawnPoint spawn)
        {
            VXRLPlayerSpawnPoint.MovementOptions vxrl = spawn.movementOptions;
            VXRLPlayerSpawnPoint.TeleporterOptions teleporter = spawn.teleporterOptions;

            // The names differ between the two option sets: WalkSpeed maps to maxMoveSpeed, and
            // MaxSlopeAngle maps to maxStepAngle.
            vxrl.maxMoveSpeed = movementOptions.WalkSpeed;
            vxrl.maxStepHeight = movementOptions.MaxStepHeight;
            vxrl.maxStepAngle = movementOptions.MaxSlopeAngle;
            teleporter.distanceMultiplier = movementOptions.TeleportDistMultiplier;

            spawn.movementOptions = vxrl;
            spawn.teleporterOptions = teleporter;
        }
    }
}
