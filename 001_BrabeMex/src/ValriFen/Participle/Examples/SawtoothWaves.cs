/*
 * Moves each particle along a sawtooth path by turning its birth velocity up, then down, then back
 * to level on a repeating timer. InitWave runs at birth and attaches a WaveData to the particle
 * through the dispatcher. DoWaveStateChange then handles each scheduled trigger: it sets the
 * velocity, schedules the next trigger and advances the state.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
public class SawtoothWaves : MonoBehaviour
{
	[Tooltip("The minimum time spent with the wave quiesced.")]
	public float	minLevelTime = 1.0f; 
	[Tooltip("The maximum time spent with the wave quiesced.")]
	public float 	maxLevelTime = 5.0f;
	[Tooltip("The minimum time spent on a rising wave edge.")]
	public float 	minRiseTime = 1.0f;
	[Tooltip("The maximum time spent on a rising wave edge.")]
	public float 	maxRiseTime = 5.0f;
	[Tooltip("The minimum time spent on a falling wave edge.")]
	public float 	minFallTime = 1.0f;
	[Tooltip("The maximum time spent on a falling wave edge.")]
	public float 	maxFallTime = 5.0f;
	[Tooltip("The minimum angle of a wave edge.")]
	public float 	minEdgeAngle = 1.0f;
	[Tooltip("The maximum angle of a wave edge.")]
	public float 	maxEdgeAngle = 5.0f;
	[Tooltip("Whether or not to vary rise/fall/level time per wave cycle.")]
	public bool		varyShapeInWave = false;
	
	
	private float targetTime;

	/// <summary>
	/// Per-particle state kept by the dispatcher as client data. Every edge is rotated from the
	/// stored birth velocity, so the angles never add up over cycles.
	/// </summary>
	private class WaveData : ParticleInfoClientData {
		public enum WaveState {
			level,
			rise,
			fall
		};
		
		public Vector3 initialVelocity;
		public WaveState state;
		
		public float levelTime;
		public float riseTime;
		public float fallTime;
	}
	
	private WaveData workWaveData;
	private ParticleSystem.Particle workParticle;
	
	// Use this for initialization
	public void Start()
	{
	}
	
	
	public void InitWave(ParticleEventDispatcher.ParticleBirthInfo eventInfo) {
		// Remember the initial velocity and attach the wave data to the particle.
		workWaveData = new WaveData();
		workWaveData.initialVelocity = eventInfo.particle.velocity;
		// The state starts at rise because each trigger acts on the state it finds. The particle
		// therefore keeps its birth velocity for levelTime and then begins rising.
		workWaveData.state = WaveData.WaveState.rise;
		
		// First wave setups.
		GenerateNextWaveCycle(workWaveData);
		
		eventInfo.dispatcher.SetClientData(eventInfo.particleID, workWaveData);
		
		// Schedule the wave update.
		eventInfo.dispatcher.AddParticleTimeLivedOneShot(eventInfo.particleID, 0.1f, workWaveData.levelTime, DoWaveStateChange, "Wave Rise");
	}
	
	
	private void GenerateNextWaveCycle(WaveData waveData) {
		// Each duration is drawn from its min-max range. The same values are reused every cycle
		// unless varyShapeInWave redraws them.
		waveData.levelTime = Random.Range(minLevelTime, maxLevelTime);
		waveData.riseTime = Random.Range(minRiseTime, maxRiseTime);
		waveData.fallTime = Random.Range(minFallTime, maxFallTime);
	}
	
	/// <summary>
	/// Reads the WaveData back from the dispatcher and acts on the current state. It schedules the
	/// next trigger at the particle's time lived plus that state's duration, then removes the
	/// trigger that just fired.
	/// </summary>
	public void DoWaveStateChange(ParticleEventDispatcher.ParticleConditionalInfo eventInfo) {
		workWaveData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as WaveData;
		float waveAngle;
		
		// Change the wave velocity based on the current state...
		switch(workWaveData.state) {
			case WaveData.WaveState.level :
				workParticle = eventInfo.particles[eventInfo.index];
				workParticle.velocity = workWaveData.initialVelocity;
				// The particle is a struct copy, so it must be written back into the array for the
				// new velocity to take effect.
				eventInfo.particles[eventInfo.index] = workParticle;
				
				// ...reschedule the wave update...
				eventInfo.dispatcher.AddParticleTimeLivedOneShot(eventInfo.particleID, 0.1f, eventInfo.dispatcher.GetTimeLived(eventInfo.particleID) + workWaveData.levelTime, DoWaveStateChange, "Wave Rise");
				
				// ...and advance the state.
				workWaveData.state = WaveData.WaveState.rise;
				break;
			case WaveData.WaveState.rise :
				waveAngle = Random.Range(minEdgeAngle, maxEdgeAngle);
				workParticle = eventInfo.particles[eventInfo.index];
				// Rotating waveAngle degrees about Z tilts the velocity upward. For example, (1,
				// 0, 0) at 3 degrees becomes about (0.9986, 0.0523, 0).
				workParticle.velocity = (Quaternion.Euler(0, 0, waveAngle) * workWaveData.initialVelocity);
				eventInfo.particles[eventInfo.index] = workParticle;
				
				// ...reschedule the wave update...
				eventInfo.dispatcher.AddParticleTimeLivedOneShot(eventInfo.particleID, 0.1f, eventInfo.dispatcher.GetTimeLived(eventInfo.particleID) + workWaveData.riseTime, DoWaveStateChange, "Wave Fall");
				
				// ...and advance the state.
				workWaveData.state = WaveData.WaveState.fall;
				break;
			case WaveData.WaveState.fall :
				waveAngle = Random.Range(minEdgeAngle, maxEdgeAngle);
				workParticle = eventInfo.particles[eventInfo.index];
				workParticle.velocity = (Quaternion.Euler(0, 0, -waveAngle) * workWaveData.initialVelocity);
				eventInfo.particles[eventInfo.index] = workParticle;
				
				// If these parameters are changed per wave, do it here.
				if(varyShapeInWave) {
					// This redraw comes before the schedule below, so the new fallTime already
					// sets this fall's length. The new levelTime and riseTime apply from the next
					// level.
					GenerateNextWaveCycle(workWaveData);
				}
				
				// ...reschedule the wave update...
				eventInfo.dispatcher.AddParticleTimeLivedOneShot(eventInfo.particleID, 0.1f, eventInfo.dispatcher.GetTimeLived(eventInfo.particleID) + workWaveData.fallTime, DoWaveStateChange, "Wave Level");
				
				// ...and advance the state.
				workWaveData.state = WaveData.WaveState.level;
				break;
			default :
				break;
		}
		
		// Remove this event watcher for the particle.
		eventInfo.dispatcher.RemoveParticleTrigger(eventInfo.particleID, eventInfo.uid);
	}
}
}
