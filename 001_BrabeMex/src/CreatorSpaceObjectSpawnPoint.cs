/*
 * Spawns a configured list of creator-space objects at this point once the client is in a Photon
 * room. Start launches a coroutine that waits for the room and then for the spawner singleton, and
 * then runs ManualSpawn for every entry. ManualSpawn builds spawn parameters from the entry,
 * gathers typed data from IDataProvider components on this object, and passes everything to
 * CreatorRoomObjectSpawner. Only the master client actually spawns, so other clients run the same
 * waits and then do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CreatorSpace;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Data_Providers;
using BrabeMex.Startup;

public class CreatorSpaceObjectSpawnPoint : MonoBehaviour
{
    public bool shouldSpawnOnStart = true;

    [SerializeField]
    private ManualSpawnable[] manualSpawnables;

    private void Start()
    {
        if (!shouldSpawnOnStart)
        {
            return;
        }
        StartCoroutine(rutine());
        return;

        IEnumerator rutine()
        {
            while (!PhotonNetwork.InRoom)
            {
                yield return null;
            }
            while (!CreatorRoomObjectSpawner.Instance)
            {
                yield return null;
            }
            for (var i = 0; i < manualSpawnables.Length; i++)
            {
                ManualSpawn(i);
            }
        }
    }

    /// <summary>
    /// i must be a valid index into manualSpawnables, and entries with an empty collection id or
    /// spawnable id are skipped without a message.
    /// </summary>
    public void ManualSpawn(int i)
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        var manualSpawnable = manualSpawnables[i];
        if (string.IsNullOrEmpty(manualSpawnable.collectionId) || string.IsNullOrEmpty(manualSpawnable.spawnableId))
        {
            return;
        }
        // Falls back to this object's transform when no custom spawn point is flagged, and
        // position, rotation and local scale all come from the same transform.
        var tform = manualSpawnable.customSpawnpoint.flag ? manualSpawnable.customSpawnpoint.value : transform;
        // A shared spawn (spawnShared true) is sent as not locked, and spawnShared false locks it.
        var config = new CreatorRoomObjectSpawner.SpawnParams
        {
            overridePosition = tform.position,
            overrideRotation = tform.rotation,
            overrideScale = tform.localScale,
            overrideSpawnLocked = !manualSpawnable.spawnShared
        };
        if (manualSpawnable.customPrettyName.flag)
        {
            config.overridePrettyName = manualSpawnable.customPrettyName.value;
        }
        // Each provider key is resolved as a type name and providers whose type does not resolve
        // are dropped; non-array data is wrapped, so value 5 becomes { 5 } and an array passes
        // through with the same elements.
        var c = GetComponents<IDataProvider>().Select(provider => new { provider, type = Type.GetType(provider.GetKey()) })
            .Where(a => a.type != null).Select(a => new { a, value = a.provider.GetData()}).Select(a => new { a, packedValue = a.value as object[] ?? (a.value is Array arr ? arr.Cast<object>().ToArray() : new[] { a.value }) }).Select(a => (a.a.a.type, (object[])a.packedValue)).ToArray();
        var otherArgs = (VXRLDeviceManager.DeviceFingerprint, VXRAccount.NexusUserId);
        // The two ids are joined with a colon, so collection props and spawnable chair give
        // props:chair.
        CreatorRoomObjectSpawner.Instance.CreateSpawnable(manualSpawnable.collectionId + ":" + manualSpawnable.spawnableId, otherArgs, config, c);
    }

    [Serializable]
    public class ManualSpawnable
    {
        public string collectionId;
        public string spawnableId;
        public Flaggable<string> customPrettyName;
        public Flaggable<Transform> customSpawnpoint;
        public bool spawnShared = true;
    }
}
