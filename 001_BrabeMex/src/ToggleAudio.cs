using UnityEngine;
using UnityEngine.Events;

public class ToggleAudio : MonoBehaviour
{
    public AudioSource audio;
    public UnityEvent toggleOnEvent;
    public UnityEvent toggleOffEvent;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// isPlaying is the state, so a clip that ended on its own counts as off and the next toggle
    /// plays it.
    /// </summary>
    public void Toggle() {
        if (audio.isPlaying) {
            audio.Stop();
            this.toggleOffEvent.Invoke();
        } else {
            audio.Play();
            this.toggleOnEvent.Invoke();
        }
    }
}
