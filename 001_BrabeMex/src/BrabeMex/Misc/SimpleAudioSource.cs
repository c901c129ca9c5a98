/*
 * Plays a one-shot clip at this object's position through the scene's LazySoundSystem instance,
 * and logs an error instead when no instance exists.
 */
using UnityEngine;

namespace BrabeMex.Misc
{
    public class SimpleAudioSource : MonoBehaviour
    {
        public void PlaySound(AudioClip clip)
        {
            if (LazySoundSystem.Instance)
            {
                LazySoundSystem.Instance.PlayOneShot(clip, position: transform.position);
            }
            else
            {
                Debug.LogError("No LazySoundSystem present in scene!");
            }
        }
    }
}
