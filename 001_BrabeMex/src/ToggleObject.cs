/*
 * Each Toggle call flips this GameObject's own active flag (activeSelf), whatever its parents'
 * state.
 */
using UnityEngine;

public class ToggleObject : MonoBehaviour
{
    public void Toggle()
    {
        this.gameObject.SetActive(!this.gameObject.activeSelf);
    }
}
