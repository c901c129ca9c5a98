/*
 * Requires a PhotonView and exposes static flags for distance-grab testing. TestModeEnabled is
 * true only when an instance is stored, its test mode is on, and disableTest is off. LazyRegister
 * satisfies ILazyTelegram and registers nothing.
 */
using UnityEngine;
using Photon.Pun;
using TelegramSystem;

[RequireComponent(typeof(PhotonView))]
public class DistanceGrabTester : MonoBehaviourPun, ILazyTelegram
{
    public float min = 0.5f;
    public float max = 1.5f;
    private static DistanceGrabTester _instance;
    private bool _testModeEnabled;

    // Simulation override
    public static Vector3 TestPosition = Vector3.zero;
    public bool disableTest;

    // External read-only
    public static bool TestModeEnabled => _instance && _instance._testModeEnabled && !_instance.disableTest;

    public static bool SpamModeOn { get; private set; }

    public static bool GrabModeOn { get; private set; }

    public static bool SimulatedClick { get; private set; }

    public void LazyRegister()
    {
    }
}
