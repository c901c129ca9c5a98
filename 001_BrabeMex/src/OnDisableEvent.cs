/*
 * Raises a UnityEvent whenever this component or its GameObject is disabled.
 */
using UnityEngine;
using UnityEngine.Events;


public class OnDisableEvent : MonoBehaviour
{
	public UnityEvent OnDisabled;
	private void OnDisable()
	{
		OnDisabled?.Invoke();
	}
}
