/*
 * Marks an object as a target for PointSelect and holds the OnSelect event it fires. Select fires
 * the event only while the component is enabled.
 */
using UnityEngine.Events;
using UnityEngine;

public class PointSelectable : MonoBehaviour
{
	[SerializeField] private bool sendImpulse = true;
	public bool SendImpulse
	{
		get
		{
			return sendImpulse;
		}
		set
		{
			sendImpulse = value;
		}
	}
	public SelectEvent OnSelect;

	void OnEnable()
	{
	}

	public void Select()
	{
		if (enabled)
			OnSelect?.Invoke();
	}
}
