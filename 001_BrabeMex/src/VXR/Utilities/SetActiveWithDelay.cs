/*
 * After delay seconds, sets this GameObject's active state to isActive; it runs from Start when
 * runOnStart is set, and each time RunDeactivateCoroutine is called.
 */
using System.Collections;
using UnityEngine;
using VXR;

namespace VXR.Utilities
{
	public class SetActiveWithDelay : MonoBehaviour
	{
		[SerializeField] private bool runOnStart = true;

		[SerializeField] private float delay = 0.5f;
		[SerializeField] private bool isActive;

		public void Start()
		{
			if(runOnStart)
			StartCoroutine(DelayDeactivate(delay));
		}

		public void RunDeactivateCoroutine()
		{
			// Each call starts its own coroutine, so overlapping calls each apply the change when
			// their own delay ends.
			StartCoroutine(DelayDeactivate(delay));
		}
		


		IEnumerator DelayDeactivate(float _delay)
		{
			yield return new WaitForSeconds(_delay);
			gameObject.SetActive(isActive);
		}

	}
}
