using UnityEngine;
using UnityEngine.Events;

// Invokes the UnityEvent once timeToDoAction seconds have passed after the component
// is enabled or Restart() is called, then disables itself
public class DoAfterTime : MonoBehaviour
{
    public UnityEvent action;

    [SerializeField] private float timeToDoAction;

    private float curTime;

    void Update()
    {
        curTime += Time.deltaTime;

        if (curTime < timeToDoAction) return;

        curTime = 0;

        action?.Invoke();
        // Turning off stops Update, so the action fires once until re-enabling or Restart starts a
        // new countdown.
        enabled = false;
    }
    private void OnEnable()
    {
        ResetTime();
    }

    public void Restart()
    {
        gameObject.SetActive(true);
        enabled = true;
        ResetTime();
    }

    public void ResetTime()
    {
        curTime = 0;
    }

}
