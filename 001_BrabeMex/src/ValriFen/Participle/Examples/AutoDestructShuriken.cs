/*
 * Destroys its own GameObject on the first Update after the attached ParticleSystem has no live
 * particles; the flag stops repeated Destroy calls.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class AutoDestructShuriken : MonoBehaviour
    {
		private ParticleSystem partSystem;
		private bool pendingDestruction = false;

		public void Start()
		{
			partSystem = this.GetComponent<ParticleSystem>();
		}

		public void Update()
		{
			if (!partSystem.IsAlive() && !pendingDestruction)
			{
				GameObject.Destroy(this.gameObject);
				pendingDestruction = true;
			}
		}
    }
}
