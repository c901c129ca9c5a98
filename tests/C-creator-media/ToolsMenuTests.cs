/*
 * Runs the watch's tools flow inside the engine loop. Networked and Tool build prefabs under one
 * inactive root. Watch assembles the room, the player's hands, the menu and the tools object,
 * setting each one's serialized fields before it wakes. Spawn then drives the menu the way a user
 * would, so every test must call Watch first. The pen test follows a stroke from the spawned pen
 * into the pen menu's stored container and on into a finalized drawing. The despawn test counts
 * frames against the idle timeout.
 */
using Autohand;
using BrabeMex.Startup;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: the tools from the watch's tools menu (SELSABEXToolsMenuWatch over SELSABEXTools): a tool picked in the menu
    // is spawned by the player's hand and works there; left unheld for 150 s it is despawned and can be spawned again.
    public class ToolsMenuTests : EngineRun
    {
        GameObject prefabs;
        /// <summary>
        /// Set by Watch and read by Spawn, so Spawn only works after Watch has run.
        /// </summary>
        SELSABEXToolsMenuWatch menu;
        SELSABEXTools.SELSABEXTool tool;

        // A prefab as the scene holds it: networked, kept inactive.
        GameObject Networked(string name)
        {
            // Unity's bool test is false for a missing or a destroyed object, so the root is made
            // on first use and made again if it was torn down.
            if (!prefabs)
            {
                prefabs = new GameObject("Prefabs");
                // Children of an inactive root are inactive in the hierarchy, so their components
                // do not wake until Instantiate makes an active copy outside it.
                prefabs.SetActive(false);
            }
            var go = new GameObject(name);
            go.transform.SetParent(prefabs.transform);
            go.AddComponent<PhotonView>();
            return go;
        }

        // A tool's prefab: grabbable, with the mesh its spawn effect samples.
        SELSABEXToolSpawned Tool(string name)
        {
            var go = Networked(name);
            var spawned = go.AddComponent<SELSABEXToolSpawned>();
            spawned.grabbable = go.AddComponent<Grabbable>();
            spawned.meshForParticle = CreatorRoom.Part<MeshFilter>(go, "Mesh");
            return spawned;
        }

        // In a room, with the player's hands, the watch's tools menu and the tools object holding the one tool.
        void Watch(SELSABEXToolSpawned prefab, VXRLToolMenu toolMenu = null, params GameObject[] others)
        {
            // Objects below are created inactive and activated only after With has set their
            // private fields, because Unity delays Awake and OnEnable of components added to an
            // inactive object until it is activated.
            CreatorRoom.Enter();
            new GameObject("Settings").AddComponent<VXRSettingsManager>();
            var player = new GameObject("Local player");
            player.SetActive(false);
            var teleport = new GameObject("Teleport source");
            teleport.SetActive(false);
            var hands = player.AddComponent<LocalPlayerManager>()
                .With("watchParent", new GameObject("Watch parent").transform)
                .With("watchSelectionIndicator", new GameObject("Watch indicator").transform)
                .With("teleportSource", teleport.AddComponent<VXRLTeleportSource>());
            // Both hands are assigned before the player wakes; the pen test later reaches the
            // right hand through LocalPlayerManager.GetInstance.
            hands.LeftHand = new VXRLHand(new GameObject("Left hand").AddComponent<Hand>());
            hands.RightHand = new VXRLHand(new GameObject("Right hand").AddComponent<Hand>());
            player.SetActive(true);

            var watch = new GameObject("Watch");
            watch.SetActive(false);
            var ui = new GameObject("Tools menu");
            var button = CreatorRoom.Part<VXRLToolButton>(ui, "Tool button");
            button.icon = button.gameObject.AddComponent<Image>();
            // The button serves only as buttonPrefab and stays inactive, so Spawn can never pick
            // this template itself.
            button.gameObject.SetActive(false);
            menu = ui.AddComponent<SELSABEXToolsMenuWatch>()
                .With("watch", watch.AddComponent<VXRLWatch>()).With("blocker", new GameObject("Blocker"))
                .With("title", CreatorRoom.Part<TextMeshProUGUI>(ui, "Title"))
                .With("blockerText", CreatorRoom.Part<TextMeshProUGUI>(ui, "Blocker text"))
                .With("spawnButton", CreatorRoom.Part<Button>(ui, "Spawn"))
                .With("despawnButton", CreatorRoom.Part<Button>(ui, "Despawn"))
                .With("menuButton", CreatorRoom.Part<Button>(ui, "Menu")).With("buttonPrefab", button);

            var go = new GameObject("Tools");
            go.SetActive(false);
            // One tool entry: its name follows the prefab, its menu is null for tools without one,
            // and others go in as otherInstantiatables, as the pen's two line containers do.
            tool = new SELSABEXTools.SELSABEXTool
            {
                name = prefab.name, translationKey = "tool", spawnPrefab = prefab, menu = toolMenu, otherInstantiatables = others
            };
            go.AddComponent<SELSABEXTools>()
                .With("spawnEffect", CreatorRoom.Part<ParticleSystem>(go, "Spawn effect"))
                .With("deleteEffect", CreatorRoom.Part<ParticleSystem>(go, "Delete effect"))
                .With("tools", new[] { tool }).With("toolsMenu", menu);
            // Activated last, so SELSABEXTools wakes with its effects, tool list and menu set,
            // after the menu and player already exist.
            go.SetActive(true);
        }

        // The user picks the tool's button in the menu and presses spawn.
        SELSABEXToolSpawned Spawn()
        {
            // GetComponentInChildren without includeInactive skips the inactive template, so this
            // picks the first active tool button under the menu; with one tool there is only one.
            menu.GetComponentInChildren<VXRLToolButton>().Select();
            menu.SpawnButton();
            return tool.theSpawnedObject;
        }

        [Fact]
        public void APenFromTheMenuDrawsAStrokeAndFinalizesTheDrawing()
        {
            var lines = Networked("3D Pen Lines");
            lines.AddComponent<SyncedLinesContainer>();
            var finalized = Networked("Finalized Drawing");
            finalized.AddComponent<SyncedLinesContainer>();
            var prefab = Tool("3D Pen");
            var draw = prefab.gameObject.AddComponent<ThreeD_Pen_Draw>();
            draw.linePrefab = lines;
            draw.PenTip = new GameObject("Tip").transform;
            draw.PenTip.SetParent(prefab.transform);

            var go = new GameObject("3D Pen menu");
            go.SetActive(false);
            var penMenu = go.AddComponent<Tool3DPenMenu>()
                .With("canvas", CreatorRoom.Part<Canvas>(go, "Canvas"))
                .With("expandButton", CreatorRoom.Part<Button>(go, "Expand"))
                .With("closeButton", CreatorRoom.Part<Button>(go, "Close"))
                .With("backButton", CreatorRoom.Part<Button>(go, "Back"))
                .With("undoButton", CreatorRoom.Part<Button>(go, "Undo"))
                .With("finalizeButton", CreatorRoom.Part<Button>(go, "Finalize"));
            penMenu.startColor = CreatorRoom.Part<SimpleColorPicker>(go, "Start colour");
            penMenu.endColor = CreatorRoom.Part<SimpleColorPicker>(go, "End colour");
            var download = new GameObject("Downloads").AddComponent<VXRLDownloadState>();
            // Set through reflection, which reaches the property's setter whatever its access, so
            // the download state holds a current module.
            typeof(VXRLDownloadState).GetProperty("CurrentModule").SetValue(download, new VXRLModuleInfo());
            Watch(prefab, penMenu, lines, finalized);

            var pen = Spawn().GetComponent<ThreeD_Pen_Draw>();
            pen.SetHand(LocalPlayerManager.GetInstance.RightHand.Hand, pen.GetComponent<Grabbable>());
            pen.ToggleDraw(true);
            // Sixty frames of 0.02 each move the pen 1.2 along x while drawing; needing more than
            // 5 stroke points checks that points are recorded along the way, not just at the ends.
            for (int i = 0; i < 60; i++)
            {
                pen.transform.position += new Vector3(0.02f, 0, 0);
                EngineLoop.Run(1);
            }
            pen.ToggleDraw(false);
            // One more frame after drawing stops, before the stroke is read.
            EngineLoop.Run(1);

            var container = penMenu.storedLinesContainer;
            Assert.NotNull(container);
            var stroke = Assert.Single(container.PenLines.LineList);
            Assert.True(stroke.StrokePoints.Count > 5);

            penMenu.FinalizeDrawingButton();
            EngineLoop.Run(1);
            // Unity's bool test is false for a destroyed object: finalizing removes the working
            // container.
            Assert.False(container);
            // Only one container is left, and Unity's "(Clone)" suffix on instantiated names is
            // why the name is matched by its start.
            var drawing = Assert.Single(Object.FindObjectsByType<SyncedLinesContainer>(FindObjectsSortMode.None));
            Assert.StartsWith("Finalized Drawing", drawing.name);
            // The finalized drawing holds the very same stroke object, with one line renderer for
            // it.
            Assert.Same(stroke, Assert.Single(drawing.PenLines.LineList));
            Assert.Single(drawing.GetComponentsInChildren<LineRenderer>());
        }

        [Fact]
        public void AToolLeftUnheldIsDespawnedAndCanBeSpawnedAgain()
        {
            Watch(Tool("Camera"));
            var first = Spawn();
            // At 60 frames a second this is 149 s, one second short of the 150 s limit, so the
            // unheld tool must still exist.
            EngineLoop.Run(149 * 60);
            Assert.True(first);

            // Two more seconds make 151 s, past the limit.
            EngineLoop.Run(2 * 60);
            Assert.False(first);
            // Despawning also clears the tool's record of its instance, and the second spawn
            // depends on that.
            Assert.Null(tool.theSpawnedObject);
            var second = Spawn();
            Assert.True(second);
            Assert.NotSame(first, second);
        }
    }
}
