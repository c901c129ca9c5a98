// Stands in for UMA's DnaSetter (namespace UMA): one named DNA value (0..1) of an avatar.
using System;

namespace UMA
{
    public class DnaSetter
    {
        readonly Action<string, float> set;

        public string Name { get; }
        public float Value { get; private set; }

        public DnaSetter(string name, float value, Action<string, float> set)
        {
            Name = name;
            Value = value;
            this.set = set;
        }

        public void Set(float value)
        {
            Value = value;
            set?.Invoke(Name, value);
        }
    }
}
