using Recognissimo.Components;
using UnityEngine;

namespace DorsaVel
{
    public class NPC_AudioVizualizer : MonoBehaviour
    {
        [SerializeField] GameObject center;
        [SerializeField] GameObject right;
        [SerializeField] GameObject left;
        [SerializeField] MicrophoneSpeechSource microphone;


        // Update is called once per frame
        void Update()
        {
            SetVolume(
                NormalizeVolume(microphone.CurrentVolumeLevel)
                );
        }

        public void SetVolume(float volume)
        {
            // Floors the volume so the bars never collapse to zero height. At or below -60 dB the
            // height becomes 0.1.
            if (volume <= 0) volume = 0.1f;

            center.transform.localScale = new Vector3(.25f, volume, .25f);
            // The side bars are two thirds of the centre height. For example, 0.6 becomes 0.4.
            right.transform.localScale = new Vector3(.25f, volume / 1.5f, .25f);
            left.transform.localScale = new Vector3(.25f, volume / 1.5f, .25f);
        }

        private float NormalizeVolume(float volume)
        {
            const float minDb = -60f;  // Minimum dB value (silence)
            const float maxDb = 0f;    // Maximum dB value (loudest)

            // Normalizes the volume to be between 0 and 1 for easy calculation
            volume = Mathf.Clamp(volume, minDb, maxDb);
            // Maps -60 to 0 dB linearly onto 0 to 1. For example, -15 dB gives 45/60 = 0.75.
            return (volume - minDb) / (maxDb - minDb);
        }
        
    }
}
