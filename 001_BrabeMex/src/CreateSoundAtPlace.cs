/*
 * CreateSound passes transformPosition to the PlaySound of the first clips entry only.
 */
using UnityEngine;

public class CreateSoundAtPlace : MonoBehaviour
{
   [SerializeField] private AudioSourcePoolClip[] clips;
   [SerializeField] private Transform transformPosition;
   public void CreateSound()
   {
      clips[0].PlaySound(transformPosition);
   }
}
