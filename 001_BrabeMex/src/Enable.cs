using UnityEngine;

/// <summary>
/// Activates the referenced object once, at this component's Start.
/// </summary>
public class Enable : MonoBehaviour
{
    public GameObject SetActive;
    // Start is called before the first frame update
    void Start()
    {
        SetActive.SetActive(true);
    }

}
