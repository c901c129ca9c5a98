// Stands in for Unity Visual Scripting's Flow and GraphReference (Unity.VisualScripting): runs control ports, follows their
// connections, reads and keeps port values; a coroutine port runs as a coroutine of the graph's machine (a MonoBehaviour).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.VisualScripting
{
    public sealed class GraphReference
    {
        private GraphReference(MonoBehaviour machine) { this.machine = machine; }

        public MonoBehaviour machine { get; }

        public static GraphReference New(MonoBehaviour machine) => new GraphReference(machine);
    }

    public sealed class Flow
    {
        private readonly Dictionary<IUnitValuePort, object> locals = new Dictionary<IUnitValuePort, object>();

        private readonly GraphReference stack;

        private Flow(GraphReference reference) { stack = reference; }

        public static Flow New(GraphReference reference) => new Flow(reference);

        // Runs the port; the output it returns leads on to the input connected to it.
        public void Run(ControlInput port)
        {
            if (port.coroutineAction != null)
            {
                stack.machine.StartCoroutine(RunCoroutine(port));
                return;
            }

            Run(port.action(this));
        }

        // Runs on from an output to the input connected to it, if any.
        public void Run(ControlOutput port)
        {
            if (port?.connection != null) Run(port.connection);
        }

        // An output the routine yields runs on at once; anything else it yields waits as in any coroutine.
        private IEnumerator RunCoroutine(ControlInput port)
        {
            var routine = port.coroutineAction(this);
            while (routine.MoveNext())
            {
                if (routine.Current is ControlOutput output)
                {
                    Run(output);
                    continue;
                }

                yield return routine.Current;
            }
        }

        public void SetValue(IUnitValuePort port, object value) => locals[port] = value;

        public object GetValue(ValueInput input)
        {
            if (locals.TryGetValue(input, out var value)) return value;
            if (input.connection != null) return GetValue(input.connection);
            return input.hasDefaultValue ? input.defaultValue : null;
        }

        public T GetValue<T>(ValueInput input) => Cast<T>(GetValue(input));

        public object GetValue(ValueOutput output)
        {
            if (locals.TryGetValue(output, out var value)) return value;
            return output.getValue?.Invoke(this);
        }

        public T GetValue<T>(ValueOutput output) => Cast<T>(GetValue(output));

        private static T Cast<T>(object value) => value == null ? default : (T)value;
    }
}
