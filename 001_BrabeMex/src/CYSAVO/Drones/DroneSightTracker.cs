using UnityEngine;

namespace CYSAVO.Drones {
  /// <summary>
  /// Registers if the drone is visible by the user's camera, in particular if it is obstructed by the world and physical boundaries such as walls.
  /// </summary>
  public class DroneSightTracker : MonoBehaviour {
    private float _checkDelay = 2f;

    private float _lastChecked = 0;

    private int _targetLayer = 8;

    private bool _isInLos = false;
    public bool IsInLos { get { return _isInLos; } }

    private Camera cachedCamera;
    void Start() {
      // Cached once; a camera that becomes main later is not picked up.
      cachedCamera = Camera.main;
    }
    void Update() {
      // Runs at most once per _checkDelay seconds; with 2 and _lastChecked at 0, the first pass
      // comes after 2 s.
      if(Time.time > _lastChecked + _checkDelay) {
        _lastChecked = Time.time;
        Vector3 dir = cachedCamera.transform.position - transform.position;
        RaycastHit info;
        // The mask keeps only layer _targetLayer: 1 << 8 = 256.
        bool hit = Physics.Raycast(cachedCamera.transform.position, -dir, out info, dir.magnitude, 1 << _targetLayer);
        _isInLos = hit && info.transform.IsChildOf(transform);
      }
    }
  }
}
