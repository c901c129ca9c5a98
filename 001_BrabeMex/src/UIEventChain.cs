using UnityEngine;
using UnityEngine.Events;
/// <summary>
/// Relays simulation phase calls to events that are wired up in the inspector.
/// </summary>
public class UIEventChain : MonoBehaviour
{
    public UnityEvent dayBeginEvent;
    public UnityEvent dayEndEvent;
    public UnityEvent incrementEvent;
    public UnityEvent shiftEvent;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void DayBeginInvoke()
    {
        dayBeginEvent.Invoke();
    }

    public void DayEndInvoke()
    {
        dayEndEvent.Invoke();
    }

    public void IncrementInvoke()
    {
        incrementEvent.Invoke();
    }

    public void ShiftInvoke()
    {
        shiftEvent.Invoke();
    }
}
