/*
 * Holds the configured tools and turns each one on or off from the watch menu. Awake registers
 * every spawn prefab and extra object with Photon's prefab pool under prefixed names, then hands
 * the tool list to the watch menu. SpawnButton toggles a tool: it destroys the existing instance
 * with a particle burst shaped like its mesh, or instantiates a new one near the player's hand
 * with a matching spawn burst. Each tool keeps at most one spawned object, recorded in
 * theSpawnedObject.
 */
using System;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Serialization;
using SELSABEXToolMenu = VXRLToolMenu;

public class SELSABEXTools : MonoBehaviour
{
    [Serializable]
    public class SELSABEXTool
    {
        public string name;
        public string translationKey;

        public Sprite icon;

        [Space] public bool devOnly;
        public bool requiresVR;
        public bool requiresLogin;
        public bool requiresCreatorSpace;

        [Space] public SELSABEXToolMenu menu;

        public SELSABEXToolSpawned spawnPrefab;

        [Space] public GameObject[] otherInstantiatables;

        [Space] [ReadOnly] [AllowNesting] public SELSABEXToolSpawned theSpawnedObject;
    }

    [SerializeField] private ParticleSystem spawnEffect;
    [SerializeField] private ParticleSystem deleteEffect;

    [Space]
    [SerializeField] private SELSABEXTool[] tools;

    [Space]
    [SerializeField] private SELSABEXToolsMenuWatch toolsMenu;

    private ParticleSystem.ShapeModule shapeModuleSpawn;
    private ParticleSystem.ShapeModule shapeModuleDelete;

    private Camera cachedCamera;

    private void Awake()
    {
        // ShapeModule is Unity's handle onto the particle system's shape settings, so assigning to
        // these cached copies changes the effect itself.
        shapeModuleSpawn = spawnEffect.shape;
        shapeModuleDelete = deleteEffect.shape;

        cachedCamera = Camera.main;

        foreach (var tool in tools)
        {
            // Prefabs are registered under a prefixed name; spawning must use the same
            // "SELSABEXTool-" prefix to resolve them.
            PhotonNetwork.PrefabPool.RegisterPrefab("SELSABEXTool-" + tool.spawnPrefab.name, tool.spawnPrefab.gameObject);

            foreach (var additionalInstantiatable in tool.otherInstantiatables)
            {
                PhotonNetwork.PrefabPool.RegisterPrefab("SELSABEXTool-Instantiatable-" + additionalInstantiatable.name, additionalInstantiatable);
            }
        }

        // The instance must be set before populating, because the menu only wires despawn
        // callbacks when it already knows this component.
        toolsMenu.SetToolsInstance(this);
        toolsMenu.PopulateFromTools(tools);
    }

    public void SpawnButton(SELSABEXTool tool)
    {
        if (tool == null)
        {
            return;
        }

        // A non-null spawned object means the button acts as despawn; otherwise it spawns.
        if (tool.theSpawnedObject)
        {
            // The delete burst is shaped and placed from the mesh before the network destroy,
            // while the object still exists.
            shapeModuleDelete.mesh = tool.theSpawnedObject.meshForParticle.sharedMesh;
            shapeModuleDelete.scale = tool.theSpawnedObject.meshForParticle.transform.localScale;
            deleteEffect.transform.SetPositionAndRotation(tool.theSpawnedObject.meshForParticle.transform.position, tool.theSpawnedObject.meshForParticle.transform.rotation);
            deleteEffect.Play();

            PhotonNetwork.Destroy(tool.theSpawnedObject.gameObject);

            if (tool.menu)
            {
                tool.menu.DisconnectTool();
            }

            tool.theSpawnedObject = null;
        }
        else
        {
            Vector3 spawnPosition;

            // In VR the tool appears above the secondary hand; otherwise it appears above the
            // primary hand. In both cases it sits 0.2 units higher.
            if (XR_Detector.IsVRSessionActive())
            {
                spawnPosition = LocalPlayerManager.GetInstance.SecondaryHand.Hand.transform.position + Vector3.up * 0.2f;
            }
            else
            {
                spawnPosition = LocalPlayerManager.GetInstance.PrimaryHand.Hand.transform.position + Vector3.up * 0.2f;
            }

            // The object gets only a yaw rotation, facing along the flattened line from the camera
            // to the spawn point. For example, camera (0,1.6,0) and spawn (0,1.4,2) flatten to
            // (0,0,1), giving yaw 0. If the point is straight above or below the camera, the flat
            // vector is zero and Atan2(0,0) gives 0.
            var pointFlatCameraPosition = cachedCamera ? cachedCamera.transform.position : Vector3.zero;
            var lookDirV3 = (spawnPosition - pointFlatCameraPosition).normalized;
            var lookDirFlat = new Vector3(lookDirV3.x, 0, lookDirV3.z).normalized;
            var yawDeg = Mathf.Atan2(lookDirFlat.x, lookDirFlat.z) * Mathf.Rad2Deg;
            var rotQ = Quaternion.Euler(0f, yawDeg, 0f);

            // The resource name must match the prefixed name registered in Awake.
            tool.theSpawnedObject = PhotonNetwork.Instantiate("SELSABEXTool-" + tool.spawnPrefab.name, spawnPosition, rotQ,
                0, null).GetComponent<SELSABEXToolSpawned>();
            // A copy takes none of the prefab's handlers, so the menu's despawn hook is joined to it here.
            tool.theSpawnedObject.DespawnEvent += tool.spawnPrefab.DespawnEvent;

            if (tool.menu)
            {
                tool.menu.ConnectTool(tool.theSpawnedObject);
            }

            // The spawn burst uses the new instance's mesh, scale and pose, in the same way as the
            // delete burst.
            shapeModuleSpawn.mesh = tool.theSpawnedObject.meshForParticle.sharedMesh;
            shapeModuleSpawn.scale = tool.theSpawnedObject.meshForParticle.transform.localScale;
            spawnEffect.transform.SetPositionAndRotation(tool.theSpawnedObject.meshForParticle.transform.position, tool.theSpawnedObject.meshForParticle.transform.rotation);
            spawnEffect.Play();
        }
    }
}
