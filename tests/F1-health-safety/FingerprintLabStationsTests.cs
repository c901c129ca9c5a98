/*
 * Builds the lab lesson manager with six stations, each paired by index with a prefab and an event
 * list. It checks that activating a station shows only that station's objects and that the fuming
 * hood placeholder hides for iodine and returns afterwards. A station is then reset while a hand
 * holds one of its objects, and later activations are shown to act on the fresh copy rather than
 * the old objects.
 */
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The fingerprint lab's stations (dusting and lifting, ninhydrin, DFO, super glue and iodine
    // fuming): choosing one shows only that station, and a reset swaps in a fresh set of its
    // objects, leaving what a hand holds to its holder.
    public class FingerprintLabStationsTests : HealthSafetyRun
    {
        /// <summary>
        /// The three arrays are parallel: index i names the station field, its prefab field and its
        /// events field.
        /// </summary>
        static readonly string[] Stations = { "latentActivity1", "latentActivity2", "chemicalActivity1", "chemicalActivity2", "fumingActivity1", "fumingActivity2" };
        static readonly string[] Prefabs = { "prefabLatent1", "prefabLatent2", "prefabChemical1", "prefabChemical2", "prefabFuming1", "prefabFuming2" };
        static readonly string[] Events = { "eventsLatent1", "eventsLatent2", "eventsChemical1", "eventsChemical2", "eventsFuming1", "eventsFuming2" };

        /// <summary>
        /// A station is an empty parent with a Card and a Brush child, each networked and
        /// grabbable, so a reset has both a held and an unheld object to handle.
        /// </summary>
        static GameObject Station(string name, Transform parent)
        {
            var station = new GameObject(name);
            station.transform.SetParent(parent, false);
            foreach (var item in new[] { "Card", "Brush" })
            {
                var go = new GameObject(name + " " + item);
                go.transform.SetParent(station.transform, false);
                go.AddComponent<PhotonView>();
                go.AddComponent<Grabbable>();
            }
            return station;
        }

        [Fact]
        public void ChoosingAStationShowsOnlyItAndAResetBringsFreshObjects()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("F1");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));

            var go = Inactive("Lab Lesson Manager");
            var manager = go.AddComponent<BelveTraLessonManager>();
            var stations = new GameObject[6];
            var started = new List<string>();
            for (int i = 0; i < 6; i++)
            {
                stations[i] = Station(Stations[i], go.transform);
                var prefab = Station(Prefabs[i], null);
                prefab.SetActive(false);
                Set(manager, Stations[i], stations[i]);
                Set(manager, Prefabs[i], prefab);
                var e = new UnityEvent();
                // The name is copied into a per-iteration local because a lambda capturing i would
                // read 6 when invoked after the loop and index past the array.
                string name = Stations[i];
                e.AddListener(() => started.Add(name));
                Set(manager, Events[i], new[] { e });
            }
            var hoodPlaceholder = new GameObject("Fuming Hood Placeholder");
            Set(manager, "fumingActivityFumingHoodPlaceholder", hoodPlaceholder);
            Set(manager, "disableAllOnStart", true);
            go.SetActive(true);
            EngineLoop.Run(1);
            // With disableAllOnStart set, one frame leaves every station object hidden and the
            // hood placeholder shown.
            foreach (var s in stations)
                foreach (Transform child in s.transform) Assert.False(child.gameObject.activeSelf);
            Assert.True(hoodPlaceholder.activeSelf);

            manager.ActivateIodine();
            Assert.False(hoodPlaceholder.activeSelf);
            Assert.All(Items(stations[5]), g => Assert.True(g.activeSelf));
            manager.ActivateDustingAndLifting();
            Assert.True(hoodPlaceholder.activeSelf);
            Assert.All(Items(stations[5]), g => Assert.False(g.activeSelf));
            Assert.All(Items(stations[0]), g => Assert.True(g.activeSelf));
            // Each activation fires its station's events once, in call order: iodine maps to
            // fumingActivity2 and dusting and lifting to latentActivity1.
            Assert.Equal(new[] { "fumingActivity2", "latentActivity1" }, started);

            // The trainee holds the card while the station is reset.
            var oldItems = Items(stations[0]);
            var hand = MakeHand();
            hand.TryGrab(oldItems[0].GetComponent<Grabbable>());
            OnLoop(() => manager.ResetActivity(0));
            EngineLoop.Run(1);
            // Unity's overloaded == treats a destroyed object as null, so these checks show the
            // held card survived the reset and the unheld brush was destroyed.
            Assert.True(oldItems[0] != null);
            Assert.True(oldItems[1] == null);

            // The activities now work on the fresh copy.
            manager.ActivateDFO();
            var fresh = go.GetComponentsInChildren<Grabbable>(true);
            // StartsWith tolerates any suffix on the spawned copy's name. The fresh card is hidden
            // under DFO and shown again for dusting and lifting.
            var freshCard = System.Array.Find(fresh, g => g.name.StartsWith("prefabLatent1 Card"));
            Assert.NotNull(freshCard);
            Assert.False(freshCard.gameObject.activeSelf);
            manager.ActivateDustingAndLifting();
            Assert.True(freshCard.gameObject.activeSelf);
        }

        /// <summary>
        /// Returns only a station's direct children, in order, so index 0 is the card and 1 the
        /// brush.
        /// </summary>
        static GameObject[] Items(GameObject station)
        {
            var items = new List<GameObject>();
            foreach (Transform child in station.transform) items.Add(child.gameObject);
            return items.ToArray();
        }
    }
}
