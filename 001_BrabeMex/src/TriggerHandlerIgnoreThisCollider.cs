using UnityEngine;

/// <summary>
/// Holds no logic; both Unity callbacks below are empty.
/// </summary>
public class TriggerHandlerIgnoreThisCollider : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
