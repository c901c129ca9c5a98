/*
 * Shows a character under a stage transform, either from a downloaded asset bundle or from a
 * prefab handed in, and wires it to the scene. Bundles are fetched and cached statically once per
 * URL, and a load counter makes the newest request win. Show always clears the old character
 * first, then fixes its shaders, drives its face mesh from the scene's uLipSync source, replays
 * sitting and activity onto its Animator, and aims humanoid bones at a look point. SetActivity and
 * SetSitting may run before any character exists; Show replays their stored values. Aim moves the
 * look point only a time-scaled fraction per call, so it eases only when called repeatedly, and
 * CanSee uses the same stage axes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NaughtyAttributes;
using uLipSync;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Networking;

namespace BrabeMex.NewAI
{
    // Puts a character into the AI conversation scene: a bundled character, Animator poses,
    // blend-shape lip sync, and a loading marker while a preset downloads.
    public partial class AiAppearance : MonoBehaviour
    {
        /// <summary>
        /// The preset last requested through SetPreset; it changes at once, though its character
        /// appears only after the download, and SetPrefab leaves it untouched.
        /// </summary>
        [ShowIf("showReferences")]
        [SerializeField] private AiAvatarPreset preset = AiAvatarPreset.Amina;

        private const string BundleRoot = "https://cdn.example/ai/Bundles";

        [SerializeField] private bool showReferences = false;
        [ShowIf("showReferences")]
        [SerializeField] private Transform appearanceRoot;
        [ShowIf("showReferences")]
        [SerializeField] private uLipSync.uLipSync lipSyncSource;
        [ShowIf("showReferences")]
        [SerializeField] private uLipSyncBlendShape lipSync;
        [ShowIf("showReferences")]
        [SerializeField] private GameObject overridePrefab;
        [ShowIf("showReferences")]
        [SerializeField] private GameObject loadingMarker;

        private GameObject currentVisual;
        /// <summary>
        /// Driver on the current character's face, set by BindLips; it may be cleared only after
        /// UnhookLips has removed its listener.
        /// </summary>
        private uLipSyncBlendShape boundLips;
        /// <summary>
        /// Half-angles for CanSee: up to 70° either side of stage forward and up to 60° above or
        /// below the head's horizontal plane count as visible.
        /// </summary>
        private const float ViewYaw = 70f;
        private const float ViewPitch = 60f;
        /// <summary>
        /// Static, so one download serves every instance; only bundles that loaded are stored, so a
        /// failed URL is tried again on the next request.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> Bundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Downloads in flight by URL, so concurrent requests for one bundle await a single task.
        /// </summary>
        private static readonly Dictionary<string, Task<AssetBundle>> PendingBundles = new Dictionary<string, Task<AssetBundle>>();
        /// <summary>
        /// The first entry of each row is the phoneme key given to uLipSync, and every entry is a
        /// blend-shape name FindShape tries; the mesh's lowest-indexed matching shape wins,
        /// whatever its position in the row.
        /// </summary>
        private static readonly string[][] Visemes =
        {
            new[] { "sil", "viseme_sil" },
            new[] { "pp", "viseme_PP" },
            new[] { "ff", "viseme_FF" },
            new[] { "th", "viseme_TH" },
            new[] { "dd", "viseme_DD" },
            new[] { "kk", "viseme_kk" },
            new[] { "ch", "viseme_CH" },
            new[] { "ss", "viseme_SS" },
            new[] { "nn", "viseme_nn" },
            new[] { "rr", "viseme_RR" },
            new[] { "aa", "viseme_aa" },
            new[] { "e", "viseme_E" },
            new[] { "ih", "viseme_l", "viseme_I", "viseme_ih" },
            new[] { "oh", "viseme_O", "viseme_oh" },
            new[] { "ou", "viseme_U", "viseme_ou" }
        };
        private Animator animator;
        private Transform headBone;
        private Transform forwardAnchor;
        private Transform lookPoint;
        private Rig lookRig;
        /// <summary>
        /// requestedPose is what callers asked for and appliedPose what the current Animator was
        /// told; ApplyPose acts only when they differ, and Show and ClearVisual reset appliedPose
        /// to Idle so a new Animator receives the pose again.
        /// </summary>
        private AiActivity requestedPose = AiActivity.Idle;
        private AiActivity appliedPose = AiActivity.Idle;
        private bool sitting;
        /// <summary>
        /// Generation counter: each new load, prefab override or clear increments it, and an async
        /// load whose captured value no longer matches drops its result.
        /// </summary>
        private int loadId;

        public AiAvatarPreset Preset => preset;

        public void SetSitting(bool value)
        {
            // Stored first so a character spawned later still receives it; SetBool does nothing
            // while no Animator exists.
            sitting = value;
            SetBool("Sitting", sitting);
        }

        public void SetActivity(AiActivity activity)
        {
            // With no character loaded ApplyPose returns at once; Show applies the stored request
            // later.
            requestedPose = activity;
            ApplyPose();
        }

        /// <summary>
        /// Ordered +X, −X, +Y, −Y, +Z, −Z, so index / 2 gives the axis pair and the index itself is
        /// cast in ClosestAxis.
        /// </summary>
        private static readonly Vector3[] AxisVectors =
        {
            Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back
        };

        private uLipSyncBlendShape ActiveLips => boundLips != null ? boundLips : lipSync;

        private void OnEnable()
        {
            // HookLips removes before adding, so repeated enabling never registers a listener
            // twice.
            HookLips(ActiveLips);
            EnsureAnchors();
        }

        public Transform Head => headBone;

        // Moves the look point toward a target (or straight ahead without one), easing in over time.
        public void Aim(Transform target)
        {
            // Anchors are made lazily, so Aim works even before OnEnable has run.
            EnsureAnchors();
            if (lookPoint == null || forwardAnchor == null)
            {
                return;
            }
            // The anchor is re-placed 2 units ahead of the head each call, along stage forward
            // flattened onto the stage's horizontal plane; without a head bone it keeps its
            // creation spot 1.6 up and 2 ahead.
            if (headBone != null)
            {
                Transform stage = Facing;
                Vector3 forward = Vector3.ProjectOnPlane(stage.forward, stage.up).normalized;
                forwardAnchor.position = headBone.position + forward * 2f;
            }
            Vector3 wanted = target != null ? target.position : forwardAnchor.position;
            // Frame-rate independent easing: at 60 fps dt ≈ 0.0167, so pull ≈ 1 − e^(−0.083) ≈
            // 0.08; two such frames give 1 − e^(−0.167) ≈ 0.15, the same as one 30 fps frame, and
            // about 63% of the gap closes in 0.2 s.
            float pull = 1f - Mathf.Exp(-5f * Time.deltaTime);
            lookPoint.position = Vector3.Lerp(lookPoint.position, wanted, pull);
        }

        // Whether a point lies within the character's view around the stage's forward direction.
        public bool CanSee(Vector3 point)
        {
            Transform stage = Facing;
            // Without a head bone the eye is taken as 1.6 units above the stage origin, the
            // forward anchor's default height.
            Vector3 head = headBone != null ? headBone.position : stage.position + stage.up * 1.6f;
            Vector3 horizontal = Vector3.ProjectOnPlane(point - head, stage.up);
            // A point almost straight above or below the head has no horizontal direction, so it
            // counts as not visible.
            if (horizontal.sqrMagnitude < 0.0001f)
            {
                return false;
            }
            // Vector3.Angle is unsigned, so the yaw limit applies to both sides. Example: a point
            // 1 ahead and 1 above the head gives yaw 0° and pitch atan2(1, 1) = 45°, so it is
            // visible; 2 above gives about 63° and fails.
            float yaw = Vector3.Angle(Vector3.ProjectOnPlane(stage.forward, stage.up), horizontal);
            float pitch = Mathf.Atan2(Vector3.Dot(point - head, stage.up), horizontal.magnitude) * Mathf.Rad2Deg;
            return yaw <= ViewYaw && Mathf.Abs(pitch) <= ViewPitch;
        }

        /// <summary>
        /// Matches the parent EnsureAnchors picks, so the anchors and the facing used by Aim and
        /// CanSee agree.
        /// </summary>
        private Transform Facing => appearanceRoot != null ? appearanceRoot : transform;

        private void OnDisable()
        {
            // Only listeners are removed; the character and anchors stay, and OnEnable hooks the
            // active driver again.
            UnhookLips();
        }

        // "Null" clears the stage, any other preset loads "avatar_<name_lowercase>" from the
        // platform's Avatars folder.

        public void SetPreset(AiAvatarPreset next)
        {
            preset = next;
            overridePrefab = null; // the use case owns what ends up on screen
            BeginPresetLoad(next);
        }

        public void SetPrefab(GameObject prefab)
        {
            overridePrefab = prefab;
            loadId++; // cancel any bundle load; the tool's prefab wins
            Show(prefab);
        }

        private void BeginPresetLoad(AiAvatarPreset next)
        {
            if (next == AiAvatarPreset.Null)
            {
                // Incrementing makes a download still running discard its result instead of
                // spawning a character after the clear.
                loadId++;
                ClearVisual();
                // Must follow ClearVisual, which turns the marker on.
                ShowLoading(false);
                return;
            }
            ShowLoading(true);
            int request = ++loadId;
            // The task is discarded; LoadPreset's own try/catch reports its failures.
            _ = LoadPreset(next, request);
        }

        private async Task LoadPreset(AiAvatarPreset next, int request)
        {
            // Example: preset Amina gives bundle "avatar_amina" at
            // BundleRoot/Standalone/Avatars/avatar_amina.
            string bundleName = "avatar_" + next.ToString().ToLowerInvariant();
            string url = BundleRoot + "/" + PlatformFolder + "/Avatars/" + bundleName;
            try
            {
                AssetBundle bundle = await LoadBundle(url);
                if (request != loadId || bundle == null)
                {
                    return;
                }
                // Try the name after the prefix, else take the first prefab in the bundle.
                string assetName = bundleName.Contains("_")
                    ? bundleName.Substring(bundleName.IndexOf('_') + 1)
                    : bundleName;
                // For "avatar_amina" the asset tried first is "amina", the text after the first
                // underscore.
                GameObject prefab = bundle.LoadAsset<GameObject>(assetName);
                if (prefab == null)
                {
                    GameObject[] all = bundle.LoadAllAssets<GameObject>();
                    if (all != null && all.Length > 0)
                    {
                        prefab = all[0];
                    }
                }
                if (request != loadId || prefab == null)
                {
                    // A missing prefab is logged even for a superseded request; a stale request
                    // that has a prefab returns silently.
                    if (prefab == null)
                    {
                        Debug.LogError("AI appearance prefab was missing from " + url);
                    }
                    return;
                }
                Show(prefab);
            }
            catch (System.Exception error)
            {
                // Download, bundle and spawn exceptions end here; the marker BeginPresetLoad
                // turned on stays visible.
                Debug.LogError("AI appearance download failed (" + url + "): " + error.Message);
            }
        }

        private void Show(GameObject prefab)
        {
            // Clearing also turns the loading marker on; the early return leaves it on, and only a
            // finished spawn hides it.
            ClearVisual();
            if (prefab == null || appearanceRoot == null)
            {
                return;
            }
            // Local position, rotation and scale are reset so the prefab's root values don't
            // offset it from the stage.
            currentVisual = Object.Instantiate(prefab, appearanceRoot);
            currentVisual.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            currentVisual.transform.localScale = Vector3.one;
            RefreshShaders(currentVisual);
            BindLips(currentVisual);
            // The true argument includes inactive children; the first Animator found is used, and
            // sitting, pose and BindLook all need it.
            animator = currentVisual.GetComponentInChildren<Animator>(true);
            // Forcing Idle makes ApplyPose send any non-idle request to the fresh controller.
            appliedPose = AiActivity.Idle;
            SetBool("Sitting", sitting);
            ApplyPose();
            BindLook();
            ShowLoading(false);
        }

        private void ClearVisual()
        {
            // Must run while boundLips still points at the old driver, or its listener would stay
            // on the source's event.
            UnhookLips();
            boundLips = null;
            lookRig = null;
            headBone = null;
            animator = null;
            appliedPose = AiActivity.Idle;
            // Re-enables the scene driver BindLips may have disabled; nothing hooks it again here.
            if (lipSync != null)
            {
                lipSync.enabled = true;
            }
            if (currentVisual != null)
            {
                Object.Destroy(currentVisual);
                currentVisual = null;
            }
            ShowLoading(true);
        }

        // Controllers with Thinking/Speaking bools get those set directly; others get
        // start/stop triggers, with the opposite trigger reset first.
        private void ApplyPose()
        {
            // A request equal to the applied pose is skipped so triggers don't fire twice.
            if (animator == null || requestedPose == appliedPose)
            {
                return;
            }
            bool thinking = requestedPose == AiActivity.Thinking;
            bool talking = requestedPose == AiActivity.Talking;
            // Bool mode is chosen if either parameter exists; SetBool skips whichever one is
            // missing.
            if (HasParameter("Thinking") || HasParameter("Speaking"))
            {
                SetBool("Thinking", thinking);
                SetBool("Speaking", talking);
                appliedPose = requestedPose;
                return;
            }
            // Trigger mode: Thinking to Talking fires StopThinkingAction then StartTalkingAction;
            // Idle to Thinking fires only StartThinkingAction; Talking to Idle only
            // StopTalkingAction.
            bool wasThinking = appliedPose == AiActivity.Thinking;
            bool wasTalking = appliedPose == AiActivity.Talking;
            if (wasThinking && !thinking)
            {
                SetTrigger("StopThinkingAction", "StartThinkingAction");
            }
            if (wasTalking && !talking)
            {
                SetTrigger("StopTalkingAction", "StartTalkingAction");
            }
            if (thinking)
            {
                SetTrigger("StartThinkingAction", "StopThinkingAction");
            }
            if (talking)
            {
                SetTrigger("StartTalkingAction", "StopTalkingAction");
            }
            // Recorded even when the controller lacked some triggers, so the request isn't
            // retried.
            appliedPose = requestedPose;
        }

        private void SetBool(string name, bool value)
        {
            // Missing parameters are skipped, so a controller may define any subset of these
            // names.
            if (HasParameter(name))
            {
                animator.SetBool(name, value);
            }
        }

        private void SetTrigger(string name, string reset)
        {
            if (!HasParameter(name))
            {
                return;
            }
            // Clearing the opposite trigger drops one set but not yet consumed, so it can't fire
            // after the trigger set here.
            if (HasParameter(reset))
            {
                animator.ResetTrigger(reset);
            }
            animator.ResetTrigger(name);
            animator.SetTrigger(name);
        }

        private bool HasParameter(string name)
        {
            // Also the null guard for every Animator call in SetBool and SetTrigger.
            if (animator == null)
            {
                return false;
            }
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.name == name)
                {
                    return true;
                }
            }
            return false;
        }

        private void EnsureAnchors()
        {
            Transform parent = appearanceRoot != null ? appearanceRoot : transform;
            // The anchors live under the stage, so forward is the stage's own front.
            if (forwardAnchor == null)
            {
                forwardAnchor = new GameObject("Forward Look").transform;
                forwardAnchor.SetParent(parent, false);
                // Places the default gaze target 1.6 units up and 2 units ahead of the stage
                // origin; ClearVisual never touches the anchors, so they outlive character swaps.
                forwardAnchor.SetLocalPositionAndRotation(new Vector3(0f, 1.6f, 2f), Quaternion.identity);
            }
            if (lookPoint == null)
            {
                lookPoint = new GameObject("Look Point").transform;
                lookPoint.SetParent(parent, false);
                // Starting on the forward anchor makes the first Aim ease from straight ahead.
                lookPoint.SetLocalPositionAndRotation(forwardAnchor.localPosition, Quaternion.identity);
            }
        }

        // Points the chest, neck and head constraints at the look point; Aim() moves that point.
        private void BindLook()
        {
            EnsureAnchors();
            // Bones come from HumanBodyBones, so only humanoids get rigged; other characters keep
            // headBone null and CanSee uses the fallback height.
            if (animator == null || !animator.isHuman || lookPoint == null)
            {
                return;
            }
            Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
            if (head == null)
            {
                return;
            }
            headBone = head;
            if (!animator.TryGetComponent(out RigBuilder builder))
            {
                builder = animator.gameObject.AddComponent<RigBuilder>();
            }
            // Snapping straight ahead before building keeps the new constraints from starting on a
            // target left over from the previous character.
            lookPoint.position = forwardAnchor.position;
            var rest = RestPose(animator);
            var rigObject = new GameObject("Look Rig");
            rigObject.transform.SetParent(animator.transform, false);
            lookRig = rigObject.AddComponent<Rig>();
            // Values rise 0.4, 0.7, 1 from chest to head, with 15, 30, 15 passed alongside;
            // GetBoneTransform returns null for an optional bone the avatar lacks, such as
            // UpperChest.
            AddAim(lookRig.transform, "Chest Aim", animator.GetBoneTransform(HumanBodyBones.UpperChest), rest, 0.4f, 15f);
            AddAim(lookRig.transform, "Neck Aim", animator.GetBoneTransform(HumanBodyBones.Neck), rest, 0.7f, 30f);
            AddAim(lookRig.transform, "Head Aim", head, rest, 1f, 15f);
            // The builder lives on the spawned instance, so this layer is discarded with it when
            // ClearVisual destroys the character.
            builder.layers.Add(new RigLayer(lookRig, true));
            builder.enabled = true;
            try
            {
                // A failed Build is logged and clears lookRig, while headBone stays set, so Aim
                // and CanSee still use the real head.
                builder.Build();
            }
            catch (System.Exception error)
            {
                Debug.LogWarning("AI look rig failed: " + error.Message);
                lookRig = null;
            }
            lookPoint.position = forwardAnchor.position;
        }

        // Neutral rest pose of a model, keyed by bone name, taken from its humanoid skeleton description.
        private static Dictionary<string, Quaternion> RestPose(Animator target)
        {
            // An empty map comes back for a missing or non-humanoid avatar or one without skeleton
            // data.
            var rest = new Dictionary<string, Quaternion>();
            Avatar avatar = target.avatar;
            if (avatar == null || !avatar.isHuman)
            {
                return rest;
            }
            SkeletonBone[] bones = avatar.humanDescription.skeleton;
            if (bones == null)
            {
                return rest;
            }
            for (int i = 0; i < bones.Length; i++)
            {
                // The indexer overwrites, so when two skeleton entries share a name the later
                // rotation wins instead of throwing.
                rest[bones[i].name] = bones[i].rotation;
            }
            return rest;
        }

        // The bone axis pointing closest to a direction; axes along the one about to be aimed are
        // left out so two constraints never fight over the same line.
        private static MultiAimConstraintData.Axis ClosestAxis(Vector3 direction, int skipPair)
        {
            // Example: direction (0.2, 0.9, 0.3) with skipPair 1 skips ±Y; the other dots are 0.2,
            // −0.2, 0.3, −0.3, so index 4 (+Z) wins. i / 2 is never negative, so skipPair −1 skips
            // nothing and +Y would win.
            int best = 0;
            // Starting below every dot means some axis is always chosen; a zero direction ties all
            // at 0 and the strict comparison keeps the first unskipped index.
            float bestDot = float.MinValue;
            for (int i = 0; i < AxisVectors.Length; i++)
            {
                if (i / 2 == skipPair)
                {
                    continue;
                }
                float dot = Vector3.Dot(AxisVectors[i], direction);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = i;
                }
            }
            // The cast relies on MultiAimConstraintData.Axis listing its six values in
            // AxisVectors' order.
            return (MultiAimConstraintData.Axis)best;
        }

        private void ShowLoading(bool visible)
        {
            if (loadingMarker != null)
            {
                loadingMarker.SetActive(visible);
            }
        }

        // Swaps each material to the running project's shader of the same name.
        private static void RefreshShaders(GameObject visual)
        {
            // sharedMaterials are edited in place, so every renderer sharing a material sees the
            // new shader.
            foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material == null || material.shader == null)
                    {
                        continue;
                    }
                    // When the running project has no shader by that name, the bundle's shader is
                    // kept.
                    Shader found = Shader.Find(material.shader.name);
                    if (found != null)
                    {
                        material.shader = found;
                    }
                }
            }
        }

        private void BindLips(GameObject visual)
        {
            // Without the scene source, even the character's own lip-sync parts are left as they
            // are.
            if (lipSyncSource == null)
            {
                return;
            }
            // Disables every spawned uLipSyncBlendShape, including one on the face; that one is
            // turned back on below.
            QuietSpawnedLipSync(visual);
            SkinnedMeshRenderer face = FindFace(visual);
            if (face == null)
            {
                return;
            }
            // An existing driver on the face is reused and its settings are overwritten below.
            if (!face.TryGetComponent(out uLipSyncBlendShape driver))
            {
                driver = face.gameObject.AddComponent<uLipSyncBlendShape>();
            }
            if (lipSync != null && lipSync != driver)
            {
                lipSync.enabled = false;
            }
            driver.enabled = true;
            driver.skinnedMeshRenderer = face;
            // Rebuilt from this mesh alone; 100 matches Unity's 0–100 blend-shape weight range.
            driver.blendShapes.Clear();
            driver.maxBlendShapeValue = 100f;
            driver.minVolume = -2.5f;
            driver.maxVolume = -1.5f;
            driver.smoothness = 0.05f;
            driver.usePhonemeBlend = false;
            driver.updateMethod = UpdateMethod.LateUpdate;
            Mesh mesh = face.sharedMesh;
            if (mesh != null)
            {
                for (int i = 0; i < Visemes.Length; i++)
                {
                    string[] candidates = Visemes[i];
                    // Example: a shape "BodyGeo_BS_viseme_PP" at index 3 registers phoneme "pp" at
                    // index 3 with full weight; a row with no matching shape adds nothing.
                    int index = FindShape(mesh, candidates);
                    if (index >= 0)
                    {
                        driver.blendShapes.Add(new uLipSyncBlendShape.BlendShapeInfo
                        {
                            phoneme = candidates[0],
                            index = index,
                            maxWeight = 1f
                        });
                    }
                }
            }
            // Removes the old face and scene drivers' listeners before boundLips is replaced, then
            // hooks only the new driver.
            UnhookLips();
            boundLips = driver;
            HookLips(driver);
            // A driver with no shapes stays hooked but moves nothing; the warning lists up to
            // eight names to show how the mesh names its shapes.
            if (driver.blendShapes.Count == 0 && mesh != null && mesh.blendShapeCount > 0)
            {
                Debug.LogWarning("AI lip sync found no viseme shapes on " + mesh.name + ". First shapes: " + ShapeSample(mesh));
            }
        }

        // Disables every uLipSync component the character brought along, except the scene's own source.
        private void QuietSpawnedLipSync(GameObject visual)
        {
            // The scene source is skipped, so it keeps analysing even if it sits inside the
            // spawned hierarchy.
            uLipSync.uLipSync[] drivers = visual.GetComponentsInChildren<uLipSync.uLipSync>(true);
            for (int i = 0; i < drivers.Length; i++)
            {
                if (drivers[i] != null && drivers[i] != lipSyncSource)
                {
                    drivers[i].enabled = false;
                }
            }
            // Every spawned audio-source forwarder is disabled, so only the scene's source feeds
            // the face.
            uLipSyncAudioSource[] explicitSources = visual.GetComponentsInChildren<uLipSyncAudioSource>(true);
            for (int i = 0; i < explicitSources.Length; i++)
            {
                if (explicitSources[i] != null)
                {
                    explicitSources[i].enabled = false;
                }
            }
            uLipSyncBlendShape[] spawnedDrivers = visual.GetComponentsInChildren<uLipSyncBlendShape>(true);
            for (int i = 0; i < spawnedDrivers.Length; i++)
            {
                if (spawnedDrivers[i] != null)
                {
                    spawnedDrivers[i].enabled = false;
                }
            }
        }

        // The skinned mesh matching the most visemes; ties go to the mesh with more blend shapes.
        private SkinnedMeshRenderer FindFace(GameObject visual)
        {
            SkinnedMeshRenderer[] candidates = visual.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            SkinnedMeshRenderer best = null;
            // bestShapeCount starts at −1, so the first renderer with a mesh is taken even with no
            // viseme matches; null means no renderer had one. Example: a body with 10 matches and
            // 40 shapes loses to a face with 10 and 60; full ties keep the earlier renderer.
            int bestMatches = 0;
            int bestShapeCount = -1;
            for (int c = 0; c < candidates.Length; c++)
            {
                SkinnedMeshRenderer candidate = candidates[c];
                Mesh mesh = candidate.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }
                int matches = 0;
                for (int i = 0; i < Visemes.Length; i++)
                {
                    if (FindShape(mesh, Visemes[i]) >= 0)
                    {
                        matches++;
                    }
                }
                int shapes = mesh.blendShapeCount;
                if (matches > bestMatches || (matches == bestMatches && shapes > bestShapeCount))
                {
                    best = candidate;
                    bestMatches = matches;
                    bestShapeCount = shapes;
                }
            }
            return best;
        }

        private void HookLips(uLipSyncBlendShape driver)
        {
            if (lipSyncSource == null || driver == null)
            {
                return;
            }
            // Removing first makes hooking repeatable by both OnEnable and BindLips without
            // doubling updates.
            lipSyncSource.onLipSyncUpdate.RemoveListener(driver.OnLipSyncUpdate);
            lipSyncSource.onLipSyncUpdate.AddListener(driver.OnLipSyncUpdate);
        }

        private void UnhookLips()
        {
            if (lipSyncSource == null)
            {
                return;
            }
            // Both known drivers are removed whichever was hooked; removing an absent listener has
            // no effect.
            if (boundLips != null)
            {
                lipSyncSource.onLipSyncUpdate.RemoveListener(boundLips.OnLipSyncUpdate);
            }
            if (lipSync != null)
            {
                lipSyncSource.onLipSyncUpdate.RemoveListener(lipSync.OnLipSyncUpdate);
            }
        }

        // Exact name, the name after its last '.' or '/' (BlendShape.viseme_ou), or any name that
        // contains a viseme_ candidate (BodyGeo_BS_viseme_PP).
        private static int FindShape(Mesh mesh, string[] names)
        {
            if (mesh == null || names == null)
            {
                return -1;
            }
            for (int i = 0; i < mesh.blendShapeCount; i++)
            {
                string name = mesh.GetBlendShapeName(i);
                // Shapes are scanned in index order with candidates inside, so the lowest-indexed
                // matching shape wins.
                string tail = ShapeToken(name);
                for (int j = 0; j < names.Length; j++)
                {
                    string candidate = names[j];
                    bool exact = name.Equals(candidate, System.StringComparison.OrdinalIgnoreCase)
                        || tail.Equals(candidate, System.StringComparison.OrdinalIgnoreCase);
                    // Substring matching is limited to "viseme_" candidates, so short keys such as
                    // "pp" or "e" match only a whole name or tail.
                    bool prefixed = candidate.StartsWith("viseme_", System.StringComparison.OrdinalIgnoreCase)
                        && name.IndexOf(candidate, System.StringComparison.OrdinalIgnoreCase) >= 0;
                    if (exact || prefixed)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        // A shape's own name, without any path before its last '.' or '/'.
        private static string ShapeToken(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            // The later separator wins: "Head.BS/viseme_aa" gives "viseme_aa".
            int separator = System.Math.Max(name.LastIndexOf('.'), name.LastIndexOf('/'));
            return separator < 0 ? name : name.Substring(separator + 1);
        }

        private static string ShapeSample(Mesh mesh)
        {
            int count = System.Math.Min(mesh.blendShapeCount, 8);
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = mesh.GetBlendShapeName(i);
            }
            return string.Join(", ", names);
        }

        private static string PlatformFolder => "Standalone";

        // Loads a bundle once per URL; when the server reports a version, the download goes through
        // Unity's bundle cache keyed on it, so a republish is never hidden by a cached copy.
        private static async Task<AssetBundle> LoadBundle(string url)
        {
            // A bundle Unity now reports as null, for example after being unloaded, is downloaded
            // again.
            if (Bundles.TryGetValue(url, out AssetBundle cached) && cached != null)
            {
                return cached;
            }
            // A download already running for this URL is shared rather than started again.
            if (PendingBundles.TryGetValue(url, out Task<AssetBundle> pending))
            {
                // Every caller awaiting the shared task gets the same bundle or the same
                // exception.
                return await pending;
            }
            Task<AssetBundle> download = DownloadBundle(url);
            // Registered before this method yields, so a caller arriving mid-download finds it.
            PendingBundles[url] = download;
            try
            {
                return await download;
            }
            finally
            {
                // Runs on success, null or exception, so a failed download never blocks later
                // retries.
                PendingBundles.Remove(url);
            }
        }

        private static async Task<AssetBundle> DownloadBundle(string url)
        {
            // With a version, a bundle already cached under this URL and version loads locally;
            // without one, each call downloads afresh.
            Hash128 version = await ReadVersion(url);
            using (UnityWebRequest request = version != default
                ? UnityWebRequestAssetBundle.GetAssetBundle(url, version)
                : UnityWebRequestAssetBundle.GetAssetBundle(url))
            {
                UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                // Polled once per frame; Awaitable.NextFrameAsync resumes on Unity's main thread.
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("AI appearance download failed (" + url + "): " + request.error);
                    return null;
                }
                // The bundle stays loaded after the using block disposes the request; only
                // non-null results are cached.
                AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);
                if (bundle != null)
                {
                    Bundles[url] = bundle;
                }
                return bundle;
            }
        }

        // The blob's Last-Modified at second resolution, as a stable version hash; any parse or
        // request failure falls back to the plain bundle download rather than breaking the load.
        private static async Task<Hash128> ReadVersion(string url)
        {
            using (UnityWebRequest request = UnityWebRequest.Head(url))
            {
                UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }
                if (request.result != UnityWebRequest.Result.Success)
                {
                    return default;
                }
                string modified = request.GetResponseHeader("Last-Modified");
                // Tries the exact RFC 1123 pattern ("r") first, then a general invariant-culture
                // parse; both read the value as UTC.
                if (string.IsNullOrEmpty(modified)
                    || (!System.DateTime.TryParseExact(
                            modified,
                            "r",
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                            out System.DateTime moment)
                     && !System.DateTime.TryParse(
                            modified,
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                            out moment)))
                {
                    return default;
                }
                Hash128 version = default;
                // Reformatting to "R" normalizes the header, so the same second written
                // differently hashes the same, and a republish changes the hash only when
                // Last-Modified moves by at least a second.
                version.Append(moment.ToUniversalTime().ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                return version;
            }
        }
    }
}
