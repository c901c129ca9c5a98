using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BrabeMex.Startup;
using ProgramServer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    // A start as `dotnet run --project player` makes it, against the stand-in server and its data folder (stubs/server/data).
    public abstract class StartRun : EngineRun
    {
        protected readonly StandInServer Server;

        protected StartRun() : this(StandInServer.DefaultDataDir()) { }

        // A start against a data folder of the test's own (its own catalogue, say).
        protected StartRun(string dataDir)
        {
            RoutesStart.Reset();
            Server = StandInServer.Start(0, dataDir);
            UnityWebRequest.ServerOverride = Server.BaseUrl;
            SceneManager.sceneLoaded += AddSceneMenu;
        }

        // A copy of the stand-in server's data folder (the files keep picks; all of them without it), for a test that
        // changes what the server holds; the test deletes it when done.
        protected static string CopyOfServerData(Func<string, bool> keep = null)
        {
            string data = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N") + "-server"), source = StandInServer.DefaultDataDir();
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(source, f)).Where(f => keep == null || keep(f)))
            {
                string copy = Path.Combine(data, file);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(Path.Combine(source, file), copy);
            }
            return data;
        }

        // There are no scene files: the lobby holds the menu and a module's scene a mini menu, as their scenes would.
        static void AddSceneMenu(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == VXRLJoinState.StartingSceneName || scene.name == VXRLJoinState.IntermediarySceneName) return;
            var menu = new GameObject("Menu").AddComponent<VXRLMenu>();
            typeof(VXRLMenu).GetField("isMiniMenu", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, scene.name != VXRLJoinState.LobbySceneName);
            // Its settings page (closed) holds the developer settings that the catalogue's rebuild clears; the menu itself its
            // network manager, with its connection status objects.
            var page = new GameObject("Settings");
            page.SetActive(false);
            page.transform.SetParent(menu.transform);
            Hold(menu, "m_settings", "LocalDevCheatSettings", page.AddComponent<LocalDevCheatSettings>());
            var network = menu.gameObject.AddComponent<BrabeMex.Network.NetworkManagerNew>();
            Set(network, "DisconnectedGOs", new[] { new GameObject("Disconnected") });
            Set(network, "ConnectingGOs", new[] { new GameObject("Connecting") });
            Hold(menu, "m_main", "NetworkManager", network);
        }

        protected static void Hold(VXRLMenu menu, string holderField, string member, Component part)
        {
            FieldInfo holder = typeof(VXRLMenu).GetField(holderField, BindingFlags.Instance | BindingFlags.NonPublic);
            object value = holder.GetValue(menu);
            value.GetType().GetField(member).SetValue(value, part);
            holder.SetValue(menu, value);
        }

        public override void Dispose()
        {
            UnityWebRequest.ServerOverride = null;
            Server.Stop();
            base.Dispose();
        }

        // Boots the engine with the starting scene (the loader, its UI and the persistent object) and runs it to the lobby.
        protected StartingSceneLoader StartToLobby(int maxFrames = 6000)
        {
            Assembly project = typeof(StartingSceneLoader).Assembly;
            Player.StartScene.NameBuildScenes(project);
            StartingSceneLoader loader = null;
            EngineLoop.Boot(() => loader = (StartingSceneLoader)Player.StartScene.Build(project), project);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == VXRLJoinState.LobbySceneName, maxFrames));
            return loader;
        }

        // Starts a task of the project's code on the frame loop, as the engine runs scripts, and runs frames until it ends.
        protected static T Run<T>(Func<System.Threading.Tasks.Task<T>> start, int maxFrames = 3000)
        {
            System.Threading.Tasks.Task<T> task = null;
            EngineLoop.Post(() => task = start());
            Assert.True(EngineLoop.RunUntil(() => task != null && task.IsCompleted, maxFrames));
            return task.Result;
        }

        // A serialized field of a component, set or read as its scene or prefab holds it.
        protected static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        protected static object Get(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        protected static void Run(Func<System.Threading.Tasks.Task> start, int maxFrames = 3000)
        {
            Run(async () => { await start(); return true; }, maxFrames);
        }

        // The lobby menu's pages that the reload reaches, each plain, as the scene holds them.
        protected static void HoldMenuPages()
        {
            var menu = UnityEngine.Object.FindObjectOfType<VXRLMenu>();
            Hold(menu, "m_shop", "ShopifyPage", Plain<VXRLShopifyPage>());
            Hold(menu, "m_profile", "AvatarMenuContentManager", Plain<CustomizationsMenuManager>());
            Hold(menu, "m_other", "ExternalReferences", Plain<VXRLMenuExternalReferences>());
            Hold(menu, "m_other", "FeaturedButton", Plain<VXRLMenuFeaturedButton>());
            Hold(menu, "m_other", "FirstTimeBadges", Plain<FirstTimeBadges>());
            Hold(menu, "m_assignments", "AssignmentHandler", Plain<VXRLMenuAssignmentHandler>());
        }

        // A component whose serialized engine objects are each a plain object of the field's type (arrays empty, as the engine gives
        // them); the project's own parts it names are left out.
        protected static T Plain<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T component = go.AddComponent<T>();
            for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    if (f.FieldType == typeof(GameObject)) f.SetValue(component, new GameObject(f.Name));
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(GameObject).Assembly) f.SetValue(component, new GameObject(f.Name, typeof(RectTransform)).AddComponent(f.FieldType));
                    else if (f.FieldType.IsArray && f.GetValue(component) == null) f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            go.SetActive(true);
            return component;
        }

        // Registers a listener for the menu's reload; the check it returns turns true once a reload completes.
        protected static Func<bool> ReloadCompletion()
        {
            bool complete = false;
            var listener = new GameObject("Listener").AddComponent<ReloadListener>();
            listener.Complete = () => complete = true;
            VXRLCallbackDispatch.RegisterListener(listener);
            return () => complete;
        }

        protected class ReloadListener : VXRLCallbacks
        {
            public Action Complete;
            public override void OnReloadComplete() { Complete?.Invoke(); }
        }
    }
}
