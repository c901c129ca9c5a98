/*
 * Checks that the evidence collection kit refills its marker slot. The test builds the kit with
 * one marker in its slot and sets the kit's fields by name. It then reports markers leaving
 * through the lid's trigger and advances the engine loop by frame counts at 60 a second. The waits
 * are placed on either side of the one-second refill. The second round also sends a repeat exit
 * for the first marker, to show that an item already spawned from brings nothing more.
 */
using Autohand;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The evidence collection briefcase refills: an item taken out is replaced in its slot a
    // second later, each numbered evidence marker showing the next number, and an item taken out
    // a second time brings no more.
    public class BriefcaseKitTests : HealthSafetyRun
    {
        /// <summary>
        /// Builds an inactive marker with the network view, body, grab, collider and mesh
        /// components the kit's items carry, typed as an evidence marker. Callers either activate
        /// it as the slot's item or use it as the prefab.
        /// </summary>
        static GameObject Marker(string name, Transform parent)
        {
            var go = Inactive(name, parent);
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<MeshFilter>();
            go.AddComponent<BriefcaseObject>().objectType = BriefcaseObjectType.EvidenceMarker;
            return go;
        }

        [Fact]
        public void ATakenMarkerIsReplacedByTheNextNumberOnce()
        {
            Room();
            var go = Inactive("Evidence Collection Kit");
            go.AddComponent<PhotonView>().ViewID = 950;
            var kit = go.AddComponent<EvidenceCollectionBriefcaseKit>();
            kit.isSetAsActiveSpawner = true;
            var items = Child<Transform>(go, "Items");
            var slot = Child<Transform>(items.gameObject, "Marker Slot");
            var first = Marker("Marker 1", slot);
            first.GetComponent<PhotonView>().ViewID = 951;
            first.SetActive(true);
            var prefab = Marker("Marker Prefab", null);
            var meshes = new[] { new Mesh(), new Mesh(), new Mesh() };
            var lid = Child<TriggerDelegateObject>(go, "Lid");
            Set(kit, "itemsParent", items.gameObject);
            Set(kit, "trigger", lid);
            Set(kit, "evidenceMarkerPrefab", prefab);
            Set(kit, "evidenceMarkerSpawnParent", slot);
            Set(kit, "markerMeshes", meshes);
            // Every other spawn parent gets its own empty child, so the marker slot is the only
            // place an item can appear.
            foreach (var parent in new[] { "faradaySpawnParent", "xlFaradaySpawnParent", "kapakSpawnParent", "handgunBoxSpawnParent", "syringeTubeSpawnParent", "evidenceBagSpawnParent", "cardboardBoxSpawnParent" })
                Set(kit, parent, Child<Transform>(items.gameObject, parent));
            go.SetActive(true);
            EngineLoop.Run(2);

            first.transform.SetParent(null);
            // Detaching the marker first and then sending the exit stands for it being lifted out
            // through the lid.
            lid.SendMessage("OnTriggerExit", first.GetComponent<Collider>());
            // Thirty frames is half a second, so the slot is still empty. Seventy frames in all
            // passes the one-second refill.
            EngineLoop.Run(30);
            Assert.Equal(0, slot.childCount);
            EngineLoop.Run(40);
            var second = slot.GetChild(0).gameObject;
            // The replacement shows meshes[1], the number after the first marker's.
            Assert.Same(meshes[1], second.GetComponent<MeshFilter>().mesh);
            Assert.True(first.GetComponent<BriefcaseObject>().hasBeenSpawned);

            second.transform.SetParent(null);
            lid.SendMessage("OnTriggerExit", second.GetComponent<Collider>());
            // The first marker's repeat exit must spawn nothing more: after 70 frames the slot
            // holds exactly one item, showing meshes[2].
            lid.SendMessage("OnTriggerExit", first.GetComponent<Collider>());
            EngineLoop.Run(70);
            Assert.Equal(1, slot.childCount);
            Assert.Same(meshes[2], slot.GetChild(0).GetComponent<MeshFilter>().mesh);
        }
    }
}
