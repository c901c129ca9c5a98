/*
 * Turns a dial reading into a flame and a looping sound, and tracks one burnable object placed on
 * the burner. SetFlame stores the reading in BurnerValue, which held objects poll to decide
 * whether to heat and how fast. Readings below 0.4 loop the gas clip at full volume, and higher
 * ones loop the flame clip. ConnectObject and DisconnectObject set or clear the object's
 * back-reference.
 */
using Autohand;
using BrabeMex.Misc;
using UnityEngine;

namespace BrabeMex.Experiments
{
	public class BunsenBurner : MonoBehaviour
	{
		[SerializeField] private NewGrabbableDial burnerDial;
		[SerializeField] private ParticleSystem flameParticles;
		[SerializeField] private AudioSource loopSource;
		[SerializeField] private AudioClip gasSFX;
		[SerializeField] private AudioClip flameSFX;

		public float BurnerValue { get; private set; }
		private ParticleSystem.MainModule _flameParticlesMain;
		private BunsenBurnable _connectedObject;

		private void Start()
		{
			_flameParticlesMain = flameParticles.main;
		}

		public void SetFlame()
		{
			BurnerValue = burnerDial.GetCurrentValue();
			if (BurnerValue == 0f)
			{
				// Returns early when the flame isn't playing, so repeated zero readings change
				// nothing.
				if (!flameParticles.isPlaying) return;
				flameParticles.Stop();
				loopSource.Stop();
			}
			else
			{
				// Flame length scales with the dial: a reading of 0.5 gives a start lifetime of
				// 0.275 s.
				_flameParticlesMain.startLifetime = Mathf.Lerp(0.0f, 0.55f, BurnerValue);
				if (BurnerValue < 0.4f)
				{
					if (loopSource.clip != gasSFX)
					{
						loopSource.clip = gasSFX;
						loopSource.volume = 1f;
					}
				}
				else
				{
					if (loopSource.clip != flameSFX)
					{
						loopSource.clip = flameSFX;
					}
					loopSource.volume = BurnerValue.Remap(0.4f, 1f, 0.2f, 0.5f);
				}

				if (flameParticles.isStopped)
				{
					flameParticles.Play();
				}

				if (!loopSource.isPlaying)
				{
					loopSource.Play();
				}
			}
		}

		public void ConnectObject(PlacePoint p, Grabbable g)
		{
			if (!g.TryGetComponent(out BunsenBurnable o)) return;
			_connectedObject = o;
			o.SetBunsenBurner(this);
		}

		public void DisconnectObject(PlacePoint p, Grabbable g)
		{
			// Only removing the connected object clears the link; other grabbables leaving are
			// ignored.
			if (!_connectedObject || g.gameObject != _connectedObject.gameObject) return;
			_connectedObject.SetBunsenBurner(null);
			_connectedObject = null;
		}
	}
}
