// Stands in for Audio Text Synchronizer's TextSynchronizer: the phrase it shows, the audio source it follows and the text it
// writes to, kept as set; Play plays the source (the text is not stepped with the audio here).
using AudioTextSynchronizer.Core;
using UnityEngine;

namespace AudioTextSynchronizer
{
    public class TextSynchronizer : MonoBehaviour
    {
        public PhraseAsset Timings;
        public AudioSource Source;
        public GameObject GameObjectWithTextComponent;
        public Component TextComponent;

        public void Play(bool value)
        {
            if (Source) Source.Play();
        }
    }
}
