using System;
using System.Reflection;
using BrabeMex.Startup;
using CreatorSpace;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // A creator room as the start leaves it: in a Photon room, with the telegram system and the catalogue's
    // built-in entries; bubbles are made as the spawner makes them, the spawnable's parts placed under them.
    static class CreatorRoom
    {
        public const string Unknown = "internal:internal_unknown_spawnable";

        public static void Enter()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("C");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();
            new GameObject("Spawnables").AddComponent<OfficialSpawnableListHolder>();
            var collection = new VXRLSpawnableCollectionInfo();
            collection.InitInternalCollection();
            var unknown = new VXRLSpawnableInfo();
            unknown.InitInternalSpawnable("internal_unknown_spawnable", new OfficialSpawnableListHolder.InternalHardcodedSpawnable("Unknown Object"), collection);
            OfficialSpawnableListHolder.Spawnables[unknown.CombinedID] = unknown;
            VXRLDeviceManager.DeviceFingerprint = "device-1";
        }

        static int nextViewId = 1500;

        public static SelectionBubble Bubble(params GameObject[] parts)
        {
            var go = new GameObject("Bubble");
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = nextViewId++;
            var bubble = go.AddComponent<SelectionBubble>();
            foreach (var part in parts) part.transform.SetParent(go.transform, false);
            go.SetActive(true);
            bubble.InitBubble(Unknown, ("device-1", null), false, null, null);
            return bubble;
        }

        public static T Part<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        // Sets a component's serialized field as the scene would (private [SerializeField] ones included).
        public static T With<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
