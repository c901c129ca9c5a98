/*
 * Routes events by their static type to every callback subscribed for that type, in subscription
 * order. Publishing a type with no subscribers does nothing, and callbacks are held strongly with
 * no way to remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventAggregator : MonoBehaviour
{
    private readonly Dictionary<Type, List<object>> _subscribers = new Dictionary<Type, List<object>>();

    public void Subscribe<TEvent>(Action<TEvent> action)
    {
        if (!_subscribers.TryGetValue(typeof(TEvent), out var subscribers))
        {
            subscribers = new List<object>();
            _subscribers[typeof(TEvent)] = subscribers;
        }

        subscribers.Add(action);
    }

    public void Publish<TEvent>(TEvent eventToPublish)
    {
        if (_subscribers.TryGetValue(typeof(TEvent), out var subscribers))
        {
            // The cast cannot fail, because Subscribe only stores Action<TEvent> under
            // typeof(TEvent).
            foreach (var subscriber in subscribers.Cast<Action<TEvent>>())
            {
                subscriber(eventToPublish);
            }
        }
    }
}
