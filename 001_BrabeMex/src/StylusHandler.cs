/*
 * Base stylus component that holds an input snapshot for subclasses to fill; drawing is allowed
 * unless overridden.
 */
using UnityEngine;

public abstract class StylusHandler : MonoBehaviour
{
	protected StylusInputs _stylus;
	public StylusInputs CurrentState { get => _stylus; }

	public void SetHandedness(bool isOnRightHand)
	{
		_stylus.isOnRightHand = isOnRightHand;
	}

	public virtual bool CanDraw()
	{
		return true;
	}
}
