// Stands in for Unity Visual Scripting's events (Unity.VisualScripting): EventBus, EventHook and EventUnit<TArgs>, a unit that
// starts a flow from its trigger output when the event it listens to is raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.VisualScripting
{
    /// <summary>
    /// EventBus keeps handler lists per hook, cleared on each EngineLoop.EngineReset; an EventUnit
    /// registers once per graph reference, and each raise builds a Flow, assigns arguments and runs
    /// its trigger output.
    /// </summary>
    public readonly struct EventHook : IEquatable<EventHook>
    {
        public EventHook(string name) { this.name = name; }

        public string name { get; }

        /// <summary>
        /// Equality uses the name alone, whereas Unity's EventHook also compares target and tag.
        /// </summary>
        public bool Equals(EventHook other) => name == other.name;
        public override bool Equals(object obj) => obj is EventHook other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public static implicit operator EventHook(string name) => new EventHook(name);
    }

    public static class EventBus
    {
        private static readonly Dictionary<EventHook, List<Delegate>> handlers = new Dictionary<EventHook, List<Delegate>>();

        static EventBus() { EngineLoop.EngineReset += () => handlers.Clear(); }

        public static void Register<TArgs>(EventHook hook, Action<TArgs> handler)
        {
            if (!handlers.TryGetValue(hook, out var list)) handlers[hook] = list = new List<Delegate>();
            list.Add(handler);
        }

        public static void Trigger<TArgs>(EventHook hook, TArgs args)
        {
            if (!handlers.TryGetValue(hook, out var list)) return;
            foreach (var handler in list.ToArray())
                if (handler is Action<TArgs> action) action(args);
        }

        public static void Trigger<TArgs>(string name, TArgs args) => Trigger(new EventHook(name), args);
    }

    public abstract class EventUnit<TArgs> : Unit
    {
        private readonly HashSet<GraphReference> listening = new HashSet<GraphReference>();

        public ControlOutput trigger { get; private set; }

        // Whether the unit listens on the EventBus for its hook.
        protected abstract bool register { get; }

        public virtual EventHook GetHook(GraphReference reference) => throw new InvalidOperationException("No hook for " + GetType().Name);

        protected override void Definition()
        {
            trigger = ControlOutput(nameof(trigger));
        }

        protected virtual void AssignArguments(Flow flow, TArgs args) { }

        // Starts listening for the graph, as a running machine does.
        public void StartListening(GraphReference reference)
        {
            if (!register || !listening.Add(reference)) return;
            EventBus.Register<TArgs>(GetHook(reference), args => Trigger(reference, args));
        }

        public void Trigger(GraphReference reference, TArgs args)
        {
            var flow = Flow.New(reference);
            AssignArguments(flow, args);
            flow.Run(trigger);
        }
    }
}
