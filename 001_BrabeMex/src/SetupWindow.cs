using UnityEngine;

/// <summary>
/// A navigation step; SetupMaster passes over windows whose shouldDisplay is false.
/// </summary>
public class SetupWindow : MonoBehaviour
{
    public bool shouldDisplay;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
