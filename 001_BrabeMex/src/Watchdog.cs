/*
 * Collects messages in a static queue that any code can fill, and prints them from the active
 * instance's Update. Each frame logs and removes every queued telegram in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class Watchdog : MonoBehaviour
{
    public static Watchdog Instance;

    public struct Telegram
    {
        public string Message;
        public float Time;
    }

    public static readonly Queue<Telegram> TelegramQueue = new Queue<Telegram>();

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        Instance = null;
        // Clearing here drops unprinted messages; entries queued while no instance is enabled wait
        // for the next enabled Update.
        TelegramQueue.Clear();
    }

    private void Update()
    {
        while (TelegramQueue.Count > 0)
        {
            var telegram = TelegramQueue.Dequeue();
            Debug.Log($"Telegram sent [{telegram.Time}] \"{telegram.Message}\"");
        }
    }
}
