/*
 * Runs a timed heating effect on an object held over a burner. While it is on a place point and
 * the burner's value is above zero, a countdown falls at a rate scaled by that value. As it falls,
 * pose and colour blend toward end values, a fluid container's Replace is called and extra objects
 * are shown. At zero the end states are applied. Photon sends the countdown and the shown flag so
 * that idle copies jump to the sender's progress.
 */
using Autohand;
using Photon.Pun;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrabeMex.Experiments
{
	public class BunsenHeldOver : BunsenBurnable, IPunObservable
	{
		[SerializeField] private GrabbableNetworkController grab;
		[SerializeField] private float experimentTime;
		
		[SerializeField] private bool changeScaleAndPos;
		[ShowIf("changeScaleAndPos")]
		[SerializeField] private Vector3 endScale;
		[ShowIf("changeScaleAndPos")]
		[SerializeField] private Vector3 endPos;
		
		[SerializeField] private bool changeColor;
		[ShowIf("changeColor")]
		[SerializeField] private Renderer render;
		[ShowIf("changeColor")]
		[SerializeField] private Color endColor;

		[SerializeField] private bool replaceFluid;
		[ShowIf("replaceFluid")]
		[SerializeField] private FluidContainer fluidContainer;
		[ShowIf("replaceFluid")]
		[SerializeField] private string fluidToAdd;
		[ShowIf("replaceFluid")]
		[SerializeField] private string fluidToRemove;
		[FormerlySerializedAs("fluidML")]
		[ShowIf("replaceFluid")]
		[SerializeField] private float fluidMl;

		[SerializeField] private GameObject[] objectsToEnable;

		/// <summary>
		/// Positive infinity marks the start pose as not yet captured; _setStart makes the first
		/// enable's pose the reset target for good.
		/// </summary>
		private Vector3 _startScale = Vector3.positiveInfinity;
		private Vector3 _startPos = Vector3.positiveInfinity;
		private Material _mat;
		private Color _startColor;

		private bool _active;
		private bool _othersEnabled;
		private bool _setStart;
		/// <summary>
		/// Remaining experiment time; it starts at experimentTime and falls only while active.
		/// </summary>
		private float _time;

		/// <summary>
		/// Re-reads the material and start colour only when the renderer's material differs from
		/// the cached one.
		/// </summary>
		private void EnsureMaterial()
		{
			if (!changeColor || !render || render.material == _mat) return;
			_mat = render.material;
			_startColor = _mat.color;
		}

		private void OnEnable()
		{
			_time = experimentTime;

			if (changeScaleAndPos && !_setStart)
			{
				var t = transform;
				_startScale = t.localScale;
				_startPos = t.localPosition;
				_setStart = true;
			}
			// Copies the material once so colour changes touch only this renderer.
			if (changeColor && !_mat)
			{
				_mat = new Material(render.material);
				render.material = _mat;
				_startColor = _mat.color;
			}

			if (objectsToEnable.Length > 0)
			{
				foreach (var o in objectsToEnable)
				{
					o.SetActive(false);
				}
			}
			_othersEnabled = false;
		}

		/// <summary>
		/// Restores pose and colour, hides the extra objects and resets the countdown, so
		/// re-enabling starts the experiment over.
		/// </summary>
		private void OnDisable()
		{
			if (changeScaleAndPos && _setStart)
			{
				var t = transform;
				t.localPosition = _startPos;
				t.localScale = _startScale;
			}
			if (changeColor)
			{
				EnsureMaterial();
				_mat.color = _startColor;
				if (render) render.material = _mat;
			}
			if (objectsToEnable.Length > 0)
			{
				foreach (var o in objectsToEnable)
				{
					o.SetActive(false);
				}
			}
			_othersEnabled = false;
			_time = experimentTime;
			_active = false;
		}

		private void Update()
		{
			if (!_active)
			{
				// Needs time left: after finishing, _time stays at or below zero, so heating can't
				// restart until a disable and enable.
				if (_time > 0f && grab.IsPlacePointGrabbed && BunsenBurner && BunsenBurner.BurnerValue > 0f)
				{
					_active = true;
				}
			}
			else 
			{
				if (!grab.IsPlacePointGrabbed || !(BunsenBurner && BunsenBurner.BurnerValue > 0f))
				{
					if (objectsToEnable.Length > 0)
					{
						foreach (var o in objectsToEnable)
						{
							o.SetActive(false);
						}
						_othersEnabled = false;
					}
					_active = false;
				}
			}
			
			if (!_active) return;

			// With experimentTime 10 and BurnerValue 0.5, _time drops 0.5 per second and finishing
			// takes 20 seconds.
			_time -= Time.deltaTime * BunsenBurner.BurnerValue;

			if (_time > 0f)
			{
				if (changeScaleAndPos)
				{
					// The ratio runs from 1 to 0, so the pose moves from the captured values to
					// the end ones; at _time 5 of 10 it is halfway.
					transform.localPosition = Vector3.Lerp(endPos, _startPos, _time / experimentTime);
					transform.localScale = Vector3.Lerp(endScale, _startScale, _time / experimentTime);
				}
				if (changeColor)
				{
					EnsureMaterial();
					_mat.color = Color.Lerp(endColor, _startColor, _time / experimentTime);
					if (render) render.material = _mat;
				}
				if (replaceFluid)
				{
					fluidContainer.Replace(fluidToAdd, fluidToRemove, fluidMl, experimentTime);
				}
				if (!_othersEnabled && objectsToEnable.Length > 0)
				{
					foreach (var o in objectsToEnable)
					{
						o.SetActive(true);
					}
					_othersEnabled = true;
				}
			}
			else
			{
				if (changeScaleAndPos)
				{
					var t = transform;
					t.localPosition = endPos;
					t.localScale = endScale;
					// An end height of zero or less hides the whole object once finished.
					if (endScale.y <= 0f) gameObject.SetActive(false);
				}
				if (changeColor)
				{
					EnsureMaterial();
					_mat.color = endColor;
					if (render) render.material = _mat;
				}
				if (replaceFluid)
				{
					fluidContainer.RoundOff(fluidToAdd, fluidMl);
					fluidContainer.RoundOff(fluidToRemove, fluidMl);
				}
				if (objectsToEnable.Length > 0)
				{
					foreach (var o in objectsToEnable)
					{
						o.SetActive(false);
					}
					_othersEnabled = false;
				}
				// Going inactive with no time left stops the end state being reapplied every
				// frame.
				_active = false;
			}
		}

		/// <summary>
		/// A trigger tagged bunsen_burner supplies the burner; exit clears it only for that same
		/// burner.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.IsTaggedAs("bunsen_burner"))
			{
				BunsenBurner = other.GetComponent<BunsenBurner>();
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (BunsenBurner && other.GetComponent<BunsenBurner>() == BunsenBurner)
			{
				BunsenBurner = null;
			}
		}

		/// <summary>
		/// Writes _time and then _othersEnabled; reading takes them in the same order.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				stream.SendNext(_time);
				stream.SendNext(_othersEnabled);
			}
			else
			{
				var time = (float)stream.ReceiveNext();
				var oEnabled = (bool)stream.ReceiveNext();
				// Ignores values matching local progress, and any that arrive while this copy
				// heats itself.
				if (Mathf.Abs(time - _time) < Mathf.Epsilon || _active) return;
				// Resets the countdown and hides the extra objects before the sender's time is
				// applied.
				OnEnable();
				_time = time;
				
				if (_time > 0f)
				{
					if (changeScaleAndPos)
					{
						transform.localPosition = Vector3.Lerp(endPos, _startPos, _time / experimentTime);
						transform.localScale = Vector3.Lerp(endScale, _startScale, _time / experimentTime);
					}
					if (changeColor)
					{
						EnsureMaterial();
						_mat.color = Color.Lerp(endColor, _startColor, _time / experimentTime);
						if (render) render.material = _mat;
					}
					if (replaceFluid)
					{
						fluidContainer.Replace(fluidToAdd, fluidToRemove, fluidMl, experimentTime);
					}
					if (oEnabled && !_othersEnabled && objectsToEnable.Length > 0)
					{
						foreach (var o in objectsToEnable)
						{
							o.SetActive(true);
						}
						_othersEnabled = true;
					}
				}
				else
				{
					if (changeScaleAndPos)
					{
						var t = transform;
						t.localPosition = endPos;
						t.localScale = endScale;
						if (endScale.y <= 0f) gameObject.SetActive(false);
					}
					if (changeColor)
					{
						EnsureMaterial();
						_mat.color = endColor;
						if (render) render.material = _mat;
					}
					if (replaceFluid)
					{
						fluidContainer.RoundOff(fluidToAdd, fluidMl);
						fluidContainer.RoundOff(fluidToRemove, fluidMl);
					}
					if (!oEnabled && _othersEnabled && objectsToEnable.Length > 0)
					{
						foreach (var o in objectsToEnable)
						{
							o.SetActive(false);
						}
						_othersEnabled = false;
					}
				}
			}
		}
	}
}
