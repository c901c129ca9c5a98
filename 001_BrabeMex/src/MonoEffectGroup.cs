/*
 * Declares an empty component that makes Unity add a MonoEffect beside it.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(MonoEffect))]
public class MonoEffectGroup : MonoBehaviour
{
}
