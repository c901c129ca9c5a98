/*
 * SwapFlyer replaces the static flyer with its grabbable copy. EnableAudio turns on the Japanese
 * audio object, starts its playback and shows the audio controls.
 */
using UnityEngine;

public class JapaneseFlyerTrigger : MonoBehaviour
{
    [SerializeField] private GameObject nonGrabFlyer;
    [SerializeField] private GameObject GrabFlyer;
    [SerializeField] private GameObject JapaneseAudio;
    [SerializeField] private GameObject audioControls;
   
   public void SwapFlyer()
   {
    nonGrabFlyer.SetActive(false);
    GrabFlyer.SetActive(true);
   }

   public void EnableAudio()
   {
    // The object is activated before the play call, so its AudioPlayerManager is on an active
    // object when asked to play.
    JapaneseAudio.SetActive(true);
    JapaneseAudio.GetComponent<AudioPlayerManager>().PlayAudioInternal();
    audioControls.SetActive(true);
   }
}
