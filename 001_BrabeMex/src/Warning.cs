/*
 * Asset pairing a message with a condition delegate and a five-second minimum display time.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "Warning", menuName = "ScriptableObjects/Warning", order = 100)]
public class Warning : ScriptableObject
{
    public string message;
    public Func<bool> shouldThrow;
    public readonly float minDisplayTime = 5;
}
