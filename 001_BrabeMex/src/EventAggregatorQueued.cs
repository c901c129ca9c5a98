using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventAggregatorQueued : MonoBehaviour
{
    private readonly Dictionary<Type, List<object>> _subscribers = new Dictionary<Type, List<object>>();
    /// <summary>
    /// Every published event stays queued until a new subscriber of its type drains it. Events are
    /// enqueued even when subscribers are present.
    /// </summary>
    public Dictionary<Type, Queue<object>> _eventQueue = new Dictionary<Type, Queue<object>>(); // Store events

    public void Subscribe<TEvent>(Action<TEvent> action)
    {
        if (!_subscribers.TryGetValue(typeof(TEvent), out var subscribers))
        {
            subscribers = new List<object>();
            _subscribers[typeof(TEvent)] = subscribers;
        }

        subscribers.Add(action);

        // If events exist in the queue, deliver them
        if (_eventQueue.TryGetValue(typeof(TEvent), out var queue))
        {
            // Only the subscriber being added gets the backlog, and it empties the queue, so later
            // subscribers get none of it.
            while (queue.Count > 0)
            {
                // Dequeue a single event and dispatch it to the subscriber
                action((TEvent)queue.Dequeue());
            }
        }
    }

    public void Unsubscribe<TEvent>(Action<TEvent> action)
    {
        if (_subscribers.TryGetValue(typeof(TEvent), out var subscribers))
        {
            subscribers.Remove(action); // Remove the subscriber
            if (subscribers.Count == 0)
            {
                _subscribers.Remove(typeof(TEvent)); // Remove empty list
            }
        }
    }

    public void Publish<TEvent>(TEvent eventToPublish)
    {
        // Store this event in the queue
        if (!_eventQueue.TryGetValue(typeof(TEvent), out var queue))
        {
            queue = new Queue<object>();
            _eventQueue[typeof(TEvent)] = queue;
        }

        // Enqueued before dispatch, so current subscribers receive it now and the next new
        // subscriber receives it again.
        queue.Enqueue(eventToPublish);

        // Dispatch immediately if there are subscribers
        if (_subscribers.TryGetValue(typeof(TEvent), out var subscribers))
        {
            foreach (var subscriber in subscribers.Cast<Action<TEvent>>())
            {
                subscriber(eventToPublish);
            }
        }
    }
}
