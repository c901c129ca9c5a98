/*
 * Holds two public callbacks, one for when an object is borrowed and one for when it is returned.
 */
using System;
using UnityEngine;

public class Pooled : MonoBehaviour
{
    public Action onBorrowed;
    public Action onReturned;
}
