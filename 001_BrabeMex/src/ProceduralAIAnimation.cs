/*
 * Feeds an Animator the object's movement rate in strides of stepDistance per second and raises
 * playback speed when that rate exceeds one.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProceduralAIAnimation : MonoBehaviour
{
    [SerializeField] 
    private Animator animator;
    
    [SerializeField] 
    private float stepDistance = 1.2f;

    private static readonly int Speed = Animator.StringToHash("speed");

    private float _speed;
    
    private Vector3 _oldPosition;

    private void Update()
    {
        CalculateStepSpeeds();
    }
    
    private void CalculateStepSpeeds()
    {
        // Example: moving 0.06 units in a 0.02 s frame is 3 units per second, which divided by 1.2
        // gives 2.5.
        _speed = (transform.position - _oldPosition).magnitude / Time.deltaTime / stepDistance;
        _oldPosition = transform.position;
        
        animator.SetFloat(Speed, _speed);
        // Playback is only raised above normal speed, never slowed below it.
        if (_speed > 1f)
        {
            animator.speed = _speed;
            return;
        }
        animator.speed = 1;
    }
}
