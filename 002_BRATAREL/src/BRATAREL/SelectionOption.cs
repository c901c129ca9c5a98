/*
 * Serializable option that pairs a selection string and its aliases with a string-argument
 * UnityEvent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace BRATAREL
{
    [Serializable]
    public struct SelectionOption
    {
        [SerializeField] public string selection;
        [SerializeField] public string[] aliases;
        [SerializeField] public UnityEvent<string> onSelected;
    }
}
