/*
 * Each time this object is enabled, fades the player rig out with a 0.5 duration and raises
 * OnFadeComplete when the fade finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnterForklift : MonoBehaviour
{
    public UnityEvent OnFadeComplete;
    public PlayerRig rig;

    public void OnEnable()
    {
        rig.FadeOut(OnFadeComplete.Invoke, 0.5f);
    }
}
