using System.Collections.Generic;
using UnityEngine;
using ValriFen.Participle;

namespace ValriFen.Participle.Examples
{
/// Event Handler for making certain particles follow other particles.
public class EH_FollowParticles : MonoBehaviour
{
    /// The particle system from which follow particles will be emitted.
    [Tooltip("The particle system from which follow particles will be emitted.")]
    public ParticleSystem followers;

    /// The minimum number of followers for each particle.
    [Tooltip("The minimum number of followers for each particle.")]
    public int minFollowers = 1;

    /// The maximum number of followers for each particle.
    [Tooltip("The maximum number of followers for each particle.")]
    public int maxFollowers = 1;

    /// The minimum follow distance.
    [Tooltip("The minimum follow distance.")]
    public float minDistance = 1.0f;

    /// The maximum follow distance.
    [Tooltip("The maximum follow distance.")]
    public float maxDistance = 1.0f;

    /// Smoothness of follow motion. Larger values are smoother. Zero turns off smoothing.
    [Tooltip("Smoothness of follow motion. Larger values are smoother. Zero turns off smoothing.")]
    public float smoothing = 1.0f;

    /// <summary>
    /// Filled by InitFollowed and drained in the same first-in, first-out order by InitFollower, so
    /// each follower is paired with the entry queued just before it was emitted.
    /// </summary>
    Queue<PendingParticleData> pendingParticlesToFollow;
    ParticleEventDispatcher followedDispatcher;
    /// <summary>
    /// Reciprocal of smoothing, used as the per-second rate of the velocity lerp in UpdateFollowed.
    /// </summary>
    float actualSmoothing;

    /// <summary>
    /// Work fields are reused across calls to avoid a fresh local each time; their values do not
    /// carry from one call to the next.
    /// </summary>
    FollowedData workFollowedData;
    FollowerData workFollowerData;
    ParticleSystem.Particle workParticle;
    PendingParticleData workPendingParticleData;
    Vector3 workPosition;
    ParticleSystem.EmitParams emitParams;

    /// Initializes the pending followed particle collection, particle dispatcher, and smoothing value.
    public void Awake()
    {
        // Follow reads followed data from this dispatcher, so it must be the one that raised
        // InitFollowed and UpdateFollowed.
        followedDispatcher = GetComponent<ParticleEventDispatcher>();

        // Precalculate the internal smoothing value for speed
        smoothing = Mathf.Abs(smoothing);
        // Example: smoothing 4 gives a rate of 0.25 per second, so a 60 fps frame moves the
        // velocity about 0.4% of the way to its target.
        if(smoothing > 0)
        {
            actualSmoothing = 1.0f / smoothing; // effectively 1 sec / lifetime
        } else
        {
            // float.MaxValue times any nonzero deltaTime exceeds 1, and Vector3.Lerp clamps t, so
            // the velocity jumps straight to the new value.
            actualSmoothing = float.MaxValue; // Snap to target.
        }
    }

    /// <summary>
    /// The queue is created in Start, so births dispatched before Start would find it null.
    /// </summary>
    public void Start()
    {
        pendingParticlesToFollow = new Queue<PendingParticleData>();
    }

    /// Deposits followed particle data for an existing particle and records details for future
    /// follower particles to access. Spawns the follower particles themselves.
    /// <param name="eventInfo">Event info.</param>
    public void InitFollowed(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        workFollowedData = new FollowedData();
        workFollowedData.velocity = eventInfo.dispatcher.GetTotalVelocity(eventInfo.particleID);
        workFollowedData.position = eventInfo.particle.position;
        workFollowedData.remainingLifetime = eventInfo.particle.remainingLifetime;

        // Follow and UpdateFollowed read this object back by particle ID, so it must be stored
        // before any follower is emitted.
        eventInfo.dispatcher.SetClientData(eventInfo.particleID, workFollowedData); // record for followers

        // Create new followers
        int numFollowers = UnityEngine.Random.Range(minFollowers, maxFollowers + 1);
        for(int i = 0; i < numFollowers; i++)
        {
            // The queue entry must go in before Emit, because the emitted follower's birth event
            // dequeues it.
            workPendingParticleData.particleID = eventInfo.particleID;
            workPendingParticleData.followerDistance = UnityEngine.Random.Range(minDistance, maxDistance);
            pendingParticlesToFollow.Enqueue(workPendingParticleData);

            emitParams.position = GetFollowerTargetPosition(workFollowedData.position,
                                                            workFollowedData.velocity,
                                                            workPendingParticleData.followerDistance);
            // Followers end slightly before the particle they follow, so they never outlive it and
            // never read data that is gone.
            emitParams.startLifetime = eventInfo.particle.startLifetime - 0.01f; // 10 msec offset
            followers.Emit(emitParams, 1);
        }
    }

    /// Attaches client data to follower particles so that they remember what particle to follow.
    /// <param name="eventInfo">Event info.</param>
    public void InitFollower(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        // A follower born with nothing queued gets no client data, and Follow then leaves it
        // alone.
        if(pendingParticlesToFollow.Count > 0)
        {
            workFollowerData = new FollowerData();

            workPendingParticleData = pendingParticlesToFollow.Dequeue();
            workFollowerData.targetParticleID = workPendingParticleData.particleID;
            workFollowerData.followDistance = workPendingParticleData.followerDistance;
            eventInfo.dispatcher.SetClientData(eventInfo.particleID, workFollowerData);
        }
    }

    /// Makes a particle follow another particle.
    /// <param name="eventInfo">Event info.</param>
    public void Follow(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        // The cast gives null for particles that have no FollowerData, and such particles are
        // skipped.
        workFollowerData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as FollowerData;

        if (workFollowerData != null) // safety
        {
            workParticle = eventInfo.particles[eventInfo.index];
            // Assumes the target still has FollowedData in followedDispatcher; a null result would
            // throw on the next line.
            workFollowedData = followedDispatcher.GetClientData(workFollowerData.targetParticleID) as FollowedData;
            workParticle.position = GetFollowerTargetPosition(workFollowedData.position, workFollowedData.velocity, workFollowerData.followDistance);
            // Particle is a struct, so the changed copy has to be written back into the array.
            eventInfo.particles[eventInfo.index] = workParticle;
        }
    }

    /// Updates client data for a followed particle.
    /// <param name="eventInfo">Event info.</param>
    public void UpdateFollowed(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        workFollowedData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as FollowedData;

        // Only the velocity is smoothed; position is copied raw, so followers trail the current
        // position along a damped heading.
        workFollowedData.velocity = Vector3.Lerp(workFollowedData.velocity,
                                                    eventInfo.dispatcher.GetTotalVelocity(eventInfo.particleID),
                                                    Time.deltaTime * actualSmoothing);

        workFollowedData.position = eventInfo.particle.position;
    }

    /// Utility: finds the target position for a follower based on the followed
    /// position, velocity, and a distance.
    private Vector3 GetFollowerTargetPosition(Vector3 followedPosition, Vector3 followedVelocity, float distance)
    {
        // A zero velocity normalizes to zero, which puts the follower right on the followed
        // position.
        return -Vector3.Normalize(followedVelocity) * distance + followedPosition;
    }

    /// Client data class for a follower particle: stores the ID of the particle to follow,
    /// and how far behind it should follow.
    private class FollowerData : ParticleInfoClientData
    {
        public uint targetParticleID;
        public float followDistance;
    }

    /// Client data class for a followed particle: stores its current position and
    /// velocity.
    private class FollowedData : ParticleInfoClientData
    {
        public Vector3 velocity;
        public Vector3 position;
        public float remainingLifetime;
    }

    /// Data class used internally to pair a particle to follow with a distance between
    /// it and a follower particle, then store it in a queue ahead of time.
    private struct PendingParticleData
    {
        public uint particleID;
        public float followerDistance;
    }
}
}
