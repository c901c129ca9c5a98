/*
 * Generic typed value sockets. An input socket keeps the last value delivered through Consume.
 * When it is read, it asks WiringManager.Take for fresh data, at most once per frame while caching
 * is on. An output socket invokes onAsked when Produce is called so its node can compute, then
 * returns the stored value.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pelvotia
{
    public abstract class AbstractValueInputSocket<T> : AbstractBubbleSocket, IReceiver, IValue
    {
        [SerializeField] bool cache = true;

        [SerializeField] Flaggable<T> defaultValueOverride;

        private T value;

        /// <summary>
        /// Falls back to default(T) unless the inspector flag is set. It is used at start, on a
        /// value of the wrong type, and when the last wire is removed.
        /// </summary>
        private T DefaultValue => defaultValueOverride.flag ? defaultValueOverride.value : default;

        int _lastAskedTick = -1;

        protected override void Start()
        {
            base.Start();
            value = DefaultValue;
        }

        public void Consume(object toConsume)
        {
            // Anything that is not a T, including null, resets the socket to the default value
            // instead of throwing.
            value = toConsume is T t ? t : DefaultValue;
        }

        public override void OnSocketDisconnected()
        {
            base.OnSocketDisconnected();

            // The value resets only once no wires remain, so removing one of several connections
            // keeps the current value.
            if (((ISocket)this).GetWireCount() == 0)
            {
                value = DefaultValue;
            }
        }

        public override Type GetSocketType()
        {
            return typeof(T);
        }

        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_input", "Input");
        }

        public object Get()
        {
            return GetSocketValue();
        }

        public void Set(object newValue)
        {
            Consume(newValue);
        }

        public T GetSocketValue()
        {
            // With caching on, a second read in the same frame returns the stored value without
            // calling Take again. For example, two reads in frame 120 trigger a single Take.
            if (cache && Time.frameCount == _lastAskedTick)
            {
                return value;
            }

            _lastAskedTick = Time.frameCount;
            
            WiringManager.Take(this);
            return value;
        }
    }

    public abstract class AbstractValueOutputSocket<T> : AbstractBubbleSocket, ISender, IValue
    {
        public UnityEngine.Events.UnityEvent onAsked;

        private T value;

        public object Produce()
        {
            // Listeners such as a node's DoOperation run first and may call SetSocketValue, so the
            // returned value is the freshly computed one.
            onAsked.Invoke();
            return value;
        }

        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_output", "Output");
        }

        public override Type GetSocketType()
        {
            return typeof(T);
        }

        public object Get()
        {
            return value;
        }

        public void Set(object newValue)
        {
            // Unlike the input side, this casts directly, so a value of another type throws.
            SetSocketValue((T)newValue);
        }

        public T GetSocketValue()
        {
            return value;
        }

        public void SetSocketValue(T newValue)
        {
            value = newValue;
        }
    }
}
