/*
 * Builds a fingerprint kit in a room with one card already in its slot, plus a card prefab that
 * shows a lift number. The test takes that card out by unparenting it and sending the lid trigger
 * an exit message. It then advances frames to bracket the refill delay and finally hides the kit's
 * items.
 */
using Autohand;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The fingerprint kit refills like the evidence kit: a lift card taken out is replaced in its
    // slot a second later, the new card numbered as the next lift; the kit's items hide together
    // with the applicators and the index notes.
    public class FingerprintKitTests : HealthSafetyRun
    {
        /// <summary>
        /// Builds an inactive fingerprint card with a view, a body, a grabbable and a box collider,
        /// the collider being what is passed to the lid's OnTriggerExit.
        /// </summary>
        static GameObject Card(string name, Transform parent)
        {
            var go = Inactive(name, parent);
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<BriefcaseObject>().objectType = BriefcaseObjectType.FingerprintCard;
            return go;
        }

        [Fact]
        public void ATakenCardIsReplacedByTheNextLift()
        {
            Room();
            var go = Inactive("Fingerprint Kit");
            go.AddComponent<PhotonView>().ViewID = 960;
            var kit = go.AddComponent<FingerprintBriefcaseKit>();
            kit.isSetAsActiveSpawner = true;
            var items = Child<Transform>(go, "Items").gameObject;
            var slot = Child<Transform>(items, "Card Slot");
            var first = Card("Card 1", slot);
            first.GetComponent<PhotonView>().ViewID = 961;
            first.SetActive(true);
            var prefab = Card("Card Prefab", null);
            var card = prefab.AddComponent<SingleFingerprintCard>();
            Set(card, "liftNumberText", Child<TextMeshProUGUI>(prefab, "Lift Number"));
            var lid = Child<TriggerDelegateObject>(go, "Lid");
            var applicators = Child<Transform>(go, "Applicators");
            var notes = new GameObject("Index Notes");
            Set(kit, "itemsParent", items);
            Set(kit, "trigger", lid);
            Set(kit, "fingerprintCardPrefab", prefab);
            Set(kit, "tapePiecePrefab", Inactive("Tape Prefab"));
            Set(kit, "magneticPowderContainerPrefab", Inactive("Powder Prefab"));
            Set(kit, "fingerprintCardSpawnParent", slot);
            Set(kit, "magneticApplicatorSpawnParent", applicators);
            Set(kit, "indexNotes", notes);
            // Each remaining spawn parent is a child of the items object named after its own
            // field.
            foreach (var parent in new[] { "tapePieceSpawnParent", "magneticPowderContainerSpawnParent" })
                Set(kit, parent, Child<Transform>(items, parent));
            go.SetActive(true);
            EngineLoop.Run(2);

            first.transform.SetParent(null);
            // The card is unparented before the exit message, as it would be when lifted out of
            // the kit.
            lid.SendMessage("OnTriggerExit", first.GetComponent<Collider>());
            // After 30 frames the slot is still empty. By 70 a new card sits there numbered 2, the
            // lift after the first card.
            EngineLoop.Run(30);
            Assert.Equal(0, slot.childCount);
            EngineLoop.Run(40);
            Assert.Equal(1, slot.childCount);
            // The text lookup includes inactive objects, so it finds the number whatever the new
            // card's active state.
            Assert.Equal("2", slot.GetChild(0).GetComponentInChildren<TextMeshProUGUI>(true).text);

            kit.SetItemsActive(false);
            Assert.False(items.activeSelf || applicators.gameObject.activeSelf || notes.activeSelf);
        }
    }
}
