using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes Event once on every frame.
/// </summary>
public class OnUpdateTest : MonoBehaviour
{
    public UnityEvent Event;
    // Update is called once per frame
    void Update()
    {
        Event?.Invoke();
    }
}
