/*
 * Serializable UnityEvent types for the inspector, one without arguments and one passing a float.
 */
using UnityEngine.Events;

[System.Serializable]
public class SelectEvent : UnityEvent { }
[System.Serializable]
public class FloatEvent : UnityEvent<float> { }
