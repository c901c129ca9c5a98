/*
 * Plays a named clip on an assigned legacy Animation component.
 */
using UnityEngine;

public class AnimationEventController : MonoBehaviour
{
    [SerializeField] private Animation anim;

    public void Play(string animIn)
    {
        anim.Play(animIn);
    }
}
