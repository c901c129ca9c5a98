using UnityEngine;

/// <summary>
/// The component has no behaviour at present.
/// </summary>
public class SetPos : MonoBehaviour
{ // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
