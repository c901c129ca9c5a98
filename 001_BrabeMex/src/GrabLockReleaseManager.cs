/*
 * Declares an empty component with no fields or behaviour.
 */
using Autohand;
using UnityEngine;

public class GrabLockReleaseManager : MonoBehaviour {}
