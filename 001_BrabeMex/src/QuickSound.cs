/*
 * Forwards a clip and this object's position to AudioManager.instance.PlaySound.
 */
using UnityEngine;

public class QuickSound : MonoBehaviour
{
   public void PlaySound(AudioClip audioClip)
   {
      AudioManager.instance.PlaySound(audioClip, transform.position);
   }
}
