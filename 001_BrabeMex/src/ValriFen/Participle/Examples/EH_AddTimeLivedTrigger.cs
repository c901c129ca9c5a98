using UnityEngine;
using UnityEngine.Events;
using System;

namespace ValriFen.Participle.Examples
{
	public class EH_AddTimeLivedTrigger : MonoBehaviour
	{
		[Tooltip("The minimum time for the time lived trigger to add.")]
		public float minTimeLived = 1f;

		[Tooltip("The maximum time for the time lived trigger to add.")]
		public float maxTimeLived = 20f;

		[Serializable]
		public class EventHandler : UnityEvent<ParticleEventDispatcher.ParticleConditionalInfo> { };
		public EventHandler handler;
		private Type[] handlerArgTypes;
		UnityAction<ParticleEventDispatcher.ParticleConditionalInfo> handlerMethod;


		private float targetTime;

		public void Start()
		{
			//Specify the handler argument types.
			handlerArgTypes = new Type[1];
			handlerArgTypes[0] = typeof(ParticleEventDispatcher.ParticleConditionalInfo);

			//Build a delegate from the first persistent listener set on the handler event in the editor.
			handlerMethod = (UnityAction<ParticleEventDispatcher.ParticleConditionalInfo>)Delegate.CreateDelegate(typeof(UnityAction<ParticleEventDispatcher.ParticleConditionalInfo>), handler.GetPersistentTarget(0), handler.GetPersistentMethodName(0));
		}

		//AddTrigger() adds a new one-shot trigger to fire after the particle has lived a number of seconds.
		//The trigger calls the first persistent listener of the handler event, which should be a handler
		//designed to receive a ParticleConditionalInfo class.
		//This class initializes the target time using a random range of values.
		public void AddTrigger(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
		{
			// The random time is shared through a field but is set fresh for each particle before
			// use.
			targetTime = UnityEngine.Random.Range(minTimeLived, maxTimeLived);

			eventInfo.dispatcher.AddParticleTimeLivedOneShot(eventInfo.particleID, 0.1f, targetTime,
				handlerMethod, "Bend Particle Velocity");
		}
	}
}
