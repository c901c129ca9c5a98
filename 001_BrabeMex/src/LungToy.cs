/*
 * Acts as a toggle: each method fires its animator trigger and swaps the visible button, so only
 * the opposite action can be chosen next.
 */
using UnityEngine;

public class LungToy : MonoBehaviour
{
    [SerializeField] Animator anim;
    [SerializeField] GameObject inhale_button;
    [SerializeField] GameObject exhale_button;

    public void Inhale()
    {
        anim.SetTrigger("Inhale");
        exhale_button.SetActive(true);
        inhale_button.SetActive(false);
    }

    public void Exhale()
    {
        anim.SetTrigger("Exhale");
        inhale_button.SetActive(true);
        exhale_button.SetActive(false);
    }
}
