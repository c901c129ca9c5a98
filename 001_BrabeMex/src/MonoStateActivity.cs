/*
 * Chains MonoStateControllers so that when one raises onExitState, it is deactivated and the next
 * in the list is activated and restarted. The last entry gets no listener.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoStateActivity : MonoBehaviour
{
    public List<MonoStateController> activities = new List<MonoStateController>();

    public void Begin()
    {
        for (int i = 0; i < activities.Count; i++)
        {
            if(i == activities.Count - 1) { break; }
            // These locals give each lambda its own pair instead of the shared loop index.
            MonoStateController from = activities[i];
            MonoStateController to = activities[i + 1];
            activities[i].onExitState.AddListener(() => NextActivity(from, to));
        }
    }

    public void NextActivity(MonoStateController from, MonoStateController to)
    {
        from.gameObject.SetActive(false);
        to.gameObject.SetActive(true);
        to.Restart();
    }
}
