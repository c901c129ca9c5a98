using System;
using System.Linq;
using System.Reflection;
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.AStart
{
    // The menu's reload (VXRLReload) in the lobby: settings, purchases, catalogue and files loaded behind the loading screen.
    public class ReloadTests : StartRun
    {
        [Fact]
        public void TheLobbyMenusReloadLoadsBehindTheLoadingScreenAndLiftsIt()
        {
            StartToLobby();
            HoldMenuPages();
            bool complete = false;
            var listener = new GameObject("Listener").AddComponent<ReloadListener>();
            listener.Complete = () => complete = true;
            VXRLCallbackDispatch.RegisterListener(listener);

            VXRLReload reload = Plain<VXRLReload>();
            var screen = (Image)Get(reload, "loadingScreen");
            Assert.True(EngineLoop.RunUntil(() => screen.gameObject.activeSelf, 600));
            Assert.True(EngineLoop.RunUntil(() => complete, 3000));

            Assert.False(screen.gameObject.activeSelf);
            Assert.Equal(1f, ((Slider)Get(reload, "loadBar")).value);
            Assert.True(((Button)Get(reload, "reloadButton")).interactable);
            Assert.False(((GameObject)Get(reload, "organizationButton")).activeSelf);
        }

        [Fact]
        public void AModuleEnteredBeforeTheLobbyMenusReloadIsEnteredAgainAfterIt()
        {
            StartToLobby();
            VXRLModuleInfo before = OfficialModuleListHolder.Modules["TOUR"];
            EnterTour();
            VXRLJoinState.Instance.EnterI_Leaving("", "test");
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InLobby" && SceneManager.GetActiveScene().name == "Lobby"));

            HoldMenuPages();
            bool complete = false;
            var listener = new GameObject("Listener").AddComponent<ReloadListener>();
            listener.Complete = () => complete = true;
            VXRLCallbackDispatch.RegisterListener(listener);
            Plain<VXRLReload>();
            Assert.True(EngineLoop.RunUntil(() => complete, 3000));
            Assert.NotSame(before, OfficialModuleListHolder.Modules["TOUR"]);

            EnterTour();
        }

        // The module is asked for and an offline room of it made, as the lobby's buttons do; its bundle comes in and its scene is reached.
        static void EnterTour()
        {
            OfficialModuleListHolder.Modules["TOUR"].Download();
            new GameObject("Rooms").AddComponent<BrabeMex.Network.RoomManager>().SetupAndCreateOfflineRoom();
            Assert.True(EngineLoop.RunUntil(() => VXRLDownloadState.CurrentState == "DownloadsComplete" || VXRLDownloadState.CurrentState == "DownloadsFailed"));
            Assert.Equal("DownloadsComplete", VXRLDownloadState.CurrentState);
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InPhotonRoom" && SceneManager.GetActiveScene().name == "Tour"));
        }

        // The lobby menu's pages that the reload reaches, each plain, as the scene holds them.
        static void HoldMenuPages()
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
        static T Plain<T>() where T : Component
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

        class ReloadListener : VXRLCallbacks
        {
            public Action Complete;
            public override void OnReloadComplete() { Complete?.Invoke(); }
        }
    }
}
