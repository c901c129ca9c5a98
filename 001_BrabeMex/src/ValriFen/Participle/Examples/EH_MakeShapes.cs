using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// Event Handler for making particles walk around in shapes.
public class EH_MakeShapes : MonoBehaviour
{
    /// An enum storing the frequency of shape axes.
    public enum Shapes
    {
        /// <summary>
        /// Each value is the turn angle in degrees at a corner: Square is 90, Triangle 120,
        /// Circle_Approx 10.
        /// </summary>
        Line = 360 / 2, Triangle = 360 / 3, Square = 360 / 4, Pentagon = 360 / 5, 
        Hexagon = 360 / 6, Octagon = 360 / 8, Nonagon = 360 / 9, Decagon = 360 / 10, Dodecagon = 360 / 12, Circle_Approx = 360 / 36
    };

    /// The minimum distance traveled for the trigger to add.
    [Tooltip("The minimum distance traveled for the trigger to add.")]
    public float minSideLength = 1.0f;

    /// The maximum distance traveled for the trigger to add.
    [Tooltip("The maximum distance traveled for the trigger to add.")]
    public float maxSideLength = 20.0f;

    /// The shape path to draw.
    [Tooltip("The shape path to draw.")]
    public Shapes shape = Shapes.Square;

    float targetDistance;
    ParticleSystem.Particle workParticle;
    float angle;

    private void Start()
    {
        // The angle is read once, so changing shape at runtime has no effect after Start.
        angle = (int)shape;
    }

    /// Adds a trigger to a particle that changes the particle's angle of travel.
    /// <param name="eventInfo">Event info.</param>
    public void AddTrigger(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        targetDistance = Random.Range(minSideLength, maxSideLength);
        // Turns every targetDistance units of travel; the distance is drawn once per particle, so
        // all its sides have equal length.
        eventInfo.dispatcher.AddParticleDistanceTraveledRepeatByIncrement(eventInfo.particleID, 0.6f, targetDistance, targetDistance, 0, TurnPath, "Turn Path");
    }

    /// Changes a particle's angle of travel.
    /// <param name="eventInfo">Event info.</param>
    public void TurnPath(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
            workParticle = eventInfo.particles[eventInfo.index];
            // Rotates about the Z axis only, so the path lies in the XY plane of the particle
            // space.
            workParticle.velocity = Quaternion.Euler(0, 0, angle) * workParticle.velocity;
            eventInfo.particles[eventInfo.index] = workParticle;
    }
}
}
