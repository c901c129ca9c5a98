/*
 * When a collider whose tag equals TagName enters this trigger, fires the configured animator
 * trigger and logs it; with DestroySelf set, the object is then destroyed so it fires once.
 */
using UnityEngine;

public class PlayFrogAnimationFromTool : MonoBehaviour
{
    [SerializeField]
    private Animator Anim;
    [SerializeField]
    private string TagName;
    [SerializeField]
    private string AnimTriggerName;
    [SerializeField]
    private bool DestroySelf;

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == TagName)
        {
            Anim.SetTrigger(AnimTriggerName);
            Debug.Log("Play " + AnimTriggerName);
            if (DestroySelf)
            {
                Destroy(gameObject);
            }
        }
    }
}
