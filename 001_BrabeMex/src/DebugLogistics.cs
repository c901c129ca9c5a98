using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Editor helper: the Button attribute shows SetMaxSpeed as a clickable inspector button.
/// </summary>
public class DebugLogistics : MonoBehaviour
{
    private TimeControl time;
    // Start is called before the first frame update
    void Start()
    {
        // Cached in Start, so calling SetMaxSpeed before Start runs dereferences null.
        time = TimeControl.Instance;
    }

    [Button]
    public void SetMaxSpeed()
    {
        time.SetIncrement(1000);
    }
}
