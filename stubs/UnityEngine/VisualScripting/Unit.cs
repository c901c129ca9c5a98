// Stands in for Unity Visual Scripting's Unit and IBranchUnit (Unity.VisualScripting): a node that defines its ports in Definition().
using System;
using System.Collections;

namespace Unity.VisualScripting
{
    public interface IBranchUnit
    {
        ControlInput enter { get; }
    }

    public abstract class Unit
    {
        // Defines the unit's ports, as the graph does when the unit is added to it.
        public void Define() { Definition(); }

        protected abstract void Definition();

        protected ControlInput ControlInput(string key, Func<Flow, ControlOutput> action) => new ControlInput(key, action, null);

        protected ControlInput ControlInputCoroutine(string key, Func<Flow, IEnumerator> coroutineAction) => new ControlInput(key, null, coroutineAction);

        protected ControlOutput ControlOutput(string key) => new ControlOutput(key);

        protected ValueInput ValueInput<T>(string key) => new ValueInput(key);

        protected ValueInput ValueInput<T>(string key, T @default)
        {
            var port = new ValueInput(key);
            port.SetDefaultValue(@default);
            return port;
        }

        protected ValueOutput ValueOutput<T>(string key) => new ValueOutput(key, null);

        protected ValueOutput ValueOutput<T>(string key, Func<Flow, T> getValue) => new ValueOutput(key, flow => getValue(flow));

        // Which outputs an input leads to and which values it assigns: only the graph editor draws these.
        protected void Succession(ControlInput source, ControlOutput destination) { }

        protected void Assignment(ControlInput source, ValueOutput destination) { }
    }
}
