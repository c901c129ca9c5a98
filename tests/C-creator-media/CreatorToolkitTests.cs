/*
 * Checks CreatorToolkitInitialization's static pass over every ICreatorToolkitInitialization in
 * the scene, using a test part that logs its name and can throw. One test builds parts of four
 * orders, some nested, and checks the call order, that a throwing part does not stop the rest, and
 * that a second Begin retries only what failed. Another checks that PrepareForIncomingScene holds
 * IsComplete false until Begin. The last drives a WebLink trigger by SendMessage and watches the
 * browser's web view for navigation.
 */
using System;
using System.Collections.Generic;
using BrabeMex.CreatorToolkit;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: a room built from drop-in parts; CreatorToolkitInitialization runs every part's
    // InitializeToolkit once, by order and then by hierarchy.
    public class CreatorToolkitTests : EngineRun
    {
        // A drop-in part as the scene holds it (the toolkit's own parts wait on the Telegram build).
        class Part : MonoBehaviour, ICreatorToolkitInitialization
        {
            /// <summary>
            /// Static, so every instance logs to one list; each test clears it first because it
            /// outlives the test.
            /// </summary>
            public static readonly List<string> Log = new List<string>();
            public int order;
            public bool fail;
            public int InitializationOrder => order;
            public bool ToolkitInitialized { get; private set; }

            /// <summary>
            /// The name is logged before the throw, so a failing part still shows in the log, but
            /// its ToolkitInitialized stays false and the next Begin picks it up again.
            /// </summary>
            public void InitializeToolkit()
            {
                Log.Add(name);
                if (fail) throw new InvalidOperationException("broken part");
                ToolkitInitialized = true;
            }
        }

        static Part Add(string name, int order, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent) go.transform.SetParent(parent);
            var part = go.AddComponent<Part>();
            part.order = order;
            return part;
        }

        [Fact]
        public void PartsInitializeByOrderThenHierarchyOnceEach()
        {
            Part.Log.Clear();
            var spawner = Add("Spawner", CreatorToolkitInitialization.Order.Spawners);
            Add("Trigger", CreatorToolkitInitialization.Order.Events, spawner.transform);
            Add("Grab", CreatorToolkitInitialization.Order.Behaviors, spawner.transform);
            Add("Sound", CreatorToolkitInitialization.Order.Behaviors);
            var broken = Add("Broken", CreatorToolkitInitialization.Order.Utility);
            broken.fail = true;

            CreatorToolkitInitialization.Begin();
            // The expected log puts the Utility part first, then Behaviors, Spawners and Events;
            // within Behaviors, Grab, which sits under Spawner, comes before the root-level Sound.
            // IsComplete is true even though Broken threw.
            Assert.Equal(new[] { "Broken", "Grab", "Sound", "Spawner", "Trigger" }, Part.Log);
            Assert.True(CreatorToolkitInitialization.IsComplete);

            // A second run takes only the parts not yet initialized (the one that threw).
            Part.Log.Clear();
            CreatorToolkitInitialization.Begin();
            Assert.Equal(new[] { "Broken" }, Part.Log);
        }

        [Fact]
        public void AnExpectedSceneWaitsForItsOwnBegin()
        {
            CreatorToolkitInitialization.PrepareForIncomingScene();
            Assert.False(CreatorToolkitInitialization.IsComplete);

            CreatorToolkitInitialization.Begin();
            Assert.True(CreatorToolkitInitialization.IsComplete);
        }

        // A web link in the room opens its page in the in-app browser when the player walks into it.
        [Fact]
        public void AWebLinkOpensItsPageForThePlayerOnly()
        {
            // The Desktop gets its web view while inactive, so it has it when it starts; opened
            // records every URL the view navigates to.
            var browser = new GameObject("Desktop");
            browser.SetActive(false);
            var webView = browser.AddComponent<Vuplex.WebView.CanvasWebViewPrefab>();
            browser.AddComponent<Desktop>().With("webViewPrefab", webView);
            browser.SetActive(true);
            var opened = new List<string>();
            webView.WebView.UrlChanged += (_, e) => opened.Add(e.Url);

            var go = new GameObject("Link");
            go.SetActive(false);
            go.AddComponent<BoxCollider>().isTrigger = true;
            int before = 0;
            var beforeNavigation = new UnityEngine.Events.UnityEvent();
            beforeNavigation.AddListener(() => before++);
            go.AddComponent<WebLink>().With("redirect", "https://example.org/lesson").With("beforeNavigation", beforeNavigation);
            go.SetActive(true);

            var player = new GameObject("Player");
            player.SetActive(false);
            player.AddComponent<BrabeMex.Misc.Tags.Tags>().With("specialTags", new[] { BrabeMex.Misc.Tags.SpecialTags.Player });
            player.SetActive(true);
            var ball = new GameObject("Ball");

            // SendMessage calls OnTriggerEnter directly, without physics. The ball has no Tags and
            // opens nothing; the player, tagged Player, opens the link once and fires
            // beforeNavigation once.
            go.SendMessage("OnTriggerEnter", ball.AddComponent<SphereCollider>());
            EngineLoop.Run(2);
            Assert.Empty(opened);

            go.SendMessage("OnTriggerEnter", player.AddComponent<CapsuleCollider>());
            EngineLoop.Run(2);
            Assert.Equal(new[] { "https://example.org/lesson" }, opened);
            Assert.Equal(1, before);
        }
    }
}
