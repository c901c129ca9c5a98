/*
 * Grows and spins this object in while isRadiusActive is set and shrinks it back when it is
 * cleared, taking one second each way.
 */
using UnityEngine;

public class RadiusController : MonoBehaviour
{
    public bool isRadiusActive;

    public float scale = 1;
    
    private float _t;
    
    private void Update()
    {
        // At _t 1 the scale is twice scale on every axis. Lerp clamps _t, so the one-frame
        // overshoot past 1 or below 0 before the clamps below never shows.
        transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * (scale * 2), _t);
        transform.localRotation = Quaternion.Euler(90, Mathf.Lerp(0, 360, _t), 0);
        if (isRadiusActive)
        {
            if (_t >= 1)
            {
                _t = 1;
                return;
            }
            _t += Time.deltaTime;
            return;
        }
        
        if (_t <= 0)
        {
            _t = 0;
            return;
        }

        _t -= Time.deltaTime;
    }
}
