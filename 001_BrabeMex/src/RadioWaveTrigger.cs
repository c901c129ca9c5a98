/*
 * Drives a radio tuning puzzle. While the dial is held, the wave object slides one way or the
 * other depending on how the dial has turned from its starting rotation. Static plays until
 * BroadcastTrigger switches the radio to the broadcast.
 */
using Autohand;
using UnityEngine;

public class RadioWaveTrigger : MonoBehaviour
{
    
    bool GrabDial;
    [SerializeField] private GameObject dial;
    [SerializeField] private GameObject wave;
    [SerializeField] private AudioSource audioSourceStatic;
    [SerializeField] private AudioSource audioSourceBroadcast;
    [SerializeField] private AudioClip staticSound;
    [SerializeField] private AudioClip broadcast;
    private bool isPlayingBroadcast; // Flag to track if the "Broadcast" sound is playing
    private bool isPlayingStatic;
    private float dialTransform;


    void Start()
    {
        // Stores the rotation's quaternion z component at start. It serves only as the reference
        // that later rotation.z values are compared against.
        dialTransform = dial.transform.rotation.z; 
    }

    void Update()
    {
        if(GrabDial)
        {
            // Starts static only when neither sound has been started. The flags then keep this
            // from restarting a sound every frame.
            if (!isPlayingStatic && !isPlayingBroadcast)
            PlayStatic();
            
            UpdateWave();
        }
    }

    private void UpdateWave()
    {
        

         // The wave moves 0.0001 per frame, so its speed follows the frame rate. At 90 fps,
         // crossing the 0.14 span from -0.068 to 0.072 takes about 1400 frames, near 16 seconds.
         // The bound is checked before the step, so x can pass it by one step, and y and z are
         // pinned each time.
         if(dial.transform.rotation.z > dialTransform)
            {
                Vector3 localPos = wave.transform.localPosition;
                if (localPos.x < 0.072)  
                {
                localPos.x += 0.0001f;
                localPos.y = 0.0798f;
                localPos.z = 0.055f;
                wave.transform.localPosition = localPos;
                }
            }

          if(dial.transform.rotation.z < dialTransform)
            {
                Vector3 localPos = wave.transform.localPosition;
                if (localPos.x > -0.068)  
                {
                localPos.x -= 0.0001f;
                localPos.y = 0.0798f;
                localPos.z = 0.055f;
                wave.transform.localPosition = localPos;
                }
            }
    }

    /// <summary>
    /// The flags record which sound was last started, and Update reads them to decide whether to
    /// start static.
    /// </summary>
    public void PlayBroadcast()
    {
        Debug.Log("Play BROADCAST!");
        audioSourceStatic.Stop();
        audioSourceBroadcast.Play();
        isPlayingStatic = false;
        isPlayingBroadcast = true; // Set the flag
    }

    public void PlayStatic()
    {
        isPlayingStatic = true;
        isPlayingBroadcast = false;
        audioSourceBroadcast.Stop();
        audioSourceStatic.Play();
    }
    public void TriggerDialTrue()
    {
        GrabDial = true;
    }
     public void TriggerDialFalse()
    {
        GrabDial = false;
    }
}
