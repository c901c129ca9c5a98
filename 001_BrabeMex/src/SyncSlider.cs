/*
 * Shares a UI slider's value as a SelectionBubble peer. NetworkSync copies the local slider into
 * currentValue, and StreamWrite sends that value. StreamRead stores a received value and moves the
 * slider to it, so the slider and currentValue only match after a sync in each direction.
 */
using CreatorSpace;
using UnityEngine;
using UnityEngine.UI;

public class SyncSlider : MonoBehaviour, SelectionBubble.IPeer
{
    public Slider slider;
    public float currentValue;

    private void Start()
    {
        // Registers as a peer only after the bubble on this object is ready.
        SelectionBubble.OnBubbleReady(gameObject, bubble => ((SelectionBubble.IPeer)this).RegisterPeer());
    }
    public void RegisterMessages()
    {
    }

    public void UpdateSliderPosition()
    {
        Debug.LogError("SLIDER: POS = " + currentValue);
        slider.value = currentValue;
    }

    public void NetworkSync()
    {
        Debug.LogError("SLIDER: SYNC = " + slider.value);
        UpdateValue(slider.value);
    }

    public object[] StreamWrite()
    {
        return new object[] { currentValue };
    }

    void UpdateValue(float v)
    {
        Debug.LogError("SLIDER: UPDATE START = " + v);
        // An unchanged value returns early and is not overwritten.
        if (currentValue == v)
            return;
        currentValue = v;
        Debug.LogError("SLIDER: UPDATE END = " + currentValue);
    }
    public void StreamRead(object[] data)
    {
        if (data.Length != 0)
        {
            // Expects the first element to be a boxed float, as StreamWrite produces; an empty
            // array is ignored.
            var v = (float)data[0];
            Debug.LogError("SLIDER: READ = " + v);
            UpdateValue(v);
            UpdateSliderPosition();
        }
    }
}
