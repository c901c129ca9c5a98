// The start: does the engine's part and no more. It runs the [RuntimeInitializeOnLoadMethod] methods, creates the
// first scene's object (or, with --script TypeName, that one component) and ticks frames until Application.Quit or --frames N.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
                else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
            }
            // The account's key-value store sends with the system's web request, not the engine's: PROGRAM_SERVER reaches it
            // through the labs API's address, whose path stays.
            string server = UnityEngine.Networking.UnityWebRequest.ServerOverride;
            if (!string.IsNullOrEmpty(server))
                NorveVikLinks.NexusApiUrlInternal = server.TrimEnd('/') + new Uri(NorveVikLinks.NexusApiUrlInternal).AbsolutePath;
            Assembly project = Assembly.Load("Program");
            Type scriptType = null;
            if (script != null)
            {
                scriptType = project.GetTypes().FirstOrDefault(t => t.FullName == script || t.Name == script);
                if (scriptType == null || !typeof(Component).IsAssignableFrom(scriptType))
                {
                    Console.Error.WriteLine("No component named " + script + " is built.");
                    return 2;
                }
            }
            else
            {
                StartScene.NameBuildScenes(project);
            }
            EngineLoop.Boot(() => FirstScene(project, scriptType), project);
            EngineLoop.Run(frames);
            return 0;
        }

        // The first scene: the object that holds StartingSceneLoader, once that class is built.
        static void FirstScene(Assembly project, Type scriptType)
        {
            if (scriptType != null)
            {
                new GameObject(scriptType.Name).AddComponent(scriptType);
                return;
            }
            StartScene.Build(project);
        }
    }

    // The starting scene as the engine would load it, built by code: the loader, the plainest UI its fields name, and the
    // persistent object (a prefab) it instantiates, which holds the startup singletons of BrabeMex/Startup and those the
    // loader waits for. Classes not built yet are left out, so the start runs what is built of it.
    public static class StartScene
    {
        // The persistent object's children, each a singleton of the start, in the order they come up (the audio manager
        // before the settings manager, which reads it on Awake). Each entry: child name, then component type names.
        static readonly string[][] PersistentParts =
        {
            new[] { "Debug", "VXRLDebugLogger", "DebugLogAdditionalInfo" },
            new[] { "Callbacks", "VXRLCallbackDispatch" },
            new[] { "Audio", "VXRLAudioManager" },
            new[] { "Settings", "VXRSettingsManager" },
            new[] { "Account", "VXRAccount", "NexusKVStore", "NexusUserFileManager", "NexusAssignmentManager" },
            new[] { "RemoteSettings", "NexusRemoteSettings" },
            new[] { "LabReport", "LabReport" },
            new[] { "Translation", "VXRLTranslationHandler" },
            new[] { "Modules", "OfficialSubjectListHolder", "OfficialModuleListHolder", "VXRLMenuModuleImages" },
            new[] { "Spawnables", "OfficialSpawnableListHolder", "VXRLSpawnableImages" },
            new[] { "Rooms", "OfficialRoomListHolder" },
            new[] { "Layouts", "OfficialLayoutListHolder" },
            new[] { "JoinState", "VXRLJoinState" },
            new[] { "DownloadState", "VXRLDownloadState" },
        };

        // The scenes of the build: the join state names them.
        public static void NameBuildScenes(Assembly project)
        {
            Type joinState = Find(project, "VXRLJoinState");
            if (joinState == null) return;
            EngineLoop.BuildScenes.Clear();
            foreach (string field in new[] { "StartingSceneName", "IntermediarySceneName", "LobbySceneName" })
                EngineLoop.BuildScenes.Add((string)joinState.GetField(field).GetValue(null));
        }

        public static Component Build(Assembly project)
        {
            Type loaderType = Find(project, "StartingSceneLoader");
            if (loaderType == null) return null;
            var root = new GameObject("StartingSceneLoader");
            Component loader = root.AddComponent(loaderType);
            foreach (FieldInfo field in SerializedFields(loaderType))
            {
                if (field.Name == "DDOL") field.SetValue(loader, PersistentPrefab(project));
                else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(loader, Plain(field, root.transform));
                else if (!field.FieldType.IsPrimitive && field.FieldType != typeof(string) && field.FieldType.Namespace == null)
                    field.SetValue(loader, Group(field, root.transform));
            }
            return loader;
        }

        // The prefab: kept under an inactive holder, so it is out of the running scene and its copy starts active; the holder
        // is kept out of the scenes' root objects too (as a prefab asset is), so no scene scan finds the prefab's components.
        static GameObject PersistentPrefab(Assembly project)
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            var prefab = new GameObject("DDOL");
            prefab.transform.SetParent(holder.transform, false);
            Add(project, prefab, "LabsDontDestroyOnLoad");
            Add(project, prefab, "VXRLOtherDDOLData");
            foreach (string[] part in PersistentParts)
            {
                var child = new GameObject(part[0]);
                child.transform.SetParent(prefab.transform, false);
                foreach (string typeName in part.Skip(1)) Add(project, child, typeName);
            }
            // The audio manager's mixer asset and its groups, each group named for its field (masterGroup: "Master").
            var mixer = new UnityEngine.Audio.AudioMixer { name = "Mixer" };
            foreach (Component c in prefab.GetComponentsInChildren<Component>(true))
                foreach (FieldInfo field in SerializedFields(c.GetType()))
                    if (field.FieldType == typeof(UnityEngine.Audio.AudioMixer)) field.SetValue(c, mixer);
                    else if (field.FieldType == typeof(UnityEngine.Audio.AudioMixerGroup))
                        field.SetValue(c, new UnityEngine.Audio.AudioMixerGroup { name = char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1).Replace("Group", ""), audioMixer = mixer });
            // The account's own helpers sit beside it, as do the persistent root's other data: wired as the prefab has them.
            foreach (string ownerName in new[] { "VXRAccount", "LabsDontDestroyOnLoad" })
            {
                Component owner = prefab.GetComponentInChildren(Find(project, ownerName) ?? typeof(Transform), true);
                if (owner != null)
                    foreach (FieldInfo field in SerializedFields(owner.GetType()).Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
                        field.SetValue(owner, owner.GetComponent(field.FieldType));
            }
            return prefab;
        }

        static void Add(Assembly project, GameObject host, string typeName)
        {
            Type type = Find(project, typeName);
            if (type != null) host.AddComponent(type);
        }

        // A group of the loader's fields (the bar, the login page...): each of its objects made plainly.
        static object Group(FieldInfo field, Transform parent)
        {
            var node = new GameObject(field.Name);
            node.transform.SetParent(parent, false);
            object group = Activator.CreateInstance(field.FieldType);
            VXRLKeyboard keyboard = null; // the one keyboard the group's input fields (the login page's) share
            foreach (FieldInfo member in field.FieldType.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (member.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(member.FieldType))
                    member.SetValue(group, Plain(member, node.transform));
                else if (member.FieldType == typeof(Material))
                    member.SetValue(group, new Material(Shader.Find("UI/Default")));
                if (member.GetValue(group) is NewVXRLInputField input)
                    input.SetKeyboard(keyboard ??= (VXRLKeyboard)Plain(typeof(NewVXRLInputField).GetField("connectedKeyboard", BindingFlags.Instance | BindingFlags.NonPublic), node.transform));
            }
            return group;
        }

        // One plain object for a field: a GameObject, or a GameObject with the field's component, whose own text fields get texts.
        static object Plain(FieldInfo field, Transform parent)
        {
            var go = new GameObject(field.Name);
            go.transform.SetParent(parent, false);
            if (field.FieldType == typeof(GameObject)) return go;
            Component component = go.AddComponent(field.FieldType);
            foreach (FieldInfo inner in SerializedFields(field.FieldType).Where(f => typeof(TMPro.TMP_Text).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null))
            {
                var text = new GameObject(inner.Name);
                text.transform.SetParent(go.transform, false);
                inner.SetValue(component, text.AddComponent<TMPro.TextMeshProUGUI>());
            }
            return component;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            var fields = new System.Collections.Generic.List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null));
            return fields.ToArray();
        }

        static Type Find(Assembly project, string name)
        {
            return project.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }
    }
}
