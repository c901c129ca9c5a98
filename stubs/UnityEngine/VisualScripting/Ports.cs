// Stands in for Unity Visual Scripting's unit ports (Unity.VisualScripting): control and value inputs and outputs, and their connections.
using System;
using System.Collections;

namespace Unity.VisualScripting
{
    /// <summary>
    /// Ports only store their key, the delegates their unit supplies and a single connection;
    /// ConnectToValid just overwrites that connection, with none of Unity's validity checks or
    /// graph bookkeeping.
    /// </summary>
    public interface IUnitValuePort
    {
        string key { get; }
    }

    public sealed class ControlInput
    {
        internal readonly Func<Flow, ControlOutput> action;
        internal readonly Func<Flow, IEnumerator> coroutineAction;

        internal ControlInput(string key, Func<Flow, ControlOutput> action, Func<Flow, IEnumerator> coroutineAction)
        {
            this.key = key;
            this.action = action;
            this.coroutineAction = coroutineAction;
        }

        public string key { get; }
    }

    public sealed class ControlOutput
    {
        internal ControlOutput(string key)
        {
            this.key = key;
        }

        public string key { get; }
        public ControlInput connection { get; private set; }

        public void ConnectToValid(ControlInput destination) { connection = destination; }
    }

    public sealed class ValueInput : IUnitValuePort
    {
        internal ValueInput(string key)
        {
            this.key = key;
        }

        public string key { get; }
        internal bool hasDefaultValue;
        internal object defaultValue;
        public ValueOutput connection { get; private set; }

        public void SetDefaultValue(object value)
        {
            defaultValue = value;
            hasDefaultValue = true;
        }

        public void ConnectToValid(ValueOutput source) { connection = source; }
    }

    public sealed class ValueOutput : IUnitValuePort
    {
        internal readonly Func<Flow, object> getValue;

        internal ValueOutput(string key, Func<Flow, object> getValue)
        {
            this.key = key;
            this.getValue = getValue;
        }

        public string key { get; }
    }
}
