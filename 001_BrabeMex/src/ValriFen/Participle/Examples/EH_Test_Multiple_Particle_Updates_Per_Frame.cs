using UnityEngine;

#region Summary
/// <summary>
/// Example script for demonstrating that multiple tasks can be
/// applied to particles per frame. The idea is to test how the
/// alighment of event modules works. Since particle positions
/// are literally changed (instead of forced through velocity or
/// similar) the results of workParticle do have to mirror each
/// other. In this example UpdatePositionA() shifts the particle
/// only on the x-axis, while UpdatePositionB() does so only for
/// the y-axis. Both are tested here.
/// </summary>
#endregion
namespace ValriFen.Participle.Examples
{
    /// <summary>
    /// Two handlers each move a particle on one axis, to check that both edits survive when run in
    /// the same frame.
    /// </summary>
    public class EH_Test_Multiple_Particle_Updates_Per_Frame : MonoBehaviour
    {
        [Tooltip("Speed of particle movement.")]
        public float speed = 1.0f;

        public void UpdatePositionA(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            // Starts from eventInfo.particle, so this edit is only kept if eventInfo.particle
            // reflects changes already written to the array this frame.
            var workParticle = eventInfo.particle;
            var working = workParticle.position;
            working.x += speed * Time.deltaTime;
            workParticle.position = working;
            eventInfo.particles[eventInfo.index] = workParticle;
        }

        public void UpdatePositionB(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            var workParticle = eventInfo.particle;
            var working = workParticle.position;
            working.y += speed * Time.deltaTime;
            workParticle.position = working;
            eventInfo.particles[eventInfo.index] = workParticle;
        }
    }
}
