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
            Type loader = project.GetTypes().FirstOrDefault(t => t.Name == "StartingSceneLoader");
            if (loader != null) new GameObject("StartingSceneLoader").AddComponent(loader);
        }
    }
}
