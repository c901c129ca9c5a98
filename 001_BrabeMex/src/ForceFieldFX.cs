using UnityEngine;

/// <summary>
/// Scales the force field's emission rate with the size of scaleReference and plays a hit effect at
/// collision points.
/// </summary>
public class ForceFieldFX : MonoBehaviour
{
    /// <summary>
    /// The size reference we infer the force field's bounds from.
    /// rate == particlesPerSquareMeter * sizeRef.squaredMagnitude clamped to [particlesPerSquareMeter, maxParticles]
    /// </summary>
    [SerializeField]
    private Transform scaleReference;
    [SerializeField]
    private float particlesPerSquareMeter = 10f;
    [SerializeField]
    private float maxParticles = 100f;

    [SerializeField]
    private ParticleSystem forceField;
    [SerializeField]
    private ParticleSystem collisionEffect;

    private ParticleSystem.EmissionModule _emitter;
    private float _sizeSquare;
    private float _targetRate;


    void Update()
    {
        _emitter = forceField.emission;

        // This is the squared length of the scale vector. For example, scale (1,1,1) gives 3, so
        // the rate is 10 * 3 = 30 with the defaults. The result is clamped to [10, 100].
        _sizeSquare = scaleReference.localScale.sqrMagnitude;

        _targetRate =
            Mathf.Clamp(
                particlesPerSquareMeter * _sizeSquare,
                particlesPerSquareMeter,
                maxParticles
                );

        // Skips writing the emission module when the rate is already at the target.
        if (Mathf.Approximately(_emitter.rateOverTime.constant, _targetRate))
            return;

        // unity makes you do stuff like this for some reason
        ParticleSystem.MinMaxCurve emitCurve = _emitter.rateOverTime;
        emitCurve.constant = _targetRate;
        // MinMaxCurve is a struct, so the edited copy must be assigned back for the change to
        // apply.
        _emitter.rateOverTime = emitCurve;

    }

    void OnCollisionEnter(Collision collision)
    {
        // The one effect is moved to each contact in turn, so it ends at the last contact point.
        foreach (ContactPoint contact in collision.contacts)
        {
            collisionEffect.transform.position = contact.point;
            collisionEffect.Play();
        }
    }
}
