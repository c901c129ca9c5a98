using UnityEngine;

/// <summary>
/// One state of a MonoStateController: a child object that is shown while the state is current.
/// A MonoStateEvents beside it gets onEnter, onUpdate and onExit from the controller.
/// </summary>
public class MonoState : MonoBehaviour
{
}
