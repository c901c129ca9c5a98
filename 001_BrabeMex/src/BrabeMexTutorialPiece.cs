/*
 * Hovering this object with a pointer sends its clip and description to the tutorial panel, but
 * only once the panel has set the tutorial reference and only when a clip is assigned.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.EventSystems;

public class BrabeMexTutorialPiece : MonoBehaviour, IPointerEnterHandler
{
    public VideoClip video;
    [TextArea(5,10)]
    public string desc;
    [HideInInspector]
    public BrabeMexTutorial tutorial;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(tutorial != null && video != null)
        {
            tutorial.SetVideo(video, desc);
        }
    }
}
